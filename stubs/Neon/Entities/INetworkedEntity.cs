// Stand-in for the Neon engine's Neon.Core.Entities.INetworkedEntity: what the network layer, the
// entity table and the client's facades see of an entity.
namespace Neon.Core.Entities
{
    public interface INetworkedEntity
    {
        NetworkEntityID NetworkID { get; }
        uint SpawnID { get; }
        string Name { get; set; }
        string GUID { get; set; }
        void OnSpawned();
        INetworkedEntity Clone();
    }
}
