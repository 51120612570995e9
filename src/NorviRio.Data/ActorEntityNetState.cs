/*
 * Pooled network state for an actor, adding an owner ID and an ownership flag to the prop state's
 * position and angle. Instances come from and go back to an object pool. Full and delta encodings
 * each call the base first and then append the actor fields, and readers must consume them in that
 * order.
 */
using System;
using Neon.Core.IO;
using Neon.Core.Utils;

namespace NorviRio.Data
{
	[Serializable]
	public class ActorEntityNetState : PropEntityNetState
	{
		public ushort OwnerID;
		public bool IsOwner;

		public ActorEntityNetState() { }
		
		public ActorEntityNetState CloneDirect()
		{
			// Taken from the pool rather than constructed, so the clone should be disposed when
			// done to return it.
			var s = Get();
			s._PosX = this._PosX;
			s._PosY = this._PosY;
			s._Angle = this._Angle;
			s.OwnerID = this.OwnerID;
			s.IsOwner = this.IsOwner;
			return s;
		}
		
		public override ISerializable Clone()
		{
			return CloneDirect();
		}
		
		public static ActorEntityNetState Get()
		{
			return ObjectPool<ActorEntityNetState>.Get();
		}
		
		public override void Dispose()
		{
			ObjectPool<ActorEntityNetState>.Return(this);
		}
		
		public override void Serialize(IDataWriter writer)
		{
			base.Serialize(writer);
			writer.WriteVarUInt16(this.OwnerID);
			writer.WriteBool(this.IsOwner);
		}

		public override void Deserialize(DataReader reader)
		{
			base.Deserialize(reader);
			this.OwnerID = reader.ReadVarUInt16();
			this.IsOwner = reader.ReadBool();
		}
		
		public override void DeltaSerialize(ISerializable prev, IDataWriter writer)
		{
			// The typed overload needs a previous state of the same class; any other type throws.
			if (!(prev is ActorEntityNetState))
			{
				throw new InvalidOperationException();
			}
			DeltaSerialize((ActorEntityNetState)prev, writer);
		}
		
		public void DeltaSerialize(ActorEntityNetState prev, IDataWriter writer)
		{
			base.DeltaSerialize(prev, writer);
			// Only OwnerID is encoded against the previous state; IsOwner is written in full every
			// time.
			writer.WriteUInt16Delta(prev.OwnerID, this.OwnerID, true);
			writer.WriteBool(this.IsOwner);
		}

		public override void DeltaDeserialize(ISerializable prev, DataReader reader)
		{
			if (!(prev is ActorEntityNetState))
			{
				throw new InvalidOperationException();
			}
			DeltaDeserialize((ActorEntityNetState)prev, reader);
		}

		public void DeltaDeserialize(ActorEntityNetState prev, DataReader reader)
		{
			base.DeltaDeserialize(prev, reader);
			this.OwnerID = reader.ReadUInt16Delta(prev.OwnerID, true);
			this.IsOwner = reader.ReadBool();
		}
	}
}
