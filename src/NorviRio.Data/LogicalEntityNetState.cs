/*
 * Serves as the root of the net-state types. Its serialize and delta methods write nothing, so
 * subclasses can call the base version first without adding bytes. Clone, Dispose and the
 * ISerializable overloads are virtual, so each subclass redirects them to its own typed methods
 * and its own pool.
 */
using Neon.Core.Utils;
using Neon.Core.IO;
using System;

namespace NorviRio.Data
{
    [System.Serializable]
    public class LogicalEntityNetState : ISerializable, IPoolable, IDisposable
    {
        /// <summary>
        /// Returns a pooled instance with no fields to copy. Subclasses hide this method with new,
        /// so only the virtual Clone reaches the most-derived copy.
        /// </summary>
        public LogicalEntityNetState CloneDirect()
        {
            LogicalEntityNetState n = LogicalEntityNetState.Get();
            return n;
        }

        public virtual ISerializable Clone()
        {
            return CloneDirect();
        }

        public static LogicalEntityNetState Get()
        {
            return ObjectPool<LogicalEntityNetState>.Get();
        }

        public void Reset() {}
        
        public virtual void Dispose()
        {
            ObjectPool<LogicalEntityNetState>.Return(this);
        }

        public virtual void Serialize(IDataWriter writer)
        {
        }

        public virtual void Deserialize(DataReader reader)
        {
        }

        /// <summary>
        /// Throws InvalidOperationException for a null prev or a foreign prev; each subclass
        /// repeats the same guard for its own type.
        /// </summary>
        public virtual void DeltaSerialize(ISerializable prev, IDataWriter writer)
        {
            if (!(prev is LogicalEntityNetState)) throw new InvalidOperationException();
            DeltaSerialize((LogicalEntityNetState)prev, writer);
        }

        public void DeltaSerialize(LogicalEntityNetState prev, IDataWriter writer)
        {
        }

        public virtual void DeltaDeserialize(ISerializable prev, DataReader reader)
        {
            if (!(prev is LogicalEntityNetState)) throw new InvalidOperationException();
            DeltaDeserialize((LogicalEntityNetState)prev, reader);
        }

        public void DeltaDeserialize(LogicalEntityNetState prev, DataReader reader)
        {
        }
    }
}
