/*
 * Response whose "data" object returns an auth object, a current time and a notification channel
 * name.
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Responses.Game
{
    public sealed class AccountAccessResponse : Response
    {
        [JsonProperty("data")]
        public AccountAccessData Data { get; set; }
    }

    // Needed to Include Auth Payload in Account Accesss
    public sealed class AccountAccessData : Response
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        /// <summary>
        /// Held as a long, so a large numeric time value fits without overflow.
        /// </summary>
        [JsonProperty("current_time")]
        public long CurrentTime { get; set; }

        [JsonProperty("notification_channel")]
        public string NotificationChannel { get; set; }
    }
}
