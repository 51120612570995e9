/*
 * Request body for changing the user's alias: a "data" object with the new alias and an "auth"
 * object.
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    public sealed class EditData
    {
        /// <summary>
        /// Sent exactly as set; no length or character check happens here.
        /// </summary>
        [JsonProperty("alias")]
        public string Alias { get; set; }
    }

    public sealed class EditAliasPayload : Payload
    {
        // Body Payload
        [JsonProperty("data")]
        public EditData Data { get; set; }

        // Authentication Payload Required for Authenitcation
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
    }
}
