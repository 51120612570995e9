/*
 * Holds network snapshots for four entity kinds: a player controller, props with position and
 * angle, projectiles built on props, and sentry robots built on an actor state. Each class takes
 * instances from ObjectPool through Get, returns them through Dispose, and makes copies with Clone
 * and CloneDirect. Serialize and Deserialize write and read every field in a fixed order after the
 * base class has done its part. DeltaSerialize and DeltaDeserialize code each field against an
 * earlier snapshot of the same class and throw InvalidOperationException for any other type.
 * Fields behind a flag are on the wire only when that flag is set, so the writer and the reader
 * must follow the same order and the same conditions.
 */
using Neon.Core;
using Neon.Core.IO;
using Neon.Core.Utils;

namespace NorviRio.Data
{
	
	
	
	/// <summary>
	/// Per-player match state: counters, identity, clan display, loadout and the ready and owner
	/// flags, with perk charge sent only to the owner.
	/// </summary>
	[System.Serializable]
	public class PlayerControllerNetState : LogicalEntityNetState
	{
		
		public uint ControlledEntity;
		/// <summary>
		/// In the full form Team is written as 4 bits, so only values 0 to 15 survive Serialize and
		/// Deserialize; the delta form codes it as a UInt32 delta.
		/// </summary>
		public uint Team;
		/// <summary>
		/// Kills, Deaths, Assists, Suicides, Caps and SpreeCount are bytes, so they hold 0 to 255
		/// in every form.
		/// </summary>
		public byte Kills;
		public byte Deaths;
		public byte Assists;
		public ushort Score;
		public byte Suicides;
		public byte Caps;
		public ushort Valor;
		public byte SpreeCount;
		public string Name;
		public ushort PlayerID;
		public int UserID;
		public int BadgeID;
		public string ClanTag;
		public int ClanTagSymbol;
		public int ClanTagColor1;
		public int ClanTagColor2;
		public int Rank;
		public int AvatarID;
		public int WeaponID;
		/// <summary>
		/// PerkID is limited to 4 bits in the full form like Team, but goes through a UInt32 delta
		/// in the delta form.
		/// </summary>
		public uint PerkID;
		public bool IsReady;
		public bool IsOwner;
		
		
		/// <summary>
		/// The encoded int behind PerkCharge; cloning and both wire forms use this int directly, so
		/// a float passes through MathUtils only in the property.
		/// </summary>
		protected int _PerkCharge;
		public float PerkCharge
		{
			get
			{
				return MathUtils.DecodeFloat(_PerkCharge, 0.001f);
			}
			set
			{
				_PerkCharge = MathUtils.EncodeFloat(value, 0.001f);
			}
		}
		
		/// <summary>
		/// Takes an instance from the pool and copies each field this class declares, copying
		/// _PerkCharge as a raw int so the value is not encoded again; disposing the result returns
		/// it to the pool.
		/// </summary>
		public PlayerControllerNetState CloneDirect()
		{
			PlayerControllerNetState Result = Get();
			Result.ControlledEntity = ControlledEntity;
			Result.Team = Team;
			Result.Kills = Kills;
			Result.Deaths = Deaths;
			Result.Assists = Assists;
			Result.Score = Score;
			Result.Suicides = Suicides;
			Result.Caps = Caps;
			Result.Valor = Valor;
			Result.SpreeCount = SpreeCount;
			Result.Name = Name;
			Result.PlayerID = PlayerID;
			Result.UserID = UserID;
			Result.BadgeID = BadgeID;
			Result.ClanTag = ClanTag;
			Result.ClanTagSymbol = ClanTagSymbol;
			Result.ClanTagColor1 = ClanTagColor1;
			Result.ClanTagColor2 = ClanTagColor2;
			Result.Rank = Rank;
			Result.AvatarID = AvatarID;
			Result.WeaponID = WeaponID;
			Result.PerkID = PerkID;
			Result.IsReady = IsReady;
			Result.IsOwner = IsOwner;
			Result._PerkCharge = _PerkCharge;
			return Result;
		}
		
		/// <summary>
		/// Goes through CloneDirect, so the copy comes from the pool like any other instance.
		/// </summary>
		public override ISerializable Clone()
		{
			return CloneDirect();
		}
		
		public static PlayerControllerNetState Get()
		{
			return ObjectPool<PlayerControllerNetState>.Get();
		}
		
		/// <summary>
		/// Puts this instance back in the pool, so holding on to it afterwards shares it with the
		/// next caller of Get.
		/// </summary>
		public override void Dispose()
		{
			ObjectPool<PlayerControllerNetState>.Return(this);
		}
		
		// Write this to a series of bytes.
		public override void Serialize(IDataWriter Writer)
		{
			// The base fields go first, so Deserialize must call its base at the same point to
			// keep the byte stream aligned.
			base.Serialize(Writer);
			Writer.WriteVarUInt32(ControlledEntity);
			Writer.WriteBits(Team, 4);
			Writer.WriteByte(Kills);
			Writer.WriteByte(Deaths);
			Writer.WriteByte(Assists);
			Writer.WriteVarUInt16(Score);
			Writer.WriteByte(Suicides);
			Writer.WriteByte(Caps);
			Writer.WriteVarUInt16(Valor);
			Writer.WriteByte(SpreeCount);
			Writer.WriteString(Name);
			Writer.WriteVarUInt16(PlayerID);
			Writer.WriteVarInt32(UserID);
			Writer.WriteVarInt32(BadgeID);
			Writer.WriteString(ClanTag);
			Writer.WriteVarInt32(ClanTagSymbol);
			Writer.WriteVarInt32(ClanTagColor1);
			Writer.WriteVarInt32(ClanTagColor2);
			Writer.WriteVarInt32(Rank);
			Writer.WriteVarInt32(AvatarID);
			Writer.WriteVarInt32(WeaponID);
			Writer.WriteBits(PerkID, 4);
			Writer.WriteBool(IsReady);
			Writer.WriteBool(IsOwner);
			// Perk charge follows IsOwner, which was written just before it, so the reader knows
			// whether to expect it.
			if(IsOwner)
			{
				Writer.WriteVarInt32(_PerkCharge);
			}
		}
		
		// Read this from a series of bytes.
		public override void Deserialize(DataReader Reader)
		{
			base.Deserialize(Reader);
			ControlledEntity = Reader.ReadVarUInt32();
			Team = Reader.ReadBits(4);
			Kills = Reader.ReadByte();
			Deaths = Reader.ReadByte();
			Assists = Reader.ReadByte();
			Score = Reader.ReadVarUInt16();
			Suicides = Reader.ReadByte();
			Caps = Reader.ReadByte();
			Valor = Reader.ReadVarUInt16();
			SpreeCount = Reader.ReadByte();
			Name = Reader.ReadString();
			PlayerID = Reader.ReadVarUInt16();
			UserID = Reader.ReadVarInt32();
			BadgeID = Reader.ReadVarInt32();
			ClanTag = Reader.ReadString();
			ClanTagSymbol = Reader.ReadVarInt32();
			ClanTagColor1 = Reader.ReadVarInt32();
			ClanTagColor2 = Reader.ReadVarInt32();
			Rank = Reader.ReadVarInt32();
			AvatarID = Reader.ReadVarInt32();
			WeaponID = Reader.ReadVarInt32();
			PerkID = Reader.ReadBits(4);
			IsReady = Reader.ReadBool();
			IsOwner = Reader.ReadBool();
			// When IsOwner is false, nothing is read and _PerkCharge keeps whatever value this
			// instance already held.
			if(IsOwner)
			{
				_PerkCharge = Reader.ReadVarInt32();
			}
		}
		
		// Write this to a series of bytes.S
		public override void DeltaSerialize(ISerializable Prev, IDataWriter Writer)
		{
			// Only a PlayerControllerNetState is a valid baseline, because every field below is
			// coded against the same field of Prev.
			if(!(Prev is PlayerControllerNetState)) { throw new System.InvalidOperationException(); }
			DeltaSerialize((PlayerControllerNetState)Prev, Writer);
		}
		
		// Write this to a series of bytes.
		public void DeltaSerialize(PlayerControllerNetState Prev, IDataWriter Writer)
		{
			// Each field is written as a change from Prev, and DeltaDeserialize must read them in
			// exactly this order against the same Prev.
			base.DeltaSerialize(Prev, Writer);
			Writer.WriteUInt32Delta(Prev.ControlledEntity, ControlledEntity, true);
			Writer.WriteUInt32Delta(Prev.Team, Team, true);
			Writer.WriteByteDelta(Prev.Kills, Kills);
			Writer.WriteByteDelta(Prev.Deaths, Deaths);
			Writer.WriteByteDelta(Prev.Assists, Assists);
			Writer.WriteUInt16Delta(Prev.Score, Score, true);
			Writer.WriteByteDelta(Prev.Suicides, Suicides);
			Writer.WriteByteDelta(Prev.Caps, Caps);
			Writer.WriteUInt16Delta(Prev.Valor, Valor, true);
			Writer.WriteByteDelta(Prev.SpreeCount, SpreeCount);
			Writer.WriteStringDelta(Prev.Name, Name);
			Writer.WriteUInt16Delta(Prev.PlayerID, PlayerID, true);
			Writer.WriteInt32Delta(Prev.UserID, UserID, true);
			Writer.WriteInt32Delta(Prev.BadgeID, BadgeID, true);
			Writer.WriteStringDelta(Prev.ClanTag, ClanTag);
			Writer.WriteInt32Delta(Prev.ClanTagSymbol, ClanTagSymbol, true);
			Writer.WriteInt32Delta(Prev.ClanTagColor1, ClanTagColor1, true);
			Writer.WriteInt32Delta(Prev.ClanTagColor2, ClanTagColor2, true);
			Writer.WriteInt32Delta(Prev.Rank, Rank, true);
			Writer.WriteInt32Delta(Prev.AvatarID, AvatarID, true);
			Writer.WriteInt32Delta(Prev.WeaponID, WeaponID, true);
			Writer.WriteUInt32Delta(Prev.PerkID, PerkID, true);
			// The flags are written in full rather than as deltas, so the reader always learns the
			// current value of IsOwner before the perk charge.
			Writer.WriteBool(IsReady);
			Writer.WriteBool(IsOwner);
			if(IsOwner)
			{
				// There is a usable baseline only if Prev also carried the charge; for example, if
				// Prev.IsOwner is false and IsOwner is true, the full varint is sent instead of a
				// delta.
				if(Prev.IsOwner)
				{
					Writer.WriteInt32Delta(Prev._PerkCharge, _PerkCharge, true);
				}
				else
				{
					Writer.WriteVarInt32(_PerkCharge);
				}
			}
		}
		
		public override void DeltaDeserialize(ISerializable Prev, DataReader Reader)
		{
			if(!(Prev is PlayerControllerNetState)) { throw new System.InvalidOperationException(); }
			DeltaDeserialize((PlayerControllerNetState)Prev, Reader);
		}
		
		// Read this from a series of bytes.
		public void DeltaDeserialize(PlayerControllerNetState Prev, DataReader Reader)
		{
			// The reader picks delta or full coding from Prev's flags, so it gives correct values
			// only when Prev matches the snapshot the writer used.
			base.DeltaDeserialize(Prev, Reader);
			ControlledEntity = Reader.ReadUInt32Delta(Prev.ControlledEntity, true);
			Team = Reader.ReadUInt32Delta(Prev.Team, true);
			Kills = Reader.ReadByteDelta(Prev.Kills);
			Deaths = Reader.ReadByteDelta(Prev.Deaths);
			Assists = Reader.ReadByteDelta(Prev.Assists);
			Score = Reader.ReadUInt16Delta(Prev.Score, true);
			Suicides = Reader.ReadByteDelta(Prev.Suicides);
			Caps = Reader.ReadByteDelta(Prev.Caps);
			Valor = Reader.ReadUInt16Delta(Prev.Valor, true);
			SpreeCount = Reader.ReadByteDelta(Prev.SpreeCount);
			Name = Reader.ReadStringDelta(Prev.Name);
			PlayerID = Reader.ReadUInt16Delta(Prev.PlayerID, true);
			UserID = Reader.ReadInt32Delta(Prev.UserID, true);
			BadgeID = Reader.ReadInt32Delta(Prev.BadgeID, true);
			ClanTag = Reader.ReadStringDelta(Prev.ClanTag);
			ClanTagSymbol = Reader.ReadInt32Delta(Prev.ClanTagSymbol, true);
			ClanTagColor1 = Reader.ReadInt32Delta(Prev.ClanTagColor1, true);
			ClanTagColor2 = Reader.ReadInt32Delta(Prev.ClanTagColor2, true);
			Rank = Reader.ReadInt32Delta(Prev.Rank, true);
			AvatarID = Reader.ReadInt32Delta(Prev.AvatarID, true);
			WeaponID = Reader.ReadInt32Delta(Prev.WeaponID, true);
			PerkID = Reader.ReadUInt32Delta(Prev.PerkID, true);
			IsReady = Reader.ReadBool();
			IsOwner = Reader.ReadBool();
			if(IsOwner)
			{
				// This mirrors the writer: a delta when Prev had the charge, otherwise a plain
				// varint.
				if(Prev.IsOwner)
				{
					_PerkCharge = Reader.ReadInt32Delta(Prev._PerkCharge, true);
				}
				else
				{
					_PerkCharge = Reader.ReadVarInt32();
				}
			}
		}
	}
	
	
	
	/// <summary>
	/// Projectile state on top of a prop's position and angle: velocity, spin, firing data, and
	/// three optional values gated by HasInstigator, IsOwner and IsStuck.
	/// </summary>
	[System.Serializable]
	public class ProjectileEntityNetState : PropEntityNetState
	{
		/// <summary>
		/// Velocity and spin are kept as encoded ints behind float properties; velocity passes
		/// 0.001 to MathUtils and spin passes 0.01.
		/// </summary>
		protected int _VelX;
		protected int _VelY;
		public bool IsWallStuck;
		public double FireTime;
		public ushort WeaponID;
		protected int _SpinTwist;
		public bool WasFiredByCharacter;
		public bool IsFragment;
		public bool HasInstigator;
		public bool IsOwner;
		public bool IsStuck;
		public ushort InstigatorID;
		public byte ShotSequence;
		public uint StuckToID;
		public float VelX
		{
			get
			{
				return MathUtils.DecodeFloat(_VelX, 0.001f);
			}
			set
			{
				_VelX = MathUtils.EncodeFloat(value, 0.001f);
			}
		}
		
		public float VelY
		{
			get
			{
				return MathUtils.DecodeFloat(_VelY, 0.001f);
			}
			set
			{
				_VelY = MathUtils.EncodeFloat(value, 0.001f);
			}
		}
		
		public float SpinTwist
		{
			get
			{
				return MathUtils.DecodeFloat(_SpinTwist, 0.01f);
			}
			set
			{
				_SpinTwist = MathUtils.EncodeFloat(value, 0.01f);
			}
		}
		
		/// <summary>
		/// Copies the prop fields _PosX, _PosY and _Angle as well as this class's own fields, since
		/// PropEntityNetState.CloneDirect returns a different type and cannot be reused here.
		/// </summary>
		public ProjectileEntityNetState CloneDirect()
		{
			ProjectileEntityNetState Result = Get();
			Result._PosX = _PosX;
			Result._PosY = _PosY;
			Result._Angle = _Angle;
			Result._VelX = _VelX;
			Result._VelY = _VelY;
			Result.IsWallStuck = IsWallStuck;
			Result.FireTime = FireTime;
			Result.WeaponID = WeaponID;
			Result._SpinTwist = _SpinTwist;
			Result.WasFiredByCharacter = WasFiredByCharacter;
			Result.IsFragment = IsFragment;
			Result.HasInstigator = HasInstigator;
			Result.IsOwner = IsOwner;
			Result.IsStuck = IsStuck;
			Result.InstigatorID = InstigatorID;
			Result.ShotSequence = ShotSequence;
			Result.StuckToID = StuckToID;
			return Result;
		}
		
		public override ISerializable Clone()
		{
			return CloneDirect();
		}
		
		public static ProjectileEntityNetState Get()
		{
			return ObjectPool<ProjectileEntityNetState>.Get();
		}
		
		public override void Dispose()
		{
			ObjectPool<ProjectileEntityNetState>.Return(this);
		}
		
		// Write this to a series of bytes.
		public override void Serialize(IDataWriter Writer)
		{
			base.Serialize(Writer);
			Writer.WriteVarInt32(_VelX);
			Writer.WriteVarInt32(_VelY);
			Writer.WriteBool(IsWallStuck);
			// FireTime is a full double in this form and goes through WriteDoubleDelta in the
			// delta form.
			Writer.WriteDouble(FireTime);
			Writer.WriteVarUInt16(WeaponID);
			Writer.WriteVarInt32(_SpinTwist);
			// All five flags come before any optional value, so the reader knows which values
			// follow.
			Writer.WriteBool(WasFiredByCharacter);
			Writer.WriteBool(IsFragment);
			Writer.WriteBool(HasInstigator);
			Writer.WriteBool(IsOwner);
			Writer.WriteBool(IsStuck);
			// For example, with HasInstigator true, IsOwner false and IsStuck true, the stream
			// carries InstigatorID and then StuckToID, with no ShotSequence between them.
			if(HasInstigator)
			{
				Writer.WriteVarUInt16(InstigatorID);
			}
			if(IsOwner)
			{
				Writer.WriteByte(ShotSequence);
			}
			if(IsStuck)
			{
				Writer.WriteVarUInt32(StuckToID);
			}
		}
		
		// Read this from a series of bytes.
		public override void Deserialize(DataReader Reader)
		{
			base.Deserialize(Reader);
			_VelX = Reader.ReadVarInt32();
			_VelY = Reader.ReadVarInt32();
			IsWallStuck = Reader.ReadBool();
			FireTime = Reader.ReadDouble();
			WeaponID = Reader.ReadVarUInt16();
			_SpinTwist = Reader.ReadVarInt32();
			WasFiredByCharacter = Reader.ReadBool();
			IsFragment = Reader.ReadBool();
			HasInstigator = Reader.ReadBool();
			IsOwner = Reader.ReadBool();
			IsStuck = Reader.ReadBool();
			// A value whose flag is false is not read and keeps its previous contents in this
			// instance.
			if(HasInstigator)
			{
				InstigatorID = Reader.ReadVarUInt16();
			}
			if(IsOwner)
			{
				ShotSequence = Reader.ReadByte();
			}
			if(IsStuck)
			{
				StuckToID = Reader.ReadVarUInt32();
			}
		}
		
		// Write this to a series of bytes.S
		public override void DeltaSerialize(ISerializable Prev, IDataWriter Writer)
		{
			// Only a ProjectileEntityNetState is a valid baseline for the field-by-field delta
			// below.
			if(!(Prev is ProjectileEntityNetState)) { throw new System.InvalidOperationException(); }
			DeltaSerialize((ProjectileEntityNetState)Prev, Writer);
		}
		
		// Write this to a series of bytes.
		public void DeltaSerialize(ProjectileEntityNetState Prev, IDataWriter Writer)
		{
			base.DeltaSerialize(Prev, Writer);
			Writer.WriteInt32Delta(Prev._VelX, _VelX, true);
			Writer.WriteInt32Delta(Prev._VelY, _VelY, true);
			// IsWallStuck and the other flags are plain bools here, not deltas.
			Writer.WriteBool(IsWallStuck);
			Writer.WriteDoubleDelta(Prev.FireTime, FireTime);
			Writer.WriteUInt16Delta(Prev.WeaponID, WeaponID, true);
			Writer.WriteInt32Delta(Prev._SpinTwist, _SpinTwist, true);
			Writer.WriteBool(WasFiredByCharacter);
			Writer.WriteBool(IsFragment);
			Writer.WriteBool(HasInstigator);
			Writer.WriteBool(IsOwner);
			Writer.WriteBool(IsStuck);
			// Each gated value is coded as a delta only when both this snapshot and Prev have the
			// flag set, and is written in full when the flag has just become set.
			if(HasInstigator)
			{
				if(Prev.HasInstigator)
				{
					Writer.WriteUInt16Delta(Prev.InstigatorID, InstigatorID, true);
				}
				else
				{
					Writer.WriteVarUInt16(InstigatorID);
				}
			}
			if(IsOwner)
			{
				if(Prev.IsOwner)
				{
					Writer.WriteByteDelta(Prev.ShotSequence, ShotSequence);
				}
				else
				{
					Writer.WriteByte(ShotSequence);
				}
			}
			if(IsStuck)
			{
				if(Prev.IsStuck)
				{
					Writer.WriteUInt32Delta(Prev.StuckToID, StuckToID, true);
				}
				else
				{
					Writer.WriteVarUInt32(StuckToID);
				}
			}
		}
		
		public override void DeltaDeserialize(ISerializable Prev, DataReader Reader)
		{
			if(!(Prev is ProjectileEntityNetState)) { throw new System.InvalidOperationException(); }
			DeltaDeserialize((ProjectileEntityNetState)Prev, Reader);
		}
		
		// Read this from a series of bytes.
		public void DeltaDeserialize(ProjectileEntityNetState Prev, DataReader Reader)
		{
			// The prop position and angle come first, then the fields in the same order as
			// DeltaSerialize.
			base.DeltaDeserialize(Prev, Reader);
			_VelX = Reader.ReadInt32Delta(Prev._VelX, true);
			_VelY = Reader.ReadInt32Delta(Prev._VelY, true);
			IsWallStuck = Reader.ReadBool();
			FireTime = Reader.ReadDoubleDelta(Prev.FireTime);
			WeaponID = Reader.ReadUInt16Delta(Prev.WeaponID, true);
			_SpinTwist = Reader.ReadInt32Delta(Prev._SpinTwist, true);
			WasFiredByCharacter = Reader.ReadBool();
			IsFragment = Reader.ReadBool();
			HasInstigator = Reader.ReadBool();
			IsOwner = Reader.ReadBool();
			IsStuck = Reader.ReadBool();
			// The choice between delta and full coding depends on Prev's flag, so the reader and
			// the writer must use the same Prev.
			if(HasInstigator)
			{
				if(Prev.HasInstigator)
				{
					InstigatorID = Reader.ReadUInt16Delta(Prev.InstigatorID, true);
				}
				else
				{
					InstigatorID = Reader.ReadVarUInt16();
				}
			}
			if(IsOwner)
			{
				if(Prev.IsOwner)
				{
					ShotSequence = Reader.ReadByteDelta(Prev.ShotSequence);
				}
				else
				{
					ShotSequence = Reader.ReadByte();
				}
			}
			if(IsStuck)
			{
				if(Prev.IsStuck)
				{
					StuckToID = Reader.ReadUInt32Delta(Prev.StuckToID, true);
				}
				else
				{
					StuckToID = Reader.ReadVarUInt32();
				}
			}
		}
	}
	
	
	
	/// <summary>
	/// Position and angle state shared by projectiles, held as encoded ints so that the varint and
	/// delta coding work on integers.
	/// </summary>
	[System.Serializable]
	public class PropEntityNetState : LogicalEntityNetState
	{
		
		protected int _PosX;
		protected int _PosY;
		protected int _Angle;
		
		public float PosX
		{
			get
			{
				return MathUtils.DecodeFloat(_PosX, 0.01f);
			}
			set
			{
				_PosX = MathUtils.EncodeFloat(value, 0.01f);
			}
		}
		public float PosY
		{
			get
			{
				return MathUtils.DecodeFloat(_PosY, 0.01f);
			}
			set
			{
				_PosY = MathUtils.EncodeFloat(value, 0.01f);
			}
		}
		/// <summary>
		/// Angle passes 0 and 360 to MathUtils along with 0.001, unlike the position properties,
		/// which pass only a step.
		/// </summary>
		public float Angle
		{
			get
			{
				return MathUtils.DecodeFloat(_Angle, 0f,
					360f, 0.001f);
			}
			set
			{
				_Angle = MathUtils.EncodeFloat(value, 0f,
					360f, 0.001f);
			}
		}
		
		// Make a clone of this object directly without allocating an object or interface wrapper.
		public PropEntityNetState CloneDirect()
		{
			// Copies only the three encoded ints, which is the whole of this class's own state.
			PropEntityNetState Result = Get();
			Result._PosX = _PosX;
			Result._PosY = _PosY;
			Result._Angle = _Angle;
			return Result;
		}
		
		// Make a clone of this object.
		public override ISerializable Clone()
		{
			return CloneDirect();
		}
		
		/// <summary>
		/// Gets a new PropEntityNetState object.
		/// </summary>
		public static PropEntityNetState Get()
		{
			return ObjectPool<PropEntityNetState>.Get();
		}
		
		/// <summary>
		/// Recycles this PropEntityNetState object.
		/// </summary>
		public override void Dispose()
		{
			ObjectPool<PropEntityNetState>.Return(this);
		}
		
		// Write this to a series of bytes.
		public override void Serialize(IDataWriter Writer)
		{
			base.Serialize(Writer);
			Writer.WriteVarInt32(_PosX);
			Writer.WriteVarInt32(_PosY);
			Writer.WriteVarInt32(_Angle);
		}
		
		// Read this from a series of bytes.
		public override void Deserialize(DataReader Reader)
		{
			base.Deserialize(Reader);
			_PosX = Reader.ReadVarInt32();
			_PosY = Reader.ReadVarInt32();
			_Angle = Reader.ReadVarInt32();
		}
		
		// Write this to a series of bytes.
		public override void DeltaSerialize(ISerializable Prev, IDataWriter Writer)
		{
			// Only a PropEntityNetState or a subclass passes this check, so subclasses can
			// delta-code their prop part against their own Prev.
			if(!(Prev is PropEntityNetState)) { throw new System.InvalidOperationException(); }
			DeltaSerialize((PropEntityNetState)Prev, Writer);
		}
		
		// Write this to a series of bytes.
		public void DeltaSerialize(PropEntityNetState Prev, IDataWriter Writer)
		{
			base.DeltaSerialize(Prev, Writer);
			// Position and angle are coded as signed int deltas of their encoded values.
			Writer.WriteInt32Delta(Prev._PosX, _PosX, true);
			Writer.WriteInt32Delta(Prev._PosY, _PosY, true);
			Writer.WriteInt32Delta(Prev._Angle, _Angle, true);
		}
		
		public override void DeltaDeserialize(ISerializable Prev, DataReader Reader)
		{
			if(!(Prev is PropEntityNetState)) { throw new System.InvalidOperationException(); }
			DeltaDeserialize((PropEntityNetState)Prev, Reader);
		}
		
		// Read this from a series of bytes.
		public void DeltaDeserialize(PropEntityNetState Prev, DataReader Reader)
		{
			base.DeltaDeserialize(Prev, Reader);
			_PosX = Reader.ReadInt32Delta(Prev._PosX, true);
			_PosY = Reader.ReadInt32Delta(Prev._PosY, true);
			_Angle = Reader.ReadInt32Delta(Prev._Angle, true);
		}
	}
	
	
	
	/// <summary>
	/// Sentry robot state on top of an actor state: shot count, health, visual choice and a
	/// destroyed flag.
	/// </summary>
	[System.Serializable]
	public class SentryRobotNetState : ActorEntityNetState
	{
		public byte ShotSequence;
		public byte Health;
		public byte VisualID;
		public bool Destroyed;
		
		// Make a clone of this object directly without allocating an object or interface wrapper.
		public SentryRobotNetState CloneDirect()
		{
			// Copies the position, angle, OwnerID and IsOwner fields it inherits as well as its
			// own four fields.
			SentryRobotNetState Result = Get();
			Result._PosX = _PosX;
			Result._PosY = _PosY;
			Result._Angle = _Angle;
			Result.OwnerID = OwnerID;
			Result.IsOwner = IsOwner;
			Result.ShotSequence = ShotSequence;
			Result.Health = Health;
			Result.VisualID = VisualID;
			Result.Destroyed = Destroyed;
			return Result;
		}
		
		// Make a clone of this object.
		public override ISerializable Clone()
		{
			return CloneDirect();
		}
		
		/// <summary>
		/// Gets a new SentryRobotNetState object.
		/// </summary>
		public static SentryRobotNetState Get()
		{
			return ObjectPool<SentryRobotNetState>.Get();
		}
		
		/// <summary>
		/// Recycles this SentryRobotNetState object.
		/// </summary>
		public override void Dispose()
		{
			ObjectPool<SentryRobotNetState>.Return(this);
		}
		
		// Write this to a series of bytes.
		public override void Serialize(IDataWriter Writer)
		{
			base.Serialize(Writer);
			// The four fields are written after the actor fields, each as one byte or a bool, so
			// Health and VisualID range from 0 to 255.
			Writer.WriteByte(ShotSequence);
			Writer.WriteByte(Health);
			Writer.WriteByte(VisualID);
			Writer.WriteBool(Destroyed);
		}
		
		// Read this from a series of bytes.
		public override void Deserialize(DataReader Reader)
		{
			base.Deserialize(Reader);
			ShotSequence = Reader.ReadByte();
			Health = Reader.ReadByte();
			VisualID = Reader.ReadByte();
			Destroyed = Reader.ReadBool();
		}
		
		// Write this to a series of bytes.
		public override void DeltaSerialize(ISerializable Prev, IDataWriter Writer)
		{
			// Only a SentryRobotNetState is a valid baseline for the delta below.
			if(!(Prev is SentryRobotNetState)) { throw new System.InvalidOperationException(); }
			DeltaSerialize((SentryRobotNetState)Prev, Writer);
		}
		
		// Write this to a series of bytes.
		public void DeltaSerialize(SentryRobotNetState Prev, IDataWriter Writer)
		{
			base.DeltaSerialize(Prev, Writer);
			Writer.WriteByteDelta(Prev.ShotSequence, ShotSequence);
			Writer.WriteByteDelta(Prev.Health, Health);
			Writer.WriteByteDelta(Prev.VisualID, VisualID);
			// Destroyed is sent as a plain bool rather than a delta.
			Writer.WriteBool(Destroyed);
		}
		
		public override void DeltaDeserialize(ISerializable Prev, DataReader Reader)
		{
			if(!(Prev is SentryRobotNetState)) { throw new System.InvalidOperationException(); }
			DeltaDeserialize((SentryRobotNetState)Prev, Reader);
		}
		
		// Read this from a series of bytes.
		public void DeltaDeserialize(SentryRobotNetState Prev, DataReader Reader)
		{
			// Reads in the same order as DeltaSerialize, with the actor fields first and the byte
			// deltas taken against Prev.
			base.DeltaDeserialize(Prev, Reader);
			ShotSequence = Reader.ReadByteDelta(Prev.ShotSequence);
			Health = Reader.ReadByteDelta(Prev.Health);
			VisualID = Reader.ReadByteDelta(Prev.VisualID);
			Destroyed = Reader.ReadBool();
		}
	}
}
