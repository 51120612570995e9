using Neon.Core;
using Neon.Core.Client;
using Neon.Core.Entities;
using Neon.Core.IO;
using NeonUnityClient;
using Source.Core.WebServices;
using Source.Core.WebServices.Responses.Game;

namespace Source.Core.NeonService
{
    /// <summary>
    /// Each byte field holds 0 to 255, so a custom game has at most 255 players.
    /// </summary>
    public struct CustomGameParameters
    {
        public byte GameModeID;
        public byte MapID;
        public byte MaxPlayerCount;
        public bool IsPrivate;
        public bool AllowSpectators;
    }
    
    public interface INeonService
    {

        bool ProcessSnapshots { set; get; }

        bool SpawnFacades { set; get; }

        double NetworkTime { get; }

        /// <summary>
        /// The created game is reported only through the callback.
        /// </summary>
        void CreateCustomGame(Region region, CustomGameParameters customGameParams, ResponseHandler<CreateGameResponse> callback);

        /// <summary>
        /// The callback defaults to null, so a caller may ignore the join result.
        /// </summary>
        void QuickMatchConnect(int playlistID, ResponseHandler<JoinGameResponse> callback = null);

        void ConnectWithRoomID(int roomID, ResponseHandler<JoinGameResponse> callback = null);

        void ConnectWithRoomCode(string roomCode, ResponseHandler<JoinGameResponse> callback = null);

        /// <summary>
        /// Takes no callback, unlike the other connect methods.
        /// </summary>
        void ConnectViaMatchmaking(Region region);

        void ConnectToLoopback();
                
        void Disconnect();

        IEntityFacade GetEntityFacade(INetworkedEntity entity);

        /// <summary>
        /// Same lookup as the untyped overload, returning the facade as T.
        /// </summary>
        T GetEntityFacade<T>(INetworkedEntity entity) where T : IEntityFacade;

        void DespawnFacade(INetworkedEntity entity);

        void UnregisterFacade(INetworkedEntity entity);

        void RegisterFacade<T>(INetworkedEntity entity, T facade) where T : IEntityFacade;

        IEntityFacade SpawnFakeEntityFacade(INetworkedEntity entity);

        /**
         * Begin the construction of a message.
         *
         * Once the message is queued, be sure to call:
         *   EndMessage()
         */
        DataWriter BeginMessage(ushort messageID);
        
        /**
         * Queue the message onto the Network for later transmission by the
         * NetworkClient.
         *
         * Need to complete the message first via BeginMessage().
         */
        void EndMessage(DataWriter writer, QoSChannel qosChannel = QoSChannel.Reliable);
        
        /**
         * Add a message listener to the GameNetworkClient's MessageProcessor and
         * handle the IO.DataReader reference accordingly.
         */
        void AddMessageListener(ushort messageType, GameClientMessageHandler messageHandler);

        /**
         * Remove the message listener and stop handling the message.
         */
        void RemoveMessageListener(ushort messageType, GameClientMessageHandler messageHandler);
        
    }
}
