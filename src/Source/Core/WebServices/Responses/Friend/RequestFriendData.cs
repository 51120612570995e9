/*
 * Payload of a friend-request reply: the numeric id from "friend_id".
 */
namespace Source.Core.WebServices.Responses.Friend
{
    using Newtonsoft.Json;

    public sealed class RequestFriendData
    {
        [JsonProperty("friend_id")]
        public int FriendID { get; set; }
    }
}
