/*
 * Extends a prop's networked state with a dropped flag and a velocity that is sent only while the
 * pickup is dropped. The velocity is stored as encoded ints with a step of 0.001. The delta path
 * encodes it against prev only when prev was also dropped. Position and angle come from the base
 * classes and are copied by CloneDirect.
 */
using Neon.Core.Utils;
using Neon.Core.IO;
using System;

namespace NorviRio.Data
{
    [System.Serializable]
    public class PickupEntityNetState : PropEntityNetState
    {
        public bool IsDropped;
        
        /// <summary>
        /// These encoded ints sit behind VelX and VelY with a step of 0.001. That differs from the
        /// 0.01 step the character state uses, so raw values from the two types are not
        /// interchangeable.
        /// </summary>
        protected int _VelX;
        protected int _VelY;

        public float VelX {
            get { return MathUtils.DecodeFloat(_VelX, 0.001f); }
            set { _VelX = MathUtils.EncodeFloat(value, 0.001f); }
        }

        public float VelY {
            get { return MathUtils.DecodeFloat(_VelY, 0.001f); }
            set { _VelY = MathUtils.EncodeFloat(value, 0.001f); }
        }

        /// <summary>
        /// Copies the base position and angle plus this class's fields into a pooled instance. A
        /// field added to this class is missed unless it is also listed here.
        /// </summary>
        public new PickupEntityNetState CloneDirect()
        {
            PickupEntityNetState n = PickupEntityNetState.Get();
            n._PosX = this._PosX;
            n._PosY = this._PosY;
            n._Angle = this._Angle;
            n.IsDropped = this.IsDropped;
            n._VelX = this._VelX;
            n._VelY = this._VelY;

            return n;
        }

        public override ISerializable Clone()
        {
            return CloneDirect();
        }

        public static new PickupEntityNetState Get()
        {
            return ObjectPool<PickupEntityNetState>.Get();
        }
        
        public override void Dispose()
        {
            ObjectPool<PickupEntityNetState>.Return(this);
        }

        public override void Serialize(IDataWriter writer)
        {
            base.Serialize(writer);

            writer.WriteBool(IsDropped);
            // A pickup that is not dropped sends no velocity, and the reader keeps its previous
            // _VelX and _VelY.
            if (IsDropped) {
                writer.WriteVarInt32(_VelX);
                writer.WriteVarInt32(_VelY);
            }
        }

        public override void Deserialize(DataReader reader)
        {
            base.Deserialize(reader);

            IsDropped = reader.ReadBool();
            if (IsDropped) {
                _VelX = reader.ReadVarInt32();
                _VelY = reader.ReadVarInt32();
            }
        }

        public override void DeltaSerialize(ISerializable prev, IDataWriter writer)
        {
            // A null prev fails the is test, so it also throws InvalidOperationException.
            if (!(prev is PickupEntityNetState)) throw new InvalidOperationException();
            DeltaSerialize((PickupEntityNetState)prev, writer);
        }

        public void DeltaSerialize(PickupEntityNetState prev, IDataWriter writer)
        {
            base.DeltaSerialize((PropEntityNetState)prev, writer);
            
            writer.WriteBool(IsDropped);
            if (IsDropped) {
                // prev's velocity can serve as the base only if prev was dropped too. Example:
                // prev not dropped and this snapshot dropped takes the full WriteVarInt32 branch;
                // the next snapshot, with both dropped, sends deltas.
                if (prev.IsDropped) {
                    writer.WriteInt32Delta(prev._VelX, _VelX, true);
                    writer.WriteInt32Delta(prev._VelY, _VelY, true);
                } else {
                    writer.WriteVarInt32(_VelX);
                    writer.WriteVarInt32(_VelY);
                }
            }
        }

        public override void DeltaDeserialize(ISerializable prev, DataReader reader)
        {
            if (!(prev is PickupEntityNetState)) throw new InvalidOperationException();
            DeltaDeserialize((PickupEntityNetState)prev, reader);
        }

        public void DeltaDeserialize(PickupEntityNetState prev, DataReader reader)
        {
            base.DeltaDeserialize((PropEntityNetState)prev, reader);

            IsDropped = reader.ReadBool();
            if (IsDropped) {
                // Mirrors the writer's branch on IsDropped and prev.IsDropped, so the read
                // consumes exactly what was written.
                if (prev.IsDropped) {
                    _VelX = reader.ReadInt32Delta(prev._VelX, true);
                    _VelY = reader.ReadInt32Delta(prev._VelY, true);
                } else {
                    _VelX = reader.ReadVarInt32();
                    _VelY = reader.ReadVarInt32();
                }
            }
        }
    }
}
