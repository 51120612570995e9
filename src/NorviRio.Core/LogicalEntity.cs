/*
 * Base for game entities tied to a NorviRioCore instance. InitEntity stores the game and then
 * calls OnStart, and the engine's Update and PreUpdate calls are routed to client or server hooks
 * by context type. On a server, disposal warns while the entity still holds a network ID, then
 * clears the ID and calls OnDestroy last. SendMessage delivers a message only when the entity
 * implements the matching handler interface.
 */
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using Neon.Core.Server;
using Newtonsoft.Json;
using NorviRio.Data;

namespace NorviRio.Core
{
    /// <summary>
    /// Base class for all zalbenex gameplay entities
    /// </summary>
    public abstract class LogicalEntity<T, U> : GameEntity<T, U>, ILogicalEntity
        where T : LogicalEntity<T, U>, new()
        where U : LogicalEntityNetState, new()
    {
        /// <summary>
        /// The game that owns this entity
        /// </summary>
        private NorviRioCore _game;
        /// <summary>
        /// Null until InitEntity runs, so subclasses can use it from OnStart onward.
        /// </summary>
        [JsonIgnore]
        public NorviRioCore GameInstance { get { return _game; } }

        protected LogicalEntity()
        { }

        public override StateType GetEntityState<StateType>(IServerClient targetClient, bool isInitialState)
        {
            var state = base.GetEntityState<StateType>(targetClient, isInitialState);

            return state;
        }

        public override void SetEntityState(U state, double timestamp)
        {
            base.SetEntityState(state, timestamp);
        }

        public override bool IsRelevantTo(IServerClient client)
        {
            // Destroyed entities are never reported as relevant to any client.
            if (this.IsDestroyed)
                return false;

            return base.IsRelevantTo(client);
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Any context other than the game client runs the server hooks.
            if (Engine.ContextType == GameContext.GameClient)
                OnClientUpdate(dt);
            else
                OnServerUpdate(dt);
        }

        public override void PreUpdate(float dt)
        {
            base.PreUpdate(dt);

            if (Engine.ContextType == GameContext.GameClient)
                OnPreClientUpdate(dt);
            else
                OnPreServerUpdate(dt);
        }

        public override void Dispose()
        {
            if (Context == GameContext.GameServer)
            {
                // A nonzero ID means the entity is still networked; the ID is cleared regardless
                // before disposal continues.
                if (NetworkID.Value != 0)
                    Logger.LogWarning("Tried to destroy entity before despawning it. This is a bad idea and should be fixed.");
            }
            NetworkID = new NetworkEntityID();

            base.Dispose();

            OnDestroy();
        }

        public void InitEntity(NorviRioCore game)
        {
            _game = game;
            OnStart();
        }

        public void SendMessage<MsgType>(MsgType message)
        {
            // Messages of a type the entity does not handle are silently dropped.
            if (this is IMessageHandler<MsgType>)
            {
                (this as IMessageHandler<MsgType>).ReceiveMessage(message);
            }
        }

        public virtual void OnStart() { }
        public virtual void OnDestroy() { }
        public virtual void OnPreServerUpdate(float dt) { }
        public virtual void OnPreClientUpdate(float dt) { }
        public virtual void OnServerUpdate(float dt) { }
        public virtual void OnClientUpdate(float dt) { }
    }
}
