/*
 * Tracks which player controller owns a networked entity. On the server, ownership comes from a
 * stored player ID and a controller cached through the game instance. GetEntityState sends that ID
 * plus an IsOwner flag worked out for each recipient. On clients, SetEntityState stores both, so
 * IsOwner answers from the received flag. Reset clears all three fields, so a reused instance
 * starts unowned.
 */
using NorviRio.Data;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using Neon.Core.Server;
using Source.Core.WebServices.Data;

namespace NorviRio.Core
{
    public class ActorEntity<T, U> : PropEntity<T, U>, IOwnableEntity 
        where T : ActorEntity<T, U>, new() 
        where U : ActorEntityNetState, new()
    {
        private ushort _ownerID = 0;
        private bool _isOwner = false;
        private BasePlayerController _cachedOwner;

        [Newtonsoft.Json.JsonIgnore]
        public BasePlayerController Owner
        {
            get
            {
                // Looks the owner up again when nothing is cached or when the cached controller's
                // PlayerID no longer matches _ownerID, as happens after SetEntityState writes a
                // new ID. The lookup may return null when no player has that ID.
                if (this._cachedOwner == null || this._cachedOwner.PlayerID != _ownerID)
                {
                    this._cachedOwner = this.GameInstance.FindPlayerByID(this._ownerID);
                }
                return this._cachedOwner;
            }
            set
            {
                this._cachedOwner = value;
                // The value must not be null, because its PlayerID is read.
                this._ownerID = value.PlayerID;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool IsOwner
        {
            get
            {
                if (this.Context == GameContext.Client)
                    return this._isOwner;

                // On the server, this is true only when an owner is found and that controller has
                // no OwnerClient.
                BasePlayerController owner = this.Owner;
                return owner != null && owner.OwnerClient == null;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool HasAuthority
        {
            get
            {
                return this.Context == GameContext.Server;
            }
        }

        public bool IsOwnedBy(IServerClient client)
        {
            if (this.Owner == null)
                return false;
            return this.Owner.OwnerClient == client;
        }

        public virtual void SetOwner(BasePlayerController owner)
        {
            this._ownerID = owner.PlayerID;
            this._cachedOwner = owner;
        }
        
        public override void Reset()
        {
            base.Reset();
            this._cachedOwner = null;
            this._ownerID = 0;
            this._isOwner = false;
        }
        
        public override StateType GetEntityState<StateType>(IServerClient targetClient, bool isInitialState)
        {
            StateType state = base.GetEntityState<StateType>(targetClient, isInitialState);
            state.OwnerID = this._ownerID;
            // Worked out for each recipient, so every client is told whether it owns this entity.
            state.IsOwner = this.IsOwnedBy(targetClient);
            return state;
        }

        public override void SetEntityState(U state, double timestamp)
        {
            base.SetEntityState(state, timestamp);
            this._isOwner = state.IsOwner;
            this._ownerID = state.OwnerID;
        }
    }
}
