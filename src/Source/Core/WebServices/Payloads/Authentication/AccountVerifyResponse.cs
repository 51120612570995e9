/*
 * Json.NET shape of a verification reply, extending Response with "data" read as
 * AccountVerifyResponseData.
 */
namespace Source.Core.WebServices.Payloads.Authentication
{
    using Newtonsoft.Json;
    using Source.Core.WebServices.Responses;

    public sealed class AccountVerifyResponse : Response
    {
        [JsonProperty("data")]
        public AccountVerifyResponseData Data { get; set; }
    }
}
