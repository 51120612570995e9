/*
 * Json.NET shape of a badge-edit reply: the "data" object maps to BadgeData, on top of Response.
 */
namespace Source.Core.WebServices
{
    using Source.Core.WebServices.Payloads.User;
    using Source.Core.WebServices.Responses;
    using Newtonsoft.Json;

    public class EditBadgeResponse : Response
    {
        [JsonProperty("data")]
        public BadgeData BadgeData { get; set; }
    }
}
