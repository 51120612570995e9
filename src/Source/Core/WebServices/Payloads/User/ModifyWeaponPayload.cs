/*
 * Request body for weapon changes that holds only an "auth" object, so its JSON has the same shape
 * as GenericAuthPayload.
 */
using System;
using Newtonsoft.Json;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    [Serializable]
    public sealed class ModifyWeaponPayload : Payload
    {
        // Authentication Payload Required for Authenitcation
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
    }
}
