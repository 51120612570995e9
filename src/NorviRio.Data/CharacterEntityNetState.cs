/*
 * Holds the networked snapshot of one character: its look, health and shield, weapons, status and
 * power-up flags, velocity, and an owner-only block of timers, ammo, fuel and correction values.
 * Serialize and Deserialize carry a full snapshot, while DeltaSerialize and DeltaDeserialize
 * encode most numbers against an earlier snapshot of the same type and write every flag in full.
 * Each path first runs the PlayableEntityNetState version, so the base fields come first on the
 * wire. The owner-only block is present only when the inherited IsOwner flag is set. Instances
 * come from a per-type ObjectPool through Get and go back through Dispose.
 */
using Neon.Core.Utils;
using Neon.Core.IO;
using System;

namespace NorviRio.Data
{
    /// <summary>
    /// Every wire method here extends the layout that PlayableEntityNetState and its own bases
    /// write, so a change to a base layout shifts everything below it.
    /// </summary>
    [System.Serializable]
    public class CharacterEntityNetState : PlayableEntityNetState
    {
        /// <summary>
        /// VisualID and the two weapon IDs are ushorts. A full snapshot sends them as
        /// variable-length values, and a delta snapshot sends them as deltas against prev.
        /// </summary>
        public ushort VisualID;
        
        /// <summary>
        /// Health and Shield are single bytes, so both in memory and on the wire they are limited
        /// to 0–255.
        /// </summary>
        public byte Health;
        public bool IsGibbed;
        public byte Shield;
        public ushort PrimaryWeaponID;
        public ushort SecondaryWeaponID;
        public bool SelectedWeapon;
        public bool IsWeaponFiring;
        public bool IsWeaponOverheated;
        public byte ShotSequence;
        public bool OnFire;
        public bool IsStunned;
        public bool IsCarryingBomb;
        public bool IsSuperspeed;
        public bool MoveLeft;
        public bool MoveRight;
        public bool Jetpacking;
        public bool WasGrounded;
        public bool IsDodging;

        /// <summary>
        /// The power-up flags, like every bool in this class, are written in full in both full and
        /// delta snapshots and are never compared with prev.
        /// </summary>
        public bool IsGhosted;
        public bool IsInvisible;
        public bool IsDoubleDamage;
        public bool IsTriggerHappy;
        public bool IsSuperHealth;
        public bool IsSuperShield;

        public bool IsJetpackDeath;

        /// <summary>
        /// These protected ints hold the encoded values behind the VelX and VelY properties. The
        /// wire methods and CloneDirect move these ints and not the floats, so a value is encoded
        /// only when it is set through a property.
        /// </summary>
        protected int _VelX;
        protected int _VelY;
        /// <summary>
        /// From RespawnTime down to _CorrectionVelY, plus WasSliding and WasTouchingJumper, the
        /// fields are sent only when IsOwner is set. When IsOwner is clear, the reader leaves them
        /// at whatever the instance already held.
        /// </summary>
        public double RespawnTime;
        public double StunRemoveTime;
        public double SuperspeedEndTime;
        public ushort PrimaryAmmo;
        public ushort SecondaryAmmo;
        /// <summary>
        /// Fuel is encoded with a step of 0.001, and the four correction values below use 0.00001.
        /// Each step appears in both the getter and the setter of its property.
        /// </summary>
        protected int _Fuel;
        protected int _CorrectionPosX;
        protected int _CorrectionPosY;
        protected int _CorrectionVelX;
        protected int _CorrectionVelY;

        public bool WasSliding;
        public bool WasTouchingJumper;

        /// <summary>
        /// The getter and setter must pass the same step, here 0.01. Changing it on one side, or on
        /// only one end of the connection, would rescale every value that is read back.
        /// </summary>
        public float VelX {
            get { return MathUtils.DecodeFloat(_VelX, 0.01f); }
            set { _VelX = MathUtils.EncodeFloat(value, 0.01f); }
        }

        public float VelY {
            get { return MathUtils.DecodeFloat(_VelY, 0.01f); }
            set { _VelY = MathUtils.EncodeFloat(value, 0.01f); }
        }

        public float Fuel {
            get { return MathUtils.DecodeFloat(_Fuel, 0.001f); }
            set { _Fuel = MathUtils.EncodeFloat(value, 0.001f); }
        }

        public float CorrectionPosX {
            get { return MathUtils.DecodeFloat(_CorrectionPosX, 0.00001f); }
            set { _CorrectionPosX = MathUtils.EncodeFloat(value, 0.00001f); }
        }

        public float CorrectionPosY {
            get { return MathUtils.DecodeFloat(_CorrectionPosY, 0.00001f); }
            set { _CorrectionPosY = MathUtils.EncodeFloat(value, 0.00001f); }
        }

        public float CorrectionVelX {
            get { return MathUtils.DecodeFloat(_CorrectionVelX, 0.00001f); }
            set { _CorrectionVelX = MathUtils.EncodeFloat(value, 0.00001f); }
        }

        public float CorrectionVelY {
            get { return MathUtils.DecodeFloat(_CorrectionVelY, 0.00001f); }
            set { _CorrectionVelY = MathUtils.EncodeFloat(value, 0.00001f); }
        }
    
        /// <summary>
        /// Copies every field by hand into a pooled instance, including the position, angle, owner
        /// and input-sequence fields of the base classes. A field added to this class is not cloned
        /// unless it is also added here. This hides the base CloneDirect with new, so a caller
        /// holding a base reference reaches this method only through the virtual Clone.
        /// </summary>
        public new CharacterEntityNetState CloneDirect()
        {
            // The copy comes from the CharacterEntityNetState pool, so its holder must return it
            // through Dispose like any other instance.
            CharacterEntityNetState n = CharacterEntityNetState.Get();

            n._PosX = this._PosX;
            n._PosY = this._PosY;
            n._Angle = this._Angle;
            n.OwnerID = this.OwnerID;
            n.IsOwner = this.IsOwner;
            n.LastProcessedInputSequence = this.LastProcessedInputSequence;
            n.VisualID = this.VisualID;
            n.Health = this.Health;
            n.IsGibbed = this.IsGibbed;
            n.Shield = this.Shield;
            n.PrimaryWeaponID = this.PrimaryWeaponID;
            n.SecondaryWeaponID = this.SecondaryWeaponID;
            n.SelectedWeapon = this.SelectedWeapon;
            n.IsWeaponFiring = this.IsWeaponFiring;
            n.IsWeaponOverheated = this.IsWeaponOverheated;
            n.ShotSequence = this.ShotSequence;
            n.OnFire = this.OnFire;
            n.IsStunned = this.IsStunned;
            n.IsCarryingBomb = this.IsCarryingBomb;
            n.IsSuperspeed = this.IsSuperspeed;
            n.MoveLeft = this.MoveLeft;
            n.MoveRight = this.MoveRight;
            n.Jetpacking = this.Jetpacking;
            n.WasGrounded = this.WasGrounded;
            n.IsDodging = this.IsDodging;
            n.IsGhosted = this.IsGhosted;
            n.IsInvisible = this.IsInvisible;
            n.IsDoubleDamage = this.IsDoubleDamage;
            n.IsTriggerHappy = this.IsTriggerHappy;
            n.IsSuperHealth = this.IsSuperHealth;
            n.IsSuperShield = this.IsSuperShield;
            n.IsJetpackDeath = this.IsJetpackDeath;
            n._VelX = this._VelX;
            n._VelY = this._VelY;
            n.RespawnTime = this.RespawnTime;
            n.StunRemoveTime = this.StunRemoveTime;
            n.SuperspeedEndTime = this.SuperspeedEndTime;
            n.PrimaryAmmo = this.PrimaryAmmo;
            n.SecondaryAmmo = this.SecondaryAmmo;
            n._Fuel = this._Fuel;
            n._CorrectionPosX = this._CorrectionPosX;
            n._CorrectionPosY = this._CorrectionPosY;
            n._CorrectionVelX = this._CorrectionVelX;
            n._CorrectionVelY = this._CorrectionVelY;
            n.WasSliding = this.WasSliding;
            n.WasTouchingJumper = this.WasTouchingJumper;
            return n;
        }

        /// <summary>
        /// Routes the virtual Clone to the typed CloneDirect. Cloning through an ISerializable or
        /// base-class reference therefore still produces a CharacterEntityNetState with all its
        /// fields.
        /// </summary>
        public override ISerializable Clone()
        {
            return CloneDirect();
        }

        /// <summary>
        /// Hides the base Get. Each class draws from its own ObjectPool&lt;T&gt;, so an instance
        /// taken here goes back to the same pool through this class's Dispose.
        /// </summary>
        public static new CharacterEntityNetState Get()
        {
            return ObjectPool<CharacterEntityNetState>.Get();
        }
        
        /// <summary>
        /// Returns this instance to the CharacterEntityNetState pool. The caller must stop using it
        /// afterwards, because a later Get can hand it out again.
        /// </summary>
        public override void Dispose()
        {
            ObjectPool<CharacterEntityNetState>.Return(this);
        }

        /// <summary>
        /// Writes the base fields, then the state every receiver gets, then the owner-only block.
        /// Deserialize reads the same fields in the same order, so any change must be made in both
        /// methods and in the two delta methods.
        /// </summary>
        public override void Serialize(IDataWriter writer)
        {
            base.Serialize(writer);

            writer.WriteVarUInt16(VisualID);

            writer.WriteByte(Health);
            writer.WriteBool(IsGibbed);
            writer.WriteByte(Shield);

            writer.WriteVarUInt16(PrimaryWeaponID);
            writer.WriteVarUInt16(SecondaryWeaponID);
            writer.WriteBool(SelectedWeapon);
            writer.WriteBool(IsWeaponFiring);
            writer.WriteBool(IsWeaponOverheated);
            writer.WriteByte(ShotSequence);
            writer.WriteBool(OnFire);
            writer.WriteBool(IsStunned);
            writer.WriteBool(IsCarryingBomb);
            writer.WriteBool(IsSuperspeed);
            writer.WriteBool(MoveLeft);
            writer.WriteBool(MoveRight);
            writer.WriteBool(Jetpacking);
            writer.WriteBool(WasGrounded);
            writer.WriteBool(IsDodging);

            writer.WriteBool(IsGhosted);
            writer.WriteBool(IsInvisible);
            writer.WriteBool(IsDoubleDamage);
            writer.WriteBool(IsTriggerHappy);
            writer.WriteBool(IsSuperHealth);
            writer.WriteBool(IsSuperShield);

            writer.WriteBool(IsJetpackDeath);

            // Velocity goes out as the raw encoded ints, so no float conversion happens on either
            // end.
            writer.WriteVarInt32(_VelX);
            writer.WriteVarInt32(_VelY);
            // IsOwner is inherited. The reader must hold the same IsOwner value when it reaches
            // this point, or it reads a different number of fields and everything after them is
            // misaligned.
            if (IsOwner) {
                writer.WriteDouble(RespawnTime);
                writer.WriteDouble(StunRemoveTime);
                writer.WriteDouble(SuperspeedEndTime);
                writer.WriteVarUInt16(PrimaryAmmo);
                writer.WriteVarUInt16(SecondaryAmmo);
                writer.WriteVarInt32(_Fuel);
                writer.WriteVarInt32(_CorrectionPosX);
                writer.WriteVarInt32(_CorrectionPosY);
                writer.WriteVarInt32(_CorrectionVelX);
                writer.WriteVarInt32(_CorrectionVelY);
                writer.WriteBool(WasSliding);
                writer.WriteBool(WasTouchingJumper);
            }
        }

        /// <summary>
        /// Mirrors Serialize field for field, starting with the base read.
        /// </summary>
        public override void Deserialize(DataReader reader)
        {
            base.Deserialize(reader);

            VisualID = reader.ReadVarUInt16();

            Health = reader.ReadByte();
            IsGibbed = reader.ReadBool();
            Shield = reader.ReadByte();

            PrimaryWeaponID = reader.ReadVarUInt16();
            SecondaryWeaponID = reader.ReadVarUInt16();
            SelectedWeapon = reader.ReadBool();
            IsWeaponFiring = reader.ReadBool();
            IsWeaponOverheated = reader.ReadBool();
            ShotSequence = reader.ReadByte();
            OnFire = reader.ReadBool();
            IsStunned = reader.ReadBool();
            IsCarryingBomb = reader.ReadBool();
            IsSuperspeed = reader.ReadBool();
            MoveLeft = reader.ReadBool();
            MoveRight = reader.ReadBool();
            Jetpacking = reader.ReadBool();
            WasGrounded = reader.ReadBool();
            IsDodging = reader.ReadBool();

            IsGhosted = reader.ReadBool();
            IsInvisible = reader.ReadBool();
            IsDoubleDamage = reader.ReadBool();
            IsTriggerHappy = reader.ReadBool();
            IsSuperHealth = reader.ReadBool();
            IsSuperShield = reader.ReadBool();

            IsJetpackDeath = reader.ReadBool();
            _VelX = reader.ReadVarInt32();
            _VelY = reader.ReadVarInt32();
            // When IsOwner is clear here, nothing more is read, and the owner-only fields keep
            // their previous values instead of being zeroed.
            if (IsOwner) {
                RespawnTime = reader.ReadDouble();
                StunRemoveTime = reader.ReadDouble();
                SuperspeedEndTime = reader.ReadDouble();
                PrimaryAmmo = reader.ReadVarUInt16();
                SecondaryAmmo = reader.ReadVarUInt16();
                _Fuel = reader.ReadVarInt32();
                _CorrectionPosX = reader.ReadVarInt32();
                _CorrectionPosY = reader.ReadVarInt32();
                _CorrectionVelX = reader.ReadVarInt32();
                _CorrectionVelY = reader.ReadVarInt32();
                WasSliding = reader.ReadBool();
                WasTouchingJumper = reader.ReadBool();
            }
        }

        /// <summary>
        /// A null prev also throws InvalidOperationException, because the is test is false for
        /// null. Otherwise the call is passed on to the typed overload.
        /// </summary>
        public override void DeltaSerialize(ISerializable prev, IDataWriter writer)
        {
            if (!(prev is CharacterEntityNetState)) throw new InvalidOperationException();
            DeltaSerialize((CharacterEntityNetState)prev, writer);
        }

        /// <summary>
        /// Writes the same sequence as Serialize, but encodes numbers against prev. The receiver
        /// must pass the same snapshot to DeltaDeserialize, or every delta decodes to a wrong
        /// value.
        /// </summary>
        public void DeltaSerialize(CharacterEntityNetState prev, IDataWriter writer)
        {
            // The cast selects PlayableEntityNetState's typed overload, so the base fields are
            // delta-encoded before this class's fields.
            base.DeltaSerialize((PlayableEntityNetState)prev, writer);
            
            writer.WriteUInt16Delta(prev.VisualID, VisualID, true);
            
            writer.WriteByteDelta(prev.Health, Health);
            writer.WriteBool(IsGibbed);
            writer.WriteByteDelta(prev.Shield, Shield);
            
            writer.WriteUInt16Delta(prev.PrimaryWeaponID, PrimaryWeaponID, true);
            writer.WriteUInt16Delta(prev.SecondaryWeaponID, SecondaryWeaponID, true);
            writer.WriteBool(SelectedWeapon);
            writer.WriteBool(IsWeaponFiring);
            writer.WriteBool(IsWeaponOverheated);
            writer.WriteByteDelta(prev.ShotSequence, ShotSequence);
            writer.WriteBool(OnFire);
            writer.WriteBool(IsStunned);
            writer.WriteBool(IsCarryingBomb);
            writer.WriteBool(IsSuperspeed);
            writer.WriteBool(MoveLeft);
            writer.WriteBool(MoveRight);
            writer.WriteBool(Jetpacking);
            writer.WriteBool(WasGrounded);
            writer.WriteBool(IsDodging);

            writer.WriteBool(IsGhosted);
            writer.WriteBool(IsInvisible);
            writer.WriteBool(IsDoubleDamage);
            writer.WriteBool(IsTriggerHappy);
            writer.WriteBool(IsSuperHealth);
            writer.WriteBool(IsSuperShield);

            writer.WriteBool(IsJetpackDeath);

            writer.WriteInt32Delta(prev._VelX, _VelX, true);
            writer.WriteInt32Delta(prev._VelY, _VelY, true);
            // The owner-only block is sent only for an owner snapshot. If prev was also an owner
            // snapshot, its owner fields were on the wire and can serve as the base for deltas. If
            // not, the receiver never got them, so they are written in full.
            if (IsOwner) {
                if (prev.IsOwner) {
                    writer.WriteDoubleDelta(prev.RespawnTime, RespawnTime);
                    writer.WriteDoubleDelta(prev.StunRemoveTime, StunRemoveTime);
                    writer.WriteDoubleDelta(prev.SuperspeedEndTime, SuperspeedEndTime);
                    writer.WriteUInt16Delta(prev.PrimaryAmmo, PrimaryAmmo, true);
                    writer.WriteUInt16Delta(prev.SecondaryAmmo, SecondaryAmmo, true);
                    writer.WriteInt32Delta(prev._Fuel, _Fuel, true);
                    writer.WriteInt32Delta(prev._CorrectionPosX, _CorrectionPosX, true);
                    writer.WriteInt32Delta(prev._CorrectionPosY, _CorrectionPosY, true);
                    writer.WriteInt32Delta(prev._CorrectionVelX, _CorrectionVelX, true);
                    writer.WriteInt32Delta(prev._CorrectionVelY, _CorrectionVelY, true);
                    writer.WriteBool(WasSliding);
                    writer.WriteBool(WasTouchingJumper);
                } else {
                    writer.WriteDouble(RespawnTime);
                    writer.WriteDouble(StunRemoveTime);
                    writer.WriteDouble(SuperspeedEndTime);
                    writer.WriteVarUInt16(PrimaryAmmo);
                    writer.WriteVarUInt16(SecondaryAmmo);
                    writer.WriteVarInt32(_Fuel);
                    writer.WriteVarInt32(_CorrectionPosX);
                    writer.WriteVarInt32(_CorrectionPosY);
                    writer.WriteVarInt32(_CorrectionVelX);
                    writer.WriteVarInt32(_CorrectionVelY);
                    writer.WriteBool(WasSliding);
                    writer.WriteBool(WasTouchingJumper);
                }
            }
        }

        /// <summary>
        /// Applies the same null and type guard as DeltaSerialize before the typed read.
        /// </summary>
        public override void DeltaDeserialize(ISerializable prev, DataReader reader)
        {
            if (!(prev is CharacterEntityNetState)) throw new InvalidOperationException();
            DeltaDeserialize((CharacterEntityNetState)prev, reader);
        }

        /// <summary>
        /// Reads in exactly the order DeltaSerialize writes. Each delta read rebuilds its value
        /// from the matching field of prev, so prev must be the snapshot the writer used.
        /// </summary>
        public void DeltaDeserialize(CharacterEntityNetState prev, DataReader reader)
        {
            base.DeltaDeserialize((PlayableEntityNetState)prev, reader);
            
            VisualID = reader.ReadUInt16Delta(prev.VisualID, true);
            
            Health = reader.ReadByteDelta(prev.Health);
            IsGibbed = reader.ReadBool();
            Shield = reader.ReadByteDelta(prev.Shield);
            
            PrimaryWeaponID = reader.ReadUInt16Delta(prev.PrimaryWeaponID, true);
            SecondaryWeaponID = reader.ReadUInt16Delta(prev.SecondaryWeaponID, true);
            SelectedWeapon = reader.ReadBool();
            IsWeaponFiring = reader.ReadBool();
            IsWeaponOverheated = reader.ReadBool();
            ShotSequence = reader.ReadByteDelta(prev.ShotSequence);
            OnFire = reader.ReadBool();
            IsStunned = reader.ReadBool();
            IsCarryingBomb = reader.ReadBool();
            IsSuperspeed = reader.ReadBool();
            MoveLeft = reader.ReadBool();
            MoveRight = reader.ReadBool();
            Jetpacking = reader.ReadBool();
            WasGrounded = reader.ReadBool();
            IsDodging = reader.ReadBool();

            IsGhosted = reader.ReadBool();
            IsInvisible = reader.ReadBool();
            IsDoubleDamage = reader.ReadBool();
            IsTriggerHappy = reader.ReadBool();
            IsSuperHealth = reader.ReadBool();
            IsSuperShield = reader.ReadBool();

            IsJetpackDeath = reader.ReadBool();
            _VelX = reader.ReadInt32Delta(prev._VelX, true);
            _VelY = reader.ReadInt32Delta(prev._VelY, true);
            // Branches on IsOwner as it stands after the base read and on prev.IsOwner. Both must
            // match what the writer saw, or the stream is misaligned.
            if (IsOwner) {
                if (prev.IsOwner) {
                    RespawnTime = reader.ReadDoubleDelta(prev.RespawnTime);
                    StunRemoveTime = reader.ReadDoubleDelta(prev.StunRemoveTime);
                    SuperspeedEndTime = reader.ReadDoubleDelta(prev.SuperspeedEndTime);
                    PrimaryAmmo = reader.ReadUInt16Delta(prev.PrimaryAmmo, true);
                    SecondaryAmmo = reader.ReadUInt16Delta(prev.SecondaryAmmo, true);
                    _Fuel = reader.ReadInt32Delta(prev._Fuel, true);
                    _CorrectionPosX = reader.ReadInt32Delta(prev._CorrectionPosX, true);
                    _CorrectionPosY = reader.ReadInt32Delta(prev._CorrectionPosY, true);
                    _CorrectionVelX = reader.ReadInt32Delta(prev._CorrectionVelX, true);
                    _CorrectionVelY = reader.ReadInt32Delta(prev._CorrectionVelY, true);
                    WasSliding = reader.ReadBool();
                    WasTouchingJumper = reader.ReadBool();
                } else {
                    RespawnTime = reader.ReadDouble();
                    StunRemoveTime = reader.ReadDouble();
                    SuperspeedEndTime = reader.ReadDouble();
                    PrimaryAmmo = reader.ReadVarUInt16();
                    SecondaryAmmo = reader.ReadVarUInt16();
                    _Fuel = reader.ReadVarInt32();
                    _CorrectionPosX = reader.ReadVarInt32();
                    _CorrectionPosY = reader.ReadVarInt32();
                    _CorrectionVelX = reader.ReadVarInt32();
                    _CorrectionVelY = reader.ReadVarInt32();
                    WasSliding = reader.ReadBool();
                    WasTouchingJumper = reader.ReadBool();
                }
            }
        }
    }
}
