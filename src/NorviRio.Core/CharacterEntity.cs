/*
 * Simulates a player's character: its movement physics, health, shields, jet fuel, status effects,
 * perks and weapons, and syncs them over the network. Each input frame goes through
 * ProcessInputFrame, which runs UpdateContext on the main SimContext (input, jump anchors,
 * gravity, controller move, sliding, friction), then fires weapons and, on the server, activates
 * perks. The base class captures results with GetFrame and restores them with SetFrame; when
 * CompareDesync flags a mismatch, OnDesync starts blending the shown position from a second
 * SimContext toward the corrected one. Damage, healing and power-ups arrive as ReceiveMessage
 * calls, while OnServerUpdate handles expiry, regeneration, ignition and respawn, and
 * GetEntityState and SetEntityState carry authoritative values to clients. OnStart creates both
 * contexts and both weapon contexts, so it must run before any input, frame or damage call.
 */
using System.Collections.Generic;

using Neon.Core;
using Neon.Core.IO;
using Neon.Core.Server;
using Neon.Core.GameEngine;
using NorviRio.Core.Utils;
using NorviRio.Data;

using Source.Core.WebServices.Data;
using Vector2D = Neon.Core.Utils.Vector2D;
using AABB2D = NorviRio.Core.AABB2D;
using Neon.Core.Entities;
using Source.Core.WebServices;

namespace NorviRio.Core
{
    /// <summary>
    /// The base class is parameterised with this type, its net state, the per-input InputFrameMeta
    /// and the CharacterEntityFrame snapshot, which the frame overrides below produce and consume;
    /// the interfaces are served by the ReceiveMessage handlers and by the collision, damage and
    /// perk members.
    /// </summary>
    public class CharacterEntity : PlayableEntity<
        CharacterEntity,
        CharacterEntityNetState,
        CharacterEntity.InputFrameMeta, 
        CharacterEntity.CharacterEntityFrame>, IDamageable, IShieldable, ICollider, IFlyingEntity, IWeaponHolder, IRespawnable,
        IPerkCharger, ITargetable, ICircleTestable, IAimingEntity, IMessageHandler<FillHealthMessage>,
        IMessageHandler<FillShieldsMessage>, IMessageHandler<FillPerkChargeMessage>, IMessageHandler<DoubleDamageMessage>,
        IMessageHandler<InvisibilityMessage>, IMessageHandler<GrabBombMessage>, IMessageHandler<DamageMessage>
    {
        /// <summary>
        /// Multiplies the sideways speed gained when sliding along a ceiling in ApplySliding; at
        /// 1.0 it leaves SlopeSlideFactorCeiling unchanged.
        /// </summary>
        public const float CEILING_SLIDE_BOOST = 1.0f;
        /// <summary>
        /// When a jump starts with sideways input, this share of the jump speed moves from vertical
        /// to horizontal: with a jump speed of 10 units/s, Y becomes 7.5 and X gains 2.5 (see
        /// ApplyInput).
        /// </summary>
        public const float JUMP_HORZ_BOOST = 0.25f;
        public const float JUMP_VERT_REDUCTION = 0.25f;

        /// <summary>
        /// Snapshot of the predicted movement state for one input frame; GetFrame builds it from
        /// the main context, StoreFrame and ReadFrame map it to and from net state,
        /// InterpolateFrame blends two of them, and CompareDesync decides whether a correction is
        /// needed.
        /// </summary>
        public struct CharacterEntityFrame
        {
            public Vector2D Position;
            public Vector2D Velocity;
            /// <summary>
            /// Filled from health in GetFrame and ReadFrame; InterpolateFrame snaps instead of
            /// blending when either side is dead.
            /// </summary>
            public bool Dead;
            public float JetFuel;

            public bool WasGrounded;
            public bool WasSliding;
            public bool WasTouchingJumper;

            public bool IsCarryingBomb;
            public bool IsStunned;
            public bool IsSuperspeed;
            public bool IsGhosted;

            public float LookAngle;

            public bool IsJetpackDeath;
        }

        /// <summary>
        /// Extra data kept with each stored input frame; StorePush accumulates forces into AddForce
        /// and UpdateContext adds them to velocity only when that frame is replayed.
        /// </summary>
        public struct InputFrameMeta
        {
            public Vector2D AddForce;
        }

        /// <summary>
        /// One independent run of the movement physics with its own character controller;
        /// _mainContext holds this entity's real movement, while _secondaryContext only replays the
        /// pre-correction state while a desync blend is running.
        /// </summary>
        private class SimContext
        {
            public CharacterController2D Character;
            public Vector2D Velocity;
            /// <summary>
            /// Updated only while grounded, so in the air it keeps the last ground's normal;
            /// ApplySliding reads it to measure slope.
            /// </summary>
            public Vector2D GroundNormal;
            public bool WasGrounded;
            public bool WasSliding;
            public bool WasTouchingJumper;

            public bool IsCarryingBomb;
            public bool IsStunned;
            public bool IsSuperspeed;

            /// <summary>
            /// Moves the controller to pos and starts at rest and airborne; the status flags keep
            /// their false defaults.
            /// </summary>
            public SimContext(CharacterController2D controller, Vector2D pos)
            {
                Character = controller;
                Character.Position = pos;
                Velocity = Vector2D.Zero;
                WasGrounded = false;
                WasSliding = false;
                WasTouchingJumper = false;
            }
        }

        /// <summary>
        /// Largest cut per second applied to sideways speed above the allowed maximum in
        /// ApplyInput, so overspeed from pushes decays over several frames instead of being clipped
        /// at once.
        /// </summary>
        public const float VELOCITY_HORZ_DAMP = 10.0f;
        /// <summary>
        /// Weights are summed in GetTotalWeight and subtracted from speeds and jump force by
        /// ModifySpeed; the negative superspeed weight raises those limits instead.
        /// </summary>
        public const float STUN_WEIGHT = 150f;
        public const float BOMB_WEIGHT = 100f;
        public const float SUPERSPEED_WEIGHT = -150f;
        /// <summary>
        /// A lethal hit that leaves health at or below this value gibs the body when the damage
        /// allows it; 20 health taking 80 ends at -60 and gibs.
        /// </summary>
        public const int GIB_THRESHOLD = -50;
        /// <summary>
        /// Both windows are measured from _scheduleRespawnTime, which holds the spawn moment while
        /// alive: ghosted for 1.5 s, then still immune until 2.5 s after spawning (see
        /// CanTakeDamage).
        /// </summary>
        public const float SPAWN_GHOST_TIME = 1.5f;
        public const float SPAWN_INVINCIBLE_TIME = 1.0f;
        /// <summary>
        /// A dodge needs at least this fraction of FuelMax in the tank and consumes exactly that
        /// much.
        /// </summary>
        public const float DODGE_FUEL_PERCENT = 0.6f;
        public const int JETPACK_DEATH_WEAPON_ID = 1001;
        /// <summary>
        /// Set on both weapon contexts while the TriggerHappy perk is active and reported through
        /// WeaponRegenMultiplier.
        /// </summary>
        public const float TRIGGER_HAPPY_RECHARGE_MULTIPLIER = 0.6f;
        public const float SELF_HEAL_REGEN_DELAY = 2f;
        public const float SELF_HEAL_REGEN_MULTIPLIER = 2f;
        /// <summary>
        /// Factor on ShieldMax while the super shield perk is active; with ShieldMax 100, MaxShield
        /// becomes 200.
        /// </summary>
        public const float SUPER_SHIELD_ABSORBANCY = 2f;
        /// <summary>
        /// Seconds a character keeps burning after the last Ignite call.
        /// </summary>
        public const float IGNITION_TIME = 2f;
        public const int AIRSTRIKE_ROCKET_WEAPON_ID = 1004;
        public const int AIRSTRIKE_NAPALM_WEAPON_ID = 1019;
        public const float PICKUP_DROP_EXPLOSION_FORCE_X = 2f;
        public const float PICKUP_DROP_EXPLOSION_FORCE_Y = 10f;
        /// <summary>
        /// Height band, in world units, below the arena's top bound in which upward velocity is
        /// damped by 10% per input frame.
        /// </summary>
        public const float MAP_CEILING_Y = 4f;
        /// <summary>
        /// Speed given to the bomb when it is thrown by firing the secondary weapon while carrying
        /// it.
        /// </summary>
        public const float BOMB_THROW_FORCE = 15f;

        /// <summary>
        /// Respawn picks one of these so a character spawned on the left half of the arena faces
        /// right and one on the right half faces left.
        /// </summary>
        public const float FACING_RIGHT_ANGLE = 0f;
        public const float FACING_LEFT_ANGLE = 180f;

        /// <summary>
        /// Fraction of the character's velocity passed on to the projectile spawned for a jetpack
        /// death.
        /// </summary>
        private const float JETPACK_DEATH_VELOCITY_INHERITANCE = 0.5f;
        /// <summary>
        /// After this many consecutive deaths, Respawn adds PITY_SHIELD_AMOUNT of shield through
        /// the normal FillShieldsMessage cap.
        /// </summary>
        private const int PITY_SHIELD_DEATH_THRESHOLD = 3;
        private const int PITY_SHIELD_AMOUNT = 50;

        /// <summary>
        /// Per-template tuning values; CloneEntity copies them so instances made from a template
        /// keep its friction, sliding, correction, flame and shooting settings.
        /// </summary>
        public float GroundFriction;
        public float AirFriction;
        public float SlopeSlideThreshold;
        public float SlopeSlideFactorGround;
        public float SlopeSlideFactorCeiling;
        public float MaxStepDown;
        public float CorrectionTime;
        public float MaxInterpolationDistance;
        public int FlameDamageAmount;
        public float FlameDamageInterval;
        public float ShootVerticalOffset;
        public float ThrowVerticalOffset;

        /// <summary>
        /// Cleared in PreUpdate and set at the end of ProcessInputFrame; AddForce uses it to choose
        /// between changing velocity now and queueing the force for the next input frame.
        /// </summary>
        private bool _updatedThisFrame;

        /// <summary>
        /// Reused buffer for QueryJumpers; cleared before every query so results never carry over
        /// between steps.
        /// </summary>
        private List<JumpAnchor> _tempJumpAnchors = new List<JumpAnchor>();

        private SimContext _mainContext;
        private SimContext _secondaryContext;
        /// <summary>
        /// True while the blend started by OnDesync is running; _correctionT climbs from 0 to 1
        /// over CorrectionTime seconds.
        /// </summary>
        private bool _isSimulatingCorrection;
        private float _correctionT;

        /// <summary>
        /// Shared by both weapon contexts and reseeded from the shot sequence number in
        /// GetNextShotID, OnStart and SetEntityState, so the random draws after a shot follow from
        /// its ID.
        /// </summary>
        private IRandom _rng = new XORShiftRNG(100);
        private double _timeDied;
        /// <summary>
        /// Last processed input; on non-owners it instead holds the view inputs copied from net
        /// state, and it feeds GetEntityState, the jetpack death check and InputState.
        /// </summary>
        private PlayerInputState _prevInput;
        private float _currentAimAngle;

        private WeaponContext _primaryWeaponContext;
        private WeaponContext _secondaryWeaponContext;
        /// <summary>
        /// false selects the primary weapon context, true the secondary, as read by
        /// EquippedWeaponContext.
        /// </summary>
        private bool _selectedWeapon;

        private ProjectileEntity _projectileTemplate;
        private Dictionary<PerkType, SentryRobotBase> _robotTemplateMap;

        /// <summary>
        /// Kept as float so fractional regeneration accumulates; Health truncates it and
        /// GetEntityState rounds it up.
        /// </summary>
        private float _health;

        private bool _isGib;

        private int _shield;

        private float _jetFuel;
        /// <summary>
        /// Fuel does not regenerate before this time; every ConsumeFuel call pushes it forward.
        /// </summary>
        private double _fuelRegenTime;

        /// <summary>
        /// Health regeneration starts at this time; each hit that reaches health resets it.
        /// </summary>
        private double _healthRegenTime;

        /// <summary>
        /// While dead, the time at which Respawn will be called; after respawning it holds the
        /// spawn time, so ghosting and damage immunity are measured from it.
        /// </summary>
        private double _scheduleRespawnTime;

        /// <summary>
        /// Heat builds through ApplyHeat and ignites at 1; _ignitionTimer is either the time unlit
        /// heat is cleared or, once burning, the time the fire goes out.
        /// </summary>
        private float _ignitionHeat;
        private double _ignitionTimer;
        private float _flameDamageTimer;
        private bool _isIgnited;
        /// <summary>
        /// Instigator and weapon credited for every flame damage tick in UpdateIgnition.
        /// </summary>
        private GameEntityReference<BasePlayerController> _ignitionInstigator;
        private Weapon _ignitionWeapon;

        /// <summary>
        /// Network time at which ProcessInputFrame lifts the stun.
        /// </summary>
        private double _stunRemoveTimer;

        private bool _isGhosted;

        private bool _hasDoubleDamage;
        private bool _hasSuperShield;
        private bool _hasSelfHeal;
        private bool _hasTriggerHappy;
        private double _doubleDamageExpireTime;

        /// <summary>
        /// Perk activated from input on the server and its expiry time; OnServerUpdate disables it
        /// once the expiry passes.
        /// </summary>
        private PerkType _activePerk;
        private double _activePerkExpireTime;

        private bool _isInvisible;
        private double _invisibleExpireTime;

        private TargetSlotManager _slots = new TargetSlotManager();

        /// <summary>
        /// Shot sequence number; as a byte it wraps from 255 to 0 in GetNextShotID.
        /// </summary>
        private byte _shotID;
        /// <summary>
        /// Starts far in the past so the 0.2 s dodge flag in GetEntityState stays false until the
        /// first dodge.
        /// </summary>
        private double _timeDodged;
        /// <summary>
        /// Top of the arena bounds, cached in OnStart for the ceiling damping in ApplyInput.
        /// </summary>
        private float _arenaCeilingY;
        private Vector2D _groundNormal;
        /// <summary>
        /// Force collected by AddForce before this frame's input was processed; added to both
        /// contexts at the end of ProcessInputFrame.
        /// </summary>
        private Vector2D _queuedForceAdd = Vector2D.Zero;
        private bool _hasQueuedForceAdd;
        /// <summary>
        /// Time the local shot ID last advanced; the owner ignores the server's shot sequence until
        /// PredictionTime has passed since then.
        /// </summary>
        private double _timeLastModifiedShootCount;

        private bool _isJetpackDeath;

        /// <summary>
        /// Time the bomb was last thrown; secondary fire and bomb pickup stay blocked for 0.5 s
        /// after it.
        /// </summary>
        private double _timeThrewBomb;

        public event TookDamageHandler OnTookDamage;

        /// <summary>
        /// Dead characters and those inside the ghost plus invincibility window ignore damage: a
        /// character spawned at time 10 can be hurt from 12.5 on.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool CanTakeDamage
        {
            get
            {
                return IsAlive && ((this.Engine.NetworkTime >= _scheduleRespawnTime + SPAWN_GHOST_TIME + SPAWN_INVINCIBLE_TIME));
            }
        }
        /// <summary>
        /// Any positive health counts, so a 0.3 remainder keeps the character alive.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsAlive => (_health > 0f);
        [Newtonsoft.Json.JsonIgnore]
        public double TimeDied => _timeDied;
        [Newtonsoft.Json.JsonIgnore]
        public float HealthPercent => _health / GameInstance.Config.HealthMax;
        [Newtonsoft.Json.JsonIgnore]
        public bool IsFullHealth => _health >= GameInstance.Config.HealthMax;

        [Newtonsoft.Json.JsonIgnore]
        public float ShieldPercent => _shield / GameInstance.Config.ShieldMax;
        [Newtonsoft.Json.JsonIgnore]
        public bool IsFullShields => _shield >= GameInstance.Config.ShieldMax;

        /// <summary>
        /// Reads and writes the main context's velocity; the secondary context is left alone.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public override Vector2D Velocity { get => _mainContext.Velocity; set => _mainContext.Velocity = value; }
        [Newtonsoft.Json.JsonIgnore]
        public float CurrentFuelPercent => _jetFuel / GameInstance.Config.FuelMax;

        /// <summary>
        /// Grounded state from the last main-context step; a lethal hit forces it to true.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsGrounded => _mainContext.WasGrounded;
        [Newtonsoft.Json.JsonIgnore]
        public bool IsTouchingCeiling => _mainContext.Character.HitCeiling;
        /// <summary>
        /// A perk charges only while none is running and the owner does not already have one ready.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool CanChargePerk => _activePerk == PerkType.None && !Owner.CanUsePerk();
        [Newtonsoft.Json.JsonIgnore]
        public PlayerInputState InputState => _prevInput;

        [Newtonsoft.Json.JsonIgnore]
        public Weapon EquippedWeaponInfo => EquippedWeaponContext.WeaponInfo;
        [Newtonsoft.Json.JsonIgnore]
        public int EquippedWeaponID => EquippedWeaponInfo.ID;
        /// <summary>
        /// Switches between the two weapon contexts on _selectedWeapon, which UpdateWeapon sets
        /// from input and SetEntityState sets from the server for other players.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public WeaponContext EquippedWeaponContext => _selectedWeapon ? _secondaryWeaponContext : _primaryWeaponContext;

        [Newtonsoft.Json.JsonIgnore]
        public WeaponContext PrimaryWeaponContext => _primaryWeaponContext;
        [Newtonsoft.Json.JsonIgnore]
        public Weapon PrimaryWeapon => _primaryWeaponContext.WeaponInfo;
        [Newtonsoft.Json.JsonIgnore]
        public WeaponContext SecondaryWeaponContext => _secondaryWeaponContext;
        [Newtonsoft.Json.JsonIgnore]
        public Weapon SecondaryWeapon => _secondaryWeaponContext.WeaponInfo;

        [Newtonsoft.Json.JsonIgnore]
        public int Health => (int)_health;
        [Newtonsoft.Json.JsonIgnore]
        public int Shield => _shield;

        [Newtonsoft.Json.JsonIgnore]
        public bool IsIgnited => _isIgnited;
        [Newtonsoft.Json.JsonIgnore]
        public bool IsStunned => _mainContext.IsStunned;
        [Newtonsoft.Json.JsonIgnore]
        public bool IsGhosted => _isGhosted;

        [Newtonsoft.Json.JsonIgnore]
        public bool DoubleDamageEnabled => _hasDoubleDamage;
        [Newtonsoft.Json.JsonIgnore]
        public bool SuperSpeedEnabled => _mainContext.IsSuperspeed;
        [Newtonsoft.Json.JsonIgnore]
        public bool SuperShieldEnabled => _hasSuperShield;
        [Newtonsoft.Json.JsonIgnore]
        public bool SelfHealEnabled => _hasSelfHeal;
        [Newtonsoft.Json.JsonIgnore]
        public bool TriggerHappyEnabled => _hasTriggerHappy;
        /// <summary>
        /// 0.6 while TriggerHappy is active, otherwise 1.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public float WeaponRegenMultiplier => _hasTriggerHappy ? TRIGGER_HAPPY_RECHARGE_MULTIPLIER : 1f;
        [Newtonsoft.Json.JsonIgnore]
        public bool IsCarryingBomb { get => _mainContext.IsCarryingBomb; set => _mainContext.IsCarryingBomb = false; }

        [Newtonsoft.Json.JsonIgnore]
        public bool IsInvisible => _isInvisible;

        [Newtonsoft.Json.JsonIgnore]
        public float PerkCharge => Owner != null ? Owner.PerkCharge : 0f;

        [Newtonsoft.Json.JsonIgnore]
        public float TotalAggro { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public TargetSlotManager SlotManager => _slots;

        [Newtonsoft.Json.JsonIgnore]
        public byte ShotID => _shotID;

        /// <summary>
        /// Shield cap used by the fill handler and the super shield perk; twice ShieldMax while
        /// super shield is active.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public float MaxShield => _hasSuperShield ? GameInstance.Config.ShieldMax * SUPER_SHIELD_ABSORBANCY : GameInstance.Config.ShieldMax;

        [Newtonsoft.Json.JsonIgnore]
        public Vector2D GroundNormal => _groundNormal;

        [Newtonsoft.Json.JsonIgnore]
        public bool ForceJetpackDeath { get; set; }

        /// <summary>
        /// Turns true half a second after the last throw; with _timeThrewBomb starting at -1, it
        /// already holds at start.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool CanPickUpBomb => this.Engine.NetworkTime > _timeThrewBomb + (500d / 1000d);

        [Newtonsoft.Json.JsonIgnore]
        public double ScheduleRespawnTime => _scheduleRespawnTime;

        /// <summary>
        /// Marks only the main context as carrying and tells the game mode that this character took
        /// the bomb.
        /// </summary>
        public void ReceiveMessage(GrabBombMessage msg)
        {
            _mainContext.IsCarryingBomb = true;
            GameInstance.GameMode.SendMessage(new PlayerGrabbedBombMessage()
            {
                Character = this
            });
        }

        /// <summary>
        /// Applies one hit: filters it, reports it to clients, applies heat and stun, drains shield
        /// before health and, on a lethal hit, records the death, drops carried items and schedules
        /// the respawn. Without an owner nothing happens at all.
        /// </summary>
        public void ReceiveMessage(DamageMessage dmg)
        {
            if (Owner == null)
                return;
            // God mode and spawn protection zero the damage and stun, but the push and the client
            // report below still happen.
            if (Owner.GodMode || !CanTakeDamage)
            {
                dmg.Damage = 0;
                dmg.StunFactor = 0f;
            }
            // The push is applied before the team check, so teammates still knock each other
            // around when their damage is cancelled.
            AddForce(dmg.ForcePush);
            // Hits from a teammate are cancelled, but a player's own hits pass because the
            // instigator then equals the owner.
            if (dmg.Instigator != null && Owner.CompareTeam(dmg.Instigator) && Owner != dmg.Instigator)
            {
                dmg.Damage = 0;
                dmg.StunFactor = 0f;
            }
            // notify the client that we hit them
            var builder = this.Engine.ServerContext.BeginMessage(21);
            // Damage goes out as a 16-bit value after filtering, so blocked hits report 0; the
            // projectile offset is quantised to 0.1 and the push to 0.01, and the last input
            // sequence the server played is appended. The report is sent even for characters
            // already dead, who return right after it.
            builder.WriteVarUInt16((ushort)dmg.Damage);
            builder.WriteBool(true);
            builder.WriteUInt16(Owner.PlayerID);
            builder.WriteBool(dmg.Instigator != null);
            if (dmg.Instigator != null)
                builder.WriteUInt16(dmg.Instigator.PlayerID);
            builder.WriteBool(dmg.Projectile != null);
            if (dmg.Projectile != null)
            {
                builder.WriteUInt32(dmg.Projectile.NetworkID.Value);
                Vector2D diff = dmg.Projectile.Position - this.Position;
                builder.WriteSingle(diff.X, 0.1f);
                builder.WriteSingle(diff.Y, 0.1f);
            }
            builder.WriteSingle(dmg.ForcePush.X, 0.01f);
            builder.WriteSingle(dmg.ForcePush.Y, 0.01f);
            builder.WriteUInt16(_serverLastPlayedInputSequence.Value);
            this.Engine.ServerContext.EndMessage(builder, QoSChannel.Unreliable);
            // see if we need to die
            if (_health <= 0f)
                return;
            // Self damage still hurts but loses its instigator, so the damage lists and the death
            // notice below do not credit the victim.
            if (dmg.Instigator == this.Owner)
                dmg.Instigator = null;
            // Heat is applied even when the filters above zeroed the damage; those filters also
            // zero the stun factor, so blocked hits never stun.
            if (dmg.Heat > float.Epsilon)
                ApplyHeat(dmg.Heat, dmg.WeaponInfo, dmg.Instigator);
            if (dmg.StunFactor > float.Epsilon)
                ApplyStun(dmg.StunFactor);
            if (dmg.Damage <= 0)
                return;
            // A stunning hit drains all fuel and wipes the whole shield, then its full damage goes
            // to health.
            if (dmg.StunFactor > float.Epsilon)
            {
                ConsumeFuel(GameInstance.Config.FuelMax);
                _shield = 0;
            }
            else
            {
                // Otherwise the shield absorbs first and only the overflow reaches health: with 30
                // shield and 50 damage the shield reaches -20, so 20 goes to health and the shield
                // is set to 0. If the shield covers the whole hit, the method returns here without
                // raising OnTookDamage or delaying regeneration.
                _shield -= dmg.Damage;
                if (_shield < 0)
                {
                    dmg.Damage = -_shield;
                    _shield = 0;
                }
                else
                {
                    return;
                }
            }
            _health -= dmg.Damage;
            // Copied to a local before the null check so a handler removed in between cannot lead
            // to a null call.
            TookDamageHandler handler = this.OnTookDamage;
            if (handler != null)
                handler(dmg);
            // Each hit that reaches health puts the attacker in the victim's damage list and the
            // victim in the attacker's victim list; Respawn clears the victim's lists.
            if (dmg.Instigator != null)
            {
                Owner.UpdateDamageList(dmg.Instigator);
                dmg.Instigator.UpdateVictimList(Owner);
            }
            // Regeneration waits 2 s with self-heal, otherwise HealthRegenDelay converted from
            // milliseconds.
            float delay;
            if (_hasSelfHeal)
                delay = SELF_HEAL_REGEN_DELAY;
            else
                delay = GameInstance.Config.HealthRegenDelay * 0.001f;
            this._healthRegenTime = this.Engine.NetworkTime + delay;
            if (_health <= 0f)
            {
                // Gibbing needs the damage to allow it and health at or below GIB_THRESHOLD after
                // the hit.
                _isGib = (dmg.CanGib && _health <= GIB_THRESHOLD);
                // Jetpack deaths only follow non-exploding weapons: forced ones always, otherwise
                // about one time in ten when the victim was holding up with fuel left and did not
                // gib.
                if (dmg.WeaponInfo != null && !dmg.WeaponInfo.IsExploding)
                {
                    if (this.ForceJetpackDeath)
                    {
                        _isGib = false;
                        this.SpawnJetpackDeath();
                        _isJetpackDeath = true;
                    }
                    else if (!_isGib && _prevInput.MoveUp && _jetFuel > float.Epsilon && (GameInstance.RNG.NextDouble() <= 0.10000000149011612))
                    {
                        this.SpawnJetpackDeath();
                        _isJetpackDeath = true;
                    }
                }
                // Health is clamped to 0 after the gib decision has used the raw negative value.
                _health = 0f;
                WeaponContext eq = EquippedWeaponContext;
                // A weapon that fires on release gets its trigger released and one zero-time
                // update, and every projectile it queues is fired at the weapon's base force, so
                // what it held still goes off on death.
                if (eq.WeaponInfo.ShootRelease > 0)
                {
                    eq.SetFire(false);
                    eq.Update(0f);
                    WeaponQueuedProjectile projInfo;
                    while (eq.DequeueProjectile(out projInfo))
                    {
                        projInfo.Force = eq.WeaponInfo.ForceBase;
                        this.FireProjectile(this.Context == GameContext.Server, EquippedWeaponContext.WeaponInfo, projInfo);
                    }
                }
                // The remaining double damage time travels with the dropped pickup.
                if (_hasDoubleDamage)
                {
                    this.DropPickup("DoubleDamagePickup", this._doubleDamageExpireTime, (float)(_doubleDamageExpireTime - this.Engine.NetworkTime));
                    _hasDoubleDamage = false;
                }
                if (_mainContext.IsCarryingBomb)
                {
                    // The bomb leaves with a random sideways speed in [-2, 2] and 10 upward.
                    GameInstance.GameMode.SendMessage(new DropBombMessage()
                    {
                        DropFromPawn = this,
                        Velocity = new Vector2D(((float)GameInstance.RNG.NextDouble() * 2f - 1f) * 2f, 10f)
                    });
                    _mainContext.IsCarryingBomb = false;
                }
                GameInstance.NotifyPlayerDeath(new PlayerDeathInfo()
                {
                    Victim = Owner,
                    Instigator = dmg.Instigator,
                    Projectile = dmg.Projectile,
                    WeaponInfo = dmg.WeaponInfo
                });
                // The respawn delay comes from the game mode per owner; OnServerUpdate calls
                // Respawn once network time reaches it.
                _scheduleRespawnTime = this.Engine.NetworkTime + GameInstance.GameMode.GetRespawnTime(Owner);
                this._timeDied = this.Engine.NetworkTime;
                // Any active perk has its lasting effects undone by DisableActivePerk.
                if (_activePerk != PerkType.None)
                    DisableActivePerk();
                // a dead character is treated as grounded
                _mainContext.WasGrounded = true;
            }
        }

        /// <summary>
        /// Adds health up to HealthMax: 90 health plus 25 with a max of 100 ends at 100. A full
        /// character is left unchanged.
        /// </summary>
        public void ReceiveMessage(FillHealthMessage msg)
        {
            if (_health >= GameInstance.Config.HealthMax)
                return;
            _health += msg.Amount;
            if (_health > GameInstance.Config.HealthMax)
                _health = GameInstance.Config.HealthMax;
        }

        /// <summary>
        /// Same as health but against MaxShield, so the cap doubles while super shield is active;
        /// the cast truncates a fractional cap.
        /// </summary>
        public void ReceiveMessage(FillShieldsMessage msg)
        {
            if (_shield >= MaxShield)
                return;
            _shield += msg.Amount;
            if (_shield > MaxShield)
                _shield = (int)MaxShield;
        }

        /// <summary>
        /// Perk charge is stored on the owner, not on the character.
        /// </summary>
        public void ReceiveMessage(FillPerkChargeMessage msg)
        {
            this.Owner.AddPerkCharge(msg.Amount);
        }

        /// <summary>
        /// A second pickup while active neither refreshes nor extends the buff; the expiry comes
        /// from the first one.
        /// </summary>
        public void ReceiveMessage(DoubleDamageMessage msg)
        {
            if (_hasDoubleDamage)
                return;
            _hasDoubleDamage = true;
            _doubleDamageExpireTime = this.Engine.NetworkTime + msg.Duration;
        }
        /// <summary>
        /// Like double damage, a second message while invisible leaves the original expiry in
        /// place.
        /// </summary>
        public void ReceiveMessage(InvisibilityMessage msg)
        {
            if (_isInvisible)
                return;
            _isInvisible = true;
            _invisibleExpireTime = this.Engine.NetworkTime + msg.Duration;
        }

        /// <summary>
        /// The visual ID is taken from the owner's avatar; SetEntityState later overwrites it with
        /// the server's value.
        /// </summary>
        public override void SetOwner(BasePlayerController owner)
        {
            base.SetOwner(owner);

            this.VisualID = owner.AvatarID;
        }
        /// <summary>
        /// Restores a stored snapshot into the main context only; the entity Position follows later
        /// in ProcessInputFrame or OnClientUpdate, and the Dead flag is ignored.
        /// </summary>
        protected override void SetFrame(CharacterEntityFrame frame)
        {
            _mainContext.Character.Position = frame.Position;
            _mainContext.Velocity = frame.Velocity;
            _mainContext.WasGrounded = frame.WasGrounded;
            _mainContext.WasSliding = frame.WasSliding;
            _mainContext.WasTouchingJumper = frame.WasTouchingJumper;
            _mainContext.IsStunned = frame.IsStunned;
            _mainContext.IsCarryingBomb = frame.IsCarryingBomb;
            _mainContext.IsSuperspeed = frame.IsSuperspeed;
            _isGhosted = frame.IsGhosted;
            _jetFuel = frame.JetFuel;
            this.Angle = frame.LookAngle;
        }

        /// <summary>
        /// Captures the main context plus fuel, ghosting and look angle for the base class to store
        /// and compare.
        /// </summary>
        protected override CharacterEntityFrame GetFrame()
        {
            var f = new CharacterEntityFrame()
            {
                Position = _mainContext.Character.Position,
                Velocity = _mainContext.Velocity,
                JetFuel = _jetFuel,
                Dead = !IsAlive,
                WasGrounded = _mainContext.WasGrounded,
                WasSliding = _mainContext.WasSliding,
                WasTouchingJumper = _mainContext.WasTouchingJumper,
                IsStunned = _mainContext.IsStunned,
                IsCarryingBomb = _mainContext.IsCarryingBomb,
                IsSuperspeed = _mainContext.IsSuperspeed,
                IsGhosted = _isGhosted,
                LookAngle = this.Angle,
            };

            return f;
        }

        /// <summary>
        /// Writes a snapshot into net state with the angle wrapped; the correction fields repeat
        /// position and velocity so the owner reads them in ReadFrame.
        /// </summary>
        protected override void StoreFrame(CharacterEntityFrame frame, CharacterEntityNetState state)
        {
            state.Angle = MathUtils.WrapAngle(frame.LookAngle);
            state.PosX = frame.Position.X;
            state.PosY = frame.Position.Y;
            state.VelX = frame.Velocity.X;
            state.VelY = frame.Velocity.Y;
            state.Fuel = frame.JetFuel;

            state.WasGrounded = frame.WasGrounded;
            state.WasSliding = frame.WasSliding;
            state.WasTouchingJumper = frame.WasTouchingJumper;
            state.IsStunned = frame.IsStunned;
            state.IsCarryingBomb = frame.IsCarryingBomb;
            state.IsSuperspeed = frame.IsSuperspeed;
            state.IsGhosted = frame.IsGhosted;

            // always correct against ourselves
            state.CorrectionPosX = frame.Position.X;
            state.CorrectionPosY = frame.Position.Y;
            state.CorrectionVelX = frame.Velocity.X;
            state.CorrectionVelY = frame.Velocity.Y;
        }

        /// <summary>
        /// Builds a snapshot from net state; the owner reads the correction fields and everyone
        /// else the plain ones. Health 0 marks the frame dead.
        /// </summary>
        protected override CharacterEntityFrame ReadFrame(CharacterEntityNetState state)
        {
            var posX = state.PosX;
            var posY = state.PosY;
            var velX = state.VelX;
            var velY = state.VelY;
            // load CORRECTION data instead if you're the owner
            if (state.IsOwner)
            {
                posX = state.CorrectionPosX;
                posY = state.CorrectionPosY;
                velX = state.CorrectionVelX;
                velY = state.CorrectionVelY;
            }

            var f = new CharacterEntityFrame()
            {
                Position = new Vector2D(posX, posY),
                Velocity = new Vector2D(velX, velY),
                JetFuel = state.Fuel,
                Dead = state.Health == 0,
                WasGrounded = state.WasGrounded,
                WasSliding = state.WasSliding,
                WasTouchingJumper = state.WasTouchingJumper,
                IsStunned = state.IsStunned,
                IsCarryingBomb = state.IsCarryingBomb,
                IsSuperspeed = state.IsSuperspeed,
                IsGhosted = state.IsGhosted,
                LookAngle = state.Angle,
            };

            return f;
        }
        /// <summary>
        /// Applies server state on a client. Health, shield and death flags are set before the base
        /// call and the rest after it; weapons are rebuilt only when their IDs change, since
        /// SetWeapon resets the context.
        /// </summary>
        public override void SetEntityState(CharacterEntityNetState state, double timestamp)
        {
            // always set these things
            _health = state.Health;
            _isGib = state.IsGibbed;
            _shield = state.Shield;
            _isJetpackDeath = state.IsJetpackDeath;
            base.SetEntityState(state, timestamp);

            _isIgnited = state.OnFire;
            _hasDoubleDamage = state.IsDoubleDamage;
            _hasSuperShield = state.IsSuperShield;
            _hasSelfHeal = state.IsSuperHealth;
            _hasTriggerHappy = state.IsTriggerHappy;
            _isInvisible = state.IsInvisible;
            // Of the perks only TriggerHappy is mirrored through _activePerk, so ApplyPerk and
            // DisableActivePerk also set the weapon recharge multipliers on this side; the other
            // perk effects arrive as the plain flags above.
            if (state.IsTriggerHappy && _activePerk != PerkType.TriggerHappy)
            {
                _activePerk = PerkType.TriggerHappy;
                this.ApplyPerk(GameInstance.GameData.GetPerk((int)_activePerk));
            }
            else if (!state.IsTriggerHappy && _activePerk != PerkType.None)
            {
                this.DisableActivePerk();
                _activePerk = PerkType.None;
            }

            VisualID = state.VisualID;
            // A context with no weapon yet always takes the server's weapon.
            var newWeaponID = state.PrimaryWeaponID;
            if (_primaryWeaponContext.WeaponInfo == null || newWeaponID != _primaryWeaponContext.WeaponInfo.ID)
            {
                // change in weapon
                SetWeapon(GameInstance.GameData.GetWeapon(newWeaponID), true);
            }
            newWeaponID = state.SecondaryWeaponID;
            if (_secondaryWeaponContext.WeaponInfo == null || newWeaponID != _secondaryWeaponContext.WeaponInfo.ID)
            {
                // change in weapon
                SetWeapon(GameInstance.GameData.GetWeapon(newWeaponID), false);
            }
            if (this.IsOwner)
            {
                // if the local player, the data we get is actually in the past 
                // (since we receive an acknowledge of an input we've already given)
                // so we need to predict the amount of time we're behind
                _scheduleRespawnTime = state.RespawnTime;
                _stunRemoveTimer = state.StunRemoveTime;
                // Prediction time is the round trip in seconds plus half a second: with a 100 ms
                // RTT, ammo is stamped as of 0.6 s before the state's timestamp.
                float PredictionTime = ((float)Engine.ClientContext.RTT * 0.001f) + 0.50f;
                this._primaryWeaponContext.UpdateAmmo(state.PrimaryAmmo, timestamp - PredictionTime);
                this._secondaryWeaponContext.UpdateAmmo(state.SecondaryAmmo, timestamp - PredictionTime);
                // The server's shot sequence is adopted only when no local shot has changed it
                // within the prediction time, so a shot just fired here is not rolled back;
                // adopting it reseeds the shot RNG.
                if (timestamp > this._timeLastModifiedShootCount + PredictionTime)
                    if (_shotID != state.ShotSequence)
                    {
                        _shotID = state.ShotSequence;
                        _rng.SetSeed(_shotID);
                    }
            }
            else
            {
                // for all other entities, set our view properties 
                _prevInput.MoveLeft = state.MoveLeft;
                // For other players, input flags, weapon selection and overheat come straight from
                // the state, with Jetpacking stored as MoveUp.
                _prevInput.MoveRight = state.MoveRight;
                _prevInput.MoveUp = state.Jetpacking;
                _prevInput.Fire = state.IsWeaponFiring;
                _shotID = state.ShotSequence;
                _selectedWeapon = state.SelectedWeapon;
                this.EquippedWeaponContext.IsOverheated = state.IsWeaponOverheated;
            }
        }
        /// <summary>
        /// Builds the state sent to one client; the byte and ushort casts expect health, shield,
        /// ammo and weapon IDs to fit those ranges.
        /// </summary>
        public override StateType GetEntityState<StateType>(IServerClient targetClient, bool isInitialState)
        {
            var state = base.GetEntityState<StateType>(targetClient, isInitialState);
            // Rounded up so a character with 0.3 health is never sent as 0, which clients read as
            // dead.
            state.Health = (byte)MathUtils.Ceil(this._health);
            state.IsGibbed = this._isGib;
            state.IsJetpackDeath = this._isJetpackDeath;
            state.Shield = (byte)this._shield;
            state.VisualID = (ushort)VisualID;
            state.PrimaryAmmo = (ushort)this._primaryWeaponContext.AmmoRemaining;
            state.SecondaryAmmo = (ushort)this._secondaryWeaponContext.AmmoRemaining;
            state.PrimaryWeaponID = (ushort)this._primaryWeaponContext.WeaponInfo.ID;
            state.SecondaryWeaponID = (ushort)this._secondaryWeaponContext.WeaponInfo.ID;
            state.SelectedWeapon = this._selectedWeapon;
            state.RespawnTime = this._scheduleRespawnTime;
            state.StunRemoveTime = this._stunRemoveTimer;
            state.OnFire = this._isIgnited;
            state.ShotSequence = this._shotID;
            state.MoveLeft = this._prevInput.MoveLeft;
            state.MoveRight = this._prevInput.MoveRight;
            state.IsWeaponFiring = this._prevInput.Fire;
            state.IsWeaponOverheated = this.EquippedWeaponContext.IsOverheated;
            // Jetpacking means holding up with fuel left, not just pressing up.
            state.Jetpacking = (this._prevInput.MoveUp && _jetFuel > float.Epsilon);
            // Dodging is reported for 0.2 s after each dodge.
            state.IsDodging = (this.Engine.NetworkTime < _timeDodged + 0.20000000298023224);
            state.IsDoubleDamage = _hasDoubleDamage;
            state.IsSuperShield = _hasSuperShield;
            state.IsSuperHealth = _hasSelfHeal;
            state.IsTriggerHappy = _hasTriggerHappy;
            state.IsInvisible = _isInvisible;
            // Don't sync any other player's movement... this is so that people don't cheat
            // by making their opponent's character move with constant velocity
            if (state.Health > 0 && !this.IsOwnedBy(targetClient))
            {
                // Only living characters have velocity zeroed for other clients; the owner and
                // dead characters keep theirs.
                state.VelX = 0f;
                state.VelY = 0f;
            }
            return state;
        }
        /// <summary>
        /// Adds a push to the stored meta of a past input frame so replaying from that frame
        /// applies it in UpdateContext; if no meta is stored for that frame, the push is dropped.
        /// </summary>
        public void StorePush(ushort pastFrameNumber, Vector2D push)
        {
            CharacterEntity.InputFrameMeta meta;
            if (GetMeta((SequenceNumber)pastFrameNumber, out meta))
            {
                meta.AddForce += push;
                StoreMeta((SequenceNumber)pastFrameNumber, meta);
            }
        }
        /// <summary>
        /// Position, velocity, fuel and look angle are blended and every flag takes the newer
        /// frame; if either frame is dead the newer one is returned as is, so no blend crosses a
        /// death. LerpAngle handles wrap-around.
        /// </summary>
        protected override CharacterEntityFrame InterpolateFrame(CharacterEntityFrame lhs, CharacterEntityFrame rhs, float t)
        {
            if (lhs.Dead || rhs.Dead)
                return rhs;
            var f = new CharacterEntityFrame()
            {
                Position = Vector2D.Lerp(lhs.Position, rhs.Position, t),
                Velocity = Vector2D.Lerp(lhs.Velocity, rhs.Velocity, t),
                JetFuel = MathUtils.Lerp(lhs.JetFuel, rhs.JetFuel, t),
                Dead = rhs.Dead,
                WasGrounded = rhs.WasGrounded,
                WasSliding = rhs.WasSliding,
                WasTouchingJumper = rhs.WasTouchingJumper,
                IsStunned = rhs.IsStunned,
                IsCarryingBomb = rhs.IsCarryingBomb,
                IsSuperspeed = rhs.IsSuperspeed,
                IsGhosted = rhs.IsGhosted,
                LookAngle = MathUtils.LerpAngle(lhs.LookAngle, rhs.LookAngle, t)
            };
            return f;
        }
        /// <summary>
        /// Reports a desync only for living characters, when position or velocity differs by at
        /// least 0.001 units (1e-6 squared) or any movement flag differs; fuel, ghosting and angle
        /// are not compared.
        /// </summary>
        protected override bool CompareDesync(CharacterEntityFrame lhs, CharacterEntityFrame rhs)
        {
            return
                (lhs.Position - rhs.Position).SquareMagnitude >= 0.000001f ||
                (lhs.Velocity - rhs.Velocity).SquareMagnitude >= 0.000001f ||
                lhs.WasGrounded != rhs.WasGrounded ||
                lhs.WasSliding != rhs.WasSliding ||
                lhs.WasTouchingJumper != rhs.WasTouchingJumper ||
                lhs.IsStunned != rhs.IsStunned ||
                lhs.IsCarryingBomb != rhs.IsCarryingBomb ||
                lhs.IsSuperspeed != rhs.IsSuperspeed ?
                this.IsAlive : false;
        }
        /// <summary>
        /// Snaps the main context to the corrected state and loads the secondary context with what
        /// was predicted, then starts the blend that ProcessInputFrame runs between them.
        /// </summary>
        protected override void OnDesync(CharacterEntityFrame prevState, CharacterEntityFrame correctState)
        {
            base.OnDesync(prevState, correctState);
            _mainContext.Character.Position = correctState.Position;
            _mainContext.Velocity = correctState.Velocity;
            _mainContext.WasGrounded = correctState.WasGrounded;
            _mainContext.WasSliding = correctState.WasSliding;
            _mainContext.WasTouchingJumper = correctState.WasTouchingJumper;
            _mainContext.IsStunned = correctState.IsStunned;
            _mainContext.IsCarryingBomb = correctState.IsCarryingBomb;
            _mainContext.IsSuperspeed = correctState.IsSuperspeed;
            _jetFuel = correctState.JetFuel;
            _secondaryContext.Character.Position = prevState.Position;
            _secondaryContext.Velocity = prevState.Velocity;
            _secondaryContext.WasGrounded = prevState.WasGrounded;
            _secondaryContext.WasSliding = prevState.WasSliding;
            _secondaryContext.WasTouchingJumper = prevState.WasTouchingJumper;
            _secondaryContext.IsStunned = prevState.IsStunned;
            _secondaryContext.IsCarryingBomb = prevState.IsCarryingBomb;
            _secondaryContext.IsSuperspeed = prevState.IsSuperspeed;
            _isSimulatingCorrection = true;
            _correctionT = 0f;
        }

        /// <summary>
        /// Besides fire, a ghosted client also drops weapon switching and left, right and up
        /// movement from its input; the other fields pass through.
        /// </summary>
        protected override void ClientModifyInputFrame(ref PlayerInputState input)
        {
            base.ClientModifyInputFrame(ref input);
            // if we're ghosted, we can't fire
            if (this._isGhosted)
            {
                input.Fire = false;
                input.IsSecondary = false;
                input.MoveLeft = false;
                input.MoveRight = false;
                input.MoveUp = false;
            }
        }
        /// <summary>
        /// Runs one input frame: movement on the main context, stun expiry, weapons and (server,
        /// first play only) perks, then correction blending, and last any queued force. Replayed
        /// frames skip weapons and perks so nothing fires twice.
        /// </summary>
        protected override void ProcessInputFrame(PlayerInputState input, ref CharacterEntity.InputFrameMeta meta, float dt, bool isReplay)
        {
            UpdateContext(_mainContext, input, _prevInput, dt, isReplay, ref meta);
            // Stun is lifted after the movement step, so the frame in which it expires still
            // carries STUN_WEIGHT.
            if (_mainContext.IsStunned && this.Engine.NetworkTime >= this._stunRemoveTimer)
                _mainContext.IsStunned = false;
            if (this.IsAlive)
            {
                UpdateWeapon(input, ref meta, isReplay, dt);
                if (!isReplay && this.Context == GameContext.Server)
                {
                    // Perk activation runs only on the server and never during replay; the perk's
                    // duration sets the expiry OnServerUpdate checks.
                    if (input.UsePerk && Owner.CanUsePerk())
                    {
                        var perk = Owner.UsePerk();
                        if (perk != null)
                        {
                            PerkType perkType = (PerkType)perk.ID;
                            if (perkType != PerkType.None)
                            {
                                _activePerk = perkType;
                                _activePerkExpireTime = this.Engine.NetworkTime + perk.DurationTime;
                                this.ApplyPerk(perk);
                                // Only human owners get message 35, sent reliably to their own
                                // client.
                                if (this.Owner.IsHuman)
                                {
                                    var ps = this.Engine.ServerContext.BeginMessage(35);
                                    this.Engine.ServerContext.EndMessage(this.Owner.OwnerClient, ps, QoSChannel.Reliable);
                                }
                            }
                        }
                    }
                }
            }

            // apply a small blend on desync
            if (_isSimulatingCorrection && !IsGhosted)
            {
                // The secondary context sees the same input, so both versions keep moving while
                // the shown position slides from the old one to the corrected one; with
                // CorrectionTime 0.25 and dt 1/60 the blend takes 15 frames.
                UpdateContext(_secondaryContext, input, _prevInput, dt, isReplay, ref meta);
                this.Position = Vector2D.Lerp(_secondaryContext.Character.Position, this._mainContext.Character.Position, _correctionT);
                _correctionT += dt / CorrectionTime;
                if (_correctionT >= 1f)
                    _isSimulatingCorrection = false;
            }
            else
            {
                // Ghosting ends any blend at once and shows the main context directly.
                _isSimulatingCorrection = false;
                this.Position = _mainContext.Character.Position;
            }

            // Stored after the step so it becomes the previous input for the next frame and the
            // source for net state.
            _prevInput = input;
            _updatedThisFrame = true;
            // Force queued by AddForce before this frame was processed is added now to both
            // contexts and lifts them off the ground.
            if (_hasQueuedForceAdd)
            {
                _mainContext.WasGrounded = false;
                _mainContext.Velocity += _queuedForceAdd;
                _secondaryContext.WasGrounded = false;
                _secondaryContext.Velocity += _queuedForceAdd;
                _hasQueuedForceAdd = false;
                _queuedForceAdd = Vector2D.Zero;
            }
        }
        /// <summary>
        /// Starts from a point raised by the weapon's stance offset and projects the aim ray to
        /// just inside the character's circle, returning that world position; the aim angle comes
        /// out through angle.
        /// </summary>
        public Vector2D GetShootPos(Weapon weaponInfo, out float angle)
        {
            angle = _currentAimAngle;
            Vector2D rOff = new Vector2D(0f, GetWeaponOffset(weaponInfo));
            Vector2D dir = Vector2D.Rotate(new Vector2D(1f, 0f), angle);
            return ProjectRayOntoCircle(rOff, dir, (_mainContext.Character.Radius - float.Epsilon)) + _mainContext.Character.Position;
        }
        /// <summary>
        /// Advances the byte shot counter (255 wraps to 0), stamps the time for SetEntityState's
        /// prediction check and reseeds the shared RNG with the new ID.
        /// </summary>
        public byte GetNextShotID()
        {
            byte shotID = ++_shotID;
            _timeLastModifiedShootCount = this.Engine.NetworkTime;
            _rng.SetSeed(shotID);
            return shotID;
        }

        /// <summary>
        /// Resets all server and client state and builds the simulation objects; everything that
        /// reads the contexts, weapon contexts or templates depends on this having run.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            // server variable defaults
            _health = GameInstance.Config.HealthSpawn;
            _jetFuel = GameInstance.Config.FuelMax;
            _shield = 0;
            _prevInput = default(PlayerInputState);
            _isGib = false;
            _isJetpackDeath = false;
            // Starting ghosted with _scheduleRespawnTime at now (set below) gives the first spawn
            // the same ghost and immunity windows as a respawn.
            _isGhosted = true;
            _selectedWeapon = false;
            // Both contexts start at the entity's current Position with a radius of PlayerSize
            // scaled by UNITS_PER_PIXEL.
            _mainContext = new SimContext(new CharacterController2D(GameInstance.GameArena, GameInstance.Config.PlayerSize * UNITS_PER_PIXEL), Position);
            _secondaryContext = new SimContext(new CharacterController2D(GameInstance.GameArena, GameInstance.Config.PlayerSize * UNITS_PER_PIXEL), Position);
            // Templates are looked up by name in the entity table; a null robot template in the
            // map makes SpawnRobot do nothing.
            _projectileTemplate = this.Engine.EntityTable.FindByName<ProjectileEntity>("ProjectileTemplate");
            _robotTemplateMap = new Dictionary<PerkType, SentryRobotBase>
            {
                {
                    PerkType.DroneMachinegun,
                    this.Engine.EntityTable.FindByName<SentryRobotBase>("DroneMachineGun")
                },
                {
                    PerkType.DroneLightning,
                    this.Engine.EntityTable.FindByName<SentryRobotBase>("DroneLightning")
                },
                {
                    PerkType.DroneRocket,
                    this.Engine.EntityTable.FindByName<SentryRobotBase>("DroneRocket")
                },
                {
                    PerkType.DroneFlame,
                    this.Engine.EntityTable.FindByName<SentryRobotBase>("DroneFlame")
                },
                {
                    PerkType.SentryMachinegun,
                    this.Engine.EntityTable.FindByName<SentryRobotBase>("SentryMachineGun")
                },
                {
                    PerkType.SentryRailgun,
                    this.Engine.EntityTable.FindByName<SentryRobotBase>("SentryRailgun")
                },
                {
                    PerkType.SentryRocket,
                    this.Engine.EntityTable.FindByName<SentryRobotBase>("SentryRocket")
                },
            };
            // Both weapon contexts share _rng, so every reseed affects both.
            _primaryWeaponContext = new WeaponContext(this.GameInstance, this, _rng);
            _secondaryWeaponContext = new WeaponContext(this.GameInstance, this, _rng);
            GameInstance.RegisterCollider(this);

            _scheduleRespawnTime = this.Engine.NetworkTime;
            _ignitionHeat = 0f;
            _ignitionTimer = 0.0;
            _isIgnited = false;
            _isInvisible = false;
            _hasDoubleDamage = false;
            _hasSuperShield = false;
            _hasSelfHeal = false;
            _hasTriggerHappy = false;
            _mainContext.IsCarryingBomb = false;
            _secondaryContext.IsCarryingBomb = false;
            // At -1 the 0.5 s throw cooldown has already passed at start.
            _timeThrewBomb = -1d;
            _timeDodged = -100.0;
            _arenaCeilingY = this.GameInstance.GameArena.Bounds.Max.Y;

            //client variable defaults
            this.VisualID = 1;
            _shotID = 0;
            // The shot RNG starts from seed 0, matching a shot sequence of 0.
            _rng.SetSeed(_shotID);

            SlotManager.Clear();
        }

        /// <summary>
        /// On the server a destroyed character drops its double damage pickup with the remaining
        /// time and releases the bomb, as on death.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            this.GameInstance.UnregisterCollider(this);
            if (_hasDoubleDamage && this.Context == GameContext.Server)
                DropPickup("DoubleDamagePickup", _doubleDamageExpireTime, (float)(_doubleDamageExpireTime - this.Engine.NetworkTime));
            if (_mainContext.IsCarryingBomb && this.Context == GameContext.Server)
                this.GameInstance.GameMode.SendMessage(new DropBombMessage()
                {
                    DropFromPawn = this,
                    Velocity = new Vector2D(((float)GameInstance.RNG.NextDouble() * 2f - 1f) * 2f, 10f)
                });
        }

        /// <summary>
        /// Copies the per-template tuning fields onto the clone; runtime state is set up later by
        /// OnStart.
        /// </summary>
        public override CloneType CloneEntity<CloneType>()
        {
            CloneType result = base.CloneEntity<CloneType>();
            result.GroundFriction = this.GroundFriction;
            result.AirFriction = this.AirFriction;
            result.SlopeSlideThreshold = this.SlopeSlideThreshold;
            result.SlopeSlideFactorGround = this.SlopeSlideFactorGround;
            result.SlopeSlideFactorCeiling = this.SlopeSlideFactorCeiling;
            result.MaxStepDown = this.MaxStepDown;
            result.CorrectionTime = this.CorrectionTime;
            result.ShootVerticalOffset = this.ShootVerticalOffset;
            result.ThrowVerticalOffset = this.ThrowVerticalOffset;
            result.FlameDamageAmount = this.FlameDamageAmount;
            result.FlameDamageInterval = this.FlameDamageInterval;
            return result;
        }
        /// <summary>
        /// Marks the frame as not yet processed so AddForce queues until ProcessInputFrame runs.
        /// </summary>
        public override void PreUpdate(float dt)
        {
            base.PreUpdate(dt);
            _updatedThisFrame = false;
        }
        /// <summary>
        /// Non-owners show the main context's position directly; dead characters have both weapon
        /// contexts reset on every client update.
        /// </summary>
        public override void OnClientUpdate(float dt)
        {
            base.OnClientUpdate(dt);
            if (!this.IsOwner)
            {
                this.Position = _mainContext.Character.Position;
            }
            if (!this.IsAlive)
            {
                _primaryWeaponContext.Reset();
                _secondaryWeaponContext.Reset();
            }
        }

        /// <summary>
        /// Dead: clears ghosting and respawns once the scheduled time arrives. Alive: ghosting,
        /// fire, buff and perk expiry, health regeneration, the kill height and the aggro reset.
        /// </summary>
        public override void OnServerUpdate(float dt)
        {
            base.OnServerUpdate(dt);
            if (!this.IsAlive)
            {
                _isGhosted = false;
                if (this.Engine.NetworkTime >= _scheduleRespawnTime)
                    Respawn();
            }
            else
            {
                // Ghosted for the first SPAWN_GHOST_TIME seconds after the spawn time held in
                // _scheduleRespawnTime.
                _isGhosted = (this.Engine.NetworkTime - _scheduleRespawnTime < SPAWN_GHOST_TIME);
                UpdateIgnition(dt);
                if (_hasDoubleDamage && this.Engine.NetworkTime >= this._doubleDamageExpireTime)
                    this._hasDoubleDamage = false;
                if (_isInvisible && this.Engine.NetworkTime >= this._invisibleExpireTime)
                    this._isInvisible = false;
                if (_activePerk != PerkType.None && this.Engine.NetworkTime >= this._activePerkExpireTime)
                {
                    DisableActivePerk();
                    _activePerk = PerkType.None;
                    this._activePerkExpireTime = 0.0;
                }
                if (_health < GameInstance.Config.HealthMax && _healthRegenTime <= Engine.NetworkTime)
                {
                    float boost = (this._hasSelfHeal) ? SELF_HEAL_REGEN_MULTIPLIER : 1f;
                    // Regeneration is a per-tick amount at 60 fps scaled by dt: with
                    // HealthRegenAmount 0.5, dt 1/60 and self-heal, health rises by 1 per tick,
                    // capped at HealthMax.
                    _health += GameInstance.Config.HealthRegenAmount * 60f * dt * boost;
                    if (_health >= GameInstance.Config.HealthMax)
                        _health = GameInstance.Config.HealthMax;
                }
                // Falling below the arena's kill height anchor deals 9999 damage with no
                // instigator through the normal damage path.
                if (GameInstance.GameArena.KillHeightAnchor != null)
                {
                    if (Position.Y < GameInstance.GameArena.KillHeightAnchor.Position.Y)
                    {
                        ReceiveMessage(new DamageMessage(9999, 0f, 0f, false, null, null, null, Vector2D.Zero));
                    }
                }
                // Aggro is reset on every server tick while alive.
                TotalAggro = 0f;
            }
        }
        /// <summary>
        /// On the server, draws a magenta circle where the character was one estimated client delay
        /// ago, then restores the current state.
        /// </summary>
        public override void DrawDebugOverlay()
        {
            base.DrawDebugOverlay();
            if (this.DebugDrawer == null)
                return;
            if (base.Context == GameContext.Server && this.Engine.ServerContext.Clients.Count > 0)
            {
                // Delay is half the first client's RTT in seconds plus 0.15 s, capped at 0.3 s, or
                // at 0.4 s once it reaches 0.3: 100 ms RTT rewinds 0.2 s, while 600 ms gives 0.45
                // s, capped to 0.4 s.
                float rtt = this.Engine.ServerContext.Clients[0].RTT * 0.5f;
                float delay_s = rtt * 0.001f + 0.15f;
                float check_s = delay_s;
                float maxCorr = 0.3f;
                if (delay_s >= maxCorr)
                    maxCorr += 0.1f;
                if (check_s > maxCorr)
                    check_s = maxCorr;
                this.Rewind(this.Engine.NetworkTime - check_s);
                this.DebugDrawer.SetColor(1f, 0f, 1f, 1f);
                this.DebugDrawer.DrawCircle(_mainContext.Character.Position.X, _mainContext.Character.Position.Y, _mainContext.Character.Radius);
                this.Restore();
                this.DebugDrawer.SetColor(1f, 1f, 1f, 1f);
            }
            this.DebugDrawer.SetColor(1f, 1f, 1f, 1f);
        }
        /// <summary>
        /// Sweeps a moving circle against this character's circle; ghosted characters are never
        /// hit. The hit point lies on this character's surface, along the normal from its centre
        /// toward where the sweep stopped.
        /// </summary>
        public bool SweepCircle(ref Vector2D sweepStart, ref Vector2D sweepEnd, float radius, int mask, out RayHit2D hit)
        {
            if (IsGhosted)
            {
                hit = new RayHit2D();
                return false;
            }
            Vector2D rayEnd = this._mainContext.Character.Position;
            float rayRadius = this._mainContext.Character.Radius;
            Vector2D rayDir = sweepEnd - sweepStart;
            Vector2D circleVelo = Vector2D.Zero;
            float t;
            // The character is treated as stationary and t is the fraction of the sweep at
            // contact; the hit fields are filled even when the result is false.
            bool result = CollisionUtils.SweepCircleCircle(ref sweepStart, radius, ref rayDir, ref rayEnd, rayRadius, ref circleVelo, out t);
            Vector2D rayPoint = sweepStart + rayDir * t;
            Vector2D normal = (rayPoint - this.Position).Normalized;
            hit = new RayHit2D()
            {
                Distance = rayDir.Magnitude * t,
                Point = this.Position + normal * rayRadius,
                Normal = normal,
                HitCollider = this
            };
            return result;
        }

        /// <summary>
        /// Inclusive test against the controller's circle.
        /// </summary>
        public bool ContainsPoint(Vector2D point)
        {
            return (this._mainContext.Character.Position - point).SquareMagnitude <= (this._mainContext.Character.Radius * this._mainContext.Character.Radius);
        }

        /// <summary>
        /// Circles that exactly touch count as intersecting; the entity Position is used as the
        /// centre.
        /// </summary>
        public bool IntersectCircle(Vector2D point, float radius)
        {
            float sqrDist = (point - this.Position).SquareMagnitude;
            float radii = radius + this._mainContext.Character.Radius;
            return sqrDist <= radii * radii;
        }

        /// <summary>
        /// Like SweepCircle with a zero radius, except the hit point is the point reached on the
        /// ray itself.
        /// </summary>
        public bool Raycast(ref Vector2D rayStart, ref Vector2D rayEnd, int mask, out RayHit2D hit)
        {
            if (IsGhosted)
            {
                hit = new RayHit2D();
                return false;
            }
            float rayRadius = this._mainContext.Character.Radius;
            Vector2D circlePos = this._mainContext.Character.Position;
            Vector2D rayDir = rayEnd - rayStart;
            Vector2D circleVelo = Vector2D.Zero;
            float t;
            bool result = CollisionUtils.SweepCircleCircle(ref rayStart, 0f, ref rayDir, ref circlePos, rayRadius, ref circleVelo, out t);
            Vector2D rayPoint = rayStart + rayDir * t;
            Vector2D normal = (rayPoint - this.Position).Normalized;
            hit = new RayHit2D()
            {
                Distance = rayDir.Magnitude * t,
                Point = rayPoint,
                Normal = normal,
                HitCollider = this
            };
            return result;
        }
        /// <summary>
        /// A stun lasts five seconds per unit of stun factor: 0.4 gives 2 s. A new stun replaces
        /// the end time, so a weaker later stun can shorten it.
        /// </summary>
        public void ApplyStun(float stunFactor)
        {
            _mainContext.IsStunned = true;
            this._stunRemoveTimer = this.Engine.NetworkTime + ((stunFactor) * 5f);
        }
        /// <summary>
        /// Heat accumulates and ignites at 1; each call opens a one-second window after which
        /// UpdateIgnition clears unlit heat, so three hits of 0.4 within a second reach 1.2 and
        /// ignite. While already burning, any heat re-ignites, refreshing the fire time and the
        /// credited weapon and instigator.
        /// </summary>
        public void ApplyHeat(float heat, Weapon weapon, BasePlayerController instigator)
        {
            _ignitionHeat += heat;
            _ignitionTimer = this.Engine.NetworkTime + 1.0;
            if (_ignitionHeat >= 1f)
                Ignite(weapon, instigator);
            else if (_isIgnited)
                Ignite(weapon, instigator);
        }
        /// <summary>
        /// Sets heat to full and burns for IGNITION_TIME from now, crediting the given weapon and
        /// instigator for each tick.
        /// </summary>
        public void Ignite(Weapon weapon, BasePlayerController instigator)
        {
            _ignitionHeat = 1f;
            _isIgnited = true;
            _ignitionTimer = (this.Engine.NetworkTime + (double)IGNITION_TIME);
            _ignitionWeapon = weapon;
            _ignitionInstigator = new GameEntityReference<BasePlayerController>(instigator);
        }
        /// <summary>
        /// Runs from OnServerUpdate while alive: ends the fire when its time is up, otherwise deals
        /// FlameDamageAmount every FlameDamageInterval seconds through the normal damage handler,
        /// so shields absorb it. Unlit heat is cleared once its window has passed.
        /// </summary>
        public void UpdateIgnition(float dt)
        {
            if (_isIgnited)
            {
                if (this.Engine.NetworkTime >= _ignitionTimer)
                {
                    _ignitionHeat = 0f;
                    _isIgnited = false;
                }
                else
                {
                    _flameDamageTimer += dt;
                    if (_flameDamageTimer >= FlameDamageInterval)
                    {
                        _flameDamageTimer = 0f;
                        ReceiveMessage(new DamageMessage(FlameDamageAmount, 0f, false, _ignitionInstigator.Get(), null, _ignitionWeapon, Vector2D.Zero));
                    }
                }
            }
            else if (this.Engine.NetworkTime >= _ignitionTimer)
                _ignitionHeat = 0f;
        }

        /// <summary>
        /// Spawns a pickup on the server at the character, with half its velocity plus a random
        /// sideways speed in [-2, 2] and 10 upward; the despawn time and duration carry over the
        /// remaining buff time.
        /// </summary>
        public void DropPickup(string name, double targetDespawnTime, float duration)
        {
            PickupBase pickup = this.GameInstance.Instantiate<PickupBase>(name);
            pickup.Position = this.Position;
            pickup.Velocity = this.Velocity * 0.5f + new Vector2D(((float)GameInstance.RNG.NextDouble() * 2f - 1f) * 2f, 10f);
            pickup.Sleeping = false;

            pickup.DespawnTime = targetDespawnTime;
            pickup.Duration = duration;
            
            this.Engine.ServerContext.Spawn(pickup);
        }

        /// <summary>
        /// Moves the main controller and the entity together; the secondary context is not moved.
        /// </summary>
        public void SetPosition(Vector2D position)
        {
            _mainContext.Character.Position = position;
            this.Position = position;
        }

        /// <summary>
        /// Places the character at a spawn point and restores spawn health, shield, fuel and
        /// loadout, clearing every buff, perk and status. Setting _scheduleRespawnTime to now
        /// starts the ghost and immunity windows.
        /// </summary>
        public void Respawn()
        {
            var spawn = GameInstance.GetSpawnPoint(this);
            SetPosition(spawn.Position);
            Angle = (spawn.Position.X <= GameInstance.GameArena.Bounds.Max.X / 2f) ? FACING_RIGHT_ANGLE : FACING_LEFT_ANGLE;
            Velocity = Vector2D.Zero;
            _mainContext.IsCarryingBomb = false;
            _mainContext.IsStunned = false;
            _mainContext.IsSuperspeed = false;
            // Probes down onto the ground so the character can start grounded.
            StepDown();
            SetLoadout(Owner.ActiveLoadout);
            _primaryWeaponContext.Reset();
            _secondaryWeaponContext.Reset();

            Owner.ClearDamageList();
            Owner.ClearVictimList();
            Owner.ClearKillList();

            _health = GameInstance.Config.HealthSpawn;
            _shield = (int)GameInstance.Config.ShieldSpawn;
            _jetFuel = GameInstance.Config.FuelSpawn;
            _ignitionTimer = 0d;
            _ignitionHeat = 0f;
            _isIgnited = false;
            _isGhosted = true;

            _hasDoubleDamage = false;
            _hasSuperShield = false;
            _hasSelfHeal = false;
            _hasTriggerHappy = false;
            _isInvisible = false;
            _isGib = false;
            _isJetpackDeath = false;
            _timeDodged = -100d;

            _activePerk = PerkType.None;
            _activePerkExpireTime = 0d;

            // spawn ghost and invincibility timers start from now
            _scheduleRespawnTime = this.Engine.NetworkTime;
            // Three or more consecutive deaths add 50 shield on top of ShieldSpawn, limited by
            // MaxShield; super shield is already cleared, so the limit is ShieldMax.
            if (Owner.ConsecutiveDeaths >= PITY_SHIELD_DEATH_THRESHOLD)
                ReceiveMessage(new FillShieldsMessage() { Amount = PITY_SHIELD_AMOUNT });
        }
        /// <summary>
        /// One movement step for a context: input, jump anchors, gravity, controller move, ground
        /// normal, velocity correction, sliding, friction and, on replay, stored forces. Dead or
        /// ghosted characters do not move.
        /// </summary>
        private void UpdateContext(SimContext context, PlayerInputState input, PlayerInputState prevInput, float dt, bool isReplay, ref InputFrameMeta meta)
        {
            if (!IsAlive || IsGhosted)
                return;
            ApplyInput(context, input, dt);
            // fetch nearby jump points
            float radius = this.GameInstance.Config.PlayerSize * UNITS_PER_PIXEL;
            // Anchors within 1 unit of the entity Position count as touched and the first match in
            // query order wins; the query uses the entity Position for either context.
            float d = 1f;
            AABB2D bounds = new AABB2D();
            bounds.Center = this.Position;
            bounds.Extents = Vector2D.One * radius;
            this._tempJumpAnchors.Clear();
            this.GameInstance.GameArena.QueryJumpers(this._tempJumpAnchors, bounds);
            JumpAnchor jumpCollide = null;
            for (int i = 0; i < this._tempJumpAnchors.Count; i++)
            {
                if ((this.Position - _tempJumpAnchors[i].Position).SquareMagnitude < d * d)
                {
                    jumpCollide = _tempJumpAnchors[i];
                    break;
                }
            }
            // jumper anchor
            if (!context.WasTouchingJumper && jumpCollide != null)
            {
                // An anchor fires only on first contact and tops up speed along its rotated up
                // direction to its Force, never slowing a faster character: Force 20 with 5
                // already along that direction adds 15.
                Vector2D jumpDir = Vector2D.Rotate(new Vector2D(0f, 1f), jumpCollide.Angle);
                float velo = Vector2D.Dot(context.Velocity, jumpDir);
                float diff = jumpCollide.Force - velo;
                if (diff > 0f)
                {
                    context.Velocity += jumpDir * diff;
                    context.WasGrounded = false;
                }
                // The server tells clients where and at what angle the anchor fired, as message 25
                // on the unreliable channel.
                if (this.Context == GameContext.Server)
                {
                    // send that notification to the client
                    var msg = this.Engine.ServerContext.BeginMessage(25);
                    msg.WriteUInt16(this.Owner.PlayerID);
                    msg.WriteSingle(jumpCollide.Position.X, 0.1f);
                    msg.WriteSingle(jumpCollide.Position.Y, 0.1f);
                    msg.WriteSingle(jumpCollide.Angle, 0.1f);
                    this.Engine.ServerContext.EndMessage(msg, QoSChannel.Unreliable);
                }
            }
            // Stored so a character resting on an anchor is not launched again every frame.
            context.WasTouchingJumper = jumpCollide != null;
            ApplyGravity(context, dt);
            Vector2D beforeMove = context.Character.Position;
            // Velocity is in units per second; the controller is given this frame's displacement.
            Vector2D nextVelo = context.Velocity * dt;
            context.Character.Move(nextVelo, !context.WasSliding, context.WasGrounded);
            // Grounded state now comes from the controller's hit result, and the ground normal is
            // only refreshed while grounded.
            context.WasGrounded = context.Character.HitGround;
            if (context.WasGrounded)
                UpdateGroundNormal(context);
            // movement should influence velocity 
            if (!context.WasGrounded || context.WasSliding)
            {
                // If something blocked the move, sideways speed is cut to what was actually
                // covered: 10 units/s with only 0.05 units covered in 1/60 s becomes 3.
                float diffX = context.Character.Position.X - beforeMove.X;
                // only adjust velocity when we actually do move
                if (MathUtils.Abs(diffX / dt) < MathUtils.Abs(context.Velocity.X))
                    context.Velocity.X = diffX / dt;
            }
            // limit upward speed when hitting the ceiling
            if (!context.WasGrounded && context.Character.HitCeiling && context.Velocity.Y > 5f)
                context.Velocity.Y = 5f;
            // apply sliding
            context.WasSliding = ApplySliding(context, input, dt);
            // apply friction
            // walking on ground, on ceiling, or sliding while pressing sides
            if (!context.WasSliding)
            {
                // With no sideways input, or while dead, friction pulls speed toward 0; with input
                // it only trims speed above the ground or air limit, both reduced by weight.
                if (!input.MoveLeft && !input.MoveRight || !IsAlive)
                {
                    ApplyFriction(context, 0f, dt);
                }
                else if (context.WasGrounded)
                {
                    float groundSpeed = ModifySpeed(this.GameInstance.Config.RunMaxSpeed, GetTotalWeight(input, context)) * UNITS_PER_PIXEL;
                    ApplyFriction(context, groundSpeed, dt);
                }
                else
                {
                    // In the air the limit is FlyMaxSpeed times FlyMaxMultiplier, reduced by
                    // weight.
                    float airSpeed = ModifySpeed(this.GameInstance.Config.FlyMaxSpeed * this.GameInstance.Config.FlyMaxMultiplier, GetTotalWeight(input, context)) * UNITS_PER_PIXEL;
                    ApplyFriction(context, airSpeed, dt);
                }
            }
            // apply replay forces, modifying velocity (this happens after the above as a heuristic to prevent client velocity overshoot through server corrections)
            if (isReplay && meta.AddForce.SquareMagnitude > float.Epsilon)
            {
                // Adding a stored push also detaches the context from the ground for the next
                // step.
                context.Velocity += meta.AddForce;
                context.WasGrounded = false;
            }
        }

        /// <summary>
        /// Turns on a perk's effect: SuperShield fills the doubled shield, SelfHeal fills health,
        /// robot perks spawn from the template map and airstrikes start with a fixed weapon ID. A
        /// null perk is ignored and an unknown type is logged.
        /// </summary>
        public void ApplyPerk(Perk perk)
        {
            if (perk == null)
                return;
            PerkType perkType = (PerkType)perk.ID;
            switch (perkType)
            {
                case PerkType.SuperSpeed:
                    _mainContext.IsSuperspeed = true;
                    break;
                case PerkType.SuperShield:
                    _hasSuperShield = true;
                    _shield = (int)MaxShield;
                    break;
                case PerkType.TriggerHappy:
                    _hasTriggerHappy = true;
                    _primaryWeaponContext.Multiplier = TRIGGER_HAPPY_RECHARGE_MULTIPLIER;
                    _secondaryWeaponContext.Multiplier = TRIGGER_HAPPY_RECHARGE_MULTIPLIER;
                    break;
                case PerkType.SelfHeal:
                    _hasSelfHeal = true;
                    _health = (int)GameInstance.Config.HealthMax;
                    break;
                case PerkType.SentryMachinegun:
                case PerkType.SentryRocket:
                case PerkType.SentryRailgun:
                case PerkType.DroneMachinegun:
                case PerkType.DroneLightning:
                case PerkType.DroneRocket:
                case PerkType.DroneFlame:
                    if (_robotTemplateMap.ContainsKey(perkType))
                        SpawnRobot(perk, _robotTemplateMap[perkType]);
                    else
                        Logger.LogError("Unsupported robot type: " + perkType);
                    break;
                case PerkType.AirstrikeRocket:
                    GameInstance.StartAirstrike(Owner, AIRSTRIKE_ROCKET_WEAPON_ID);
                    break;
                case PerkType.AirstrikeNapalm:
                    GameInstance.StartAirstrike(Owner, AIRSTRIKE_NAPALM_WEAPON_ID);
                    break;
                default:
                    Logger.LogError("Unsupported perk type: " + perk);
                    break;
            }
        }

        /// <summary>
        /// Spawns a robot at the character for the same owner; it explodes after the perk's
        /// duration and uses the perk ID as its visual. A null template does nothing.
        /// </summary>
        private void SpawnRobot(Perk perk, SentryRobotBase template)
        {
            if (template == null)
                return;
            SentryRobotBase robot = this.GameInstance.Instantiate<SentryRobotBase>(template);
            robot.Position = this.Position;
            robot.SetOwner(Owner);
            robot.SetExplodeTime(perk.DurationTime);
            robot.VisualID = perk.ID;
            this.Engine.ServerContext.Spawn(robot);
        }

        /// <summary>
        /// Undoes the active perk's lasting effects; robots and airstrikes run on their own and
        /// need nothing here. Ending super shield halves the shield and caps it at the now normal
        /// MaxShield, so 200 becomes 100.
        /// </summary>
        private void DisableActivePerk()
        {
            switch (_activePerk)
            {
                case PerkType.SuperSpeed:
                    _mainContext.IsSuperspeed = false;
                    break;
                case PerkType.SuperShield:
                    _hasSuperShield = false;
                    _shield = (int)MathUtils.Clamp(_shield / 2f, 0f, MaxShield);
                    break;
                case PerkType.TriggerHappy:
                    _hasTriggerHappy = false;
                    _primaryWeaponContext.Multiplier = 1f;
                    _secondaryWeaponContext.Multiplier = 1f;
                    break;
                case PerkType.SelfHeal:
                    _hasSelfHeal = false;
                    break;
                case PerkType.SentryMachinegun:
                case PerkType.SentryRocket:
                case PerkType.SentryRailgun:
                case PerkType.DroneMachinegun:
                case PerkType.DroneLightning:
                case PerkType.DroneRocket:
                case PerkType.AirstrikeRocket:
                case PerkType.AirstrikeNapalm:
                case PerkType.DroneFlame:
                    break;
                default:
                    Logger.LogError("Unsupported perk type: " + _activePerk);
                    break;
            }
        }

        /// <summary>
        /// Vertical muzzle offset by stance: stances 0 and 1 use ShootVerticalOffset, stance 2
        /// ThrowVerticalOffset, and any other stance or a null weapon 0.
        /// </summary>
        public float GetWeaponOffset(Weapon weaponInfo)
        {
            float result = 0f;
            if (weaponInfo != null)
            {
                switch (weaponInfo.WeaponType.StanceID)
                {
                    case 0:
                    case 1:
                        result = this.ShootVerticalOffset;
                        break;
                    case 2:
                        result = this.ThrowVerticalOffset;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Solves |origin + t·direction|² = r² and returns the point at the larger root. With the
        /// origin inside the circle c is negative, so that root lies ahead: origin (0, 0.2),
        /// direction (1, 0) and radius 0.5 give a=1, b=0, c=-0.21, t≈0.458 and the point (0.458,
        /// 0.2).
        /// </summary>
        private Vector2D ProjectRayOntoCircle(Vector2D origin, Vector2D direction, float radius)
        {
            float a = direction.SquareMagnitude;
            float b = 2f * Vector2D.Dot(direction, origin);
            float c = origin.SquareMagnitude - radius * radius;
            float det = (b * b) - 4f * a * c;
            float det2 = 1f / (2f * a);
            det = det2 * MathUtils.Sqrt(det);
            b = -b * det2;
            return direction * (b + det) + origin;
        }

        /// <summary>
        /// Fires a projectile with the jetpack death weapon from the character, with half its
        /// velocity plus 3 upward and a random value in [-1, 1] as the third argument.
        /// </summary>
        private void SpawnJetpackDeath()
        {
            var p = this.GameInstance.Instantiate<ProjectileEntity>(_projectileTemplate);
            p.Position = this.Position;
            p.SetWeaponInfo(GameInstance.GameData.GetWeapon(JETPACK_DEATH_WEAPON_ID));
            p.Fire(this.Owner, _mainContext.Velocity * JETPACK_DEATH_VELOCITY_INHERITANCE + new Vector2D(0f, 3f), ((float)GameInstance.RNG.NextDouble() * 2f - 1f), false, false);
        }

        /// <summary>
        /// Subtracts weight from a speed with a floor at min: speed 300 with weight 350 gives 1,
        /// while superspeed's -150 raises 300 to 450.
        /// </summary>
        private float ModifySpeed(float speed, float weight, float min = 1f)
        {
            return MathUtils.Max(speed - weight, min);
        }

        /// <summary>
        /// Sum of both weapons' weights plus the stun, bomb and superspeed terms of this context; a
        /// missing weapon adds nothing.
        /// </summary>
        private float GetTotalWeight(PlayerInputState inputState, SimContext context)
        {
            int result = 0;
            result += _primaryWeaponContext.WeaponInfo == null ? 0 : this._primaryWeaponContext.WeaponInfo.Weight;
            result += _secondaryWeaponContext.WeaponInfo == null ? 0 : this._secondaryWeaponContext.WeaponInfo.Weight;
            return result + (context.IsStunned ? STUN_WEIGHT : 0f) + (context.IsCarryingBomb ? BOMB_WEIGHT : 0f) + (context.IsSuperspeed ? SUPERSPEED_WEIGHT : 0f);
        }

        /// <summary>
        /// Turns one frame's input into velocity for a context: sideways running or flying, jump
        /// and jetpack thrust, fuel use and regeneration, dodge, overspeed damping and ceiling
        /// damping; it also sets the entity angle from input.
        /// </summary>
        private void ApplyInput(SimContext context, PlayerInputState input, float dt)
        {
            // movement based on speed, insta-apply the new speed (instead of gradual acceleration) based on the left/right movement
            Vector2D dir = Vector2D.Zero;
            // Left wins when left and right are both held.
            if (input.MoveLeft)
                dir.X = -1f;
            else if (input.MoveRight)
                dir.X = 1f;
            // dirUp combines sideways input with up or down and is used only for the dodge
            // direction.
            Vector2D dirUp = Vector2D.Zero;
            dirUp.X = dir.X;
            if (input.MoveUp)
                dirUp.Y = 1f;
            else if (input.MoveDown)
                dirUp.Y = -1f;
            float moveForce = GameInstance.Config.RunForce * 4f; 
            float moveSpeed = GameInstance.Config.RunMaxSpeed;
            float jumpForce = GameInstance.Config.JumpForce * 4f;
            // Off the ground, flying force and speed replace the running ones.
            if (!context.WasGrounded)
            {
                moveForce = GameInstance.Config.FlyForce * 4f; 
                moveSpeed = GameInstance.Config.FlyMaxSpeed;
            }
            float totalWeight = GetTotalWeight(input, context);
            moveSpeed = ModifySpeed(moveSpeed, totalWeight);
            jumpForce = ModifySpeed(jumpForce, totalWeight);
            float maxSpeed = moveSpeed;
            // The sideways speed limit is the weighted move speed times the run or fly multiplier.
            if (context.WasGrounded || context.WasSliding)
                maxSpeed *= GameInstance.Config.RunMaxMultiplier;
            else
                maxSpeed *= GameInstance.Config.FlyMaxMultiplier;
            // convert speed into units/second
            dir *= moveSpeed * UNITS_PER_PIXEL;
            Vector2D dirNorm = Vector2D.Zero;
            if (dir.SquareMagnitude > 0f)
            {
                float lenDir = dir.Magnitude;
                dirNorm = dir / lenDir;
                float velo = Vector2D.Dot(context.Velocity, dirNorm);
                // Acceleration only raises speed toward the target along the input direction,
                // capped per frame, and never slows: target 5, current 3 and a cap of 0.8 adds
                // 0.8.
                float speedDiff = lenDir - velo;
                // only use acceleration for mitigating decelerations (let it be free-standing)
                speedDiff = MathUtils.Clamp(speedDiff, 0f, moveForce * UNITS_PER_PIXEL * dt);
                context.Velocity += dirNorm * speedDiff;
            }
            if (input.MoveUp)
            {
                if (_jetFuel > 0.0)
                {
                    // Starting from ground or a slide, vertical speed is set to the jump speed,
                    // with part shifted sideways by JUMP_HORZ_BOOST.
                    if (context.WasGrounded || context.WasSliding)
                    {
                        context.Velocity.Y = jumpForce * UNITS_PER_PIXEL * (1f - MathUtils.Abs(dirNorm.X) * JUMP_HORZ_BOOST);
                        context.Velocity.X += jumpForce * UNITS_PER_PIXEL * dirNorm.X * JUMP_HORZ_BOOST;
                    }
                    float maxJetSpeed = ModifySpeed(this.GameInstance.Config.JetMaxSpeed, totalWeight) * UNITS_PER_PIXEL;
                    // Jet thrust includes Gravity so it offsets the gravity applied later in the
                    // step; it only raises vertical speed up to the weighted JetMaxSpeed.
                    float accel = (this.GameInstance.Config.JetForce + this.GameInstance.Config.Gravity) * UNITS_PER_PIXEL * dt;
                    float diff = MathUtils.Max(maxJetSpeed - context.Velocity.Y, 0f);
                    context.Velocity.Y += MathUtils.Min(diff, accel);
                    context.WasGrounded = false;
                    // Fuel use is a per-tick amount at 60 fps scaled by dt, and each use delays
                    // regeneration.
                    ConsumeFuel(this.GameInstance.Config.FuelUseAmount * 60f * dt);
                }
            }
            else
            {
                // Fuel regenerates only while up is released and the delay since the last use has
                // passed, capped at FuelMax.
                if (this.GameInstance.Engine.NetworkTime >= _fuelRegenTime)
                    this._jetFuel += (this.GameInstance.Config.FuelRegenAmount * 60f * dt);
                if (_jetFuel >= this.GameInstance.Config.FuelMax)
                    this._jetFuel = this.GameInstance.Config.FuelMax;
            }
            // A dodge needs a direction and at least 60% of FuelMax.
            if (input.Dodge && dirUp.SquareMagnitude > float.Epsilon && _jetFuel >= this.GameInstance.Config.FuelMax * DODGE_FUEL_PERCENT)
            {
                // On the ground a downward dodge turns horizontal, and a flat dodge gets a 0.5
                // upward part: (1, 0.5) normalises to about (0.894, 0.447) before scaling by the
                // jump speed.
                if (context.WasGrounded && dirUp.Y < 0f)
                    dirUp.Y = 0f;
                if (MathUtils.Abs(dirUp.Y) < float.Epsilon)
                    dirUp.Y = 0.5f;
                context.Velocity += dirUp.Normalized * jumpForce * UNITS_PER_PIXEL;
                context.WasGrounded = false;
                ConsumeFuel(this.GameInstance.Config.FuelMax * DODGE_FUEL_PERCENT);
                _timeDodged = this.Engine.NetworkTime;
            }
            // clamp speed
            if (MathUtils.Abs(context.Velocity.X) > maxSpeed)
            {
                // Overspeed is cut by at most VELOCITY_HORZ_DAMP per second, about 0.17 units/s
                // per frame at dt 1/60.
                float diff = MathUtils.Abs(context.Velocity.X) - maxSpeed;
                diff = MathUtils.Clamp(diff, 0f, VELOCITY_HORZ_DAMP * dt);
                context.Velocity.X -=  (diff * MathUtils.Sign(context.Velocity.X));
            }
            // damp upward velocity near the top of the arena
            if(context.Velocity.Y > 0f && this.Position.Y > this._arenaCeilingY - MAP_CEILING_Y)
            {
                // Applied every frame while rising in the top band, so upward speed decays
                // geometrically near the arena top.
                context.Velocity.Y *= 0.9f;
            }
            this.Angle = input.Angle;
        }
        /// <summary>
        /// Grounded and not sliding, downward speed is pinned to -1 to keep contact; otherwise
        /// gravity applies, halved while sliding.
        /// </summary>
        private void ApplyGravity(SimContext context, float dt)
        {
            if (context.WasGrounded && !context.WasSliding && context.Velocity.Y < 0f)
                context.Velocity.Y = -1f;
            else
                context.Velocity += new Vector2D(0f, -GameInstance.Config.Gravity * UNITS_PER_PIXEL) * dt * (context.WasSliding ? 0.5f : 1f);
        }
        /// <summary>
        /// Decides whether the context slides on a steep slope and returns true if so; on a ceiling
        /// hit it adds sideways speed and moves along the surface but still returns false.
        /// </summary>
        private bool ApplySliding(SimContext context, PlayerInputState input, float dt)
        {
            float slideThreshold = SlopeSlideThreshold * MathUtils.DegreeToRadian;
            // Once sliding, the threshold drops to 65% so a slide continues on shallower ground: a
            // 40° threshold keeps it going down to 26°.
            if (context.WasSliding)
                slideThreshold *= 0.65f;
            float groundAngle = 0f;
            // The slope angle comes from the ground normal's Y; Abs makes it independent of the
            // normal's sign.
            if (context.WasGrounded)
                groundAngle = MathUtils.Acos(MathUtils.Abs(context.GroundNormal.Y));
            if (context.WasGrounded && groundAngle >= slideThreshold)
            {
                // Pushes toward the downhill side of the normal, moves again by the controller's
                // velocity and limits falling speed to -1.
                context.Velocity.X += context.GroundNormal.X * dt * SlopeSlideFactorGround;
                context.Character.Move(new Vector2D(context.Character.Velocity.X, context.Character.Velocity.Y), false, false);
                context.Velocity.Y = MathUtils.Max(context.Velocity.Y, -1f);
                return true;
            }
            else if (context.Character.HitCeiling)
            {
                // Sideways speed gained on a ceiling is scaled by how steep the ceiling surface
                // is, through its normal's X.
                context.Velocity.X += context.Character.Velocity.X * SlopeSlideFactorCeiling * CEILING_SLIDE_BOOST * MathUtils.Abs(context.Character.SurfaceNormal.X);
                // let the character have control to go under ceilings :D
                if (!input.MoveUp)
                    context.Velocity.Y = context.Character.Velocity.Y / dt;
                context.Character.Move(context.Character.Velocity, false, false);
            }
            return false;
        }

        /// <summary>
        /// Reduces sideways speed toward ±minSpeed by ground or air friction times dt without
        /// crossing it; speeds inside [-minSpeed, minSpeed] are untouched. With friction 20 and dt
        /// 0.05, speed drops by 1 per call.
        /// </summary>
        private void ApplyFriction(SimContext context, float minSpeed, float dt)
        {
            float fric = context.WasGrounded ? GroundFriction : AirFriction;
            if (context.Velocity.X > minSpeed)
            {
                context.Velocity.X -= fric * dt;
                if (context.Velocity.X < minSpeed)
                    context.Velocity.X = minSpeed;
            }
            else if (context.Velocity.X < -minSpeed)
            {
                context.Velocity.X += fric * dt;
                if (context.Velocity.X > -minSpeed)
                    context.Velocity.X = -minSpeed;
            }
        }

        /// <summary>
        /// Only the main context updates the public GroundNormal.
        /// </summary>
        private void UpdateGroundNormal(SimContext context)
        {
            context.GroundNormal = context.Character.GroundNormal;
            if (context == _mainContext)
                _groundNormal = context.GroundNormal;
        }

        /// <summary>
        /// Clamps fuel at 0 and restarts the regeneration delay, FuelRegenDelay in milliseconds.
        /// </summary>
        private void ConsumeFuel(float amount)
        {
            this._jetFuel -= amount;
            this._fuelRegenTime = this.GameInstance.Engine.NetworkTime + this.GameInstance.Config.FuelRegenDelay * 0.001;
            if (_jetFuel < 0f)
                _jetFuel = 0f;
        }

        /// <summary>
        /// Probes 1 unit down with the main controller, sets grounded from the result and syncs the
        /// entity Position.
        /// </summary>
        public void StepDown()
        {
            _mainContext.WasGrounded = _mainContext.Character.StepDown(1f);
            this.Position = _mainContext.Character.Position;
        }

        /// <summary>
        /// Passes the weapon to the chosen context's Reset.
        /// </summary>
        public void SetWeapon(Weapon weapon, bool primary)
        {
            if (primary)
                _primaryWeaponContext.Reset(weapon);
            else
                _secondaryWeaponContext.Reset(weapon);
        }

        public void SetLoadout(LoadoutInfo loadout)
        {
            SetWeapon(loadout.PrimaryWeapon, true);
            SetWeapon(loadout.SecondaryWeapon, false);
        }

        /// <summary>
        /// Skipped on replay so shots are not fired again; ghosted characters hold both triggers
        /// released but still update both contexts.
        /// </summary>
        private void UpdateWeapon(PlayerInputState input, ref InputFrameMeta meta, bool isReplay, float dt)
        {
            if (isReplay)
                return;
            if (this._isGhosted)
            {
                _primaryWeaponContext.SetFire(false);
                _secondaryWeaponContext.SetFire(false);
                _selectedWeapon = false;
                _primaryWeaponContext.Update(dt);
                _secondaryWeaponContext.Update(dt);
                return;
            }
            
            _currentAimAngle = input.Angle;
            _selectedWeapon = input.IsSecondary;
            _primaryWeaponContext.SetFire(input.Fire && !_selectedWeapon);
            // Secondary fire is blocked while carrying the bomb and for 0.5 s after a throw;
            // pressing it with the bomb throws the bomb along the aim at BOMB_THROW_FORCE instead.
            _secondaryWeaponContext.SetFire(input.Fire && _selectedWeapon && !IsCarryingBomb && (this.Engine.NetworkTime > _timeThrewBomb + (500d / 1000d)));
            if (input.Fire && _selectedWeapon && IsCarryingBomb)
            {
                // can't fire while carrying bomb
                if (this.Context == GameContext.Server)
                {
                    GameInstance.GameMode.SendMessage(new DropBombMessage()
                    {
                        DropFromPawn = this,
                        Velocity = Vector2D.Rotate(new Vector2D(1f, 0f), input.Angle) * BOMB_THROW_FORCE
                    });
                    _mainContext.IsCarryingBomb = false;
                }
                // The client also records the throw time, so its own prediction blocks secondary
                // fire for the same 0.5 s although only the server drops the bomb.
                _timeThrewBomb = this.Engine.NetworkTime;
            }
            _primaryWeaponContext.Update(dt);
            _secondaryWeaponContext.Update(dt);
            WeaponQueuedProjectile projInfo;
            // Every projectile queued by this update is fired in the same frame, primary first.
            while (_primaryWeaponContext.DequeueProjectile(out projInfo))
                FireProjectile(this.Context == GameContext.Server, this._primaryWeaponContext.WeaponInfo, projInfo, ref meta);
            while (_secondaryWeaponContext.DequeueProjectile(out projInfo))
                FireProjectile(this.Context == GameContext.Server, this._secondaryWeaponContext.WeaponInfo, projInfo, ref meta);
        }

        /// <summary>
        /// Overload used by the input path; meta is not used.
        /// </summary>
        private void FireProjectile(bool isServer, Weapon weaponInfo, WeaponQueuedProjectile projectileInfo, ref CharacterEntity.InputFrameMeta meta)
        {
            FireProjectile(isServer, weaponInfo, projectileInfo);
        }

        /// <summary>
        /// Counts the shot on the server and spawns a projectile from the template with the weapon,
        /// the double damage flag and a fresh shot ID, which also reseeds the weapon RNG.
        /// </summary>
        private void FireProjectile(bool isServer, Weapon weaponInfo, WeaponQueuedProjectile projectileInfo)
        {
            if (isServer && Owner != null)
            {
                this.Owner.TotalShotsFired++;
            }
            ProjectileEntity projectile = this.GameInstance.Instantiate<ProjectileEntity>(_projectileTemplate);
            projectile.Position = projectileInfo.ShootPos;
            projectile.SetWeaponInfo(weaponInfo);
            projectile.IsDoubleDamage = _hasDoubleDamage;
            projectile.ShotSequence = GetNextShotID();
            projectile.Fire(
                Owner,
                projectileInfo.ShootAngle + projectileInfo.AngleOffset,
                projectileInfo.Force,
                !isServer,
                true);
        }

        /// <summary>
        /// Estimates how far the character drifts before stopping, stepping friction at a fixed
        /// 0.016 s: velocity 0.32 with friction 10 adds 0.00512, then 0.00256, then stops, 0.00768
        /// in total. Rising speed in the air is integrated under gravity up to the apex; a falling
        /// character adds one gravity-stepped velocity to Y.
        /// </summary>
        public Vector2D GetDecelerationDistance()
        {
            float minSpeed = 0f;
            Vector2D result = new Vector2D();
            float fric = IsGrounded ? this.GroundFriction : this.AirFriction;
            float velocityX = this.Velocity.X;
            float velocityY = this.Velocity.Y;
            float fixedDeltaTime = 0.016f;
            if (velocityX > minSpeed)
            {
                while (velocityX > minSpeed)
                {
                    result.X += (velocityX * fixedDeltaTime);
                    velocityX -= fric * fixedDeltaTime;
                    if (velocityX < minSpeed)
                        velocityX = minSpeed;
                }
            }
            else if (velocityX < -minSpeed)
            {
                while (velocityX < -minSpeed)
                {
                    result.X += (velocityX * fixedDeltaTime);
                    velocityX += fric * fixedDeltaTime;
                    if (velocityX > -minSpeed)
                        velocityX = -minSpeed;
                }
            }
            if (!this.IsGrounded)
            {
                float velocityGrav = -this.GameInstance.Config.Gravity * UNITS_PER_PIXEL;
                if (velocityY > minSpeed)
                {
                    while (velocityY > minSpeed)
                    {
                        result.Y += (velocityY * fixedDeltaTime);
                        velocityY += velocityGrav * fixedDeltaTime;
                        if (velocityY < minSpeed)
                            velocityY = minSpeed;
                    }
                }
                else if (velocityY < -minSpeed)
                {
                    velocityY += velocityGrav * fixedDeltaTime;
                    result.Y += velocityY;
                }
            }
            return result;
        }

        /// <summary>
        /// Adds a force to velocity at once if this frame's input was already processed, otherwise
        /// queues it for the end of the next ProcessInputFrame; either way the character leaves the
        /// ground.
        /// </summary>
        public override void AddForce(Vector2D force)
        {
            if (_updatedThisFrame)
            {
                _mainContext.WasGrounded = false;
                _mainContext.Velocity += force;
            }
            else
            {
                _hasQueuedForceAdd = true;
                _queuedForceAdd += force;
            }
        }
    }
}
