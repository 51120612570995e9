using Newtonsoft.Json;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Friend
{
    public sealed class GameInvitePayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public GameInviteData Data { get; set; }
    }
    
    public sealed class GameInviteData
    {
        // RoomID (gs_room_id)
        // To Invite, we must provide Room ID
        [JsonProperty("room_id")]
        public int RoomID { get; set; }

        // Friend List 
        // An array of Friend IDs that will Receive the Invite
        // Super Bit ID / Account Identifier
        [JsonProperty("friend_ids")]
        public int[] FriendIDs { get; set; }
    }
}
