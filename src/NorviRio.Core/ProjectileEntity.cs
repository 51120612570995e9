/*
 * Simulates a fired projectile on both the server and the client. On the server it moves the
 * projectile, finds hits with lag-compensated hitscans, applies direct and radial damage,
 * fragments or spawns flames, and then despawns it. On the client it replays the same motion for
 * display, for shots the local player predicted, and for knockback on the owner. Fire sets the
 * starting state. GetEntityState sends the start position, start velocity and fire time instead of
 * the current position, and SetEntityState rebuilds the projectile from them and fast-forwards it.
 * Instances are pooled: Reset clears them, OnStart registers them with GameInstance and OnDestroy
 * unregisters them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Neon.Core.Attributes;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using Neon.Core.Server;

using NorviRio.Core.Utils;
using NorviRio.Data;

using Source.Core.WebServices.Data;
namespace NorviRio.Core
{
	/// <summary>
	/// The Owner property serves IOwnableEntity. HitscanFilter compares it against the owners of
	/// other ownable colliders.
	/// </summary>
	public class ProjectileEntity : PropEntity<ProjectileEntity, ProjectileEntityNetState>, IProjectile, IOwnableEntity
	{
		/// <summary>
		/// GUID of the flame template. OnStart resolves it into _flameEntityTemplate through
		/// EntityTable.FindByGUID, Carpet resolves it again, and CloneEntity copies it.
		/// </summary>
		[EntityGUIDRef]
		public string FlameEntityTemplate;

		/// <summary>
		/// Caps the base velocity length of fragments in Fragment; a velocity of length 12 is
		/// rescaled to length 8.
		/// </summary>
		public float FragmentMaxBounceSpeed = 8f;
		/// <summary>
		/// Scales the random spread of each fragment: 0 to 4.5 extra along the flight direction and
		/// -9 to 9 sideways.
		/// </summary>
		public float FragmentRandomVelocity = 4.5f;
		/// <summary>
		/// Multiplies HitKnockback * UNITS_PER_PIXEL for direct hits, for radial pushes in Explode
		/// and for the owner's predicted force in ClientExplodeProjectile.
		/// </summary>
		public float KnockbackMultiplier = 3f;

		/// <summary>
		/// Scratch lists that are cleared and refilled inside the call that uses them, so their
		/// contents mean nothing outside that call.
		/// </summary>
		private List<IDamageable> _tempExplodeList = new List<IDamageable>();
		private List<ProjectileEntity> _tempChainExplodeList = new List<ProjectileEntity>();
		private List<FlameEntity> _tempFlameList = new List<FlameEntity>();
		/// <summary>
		/// Damageables already hit during this spawn. It persists across updates and is cleared
		/// only in OnStart, so a penetrating projectile damages each target once and HitscanFilter
		/// skips them.
		/// </summary>
		private HashSet<IDamageable> _tempHitList = new HashSet<IDamageable>();
		/// <summary>
		/// Seeded afresh from ShotSequence at every Fragment call, so the fragment spread depends
		/// only on that sequence value.
		/// </summary>
		private XORShiftRNG _rng = new XORShiftRNG(0);
		private List<RayHit2D> _rayHitList = new List<RayHit2D>();
		/// <summary>
		/// Filled by CheckDamage and read by both update loops right after the call.
		/// </summary>
		private List<IDamageable> _tempCheckDamageList = new List<IDamageable>();

		public const float DEBUG_SPEED = 1;
		public const int MASK_BRIDGE_LAYER = 0x10;
		/// <summary>
		/// 1 &lt;&lt; 0x10 is 0x10000, and its complement keeps every layer bit except bit 16, so
		/// raycasts using this mask pass through the bridge layer.
		/// </summary>
		public const int MASK_PENETRATE_BRIDGE = ~(1 << MASK_BRIDGE_LAYER);

		/// <summary>
		/// During the first 0.25 s the owner's own ownable colliders are not hit. The debug overlay
		/// also uses this value as a circle radius and label offset.
		/// </summary>
		public const float IGNORE_OWNER_TIMER = 0.25f;
		/// <summary>
		/// Upper bound in seconds on how far CheckDamage rewinds the world.
		/// </summary>
		public const float CAP_LAG_COMPENSATION = 0.5f;


		/// <summary>
		/// In SetEntityState, a projectile not fired by this client's character and faster than 50
		/// is not fast-forwarded.
		/// </summary>
		private const float FAST_FORWARD_SPEED_THRESHOLD = 50f;
		private const float FAST_FORWARD_TIME_THRESHOLD = 0f;
		/// <summary>
		/// Subtracted from the explode time so expiry fires slightly early; an ExplodeTime of 2000
		/// ms expires at 1.9875 s.
		/// </summary>
		private const float PROJECTILE_DESTRUCT_TOLERANCE = 0.0125f;

		private const float MIN_BOUNCE_THRESHOLD = 5f;
		/// <summary>
		/// Squared so Move can compare SquareMagnitude without a square root: 5 * 5 = 25.
		/// </summary>
		private const float MIN_BOUNCE_THRESHOLD_SQR = MIN_BOUNCE_THRESHOLD * MIN_BOUNCE_THRESHOLD;

		/// <summary>
		/// Rotated by Angle + 180 in CalculateNormalDirection to give the direction opposite the
		/// projectile's heading.
		/// </summary>
		private static readonly Vector2D RIGHT = new Vector2D(1, 0);

		/// <summary>
		/// World units per second; Move advances the position by Velocity * dt each tick.
		/// </summary>
		protected Vector2D _velocity;
		/// <summary>
		/// Scalar speed that the spin path of UpdateVelocity uses to rebuild the velocity along the
		/// new angle.
		/// </summary>
		private float _currentSpeed;
		/// <summary>
		/// Counts GetEntityState calls since OnStart; only the first call checks how late the
		/// projectile is being sent.
		/// </summary>
		private int _serializecount;
		/// <summary>
		/// A non-zero value switches UpdateVelocity to the curving mode. It is set in Fire and sent
		/// in the net state.
		/// </summary>
		private float _spinTwist;

		protected BasePlayerController _instigator;
		protected Weapon _weapon;
		protected Weapon _parentWeapon;

		/// <summary>
		/// NetworkTime at firing. Lifetime and the server-side expiry measure from it, and clients
		/// overwrite it from the server state.
		/// </summary>
		protected double _fireTime;
		private bool _wallStuck;
		/// <summary>
		/// Absolute network time at which a stuck projectile detonates. On an exploded predicted
		/// copy it is reused as the time to remove that copy.
		/// </summary>
		private double _stickExplodeTime;

		private bool _isDoubleDamage;

		private IMoveableEntity _stuckEntity;
		/// <summary>
		/// Network ID captured in Stick. The server explodes the projectile at once if the stuck
		/// entity's ID stops matching it.
		/// </summary>
		private NetworkEntityID _stuckID;

		/// <summary>
		/// Delegate to HitscanFilter, created once in OnStart and reused for every hitscan.
		/// </summary>
		private Predicate<ICollider> _hitFilter;
		/// <summary>
		/// Set on a client once the projectile has exploded locally. The projectile then stays
		/// frozen until the server despawns it.
		/// </summary>
		private bool _shouldDestroyOnDespawn;
		/// <summary>
		/// When set, a client-side explosion destroys the projectile immediately instead of waiting
		/// for the server despawn.
		/// </summary>
		private bool _shouldDestroyOnPredict;
		/// <summary>
		/// Server-side guard checked by Detonate and set by Explode, so chain detonations do not
		/// run twice for one projectile.
		/// </summary>
		private bool _hasExploded;

		private Vector2D _startPos;
		private Vector2D _startVelocity;

		/// <summary>
		/// Local accumulated client time. Expiry uses it instead of network time for weapons with
		/// an explode time of 500 ms or less.
		/// </summary>
		private float _clientTimeLived;
		private bool _initialized;
		/// <summary>
		/// Client updates received before the first state arrived. SetEntityState logs the count.
		/// </summary>
		private int _triedUpdateCount;
		private FlameEntity _flameEntityTemplate;
		/// <summary>
		/// Matches a client's predicted projectile with the server copy for the same shot.
		/// </summary>
		private byte _shotSequence;

		private bool _isPredicted;

		/// <summary>
		/// Makes ClientExplodeProjectile run only once per spawn.
		/// </summary>
		private bool _exploded;

		private bool _wasFiredByCharacter;

		private bool _isFragment;


		/// <summary>
		/// Both events are cleared in Reset, so subscribers from a previous use of the pooled
		/// object are dropped.
		/// </summary>
		public event ProjectileExplodeHandler OnClientProjectileExploded;
		public event ProjectileBounceHandler OnClientProjectileBounced;

		/// <summary>
		/// A sticky projectile with a non-zero size keeps checking for hits while stuck to a wall
		/// instead of detonating on its fuse.
		/// </summary>
		private bool IsProximitySensor => WeaponInfo.IsSticky && WeaponInfo.ProjectileSize > 0;

		[Newtonsoft.Json.JsonIgnore]
		public Vector2D Velocity
		{
			get { return _velocity; }
			set { _velocity = value; }
		}

		[Newtonsoft.Json.JsonIgnore]
		public Vector2D StartPos => _startPos;

		[Newtonsoft.Json.JsonIgnore]
		public BasePlayerController Owner
		{
			get { return _instigator; }
			set { _instigator = value; }
		}

		[Newtonsoft.Json.JsonIgnore]
		public float Lifetime => (float)(GameInstance.Engine.NetworkTime - _fireTime);

		[Newtonsoft.Json.JsonIgnore]
		public Weapon WeaponInfo => _weapon;

		[Newtonsoft.Json.JsonIgnore]
		public Weapon ParentWeaponInfo
		{
			get { return _parentWeapon; }
			set { _parentWeapon = value; }
		}

		[Newtonsoft.Json.JsonIgnore]
		public Weapon KillWeaponInfo => _parentWeapon != null ? _parentWeapon : _weapon;

		[Newtonsoft.Json.JsonIgnore]
		public IMoveableEntity StuckEntity => _stuckEntity;

		[Newtonsoft.Json.JsonIgnore]
		public int KillCount { get; set; }

		[Newtonsoft.Json.JsonIgnore]
		public int InstigatorID => _instigator == null ? -1 : _instigator.PlayerID;

		[Newtonsoft.Json.JsonIgnore]
		public byte ShotSequence
		{
			get { return this._shotSequence; }
			set { this._shotSequence = value; }
		}

		[Newtonsoft.Json.JsonIgnore]
		public bool IsDoubleDamage
		{
			get { return this._isDoubleDamage; }
			set { this._isDoubleDamage = value; }
		}

		[Newtonsoft.Json.JsonIgnore]
		public bool IsWallStuck
		{
			get { return this._wallStuck; }
			set { this._wallStuck = value; }
		}

		[Newtonsoft.Json.JsonIgnore]
		public bool IsPredicted
		{
			get { return this._isPredicted; }
			set
			{
				// Turning prediction on also makes the next client explosion destroy the
				// projectile at once. Turning it off leaves that flag as it is.
				this._isPredicted = value;
				if (value)
					this._shouldDestroyOnPredict = true;
			}
		}

		[Newtonsoft.Json.JsonIgnore]
		public bool FiredByCharacter => this._wasFiredByCharacter;

		[Newtonsoft.Json.JsonIgnore]
		public bool Exploded => this._exploded;

		/// <summary>
		/// Position and angle are written by hand in GetEntityState, as start values.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		protected override bool AutoSerializePositionAngle => false;

		[Newtonsoft.Json.JsonIgnore]
		public bool IsFragment
		{
			get { return this._isFragment; }
			set { this._isFragment = value; }
		}

		/// <summary>
		/// Sends start values and the fire time rather than the current position, so each receiver
		/// rebuilds the flight by simulating from the start.
		/// </summary>
		public override StateType GetEntityState<StateType>(IServerClient targetClient, bool isInitialState)
		{
			StateType projectileState = base.GetEntityState<StateType>(targetClient, isInitialState);

			if(this.IsDestroyed)
			{
				this.Logger.LogError("Tried to serialize destroyed entity!");

				// avoid exception
				return projectileState;
			}

			projectileState.PosX = this._startPos.X;
			projectileState.PosY = this._startPos.Y;
			projectileState.Angle = this.Angle.WrapAngle();
			projectileState.VelX = this._startVelocity.X;
			projectileState.VelY = this._startVelocity.Y;
			projectileState.WasFiredByCharacter = this._wasFiredByCharacter;
			projectileState.IsFragment = this._isFragment;

			projectileState.HasInstigator = this.Owner != null;
			// Computed per receiving client. It is true only for the client that owns the
			// instigator, and that client uses it to take the shot sequence and to add its RTT.
			projectileState.IsOwner = this.Owner == null ? false : targetClient == this.Owner.OwnerClient;

			projectileState.IsWallStuck = this._wallStuck;
			projectileState.ShotSequence = this._shotSequence;

			if(projectileState.HasInstigator)
			{
				projectileState.InstigatorID = this.Owner.PlayerID;
			}

			if(this._weapon == null)
			{
				this.Logger.LogError("Attempted to serialize null weapon for projectile");
			}

			// Logs how late the first serialization is when it comes more than 0.25 s after
			// firing; a 0.4 s delay logs 400.
			if(this._serializecount == 0 && this.Engine.NetworkTime - this._fireTime > 0.25)
			{
				this.Logger.Log("WTF!?? Time behind on server: {0} ms", (int)((this.Engine.NetworkTime - this._fireTime) * 1000));
			}
			this._serializecount++;

			projectileState.FireTime = this._fireTime;
			// The receiver looks the weapon up by this data ID if it has none yet.
			projectileState.WeaponID = (ushort) ((BaseData) this._weapon).ID;
			projectileState.SpinTwist = this._spinTwist;

			projectileState.IsStuck = this._stuckEntity != null;
			if(this._stuckEntity != null)
			{
				projectileState.StuckToID = this._stuckEntity.NetworkID.Value;
			}
			return projectileState;
		}

		public override void SetEntityState(ProjectileEntityNetState state, double timestamp)
		{
			base.SetEntityState(state, timestamp);

			if(this.IsDestroyed)
			{
				this.Logger.LogError("Tried to set entity state for destroyed entity");
				return;
			}

			this.Angle = state.Angle;
			this._fireTime = state.FireTime;

			this._wasFiredByCharacter = state.WasFiredByCharacter;
			this._isFragment = state.IsFragment;

			// Only the owning client adopts the shot sequence, which is the one its predicted
			// copies use.
			if(state.IsOwner)
			{
				this._shotSequence = state.ShotSequence;
			}

			// The instigator is looked up by player ID only when it is missing or has changed.
			if(!state.HasInstigator)
			{
				this._instigator = null;
			}
			else if(this._instigator == null || this._instigator.PlayerID != state.InstigatorID)
			{
				this._instigator = GameInstance.FindPlayerByID(state.InstigatorID);
			}

			// The weapon is set only once; a WeaponID of 0 means none was sent.
			if(this._weapon == null && state.WeaponID != 0)
			{
				this.SetWeaponInfo(GameInstance.GameData.GetWeapon(state.WeaponID));
			}

			this._spinTwist = state.SpinTwist;

			// The fuse starts only on the first state that reports the projectile as stuck, so
			// repeated states do not extend it. The stuck entity is resolved again on every state.
			if(state.IsStuck)
			{
				if(this._stuckEntity == null)
					this._stickExplodeTime = this.Engine.NetworkTime + this.WeaponInfo.StickExplodeTime * 0.001f;

				this._stuckEntity = this.Engine.FindByID(new NetworkEntityID(state.StuckToID)) as IMoveableEntity;
			}

			// On the first state a client receives, the flight is rebuilt from the start values
			// and simulated forward to the present.
			if(this.Engine.ContextType == GameContext.CLIENT)
			{
				if(!_initialized)
				{
					if(this._triedUpdateCount > 0)
					{
						this.Logger.LogWarning("Projectile attempted to update for " + this._triedUpdateCount + " ticks before receiving initial state");
					}

					this.Position = new Vector2D(state.PosX, state.PosY);
					this._velocity.X = state.VelX;
					this._velocity.Y = state.VelY;

					this._startVelocity = this._velocity;
					this._startPos = this.Position;

					this._currentSpeed = this._velocity.Magnitude;
					this._clientTimeLived = 0;

					this._initialized = true;
					this._wallStuck = false;
					
					float extraTime = 0f;
					if(state.IsOwner)
					{
						extraTime = ((float) this.Engine.ClientContext.RTT * 0.001f);
					}
					float timestep = GameInstance.Timestep;
					// Elapsed time since firing, plus the RTT for the owner, plus two timesteps.
					// With NetworkTime 10.30, FireTime 10.20, an RTT of 80 ms and a timestep of
					// 0.02, this gives 0.22, or about 11 simulated steps.
					double timePassed = (this.Engine.NetworkTime - state.FireTime) + extraTime + timestep * 2;
					bool didFire = this._wasFiredByCharacter && state.IsOwner;
					// Only the owner's own character shots are handed to
					// ReplacePredictedProjectile. When it returns true, no fast-forward runs.
					bool replacePredicted = didFire && GameInstance.ReplacePredictedProjectile(this);

					if(timePassed >= 0 && !replacePredicted)
					{
						// The owner's shots and projectiles with a speed of 50 or less are
						// replayed. Faster projectiles from other sources start from their start
						// position.
						if(didFire || this._currentSpeed <= FAST_FORWARD_SPEED_THRESHOLD)
						{
							while(timePassed >= timestep)
							{
								this.OnClientUpdate(timestep);
								timePassed -= timestep;
							}
						}
					}
				}
			}

			// After any state from the server the projectile counts as initialized and no longer
			// as predicted.
			this._initialized = true;
			this._isPredicted = false;
		}

		public override void OnSilentDespawn()
		{
			// If the projectile already exploded locally, or never got its first state, it raises
			// Expired and is torn down now. Otherwise its next local explosion tears it down
			// immediately.
			if(this._shouldDestroyOnDespawn || !_initialized)
			{
				this.OnClientProjectileExploded?.Invoke(ProjectileExplodeCause.Expired, this.CalculateNormalDirection());
				this.Destroy();
				this.OnDespawn();
				this.Dispose();
			}
			else
			{
				this._shouldDestroyOnPredict = true;
			}
		}

		public override int GetUpdatePriority(IServerClient client)
		{
			// sticky projectiles should always update to maintain sync
			return this.WeaponInfo.IsSticky ? 1 : -1;
		}

		public override bool SilenceDestruction => true;

		/// <summary>
		/// Copies the editor-set fields that the base clone does not carry.
		/// </summary>
		public override CloneType CloneEntity<CloneType>()
		{
			CloneType clone = base.CloneEntity<CloneType>();
			(clone as ProjectileEntity).FlameEntityTemplate = this.FlameEntityTemplate;
			(clone as ProjectileEntity).FragmentMaxBounceSpeed = this.FragmentMaxBounceSpeed;
			(clone as ProjectileEntity).FragmentRandomVelocity = this.FragmentRandomVelocity;
			return clone;
		}

		/// <summary>
		/// Starts a pooled instance: clears the per-spawn state and the hit list, and stamps a
		/// provisional fire time that Fire overwrites.
		/// </summary>
		public override void OnStart()
		{
			base.OnStart();

			this._stuckEntity = null;
			this._wallStuck = false;
			this._tempHitList.Clear();
			this._fireTime = this.Engine.NetworkTime;
			this._hasExploded = false;
			this.KillCount = 0;
			this._serializecount = 0;
			this._shouldDestroyOnDespawn = false;
			this._shouldDestroyOnPredict = false;
			this._exploded = false;

			if(this._hitFilter == null)
			{
				this._hitFilter = this.HitscanFilter;
			}

			this._flameEntityTemplate = this.Engine.EntityTable.FindByGUID<FlameEntity>(this.FlameEntityTemplate);

			// Logs an error when a pooled instance still holds state that Reset should have
			// cleared.
			if(this._initialized || this._weapon != null)
			{
				this.Logger.LogError("Got projectile from pool which wasn't fully reset");
			}

			this._isFragment = false;

			GameInstance.RegisterProjectile(this);
		}

		/// <summary>
		/// Clears ownership, the weapon, event subscribers and the prediction flags before the
		/// instance goes back to the pool.
		/// </summary>
		public override void Reset()
		{
			base.Reset();

			this.OnClientProjectileBounced = null;
			this.OnClientProjectileExploded = null;
			this.Owner = null;
			this._weapon = null;
			this._parentWeapon = null;
			this._initialized = false;
			this._isDoubleDamage = false;
			this._triedUpdateCount = 0;
			this.VisualID = -1;
			this._isPredicted = false;
			this._shouldDestroyOnDespawn = false;
			this._shouldDestroyOnPredict = false;
		}

		public override void OnDestroy()
		{
			base.OnDestroy();

			GameInstance.UnregisterProjectile(this);

			// On the owning client, destroying a real (not predicted) projectile releases its shot
			// sequence through RemoveRealProjectile.
			if(this.Context == GameContext.CLIENT)
			{
				if(!this._isPredicted && this.Owner != null && this.Owner.IsOwner)
				{
					GameInstance.RemoveRealProjectile(this._shotSequence);
				}
			}
		}

		/// <summary>
		/// The checks run in a set order: waiting for the first state, forced explosion between
		/// rounds, frozen after exploding, lingering predicted copy, then stuck, wall-stuck and
		/// free flight.
		/// </summary>
		public override void OnClientUpdate(float dt)
		{
			base.OnClientUpdate(dt);

			if(!this._initialized)
			{
				this._triedUpdateCount++;
				return;
			}

			if(this._shouldDestroyOnPredict)
			{
				IGameMode gameMode = GameInstance.GameMode;

				// While the game mode is Starting or GameOver, projectiles marked to destroy on
				// prediction explode straight away with the Despawn cause.
				if(gameMode.State == GameState.Starting || gameMode.State == GameState.GameOver)
				{
					this.ClientExplodeProjectile(ProjectileExplodeCause.Despawn, this.CalculateNormalDirection());
				}
			}

			// A real projectile that already exploded stays frozen until the server despawns it.
			if(this._shouldDestroyOnDespawn && !this._isPredicted)
			{
				return;
			}

			// A predicted copy that exploded lingers until _stickExplodeTime, which
			// ClientExplodeProjectile sets one second ahead, and is then removed.
			if(this._exploded && this._isPredicted)
			{
				if(this.Engine.NetworkTime >= this._stickExplodeTime)
				{
					GameInstance.RemovePredictedProjectile(this._shotSequence);
					this.Destroy();
					this.Dispose();
				}
				return;
			}

			Vector2D lastPosition = this.Position;

			// handle sticking and explosion for server
			if(this._stuckEntity != null)
			{
				this.Position = this._stuckEntity.Position;

				// True only for a damageable entity that is no longer alive; an entity that is not
				// damageable never counts as dead.
				bool entityDead = (this._stuckEntity as IDamageable)?.IsAlive == false;

				if(this.Engine.NetworkTime >= this._stickExplodeTime || entityDead)
				{
					// Releases the entity and marks the projectile wall-stuck so later updates no
					// longer move it.
					this._stuckEntity = null;
					this._wallStuck = true;
					this.ClientExplodeProjectile(ProjectileExplodeCause.StickyExploded, this.CalculateNormalDirection());
				}
			}
			// handle explosion time for sticky projectile hit on wall
			else if(this._wallStuck && this.WeaponInfo.IsSticky && this.Engine.NetworkTime >= this._stickExplodeTime)
			{
				this.ClientExplodeProjectile(ProjectileExplodeCause.StickyExploded, this.CalculateNormalDirection());
			}
			// rest of the stuff
			else if(!this._wallStuck)
			{
				this.UpdateVelocity(dt);

				// The velocity before the bounce, kept for Fragment, because Move replaces
				// Velocity with the reflected one.
				Vector2D linearVelocity = this._velocity;
				bool hitGeometry = this.Move(this.Velocity * dt, out bool bounced, out Vector2D normal);

				// True when Move left the projectile stopped, either because ForceBounce is zero
				// or because the bounce reduced the velocity to zero.
				if(hitGeometry)
				{
					this._wallStuck = true;
					this._stickExplodeTime = this.Engine.NetworkTime + this.WeaponInfo.StickExplodeTime * 0.001f;

					// Non-incendiary fragments are predicted only on the owning client, and the
					// parent explodes with them.
					if(this.WeaponInfo.IsFragmenting && this.Owner != null && this.Owner.IsOwner && !WeaponInfo.IsIncendiary)
					{
						this.Fragment(linearVelocity, normal);
						this.ClientExplodeProjectile(ProjectileExplodeCause.HitStaticGeo, normal);
					}

					// Non-sticky projectiles explode on geometry. Sticky ones wait for their fuse;
					// a second explode call is ignored because of the _exploded flag.
					if(!WeaponInfo.IsSticky)
					{
						this.ClientExplodeProjectile(ProjectileExplodeCause.HitStaticGeo, normal);
					}	
				}
				if(bounced && this.OnClientProjectileBounced != null)
				{
					this.OnClientProjectileBounced?.Invoke(normal);
				}

				// Clipping weapons skip hit checks, except proximity sensors already resting on a
				// wall.
				bool canBeClipped = !WeaponInfo.IsClipping || (this.IsProximitySensor && this._wallStuck);
				if(canBeClipped && this.CheckDamage(lastPosition, this.Position))
				{
					if(this._weapon.IsSticky)
					{
						// Only the owner's client sticks to the first target and restarts the
						// fuse; other clients get the stuck state from the server.
						if(this.Owner != null && this.Owner.IsOwner)
						{
							this._stickExplodeTime = this.Engine.NetworkTime + this.WeaponInfo.StickExplodeTime * 0.001f;
							this.Stick(this._tempCheckDamageList[0] as IMoveableEntity);
						}
					}
					else if(!this._weapon.IsPenetrating)
					{
						this.ClientExplodeProjectile(ProjectileExplodeCause.HitDamageable, this.CalculateNormalDirection());
					}
				}

				float lifeTime = (float)(this.Engine.NetworkTime - this._fireTime);
				this._clientTimeLived += dt * DEBUG_SPEED;

				// Short fuses use local time. For an ExplodeTime of 300 ms the threshold is 0.3 -
				// 0.0125 = 0.2875 s of accumulated dt.
				if(this.WeaponInfo.ExplodeTime <= 500)
				{
					// important for weapons with a super low explode time
					lifeTime = this._clientTimeLived;
				}
				if(lifeTime >= (this.WeaponInfo.ExplodeTime * 0.001f / DEBUG_SPEED) - PROJECTILE_DESTRUCT_TOLERANCE)
				{
					// Marked wall-stuck so it stops moving after the expiry explosion.
					this._wallStuck = true;
					this.ClientExplodeProjectile(ProjectileExplodeCause.Expired, this.CalculateNormalDirection());
				}
			}
		}

		public Vector2D CalculateNormalDirection()
		{
			// With Angle 0, rotating (1, 0) by 180 gives (-1, 0), which points back along the
			// flight path.
			return Vector2D.Rotate(ProjectileEntity.RIGHT, this.Angle + 180);
		}

		/// <summary>
		/// Server authority: applies stuck fuses, moves the projectile, deals direct and splash
		/// damage, fragments or spawns flames, and despawns.
		/// </summary>
		public override void OnServerUpdate(float dt)
		{
			base.OnServerUpdate(dt);

			// explode sticky projectiles where wallstuck
			// unless they're proximity sensors
			if(this._stuckEntity != null)
			{
				// If the stuck entity's ID changed since Stick, the projectile despawns without
				// dealing damage.
				if(this._stuckID != this._stuckEntity.NetworkID)
				{
					this.ServerExplodeProjectile();
					return;
				}

				this.Position = this._stuckEntity.Position;

				bool entityDead = (this._stuckEntity as IDamageable)?.IsAlive == false;

				if(this.Engine.NetworkTime >= this._stickExplodeTime || entityDead)
				{
					// The stuck target takes the full direct hit with a fixed (0, 10) push. The
					// radial Explode then ignores that target, so it is not damaged twice.
					if(this.WeaponInfo.DamageRadius > 0)
					{
						var dmge = this._stuckEntity as IDamageable;

						if(dmge != null)
						{
							dmge.ReceiveMessage(new DamageMessage(this.WeaponInfo.Damage * (this._isDoubleDamage ? 2 : 1) * (this.Owner.QuadDamage ? 4 : 1),
																  this.WeaponInfo.IsStun ? 1f : 0f,
																  this.GetHeat(),
																  this.WeaponInfo.CanGib,
																  this.Owner,
																  this,
																  this.KillWeaponInfo,
																  new Vector2D(0, 10))
							);
						}

						this.Explode(this.Owner, this.WeaponInfo.DamageRadius * UNITS_PER_PIXEL, this.WeaponInfo.Damage, this._stuckEntity as IDamageable, this.KillWeaponInfo);
					}

					this.ServerExplodeProjectile();
				}
				return;
			}
			else if(this._wallStuck && !IsProximitySensor)
			{
				if(this.Engine.NetworkTime >= this._stickExplodeTime)
				{
					if(this.WeaponInfo.DamageRadius > 0)
					{
						this.Explode(this.Owner, this.WeaponInfo.DamageRadius * UNITS_PER_PIXEL, this.WeaponInfo.Damage, null, this.KillWeaponInfo);
					}

					this.ServerExplodeProjectile();
				}

				return;
			}

			// bouncing
			this.UpdateVelocity(dt);

			Vector2D lastPosition = this.Position;
			Vector2D linearVelocity = this._velocity;

			Vector2D fireDirection = this._velocity.Normalized;

			// With a near-zero velocity the fire direction becomes zero, so direct-hit knockback
			// is zero as well.
			if(MathUtils.ApproximatelyZero(this._velocity.SquareMagnitude))
			{
				fireDirection = Vector2D.Zero;
			}

			bool bounced;
			bool hitGeometry = false;
			// Move overwrites this normal whenever it runs. It keeps this value only while the
			// projectile is wall-stuck.
			Vector2D normal = this._velocity.Normalized;

			if(!this._wallStuck && this.Move(this.Velocity * dt, out bounced, out normal))
			{
				// A sticky projectile that touches geometry sticks to the wall, starts its fuse
				// and skips the hit check for this tick.
				if(this.WeaponInfo.IsSticky)
				{
					this._wallStuck = true;
					this._stickExplodeTime = this.Engine.NetworkTime + this.WeaponInfo.StickExplodeTime * 0.001f;
					return;
				}
				else
				{
					hitGeometry = true;
				}
			}
			
			bool canBeClipped = !WeaponInfo.IsClipping || (this.IsProximitySensor && this._wallStuck);
			if(canBeClipped && this.CheckDamage(lastPosition, this.Position))
			{
				for (int i = 0; i < this._tempCheckDamageList.Count; i++)
				{
					var checkDamage = this._tempCheckDamageList[i];

					// An unstuck sticky projectile attaches to the first target hit, counts the
					// hit for the owner and stops processing.
					if(!this._wallStuck && this.WeaponInfo.IsSticky)
					{
						this._stickExplodeTime = this.Engine.NetworkTime + this.WeaponInfo.StickExplodeTime * 0.001f;
						this.Stick(checkDamage as IMoveableEntity);

						if(this.WeaponInfo.WeaponTypeID != 0 && this.Owner != null)
						{
							this.Owner.TotalHits++;
						}
						return;
					}

					if(!this.WeaponInfo.IsPenetrating || !this._tempHitList.Contains(checkDamage))
					{
						float knockback = this.WeaponInfo.HitKnockback * UNITS_PER_PIXEL * this.KnockbackMultiplier;

						if(this._isDoubleDamage)
						{
							knockback *= 2;
						}

						// Direct damage multiplies Damage by 2 for double damage and by 4 for quad
						// damage; Damage 20 with both gives 160.
						checkDamage.ReceiveMessage(new DamageMessage(this.WeaponInfo.Damage * (this._isDoubleDamage ? 2 : 1) * (this.Owner.QuadDamage ? 4 : 1), 
																	 this.WeaponInfo.IsStun ? 1f : 0f,
																	 this.GetHeat(),
																	 this.WeaponInfo.CanGib,
																	 this.Owner,
																	 this,
																	 this.KillWeaponInfo,
																	 fireDirection * knockback)
															);

						// TotalHits is counted once per projectile, at the first target it
						// damages, and only for a weapon type other than 0.
						if(this._tempHitList.Count == 0 && this._weapon.WeaponTypeID != 0 && this.Owner != null)
						{
							this.Owner.TotalHits++;
						}

						this._tempHitList.Add(checkDamage);

						// Splash damage after a direct hit excludes the target hit directly.
						if(this.WeaponInfo.DamageRadius > 0)
						{
							this.Explode(this.Owner, this.WeaponInfo.DamageRadius * UNITS_PER_PIXEL, this.WeaponInfo.Damage, checkDamage, this.KillWeaponInfo);
						}
					}

					// A non-penetrating projectile ends after the first entry; a penetrating one
					// goes through every entry.
					if(!this.WeaponInfo.IsPenetrating)
					{
						this.ServerExplodeProjectile();
						return;
					}
				}
			}

			if(hitGeometry)
			{
				if(this.WeaponInfo.DamageRadius > 0)
				{
					this.Explode(this.Owner, this.WeaponInfo.DamageRadius * UNITS_PER_PIXEL, this.WeaponInfo.Damage, null, this.KillWeaponInfo);
				}

				// Fragmenting incendiaries lay a flame carpet and other fragmenting weapons split.
				// A non-fragmenting incendiary places one flame, and only on a surface whose
				// normal points up.
				if(this.WeaponInfo.IsFragmenting)
				{
					if(this.WeaponInfo.IsIncendiary)
					{
						this.Carpet(this.Position, normal);
					}
					else
					{
						this.Fragment(linearVelocity, normal);
					}
				}
				else if(this.WeaponInfo.IsIncendiary && normal.Y > 0)
				{
					if(this._flameEntityTemplate == null)
					{
						throw new InvalidOperationException("Missing or invalid flame entity template reference");
					}

					this.SpawnFlame(this.Position);
				}

				this.ServerExplodeProjectile();
				return;
			}
			else if(this.Lifetime >= (this._weapon.ExplodeTime * 0.001f / DEBUG_SPEED) - PROJECTILE_DESTRUCT_TOLERANCE - dt)
			{
				if(this.WeaponInfo.DamageRadius > 0)
				{
					this.Explode(this.Owner, this.WeaponInfo.DamageRadius * UNITS_PER_PIXEL, this.WeaponInfo.Damage, null, this.KillWeaponInfo);
				}

				if(this.WeaponInfo.IsFragmenting && !this.WeaponInfo.IsIncendiary)
				{
					// A null normal means no reflection and no offset of the fragment start
					// position.
					this.Fragment(linearVelocity, null);
				}

				this.ServerExplodeProjectile();
				return;
			}
		}
		public override void DrawDebugOverlay()
		{
			base.DrawDebugOverlay();

			if(this.Context == GameContext.CLIENT)
			{
				// Yellow on the client, red on the server.
				this.DebugDrawer.SetColor(1, 1, 0, 1);
			}
			else
			{
				this.DebugDrawer.SetColor(1, 0, 0, 1);
			}

			this.DebugDrawer.DrawCircle(this.Position.X, this.Position.Y, IGNORE_OWNER_TIMER);

			this.DebugDrawer.DrawLabel(this.Position.X + IGNORE_OWNER_TIMER, this.Position.Y + IGNORE_OWNER_TIMER, this._shotSequence.ToString());

			if(this.Context == GameContext.CLIENT)
			{
				this.DebugDrawer.DrawLabel(this.Position.X, this.Position.Y + 0.5f, "Exploded: " + this._exploded.ToString());
				this.DebugDrawer.DrawLabel(this.Position.X, this.Position.Y + 0.75f, "Predicted: " + this._isPredicted.ToString());
				this.DebugDrawer.DrawLabel(this.Position.X, this.Position.Y + 1f, "Waiting to despawn: " + this._shouldDestroyOnDespawn.ToString());
			}

			this.DebugDrawer.SetColor(1, 1, 1, 1);
		}

		/// <summary>
		/// Two modes. A non-zero spin steers the velocity by turning Angle; otherwise gravity and
		/// acceleration change the velocity and ForceRotation turns only Angle.
		/// </summary>
		private void UpdateVelocity(float dt)
		{
			if(MathUtils.NonZero(this._spinTwist))
			{
				// will cause curves
				if(MathUtils.NonZero(this._weapon.ForceCurve))
				{
					// The turn rate is sin(spin) * ForceCurve, converted to degrees, times 60 per
					// second. The spin then grows by the factor (1 + dt): a spin of 0.04 with a dt
					// of 0.02 becomes 0.0408.
					this.Angle += (this._spinTwist.Sin() * this._weapon.ForceCurve) * MathUtils.ToDegrees * 60f * dt;
					this._spinTwist += dt * this._spinTwist;
				}
				else
				{
					this.Angle += this._spinTwist * 60f * dt;
				}

				// Keeps the current speed, applies the optional (1 + a*dt) acceleration, and
				// points the velocity along the new Angle, so gravity does not act in this mode.
				this._currentSpeed = this.Velocity.Magnitude;

				if(MathUtils.NonZero(this._weapon.ForceAccleration))
				{
					this._currentSpeed *= (1 + this._weapon.ForceAccleration * dt);
				}

				this.Velocity = Vector2D.Rotate(new Vector2D(this._currentSpeed, 0f), this.Angle);
			}
			else
			{
				// ForceGravity is given in pixels and converted by UNITS_PER_PIXEL, then pulls
				// down along -Y.
				this.Velocity += new Vector2D(0, -this._weapon.ForceGravity * UNITS_PER_PIXEL) * dt;

				if(MathUtils.NonZero(this._weapon.ForceAccleration))
				{
					this.Velocity *= (1 + this._weapon.ForceAccleration * dt);
				}

				this.Angle += this._weapon.ForceRotation * dt;
			}
		}

		/// <summary>
		/// Casts from the current position to the target. On a hit it moves the projectile 0.01 off
		/// the surface so the next cast does not start inside it, then reflects the velocity.
		/// Returns true when the projectile has stopped.
		/// </summary>
		private bool Move(Vector2D delta, out bool bounced, out Vector2D normal)
		{
			bounced = false;
			normal = Vector2D.Zero;
			Vector2D position = this.Position;
			Vector2D target = position + delta;

			if(GameInstance.GameArena.Raycast(ref position, ref target, ProjectileEntity.MASK_PENETRATE_BRIDGE, out RayHit2D hit))
			{
				this.Position = hit.Point + hit.Normal * 0.01f;
				normal = hit.Normal;
				Vector2D prevVelocity = this.Velocity;
				// Restitution is ForceBounce * 2.
				this.Velocity = this.Bounce(this.Velocity, hit.Normal, this.WeaponInfo.ForceBounce * 2);
				// A ForceBounce of zero stops the projectile dead and reports a geometry hit.
				if(this.WeaponInfo.ForceBounce.ApproximatelyZero())
				{
					this.Velocity = Vector2D.Zero;
					return true;
				}

				// for bounce sounds
				if(prevVelocity.SquareMagnitude >= MIN_BOUNCE_THRESHOLD_SQR)
				{
					bounced = true;
				}
			}
			else
			{
				this.Position = target;
			}

			// Also true without a hit when the velocity is already zero.
			return this.Velocity.Magnitude <= float.Epsilon;
		}

		/// <summary>
		/// Reflects the velocity about the normal and scales it by restitution. With v = (3, -4), n
		/// = (0, 1) the dot product is -4, giving (0, 8) + (3, -4) = (3, 4). Motion parallel to the
		/// surface returns zero.
		/// </summary>
		private Vector2D Bounce(Vector2D velocity, Vector2D normal, float restitution)
		{
			float dot = Vector2D.Dot(velocity, normal);

			if(dot.ApproximatelyZero())
			{
				return Vector2D.Zero;
			}

			return (normal * dot * -2 + velocity) * restitution;
		}

		/// <summary>
		/// Sweeps the segment with the projectile's size against the world rewound by the owner's
		/// latency, fills _tempCheckDamageList and restores the world.
		/// </summary>
		private bool CheckDamage(Vector2D start, Vector2D end)
		{
			bool damaged = false;
			this._tempCheckDamageList.Clear();

			// The owner's own controlled entity is kept out of the rewind during the check.
			if(this.Owner != null && this.Owner.ControlledEntity != null)
			{
				this.Owner.ControlledEntity.DisableRewinding = true;
			}

			if(this.Owner != null && this.Owner.OwnerClient != null)
			{
				// Latency example with an RTT of 200 ms, 3 queued inputs and a timestep of 0.02:
				// 0.2 + 0.15 + 0.06 = 0.41, minus 0.1 because RTT is above 150, gives 0.31. An RTT
				// of 400 would give 0.51, which is capped to 0.5.
				float inputQueueDelay = (this.Owner.ControlledEntity != null ? this.Owner.ControlledEntity.InputQueueCount : 0) * GameInstance.Timestep;
				float k_serverLatencyEstimate = this.Owner.OwnerClient.RTT * 0.001f + 0.15f;
				float totalLatencyEstimate = k_serverLatencyEstimate + inputQueueDelay;

				float localLatencyOffset = this.Owner.OwnerClient.RTT > 150 ? 0.1f : 0f;
				totalLatencyEstimate = MathUtils.Max(totalLatencyEstimate - localLatencyOffset, 0f);

				if(totalLatencyEstimate >= CAP_LAG_COMPENSATION)
				{
					totalLatencyEstimate = CAP_LAG_COMPENSATION;
				}

				this.Engine.Rewind(this.Engine.NetworkTime - totalLatencyEstimate);
			}

			// Penetrating weapons collect every hit along the segment; other weapons collect only
			// the first.
			if(this._weapon.IsPenetrating)
			{
				this._rayHitList.Clear();
				GameInstance.CheckHitscanAll(start, end, this.WeaponInfo.ProjectileSize, false, this._rayHitList, this._hitFilter);

				damaged = this._rayHitList.Count > 0;

				for (int i = 0; i < this._rayHitList.Count; i++)
				{
					this._tempCheckDamageList.Add(this._rayHitList[i].HitCollider as IDamageable);
				}
			}
			else
			{
				damaged = GameInstance.CheckHitscan(start, end, this.WeaponInfo.ProjectileSize, false, out RayHit2D hitscanHit, this._hitFilter);
				
				if(damaged)
				{
					this._tempCheckDamageList.Add(hitscanHit.HitCollider as IDamageable);
				}
			}

			// Restore runs under the same condition as Rewind, so the two calls stay paired.
			if(this.Owner != null && this.Owner.OwnerClient != null)
			{
				this.Engine.Restore();
			}


			if(this.Owner != null && this.Owner.ControlledEntity != null)
			{
				this.Owner.ControlledEntity.DisableRewinding = false;
			}

			return damaged;
		}

		/// <summary>
		/// Accepts only damageables not yet hit that pass the player filter. Ownable colliders
		/// without an owner are rejected, and the owner's own ones are ignored for a short time.
		/// </summary>
		private bool HitscanFilter(ICollider collider)
		{
			IDamageable dmg = collider as IDamageable;
			if(dmg == null)
			{
				return false;
			}

			// damage is dealt already
			if(!NorviRioCore.PlayerHitscanFilter(collider) || this._tempHitList.Contains(dmg))
			{
				return false;
			}

			if(collider is IOwnableEntity)
			{
				IOwnableEntity own = collider as IOwnableEntity;

				if(own.Owner == null)
				{
					return false;
				}

				if(own.Owner == this.Owner)
				{
					// The owner's own colliders become hittable after 0.25 s, or at once for a
					// SentryRobotBase when the weapon has a weapon type.
					return this.Lifetime >= IGNORE_OWNER_TIMER || ((collider is SentryRobotBase) && this._weapon.WeaponType != null);
				}
			}
			return true;
		}

		/// <summary>
		/// Takes the fire time from other, explodes this copy without a force if other exploded,
		/// and copies motion only when the start positions and velocities differ by less than 0.1
		/// squared, which is about 0.316 in length.
		/// </summary>
		public bool CopyPredictedProjectile(ProjectileEntity other)
		{
			Vector2D startOffset = this._startPos - other._startPos;
			Vector2D startVelocity = this._startVelocity - other._startVelocity;

			// ~HACK
			this._fireTime = other._fireTime;

			if(other._exploded)
			{
				this.ClientExplodeProjectile(ProjectileExplodeCause.Despawn, this.CalculateNormalDirection(), false);
			}

			if(startOffset.SquareMagnitude < 0.1f && startVelocity.SquareMagnitude < 0.1f)
			{
				this.Position = other.Position;
				this.Velocity = other.Velocity;
				this._clientTimeLived = other._clientTimeLived;
				this._wallStuck = other._wallStuck;
				this._stickExplodeTime = other._stickExplodeTime;
				
				return true;
			}

			return false;
		}

		public void ClientExplodeProjectile(ProjectileExplodeCause cause, Vector2D hitNormal, bool predictForce = true)
		{
			if(this._exploded)
			{
				return;
			}
			this._exploded = true;

			// predict force for the owner
			if(predictForce && this.Owner != null && this.Owner.IsOwner && this.Owner.ControlledEntity is CharacterEntity)
			{
				CharacterEntity ourControlledEntity = this.Owner.ControlledEntity as CharacterEntity;
				Vector2D ourPos = ourControlledEntity.Position;
				Vector2D dir = ourPos - this.Position;
				float dist = dir.Magnitude;

				float radius = this.WeaponInfo.DamageRadius * UNITS_PER_PIXEL;

				if(dist <= radius)
				{
					// At zero distance the push goes straight up.
					if(dist <= float.Epsilon)
					{
						dir = new Vector2D(0, 1);
					}
					else
					{
						dir /= dist;
					}

					float dmgFactor = (1f - (dist / radius));
					float knockback = this.WeaponInfo.HitKnockback * UNITS_PER_PIXEL * this.KnockbackMultiplier;
					Vector2D ourForceAffect = dir * dmgFactor * knockback;
					ourControlledEntity.AddForce(ourForceAffect);
				}
			}

			this.OnClientProjectileExploded?.Invoke(cause, hitNormal);

			// cleanup
			if(this._isPredicted)
			{
				this._stickExplodeTime = this.Engine.NetworkTime + 1;
				return;
			}

			if(this._shouldDestroyOnPredict)
			{
				this.Destroy();
				this.OnDespawn();
				this.Dispose();
			}
			else
			{
				this._shouldDestroyOnDespawn = true;
			}
		}

		private void ServerExplodeProjectile()
		{
			// Sends the despawn to clients before destroying the projectile locally.
			this.Engine.ServerContext.Despawn(this);
			this.Destroy();
		}

		/// <summary>
		/// Replaces the nearest flame of the same owner within half the template radius by a new
		/// flame at that flame's spot. A radius of 2 gives a merge radius of 1, compared against
		/// squared distances.
		/// </summary>
		private void SpawnFlame(Vector2D pos)
		{
			// check for a nearby flame first, and replace it with us if so
			this._tempFlameList.Clear();
			GameInstance.GetEntitiesOfType<FlameEntity>(this._tempFlameList);

			FlameEntity closeFlame = null;
			float minDist = float.PositiveInfinity;
			float mergeRadius = this._flameEntityTemplate.Radius * 0.5f;

			if(this._tempFlameList.Count > 0)
			{
				for (int i = 0; i < this._tempFlameList.Count; i++)
				{
					FlameEntity flame = this._tempFlameList[i];

					if(flame.IsDestroyed)
					{
						continue;
					}

					if(flame.Owner != this.Owner)
					{
						continue;
					}

					float dist = (flame.Position - pos).SquareMagnitude;
					if(dist > mergeRadius * mergeRadius)
					{
						continue;
					}

					if(dist < minDist)
					{
						minDist = dist;
						closeFlame = flame;
					}
				}
			}

			if(closeFlame != null)
			{
				pos = closeFlame.Position;

				// despawn and destroy immediately
				this.Engine.ServerContext.Despawn(closeFlame);
				closeFlame.Destroy();
			}

			FlameEntity newFlame = GameInstance.Instantiate<FlameEntity>(this._flameEntityTemplate);
			newFlame.Position = pos;
			newFlame.Owner = this.Owner;
			newFlame.WeaponInfo = this.KillWeaponInfo;

			this.Engine.ServerContext.Spawn(newFlame);
		}

		protected float GetHeat()
		{
			if(this.WeaponInfo.IsIncendiary == false)
			{
				return 0;
			}

			// Heat is twice the shot interval in seconds; a ShootInterval of 250 ms gives a fire
			// rate of 4, a gap of 0.25 s and a heat of 0.5.
			float fireRate = 1000f / this.WeaponInfo.ShootInterval;
			float timeBetweenShots = 1f / fireRate;
			return timeBetweenShots * 2f;
		}

		/// <summary>
		/// Used for chain detonation. The _hasExploded guard stops a projectile from being
		/// detonated twice by neighbouring explosions.
		/// </summary>
		protected void Detonate(BasePlayerController instigator, Weapon sourceWeapon)
		{
			if(this._hasExploded)
			{
				return;
			}

			{
				// Broadcasts an unreliable ordered message carrying this projectile's network ID
				// before the damage is applied.
				DataWriter dw = this.Engine.ServerContext.BeginMessage(42);
				dw.WriteUInt32(this.NetworkID.Value);
				this.Engine.ServerContext.EndMessage(dw, Neon.Core.QoSChannel.UNRELIABLE_ORDERED);
			}

			this._hasExploded = true;

			if(sourceWeapon == null)
			{
				sourceWeapon = this.KillWeaponInfo;
			}

			if(this.WeaponInfo.DamageRadius > 0)
			{
				this.Explode(instigator, this.WeaponInfo.DamageRadius * UNITS_PER_PIXEL, this.WeaponInfo.Damage, null, sourceWeapon);
			}

			this.ServerExplodeProjectile();
		}

		private void Carpet(Vector2D pos, Vector2D normal)
		{
			FlameEntity carpetTemplate = this.Engine.EntityTable.FindByGUID<FlameEntity>(this.FlameEntityTemplate);

			if(carpetTemplate == null)
			{
				throw new InvalidOperationException("Missing or invalid flame entity template reference");
			}

			// The carpet starts half a unit off the surface, along the surface tangent: a normal
			// of (0, 1) gives a direction of (1, 0).
			Vector2D carpetPos = pos + normal * 0.5f;
			Vector2D carpetDirection = new Vector2D(normal.Y, -normal.X);
			Vector2D carpetNormal = normal;

			Vector2D bombPos = pos + new Vector2D(0, -4);

			// check if right under the bomb is ground		
			if(GameInstance.GameArena.Raycast(ref pos, ref bombPos, MASK_PENETRATE_BRIDGE, out RayHit2D hit))
			{
				this.SpawnFlame(hit.Point);
				carpetNormal = hit.Normal;
				carpetDirection = new Vector2D(carpetNormal.Y, -carpetNormal.X);
			}
			else
			{
				return;
			}

			// walk on wall
			this.WalkCarpet(carpetTemplate, carpetPos, carpetDirection, carpetNormal, 1);
			this.WalkCarpet(carpetTemplate, carpetPos, carpetDirection, carpetNormal, -1);
		}

		/// <summary>
		/// Each step moves one unit along the tangent, climbing onto any wall in the way. It then
		/// casts 4 units against the normal and places a flame only on ground that faces up, and
		/// stops when there is none.
		/// </summary>
		private void WalkCarpet(FlameEntity template, Vector2D cpos, Vector2D cdir, Vector2D cnorm, float dir)
		{
			RayHit2D hit;

			// at most, a 4 unit wide tile should be created
			for (int i = 0; i < 4; i++)
			{
				Vector2D bottom = cpos + cdir * dir * 1f;

				// can we reach the next step?
				if(GameInstance.GameArena.Raycast(ref cpos, ref bottom, MASK_PENETRATE_BRIDGE, out hit))
				{
					cpos = hit.Point + hit.Normal * 0.5f;
					cdir = new Vector2D(hit.Normal.Y, -hit.Normal.X);
					cnorm = hit.Normal;
				}
				else
				{
					cpos = bottom;
				}

				bottom = cpos + cnorm * -4f;
				
				// see if theres still ground near us, and that it looks semi-horizontal
				if(GameInstance.GameArena.Raycast(ref cpos, ref bottom, MASK_PENETRATE_BRIDGE, out hit) && hit.Normal.Y > 0)
				{
					this.SpawnFlame(hit.Point);
					cpos = hit.Point + hit.Normal * 0.5f;
					cnorm = hit.Normal;
					cdir = new Vector2D(cnorm.Y, -cnorm.X);
				}
				else
				{
					break;
				}
			}
		}

		protected void Fragment(Vector2D velocity, Vector2D? normal)
		{
			// A ChildWeaponID of 0 means the weapon has no fragments.
			if(this._weapon.ChildWeaponID == 0)
			{
				return;
			}

			// https://www.cs.uaf.edu/2017/fall/cs301/lecture/09_13_collision_response.html

			Weapon fragment = GameInstance.GameData.GetWeapon(this._weapon.ChildWeaponID);

			if(normal.HasValue)
			{
				// after bounce
				velocity = this.Bounce(velocity, normal.Value, 1f);
			}

			// Caps the length: a velocity of length 12 becomes length 8.
			if(velocity.SquareMagnitude > this.FragmentMaxBounceSpeed * this.FragmentMaxBounceSpeed)
			{
				velocity = velocity.Normalized * this.FragmentMaxBounceSpeed;
			}

			Vector2D BA = velocity.Normalized;
			// The direction rotated by -90 degrees, used for the sideways spread.
			Vector2D vTan = new Vector2D(BA.Y, -BA.X);

			// Null when the controlled entity is not a CharacterEntity; fragments then keep the
			// default shot sequence.
			CharacterEntity casting = this._instigator.ControlledEntity as CharacterEntity;

			// ShotSequence 3 seeds the generator with 768.
			this._rng.SetSeed((uint) this.ShotSequence << 8);

			for (int i = 0; i < fragment.ShootAmount; i++)
			{
				float ran1 = (float)this._rng.NextDouble() * this.FragmentRandomVelocity;
				float ran2 = ((float)this._rng.NextDouble() * 2f - 1f) * this.FragmentRandomVelocity * 2;

				Vector2D newVelocity = velocity + BA * ran1 + vTan * ran2;

				// Each fragment is a new instance of the same spawn template as this projectile.
				var newProj = GameInstance.Instantiate(this.Engine.EntityTable.FindBySpawnID(this.SpawnID) as ProjectileEntity);

				newProj.Position = this.Position;

				// push up just a tad on the bomb for punched projectiles

				if(normal.HasValue)
				{
					newProj.Position += normal.Value * 0.1f;
				}

				newProj.SetWeaponInfo(fragment);
				newProj.ParentWeaponInfo = this.KillWeaponInfo;
				newProj.IsFragment = true;
				byte? shotID = casting?.GetNextShotID();
				if(shotID.HasValue)
				{
					newProj.ShotSequence = shotID.Value;
				}
				// Fragments are predicted when created on a client. Double damage is copied after
				// Fire.
				newProj.Fire(this.Owner, newVelocity, this.Context == GameContext.CLIENT, this._wasFiredByCharacter);
				newProj._isDoubleDamage = this._isDoubleDamage;
			}
		}

		/// <summary>
		/// Linear falloff: a target at distance 1 inside a radius of 4 gets 0.75 of the damage, so
		/// 40 becomes 30 after truncation, or 60 with double damage. Exploding weapons then
		/// detonate other exploding projectiles within the radius.
		/// </summary>
		protected void Explode(BasePlayerController instigator, float radius, float damage, IDamageable ignore, Weapon killWeapon)
		{
			this._hasExploded = true;

			this._tempExplodeList.Clear();
			GameInstance.GetEntitiesOfType<IDamageable, IMoveableEntity>(this._tempExplodeList);

			for (int i = 0; i < this._tempExplodeList.Count; i++)
			{
				if(this._tempExplodeList[i] == ignore)
				{
					continue;
				}

				if(!this._tempExplodeList[i].IsAlive)
				{
					continue;
				}

				if(!this._tempExplodeList[i].CanTakeDamage)
				{
					continue;
				}

				Vector2D targetPos = (this._tempExplodeList[i] as IMoveableEntity).Position;
				Vector2D diff = targetPos - this.Position;
				float dist = diff.Magnitude;

				if(dist > radius)
				{
					continue;
				}

				diff /= dist;

				float damagePercentage = 1f - (dist / radius);
				float dmg = damagePercentage;

				float knockback = this.WeaponInfo.HitKnockback * UNITS_PER_PIXEL * this.KnockbackMultiplier;

				if(this._isDoubleDamage)
				{
					dmg *= 2;
					knockback *= 2;
				}

				if(this._instigator.QuadDamage)
				{
					dmg *= 4;
				}

				// A target at zero distance is pushed straight up, replacing the direction left by
				// the division by zero above.
				if(dist.ApproximatelyZero())
				{
					diff = new Vector2D(0, 1);
				}

				Vector2D normalizedDiff = diff.Normalized;

				this._tempExplodeList[i].ReceiveMessage(new DamageMessage()
				{
					Damage = (int)(damage * dmg),
					StunFactor = this.WeaponInfo.IsStun ? damagePercentage : 0f,
					Heat = this.GetHeat() * damagePercentage,
					Projectile = this,
					Instigator = instigator,
					WeaponInfo = killWeapon,
					ForcePush = normalizedDiff * damagePercentage * knockback
				});
			}

			// chain explode
			if(_weapon.IsExploding)
			{
				this._tempChainExplodeList.Clear();

				GameInstance.GetEntitiesOfType<ProjectileEntity>(this._tempChainExplodeList);

				for (int i = 0; i < this._tempChainExplodeList.Count; i++)
				{
					if(!this._tempChainExplodeList[i]._weapon.IsExploding)
					{
						continue;
					}

					if(this._tempChainExplodeList[i] == this)
					{
						continue;
					}

					Vector2D targetPos = this._tempChainExplodeList[i].Position;
					Vector2D diff = targetPos - this.Position;
					float dist = diff.SquareMagnitude;

					if(dist > radius * radius)
					{
						continue;
					}

					this._tempChainExplodeList[i].Detonate(instigator, killWeapon);
				}
			}
		}

		public void Stick(IMoveableEntity entity)
		{
			// Records the entity and its ID so OnServerUpdate can check that the entity still has
			// the same ID.
			this._stuckEntity = entity;
			this._stuckID = entity.NetworkID;
		}

		public void SetWeaponInfo(Weapon info)
		{
			this._weapon = info;

			if(this._weapon == null)
			{
				this.Logger.LogError("Attempted to set null weapon for projectile");
			}

			// VisualID takes the weapon data ID.
			this.VisualID = ((BaseData) info).ID;
		}

		public void Fire(BasePlayerController instigator, float angle, float force, bool predicted, bool firedByCharacter)
		{
			this.Fire(instigator, angle, force, 0f, predicted, firedByCharacter);
		}

		/// <summary>
		/// A non-predicted shot on the server spawns immediately. Otherwise it is registered as
		/// predicted, replacing any earlier prediction that has the same shot sequence.
		/// </summary>
		public void Fire(BasePlayerController instigator, float angle, float force, float spin, bool predicted, bool firedByCharacter)
		{
			if(this._weapon == null)
			{
				throw new InvalidOperationException();
			}

			this._instigator = instigator;

			this._fireTime = GameInstance.Engine.NetworkTime;
			// A unit vector at angle degrees, times force converted by UNITS_PER_PIXEL.
			this._velocity = Vector2D.Rotate(new Vector2D(1, 0), angle) * force * UNITS_PER_PIXEL * 1f;
			this.Angle = angle;
			this._wasFiredByCharacter = firedByCharacter;

			this._startPos = this.Position;
			this._startVelocity = this._velocity;
			this._currentSpeed = force * UNITS_PER_PIXEL;

			if(MathUtils.NonZero(this._weapon.ForceCurve))
			{
				// Weapons with a curve ignore the spin argument and start with a random spin
				// within ±π/64.
				_spinTwist = ((float) GameInstance.RNG.NextDouble() * 2f - 1f) * (float) Math.PI / 64f;
			}
			else
			{
				_spinTwist = spin;
			}

			this._initialized = false;

			if(this.Context == GameContext.SERVER && !predicted)
			{
				this.Engine.ServerContext.Spawn(this);
				this._initialized = true;
			}
			else
			{
				GameInstance.RemovePredictedProjectile(this._shotSequence);
				GameInstance.RegisterPredictedProjectile(this);
				this._initialized = true; // just predict yourself
				this._isPredicted = true;
				this._clientTimeLived = 0;
			}
		}

		public void Fire(BasePlayerController instigator, Vector2D velocity, bool predicted, bool firedByCharacter)
		{
			this.Fire(instigator, velocity, 0f, predicted, firedByCharacter);
		}

		public void Fire(BasePlayerController instigator, Vector2D velocity, float spin, bool predicted, bool firedByCharacter)
		{
			// Converts the velocity into an angle in degrees and a force.
			float angle = MathUtils.Atan2(velocity.Y, velocity.X) * MathUtils.ToDegrees;
			this.Fire(instigator, angle, velocity.Magnitude * 64f, spin, predicted, firedByCharacter); // we need to do this to maintain network accuracy
		}
	}
}
