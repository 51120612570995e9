/*
 * Holds a server user's data payload together with a flag recording whether that user is
 * authenticated.
 */
using Source.Core.WebServices.Payloads.Server;
using WebSocketSharp;

namespace NorviRio.Server
{
    public class ServerUser
    {
        public ServerUserData Data;

        public bool IsAuthenticated;

        /// <summary>
        /// Stores both arguments as given; the public fields can still be reassigned after
        /// construction.
        /// </summary>
        public ServerUser(ServerUserData userData, bool isAuthenticated)
        {
            Data = userData;
            IsAuthenticated = isAuthenticated;
        }


    }
}
