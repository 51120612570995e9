using System.Collections.Generic;
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Server;

namespace Source.Core.WebServices.Responses.Server
{
    /// <summary>
    /// The answer to a user authentication by the game server: the data of each user the backend accepted.
    /// </summary>
    public sealed class ServerAuthenticateUsersResponse : Response
    {
        [JsonProperty("data")]
        public List<ServerUserData> Data { get; set; }

        /// <summary>
        /// The index in Data of the given user, or -1 when the backend didn't accept that user.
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
}
