using Newtonsoft.Json;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    public sealed class DirectiveIDData
    {
        // Directive ID
        [JsonProperty("directive_id")]
        public int DirectiveID { get; set; }
    }

    public sealed class DirectivePayload : Payload
    {
        // Payload Body Required for a Directive
        [JsonProperty("data")]
        public DirectiveIDData Data { get; set; }

        // Authentication Payload Required for Authenitcation
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
    }
}
