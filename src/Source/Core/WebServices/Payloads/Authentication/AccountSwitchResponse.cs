/*
 * Json.NET shape of an account-switch reply, extending Response with "data" read as
 * AccountSwitchResponseData.
 */
namespace Source.Core.WebServices.Payloads.Authentication
{
    using Source.Core.WebServices.Responses;
    using Newtonsoft.Json;

    public sealed class AccountSwitchResponse : Response
    {
        [JsonProperty("data")]
        public AccountSwitchResponseData Data { get; set; }
    }
}
