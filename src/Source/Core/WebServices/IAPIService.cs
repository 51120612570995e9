using System.Collections.Generic;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Server;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Server;

namespace Source.Core.WebServices
{
    /// <summary>
    /// Sends requests to the game's web backend and hands the typed answers back.
    /// </summary>
    public interface IAPIService
    {
        void Connect(ResponseHandler<Response> onConnected);

        string GetCDNLocation();

        /// <summary>
        /// From now on, requests are sent by the given handler instead of the service itself.
        /// </summary>
        void RedirectPost(PostRedirectHandler onPost);

        void Post<TPayload, TResponse>(string endpoint, TPayload payload, ResponseHandler<TResponse> onResponse, int timeoutMS)
            where TPayload : Payload
            where TResponse : Response;

        void StorePost<TPayload, TResponse>(string endpoint, TPayload payload, ResponseHandler<TResponse> onResponse, int timeoutMS)
            where TPayload : Payload
            where TResponse : Response;

        /// <summary>
        /// Sets the status of an answer; when there is no answer, makes an empty failed one.
        /// </summary>
        T PrepareResponse<T>(T response, int statusCode) where T : Response;

        void AuthenticateServer(int gameVersion, ResponseHandler<ServerAuthenticateResponse> onAuthenticated);

        void AuthenticateUsers(List<ServerAuthenticateUserData> users, ResponseHandler<ServerAuthenticateUsersResponse> onAuthenticated);

        void CreateRooms(List<ServerCreateRoomInfo> rooms, ResponseHandler<ServerCreateRoomsResponse> onCreated);

        void UpdateRoom(int roomID, int gameModeID, int mapID, int humanCount, int spectatorCount, int botCount, int state, ResponseHandler<Response> onUpdated);

        void DestroyRooms(List<ServerDestroyRoomInfo> rooms, ResponseHandler<Response> onDestroyed);

        void DisconnectUsers(List<int> userIDs, ResponseHandler<Response> onDisconnected);

        /// <summary>
        /// Hands the backend each user's round; it answers each one's valor change and inventory updates.
        /// </summary>
        void SubmitResults(List<ServerUserResultInfo> results, ResponseHandler<ServerUserResultsResponse> onSubmitted);
    }
}
