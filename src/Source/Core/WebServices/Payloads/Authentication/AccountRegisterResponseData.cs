/*
 * Payload of a registration reply: one flag read from the "user_found" key.
 */
namespace Source.Core.WebServices.Payloads.Authentication
{
    using Newtonsoft.Json;

    public sealed class AccountRegisterResponseData
    {
        [JsonProperty("user_found")]
        public bool UserFound { get; set; }
    }
}
