namespace Source.Core.WebServices
{
    /// <summary>
    /// The web service endpoints that clients and game servers share, and the game servers' own.
    /// </summary>
    internal abstract class SharedEndpoints
    {
        /// <summary>
        /// The endpoint for connecting to the backend (answers the CDN location).
        /// </summary>
        public const string Connect = "/connect";

        /// <summary>
        /// The endpoints of the game servers.
        /// </summary>
        public static class ServerEndpoints
        {
            public const string Authenticate = "/server/authenticate";

            public const string AuthenticateUsers = "/server/users/authenticate";

            public const string DisconnectUsers = "/server/users/disconnect";

            public const string SubmitResults = "/server/users/results";

            public const string CreateRooms = "/server/rooms/create";

            public const string UpdateRoom = "/server/rooms/update";

            public const string DestroyRooms = "/server/rooms/destroy";
        }
    }
}
