// Stand-in for the Neon engine's Neon.Core.IO.ISerializable (the net-state contract) and IPoolable.
namespace Neon.Core.IO
{
    public interface ISerializable
    {
        void Serialize(IDataWriter writer);
        void Deserialize(DataReader reader);
        void DeltaSerialize(ISerializable prev, IDataWriter writer);
        void DeltaDeserialize(ISerializable prev, DataReader reader);
        ISerializable Clone();
    }

    public interface IPoolable
    {
        void Reset();
    }
}
