/*
 * Json.NET shape of a purchase-start reply: InitializePurchaseResponse reads "data" into an order
 * id and a bundle id.
 */
namespace Source.Core.WebServices.Responses.Store
{
    using Newtonsoft.Json;

    public class InitializePurchaseResponseData
    {
        /// <summary>
        /// Being ulong, order ids above the maximum of long still fit.
        /// </summary>
        [JsonProperty("order_id")]
        public ulong OrderID { get; set; }

        [JsonProperty("bundle_id")]
        public int BundleID { get; set; }
    }

    public class InitializePurchaseResponse : Response
    {
        [JsonProperty("data")]
        public InitializePurchaseResponseData Data { get; set; }
    }
}
