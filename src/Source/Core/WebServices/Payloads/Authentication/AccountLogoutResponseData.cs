/*
 * Payload of a logout reply: one flag read from the "logged_out" key.
 */
namespace Source.Core.WebServices.Payloads.Authentication
{
    using Newtonsoft.Json;

    public sealed class AccountLogoutResponseData
    {
        [JsonProperty("logged_out")]
        public bool LoggedOut { get; set; }
    }
}
