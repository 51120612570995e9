/*
 * Json.NET shape of a user search reply: SearchUserResponse reads "data" into the user's
 * ProfileData and a ClanData, each under its own key.
 */
namespace Source.Core.WebServices.Responses.User
{
    using Source.Core.WebServices.Data;
    using Newtonsoft.Json;

    public class SearchUserData
    {
        [JsonProperty("user")]
        public ProfileData User { get; set; }

        [JsonProperty("clan")]
        public ClanData Clan { get; set; }
    }

    public class SearchUserResponse : Response
    {
        [JsonProperty("data")]
        public SearchUserData Data { get; set; }
    }
}
