// Stand-in for the Neon engine's entity base: Neon.Core.GameEngine.GameEntity (non-generic, what the
// engine holds) and GameEntity<T,U> (T the entity type, U its net state), with the virtuals the game
// overrides. Pooled: the engine Dispose()s then Release()s a removed entity; CloneEntity takes from
// the pool.
using Neon.Core.Entities;
using Neon.Core.IO;
using Neon.Core.Server;
using Neon.Core.Utils;
using Neon.Debug;
using Neon.Logging;
using Newtonsoft.Json;

namespace Neon.Core.GameEngine
{
    public abstract class GameEntity : INetworkedEntity, IPoolable
    {
        /// <summary>World units per entity coordinate unit (pixels per unit of the art).</summary>
        public const float CoordScale = 64f;

        [JsonIgnore]
        public GameEngine Engine { get; internal set; }

        [JsonIgnore]
        public GameContext Context => Engine != null ? Engine.ContextType : GameContext.Server;

        [JsonIgnore]
        public ILog Logger => Engine?.Logger;

        [JsonIgnore]
        public IDebugDrawer DebugDrawer => Engine?.DebugDrawer;

        [JsonIgnore]
        public NetworkEntityID NetworkID { get; set; }

        [JsonIgnore]
        public uint SpawnID { get; set; }

        public string Name { get; set; }

        public string GUID { get; set; }

        [JsonIgnore]
        public bool Enabled { get; set; }

        [JsonIgnore]
        public bool IsDestroyed { get; internal set; }

        // Bumped whenever the instance leaves an engine, so old references stop resolving to it
        internal int Generation;

        /// <summary>Marks the entity for removal; the engine disposes and releases it on its next tick.</summary>
        public void Destroy()
        {
            IsDestroyed = true;
        }

        public virtual void Dispose() { }

        public virtual void Reset() { }

        public virtual void Release() { }

        public abstract INetworkedEntity Clone();

        public virtual void OnSpawned() { }

        public virtual void PreUpdate(float dt) { }

        public virtual void Update(float dt) { }

        public virtual void DrawDebugOverlay() { }

        public virtual bool IsRelevantTo(IServerClient client) => true;

        public virtual int GetUpdatePriority(IServerClient client) => 0;

        public virtual void OnDespawn() { }

        [JsonIgnore]
        public virtual bool SilenceDestruction => false;

        public virtual void OnSilentDespawn() { }

        /// <summary>The entity's net state as seen by targetClient (null: no particular client).</summary>
        public abstract ISerializable CaptureState(IServerClient targetClient, bool isInitialState);

        /// <summary>Applies a net state received with the given server timestamp.</summary>
        public abstract void ApplyState(ISerializable state, double timestamp);

        /// <summary>An empty net state of the entity's type, for a received one to be read into.</summary>
        public abstract ISerializable CreateState();

        internal void CopyIdentityTo(GameEntity clone)
        {
            clone.Name = Name;
            clone.GUID = GUID;
            clone.SpawnID = SpawnID;
            clone.NetworkID = new NetworkEntityID();
            clone.IsDestroyed = false;
            clone.Enabled = false;
            clone.Engine = null;
        }
    }

    public abstract class GameEntity<T, U> : GameEntity
        where T : GameEntity<T, U>, new()
        where U : class, ISerializable, new()
    {
        public virtual StateType GetEntityState<StateType>(IServerClient targetClient, bool isInitialState)
            where StateType : U, new()
        {
            return ObjectPool<StateType>.Get();
        }

        public virtual void SetEntityState(U state, double timestamp) { }

        public virtual CloneType CloneEntity<CloneType>() where CloneType : T, new()
        {
            CloneType clone = ObjectPool<CloneType>.Get();
            CopyIdentityTo(clone);
            return clone;
        }

        public override INetworkedEntity Clone() => CloneEntity<T>();

        public override ISerializable CaptureState(IServerClient targetClient, bool isInitialState)
        {
            return GetEntityState<U>(targetClient, isInitialState);
        }

        public override void ApplyState(ISerializable state, double timestamp)
        {
            SetEntityState((U)state, timestamp);
        }

        public override ISerializable CreateState() => ObjectPool<U>.Get();
    }

    /// <summary>A handle to an entity that resolves to null once the entity has left its engine.</summary>
    public struct GameEntityReference<T> where T : GameEntity
    {
        private readonly T _entity;
        private readonly int _generation;

        public GameEntityReference(T entity)
        {
            _entity = entity;
            _generation = entity != null ? entity.Generation : 0;
        }

        public static implicit operator GameEntityReference<T>(T entity) => new GameEntityReference<T>(entity);

        public T Get()
        {
            if (_entity == null || _entity.Generation != _generation)
                return null;
            return _entity;
        }
    }
}
