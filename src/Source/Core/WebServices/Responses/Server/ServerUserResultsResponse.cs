using System.Collections.Generic;
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Server;

namespace Source.Core.WebServices.Responses.Server
{
    /// <summary>
    /// The answer to the game server's round results: what the backend gave each user.
    /// </summary>
    public sealed class ServerUserResultsResponse : Response
    {
        [JsonProperty("data")]
        public List<ServerUserRewardData> Data { get; set; }

        /// <summary>
        /// The index in Data of the given user, or -1 when the backend answered nothing for that user.
        /// </summary>
        public int IndexOf(int userID)
        {
            if (Data == null)
            {
                return -1;
            }

            return Data.FindIndex(user => user != null && user.UserID == userID);
        }
    }

    /// <summary>
    /// A user's rewards of the round: the valor change and the inventory updates the backend applied.
    /// </summary>
    public sealed class ServerUserRewardData
    {
        [JsonProperty("user_id")]
        public int UserID { get; set; }

        [JsonProperty("valor_delta")]
        public int ValorDelta { get; set; }

        [JsonProperty("inventory")]
        public InventoryUpdate[] InventoryUpdates { get; set; }
    }
}
