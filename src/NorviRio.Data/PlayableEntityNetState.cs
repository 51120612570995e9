/*
 * Adds the last processed input sequence to the actor state and sends it only in owner snapshots.
 * Every path runs the ActorEntityNetState version first and then appends the sequence when IsOwner
 * is set. The receiver's IsOwner must therefore match the sender's, or the rest of the stream
 * shifts. CharacterEntityNetState builds its layout on top of this one.
 */
using Neon.Core.Utils;
using Neon.Core.IO;
using System;

namespace NorviRio.Data
{
    [System.Serializable]
    public class PlayableEntityNetState : ActorEntityNetState
    {
        /// <summary>
        /// Last input sequence ID only used for the owner
        /// </summary>
        public ushort LastProcessedInputSequence;

        /// <summary>
        /// Copies the base position, angle and owner fields as well as the sequence into a pooled
        /// instance.
        /// </summary>
        public new PlayableEntityNetState CloneDirect()
        {
            PlayableEntityNetState n = PlayableEntityNetState.Get();

            n._PosX = this._PosX;
            n._PosY = this._PosY;
            n._Angle = this._Angle;

            n.OwnerID = this.OwnerID;
            n.IsOwner = this.IsOwner;
            n.LastProcessedInputSequence = this.LastProcessedInputSequence;

            return n;
        }

        public override ISerializable Clone()
        {
            return CloneDirect();
        }

        public static new PlayableEntityNetState Get()
        {
            return ObjectPool<PlayableEntityNetState>.Get();
        }
        
        public override void Dispose()
        {
            ObjectPool<PlayableEntityNetState>.Return(this);
        }

        public override void Serialize(IDataWriter writer)
        {
            base.Serialize(writer);

            // For a non-owner snapshot, the sequence is left out of the stream entirely.
            if (IsOwner)
            {
                writer.WriteVarUInt16(LastProcessedInputSequence);
            }
        }

        public override void Deserialize(DataReader reader)
        {
            base.Deserialize(reader);

            // A non-owner receiver reads nothing here and keeps the sequence value the instance
            // already held.
            if (IsOwner)
            {
                LastProcessedInputSequence = reader.ReadVarUInt16();
            }
        }

        public override void DeltaSerialize(ISerializable prev, IDataWriter writer)
        {
            if (!(prev is PlayableEntityNetState)) throw new InvalidOperationException();
            DeltaSerialize((PlayableEntityNetState)prev, writer);
        }

        public void DeltaSerialize(PlayableEntityNetState prev, IDataWriter writer)
        {
            base.DeltaSerialize((ActorEntityNetState)prev, writer);

            if (IsOwner)
            {
                // Encodes the sequence as a delta only if prev also carried it. Otherwise it is
                // written in full, so the receiver never decodes against a value it did not get.
                if (prev.IsOwner)
                {
                    writer.WriteUInt16Delta(prev.LastProcessedInputSequence, LastProcessedInputSequence, true);
                }
                else
                {
                    writer.WriteVarUInt16(LastProcessedInputSequence);
                }
            }
        }

        public override void DeltaDeserialize(ISerializable prev, DataReader reader)
        {
            if (!(prev is PlayableEntityNetState)) throw new InvalidOperationException();
            DeltaDeserialize((PlayableEntityNetState)prev, reader);
        }

        public void DeltaDeserialize(PlayableEntityNetState prev, DataReader reader)
        {
            base.DeltaDeserialize((ActorEntityNetState)prev, reader);

            if (IsOwner)
            {
                // Uses the same two-flag branch as the writer and reads the full value when prev
                // was not an owner snapshot.
                if (prev.IsOwner)
                {
                    LastProcessedInputSequence = reader.ReadUInt16Delta(prev.LastProcessedInputSequence, true);
                }
                else
                {
                    LastProcessedInputSequence = reader.ReadVarUInt16();
                }
            }
        }
    }
}
