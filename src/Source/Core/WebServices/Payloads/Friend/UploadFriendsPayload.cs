using Newtonsoft.Json;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Friend
{
    public sealed class UploadFriendsPayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public UploadFriendsData Data { get; set; }
    }
    
    // Data in the Request to Upload Friends
    public sealed class UploadFriendsData
    {
        // SteamFriendIDs
        // A list of FriendIDs to add to the platform of choice
        [JsonProperty("friend_ids")]
        public ulong[] FriendIDs { get; set; }

        // Type Of Platform
        // Represents the platform type
        [JsonProperty("platform_type")]
        public string PlatformType { get; set; }
    }
}
