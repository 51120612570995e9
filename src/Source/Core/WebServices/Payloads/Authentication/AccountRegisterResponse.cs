/*
 * Json.NET shape of a registration reply, extending Response with the "data" object read as
 * AccountRegisterResponseData.
 */
namespace Source.Core.WebServices.Payloads.Authentication
{
    using Newtonsoft.Json;
    using Source.Core.WebServices.Responses;

    public sealed class AccountRegisterResponse : Response
    {
        [JsonProperty("data")]
        public AccountRegisterResponseData Data { get; set; }
    }
}
