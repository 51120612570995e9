/*
 * Json.NET shape of a logout reply, extending Response with "data" read as
 * AccountLogoutResponseData.
 */
namespace Source.Core.WebServices.Payloads.Authentication
{
    using Newtonsoft.Json;
    using Source.Core.WebServices.Responses;

    public sealed class AccountLogoutResponse : Response
    {
        [JsonProperty("data")]
        public AccountLogoutResponseData Data { get; set; }
    }
}
