/*
 * Pooled network state for a bomb capture point, adding a team number to the prop state's position
 * and angle. It follows the same pool, clone and base-first encoding pattern as
 * ActorEntityNetState, with the team appended last.
 */
using System;
using Neon.Core.IO;
using Neon.Core.Utils;

namespace NorviRio.Data
{
	[Serializable]
	public class BombCapturePointNetState : PropEntityNetState
	{
		public uint Team;

		public BombCapturePointNetState() { }
		
		public BombCapturePointNetState CloneDirect()
		{
			var s = Get();
			s._PosX = this._PosX;
			s._PosY = this._PosY;
			s._Angle = this._Angle;
			s.Team = this.Team;
			return s;
		}
		
		public override ISerializable Clone()
		{
			return CloneDirect();
		}
		
		public static BombCapturePointNetState Get()
		{
			return ObjectPool<BombCapturePointNetState>.Get();
		}
		
		public override void Dispose()
		{
			ObjectPool<BombCapturePointNetState>.Return(this);
		}
		
		public override void Serialize(IDataWriter writer)
		{
			base.Serialize(writer);
			// Full encoding stores Team in 4 bits, room for values 0 to 15.
			writer.WriteBits(this.Team, 4);
		}

		public override void Deserialize(DataReader reader)
		{
			base.Deserialize(reader);
			this.Team = reader.ReadBits(4);
		}
		
		public override void DeltaSerialize(ISerializable prev, IDataWriter writer)
		{
			// A previous state of any other type throws.
			if (!(prev is BombCapturePointNetState))
			{
				throw new InvalidOperationException();
			}
			DeltaSerialize((BombCapturePointNetState)prev, writer);
		}
		
		public void DeltaSerialize(BombCapturePointNetState prev, IDataWriter writer)
		{
			base.DeltaSerialize(prev, writer);
			// The delta path encodes Team against the previous state's team with a different
			// writer call than the full path, so DeltaDeserialize must mirror it.
			writer.WriteUInt32Delta(prev.Team, this.Team, true);
		}

		public override void DeltaDeserialize(ISerializable prev, DataReader reader)
		{
			if (!(prev is BombCapturePointNetState))
			{
				throw new InvalidOperationException();
			}
			DeltaDeserialize((BombCapturePointNetState)prev, reader);
		}

		public void DeltaDeserialize(BombCapturePointNetState prev, DataReader reader)
		{
			base.DeltaDeserialize(prev, reader);
			this.Team = reader.ReadUInt32Delta(prev.Team, true);
		}
	}
}
