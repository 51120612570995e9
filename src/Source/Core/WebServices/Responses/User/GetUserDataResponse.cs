/*
 * Extends Response with "data" read as the UserData object.
 */
namespace Source.Core.WebServices.Responses.User
{
    using Source.Core.WebServices.Data;
    using Newtonsoft.Json;

    public sealed class GetUserDataResponse : Response
    {
        [JsonProperty("data")]
        public UserData Data { get; set; }
    }
}
