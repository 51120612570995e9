using Newtonsoft.Json;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Clan
{
    public sealed class CreateClanData
    {
        // Name of the Clan
        [JsonProperty("name")]
        public string Name { get; set; }

        // Custom Motto for the Clan
        [JsonProperty("motto")]
        public string Motto { get; set; }

        // Clan Tag Custom Symbol
        [JsonProperty("tag")]
        public string Tag { get; set; }

        // Minimum Valor 
        [JsonProperty("min_valor")]
        public int MinValor { get; set; }

        // Location ID
        [JsonProperty("location_id")]
        public int LocationID { get; set; }

        // Clan Type 
        [JsonProperty("type")]
        public ClanType ClanType { get; set; }
        
        // Clan Symbol ID
        [JsonProperty("tag_symbol")]
        public int TagSymbol { get; set; }
        
        // Clan Symbol Color 1 ID
        [JsonProperty("tag_color1")]
        public int TagColor1 { get; set; }
        
        // Clan Symbol Color 2 ID
        [JsonProperty("tag_color2")]
        public int TagColor2 { get; set; } 
    }
    
    public sealed class CreateClanPayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("data")]
        public CreateClanData Data { get; set; }
    }
}
