using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Server
{
    /// <summary>
    /// A room the game server takes down: Destroy is 1 for the final call, 0 when the room is
    /// only marked for deletion.
    /// </summary>
    public sealed class ServerDestroyRoomInfo
    {
        [JsonProperty("room_id")]
        public int RoomID { get; set; }

        [JsonProperty("destroy")]
        public int Destroy { get; set; }
    }
}
