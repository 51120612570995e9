/*
 * Json.NET shape of a user data reply: the profile sits one level down, under "data" then
 * "profile", and is read as ProfileData.
 */
namespace Source.Core.WebServices.Responses.User
{
    using Source.Core.WebServices.Data;
    using Newtonsoft.Json;

    public sealed class UserDataContainer
    {
        [JsonProperty("profile")]
        public ProfileData Profile { get; set; }
    }

    public sealed class UserDataResponse : Response
    {
        [JsonProperty("data")]
        public UserDataContainer Data { get; set; }
    }
}
