/*
 * Json.NET shape of a friend-request reply, extending Response with "data" read as
 * RequestFriendData.
 */
namespace Source.Core.WebServices.Responses.Friend
{
    using Newtonsoft.Json;

    public sealed class RequestFriendResponse : Response
    {
        [JsonProperty("data")]
        public RequestFriendData Data { get; set; }
    }
}
