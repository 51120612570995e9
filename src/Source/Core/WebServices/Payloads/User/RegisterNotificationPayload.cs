using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    public class RegisterNotificationData
    {        
        // Apple Push Notification Token based on device
        // https://developer.apple.com/documentation/uikit/uiapplicationdelegate/1622958-application?language=objc
        [JsonProperty("notification_token")]
        public string NotificationToken { get; set; }
    }

    public class RegisterNotificationPayload : Payload
    {

        // Body in the Request to Register for Notifications
        [JsonProperty("data")]
        public RegisterNotificationData Data { get; set; }

        // Authentication Payload Required for Authenitcation
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
    }
}
