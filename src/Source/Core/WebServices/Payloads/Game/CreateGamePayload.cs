/*
 * Request body for creating a game. Newtonsoft writes an "auth" object and a "data" object; "data"
 * holds the map and game mode IDs, the region string, the player cap, and the privacy and
 * spectator flags.
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Game
{
    public sealed class CreateGamePayload : Payload
    {
        /// <summary>
        /// The property cannot share the name Data with the nested type, because C# forbids both in
        /// one class, so it is PayloadData; its JSON key is still "data".
        /// </summary>
        [JsonProperty("data")]
        public Data PayloadData { get; set; }
        
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
        
        public sealed class Data
        {
            [JsonProperty("map_id")]
            public int MapID { get; set; }
	
            [JsonProperty("game_mode_id")]
            public int GameModeID { get; set; }
	
            [JsonProperty("region")]
            public string Region { get; set; }
	
            [JsonProperty("max_players")]
            public int MaxPlayers { get; set; }
	
            [JsonProperty("is_private")]
            public bool IsPrivate { get; set; }
	
            [JsonProperty("allow_spectators")]
            public bool AllowSpectators { get; set; }
        }
    }
}
