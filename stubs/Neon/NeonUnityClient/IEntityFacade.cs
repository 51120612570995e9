// Stand-in for the Neon Unity client's NeonUnityClient.IEntityFacade: the component on a facade
// prefab that shows one networked entity.
using System;
using Neon.Core.Entities;
using Neon.Core.IO;

namespace NeonUnityClient
{
    public interface IEntityFacade
    {
        void SetEntity(INetworkedEntity entity);
        void OnEntitySpawned();
        void OnEntityDespawned();
        void OnPreSnapshotReceived(ISerializable prevState, ISerializable newState);
        void OnSnapshotReceived();
        bool SupportsEntityType(Type type);
    }
}
