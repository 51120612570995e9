using Neon.Core.Entities;
using Neon.Core.IO;
using SBM.DependencyInjection.Signals;

namespace Source.Core.NeonService
{
    /// <summary>
    /// Called after an entity is spawned and <see cref="INetworkedEntity.OnSpawned"/> is called
    /// </summary>
    public class PostEntitySpawnedSignal : Signal<INetworkedEntity> {}
    
    /// <summary>
    /// Called after an entity facade is spawned
    /// </summary>
    public class PostFacadeSpawnedSignal : Signal<INetworkedEntity> {}

    /// <summary>
    /// Called before an entity snapshot is received. The previous state and incoming state are provided
    /// </summary>
    public class PreEntitySnapshotReceivedSignal : Signal<INetworkedEntity, ISerializable, ISerializable> {}

    /// <summary>
    /// Called after we reconnected to the server on an exception
    /// </summary>
    public sealed class ReconnectedSignal : Signal
    {
        
    }

    /// <summary>
    /// Called when we try to reconnect to the server after a timeout
    /// </summary>
    public sealed class ReconnectingSignal : Signal
    {
        
    }
    
    
}
