/*
 * Client-side presentation of one networked character: SetEntity binds a CharacterEntity,
 * OnEntitySpawned loads its avatar prefab, and the facade turns entity state and snapshot
 * differences into signal fires, C# events and calls on the instantiated PawnView. Initialize
 * checks the injected dependencies, subscribes to chat, kill, stuck, predicted-projectile and
 * post-tick signals, and builds the position/angle interpolator; OnDestroy removes those
 * subscriptions and releases the view asset. Every post-game tick appends the entity's position
 * and angle to the interpolator, which LateUpdate samples to move the transform, while Update
 * fires movement, grounding, look-angle and incline signals. OnPreSnapshotReceived compares old
 * and new net state to detect spawn, death and status changes, caching death details that
 * OnSnapshotReceived resolves afterwards. Spawn caches its arguments so OnPawnCreated can replay
 * the spawn once the asynchronously loaded view exists.
 */
using NorviRio.Core;
using NorviRio.Data;
using Neon.Core.Entities;
using Neon.Core.IO;
using NeonUnityClient;
using SBM;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Context;
using Source.Core.ZalbenexClientService;
using Source.Core.NeonService;
using Source.Core.ResourceServices;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Game.Graphics;
using Source.Game.Objects.Pawns.View;
using Source.Game.Objects.Projectiles;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Gameplay.HUD;
using Source.Game.Util;
using System;
using System.Collections.Generic;
using UnityEngine;
using PawnAmmoChangedSignal = Source.Core.ZalbenexClientService.PawnAmmoChangedSignal;

namespace Source.Game.Objects.Pawns.Client
{
  /// <summary>
  /// Handler signatures for the events declared below; the facade-typed ones pass this instance so
  /// a listener can tell which pawn raised them.
  /// </summary>
  public delegate void PawnFacadeDied(PawnFacade facade);
  public delegate void PawnFacadeSpawned(PawnFacade facade);
  public delegate void TeamChangedHandler(GameTeam team);
  public delegate void PawnSelectedWeaponChangedHandler(bool isPrimary, int weaponID);
  /// <summary>
  /// normalizedAmmo is ammo remaining over the weapon's full Ammo, e.g. 6 of 30 gives 0.2; a
  /// primary weapon change always reports 1.0 and a one-shot weapon reports 0 once fired.
  /// </summary>
  public delegate void PawnAmmoChangedHandler(bool forPrimary, float normalizedAmmo);
  public delegate void PawnFuelChangedHandler(float fuel);

  /// <summary>
  /// Implements IEntityFacade, so the entity service can ask SupportsEntityType and then hand over
  /// a CharacterEntity through SetEntity; Initialize expects the [Inject] members to be set
  /// already.
  /// </summary>
  public sealed class PawnFacade : SBMBehaviour, IEntityFacade, IInitialize
  {
    /// <summary>
    /// PawnSpawned carries only the ghosted state and PawnDespawned nothing, while FacadeSpawned
    /// and FacadeDied carry this facade; Spawn and Despawn raise each pair together.
    /// </summary>
    public event PawnSpawnedHandler PawnSpawned;
    public event PawnDespawnedHandler PawnDespawned;
    public event PawnFacadeDied FacadeDied;
    public event PawnFacadeSpawned FacadeSpawned;
    public event TeamChangedHandler TeamChanged;
    public event PawnSelectedWeaponChangedHandler PawnWeaponSwitched;
    public event PawnAmmoChangedHandler PawnAmmoChanged;
    public event PawnFuelChangedHandler PawnFuelChanged;

    /// <summary>
    /// Both prop transforms read null until OnPawnCreated has instantiated the view.
    /// </summary>
    public Transform PropOneTransform => _visualAsset != null ? _visualAsset.PlayerBones.Prop1 : null;
    public Transform PropTwoTransform => _visualAsset != null ? _visualAsset.PlayerBones.Prop2 : null;
    /// <summary>
    /// Null while no entity is bound or the entity has no owner.
    /// </summary>
    public string OwnerName
    {
      get
      {
        if (_entity != null && _entity.Owner != null)
        {
          return _entity.Owner.Name;
        }

        return null;
      }
    }
    /// <summary>
    /// These entity-backed reads return false or null instead of throwing before SetEntity, and
    /// after OnEntityDespawned or OnDestroy clear _entity.
    /// </summary>
    public bool IsAlive => _entity != null ? _entity.IsAlive : false;
    public bool IsGhosted => _entity != null ? _entity.IsGhosted : false;
    public bool IsCarryingBomb => _entity != null ? _entity.IsCarryingBomb : false;
    public Weapon CurrentWeapon => _entity == null ? null : _entity.EquippedWeaponInfo;
    public Weapon PrimaryWeapon => _entity == null ? null : _entity.PrimaryWeapon;
    public Weapon SecondaryWeapon => _entity == null ? null : _entity.SecondaryWeapon;
    public float Angle { get { return _lookAngle; } set { _lookAngle = value; } }
    /// <summary>
    /// Reads 0 when no entity is bound.
    /// </summary>
    public int PlayerID => _entity?.Owner.PlayerID ?? 0;
    /// <summary>
    /// Both positions are written in LateUpdate, so this is the last frame's displacement of the
    /// rendered position over Time.deltaTime, e.g. 0.5 units in a 0.02 s frame gives 25 units per
    /// second; the z component is dropped by the Vector2 conversion.
    /// </summary>
    public Vector2 LocalVelocity => (_position - _previousPosition) / Time.deltaTime;
    public Vector3 Position => _position;
    /// <summary>
    /// Raw position from the latest snapshot, written in OnPreSnapshotReceived, whereas Position is
    /// the interpolated, rendered one.
    /// </summary>
    public Vector3 ServerPosition => _serverPosition;
    /// <summary>
    /// GameTeam.None when no entity is bound.
    /// </summary>
    public GameTeam Team => _entity?.Owner.Team ?? GameTeam.None;
    private const int MaxHealth = 100;
    public Perk Perk => _entity == null ? null : _entity.Owner.EquippedPerk;
    public float PerkCharge => _entity?.PerkCharge ?? 0.0f;
    public bool HasOneShotWeapon => _entity?.EquippedWeaponContext.IsOneShot ?? false;
    public bool PrimaryWeaponRecharging => _entity?.PrimaryWeaponContext.IsRecharging ?? false;

    /// <summary>
    /// Set from outside; UpdateLaserSight and UpdateProjectileTrajectory only honour it while the
    /// entity is alive and not ghosted.
    /// </summary>
    public bool IsAiming
    {
      get { return _isAiming; }
      set { _isAiming = value; }
    }

    public bool CanAim => _entity != null && _entity.EquippedWeaponInfo != null ? _entity.EquippedWeaponInfo.CanAim : false;
    public bool IsFiring => _entity?.InputState.Fire ?? false;
    /// <summary>
    /// Supplies the look angle for the owning pawn in Update, in place of the interpolated angle.
    /// </summary>
    [Inject] private NorviRio.Core.IInputDevice InputDevice { get; set; }
    public bool IsOwner => _entity?.IsOwner ?? false;
    /// <summary>
    /// Falls back to 1.0 when no entity is bound.
    /// </summary>
    public float WeaponRegenMultiplier => _entity?.WeaponRegenMultiplier ?? 1.0f;

    public Renderer[] BatchedRenderers => _visualAsset != null ? _visualAsset.BatchedRenderers : null;
    /// <summary>
    /// Unlike the neighbouring properties these two dereference _visualAsset directly, so they may
    /// only be read once OnPawnCreated has created the view.
    /// </summary>
    public int BatchInstanceID => _visualAsset.BatchedInstanceID;
    public BatchInstanceInfo BatchInfo => _visualAsset.BatchInstanceInfo;
    public Renderer PlayerRenderer => _visualAsset != null ? _visualAsset.Renderer : null;
    /// <summary>
    /// The injection setters store into the private fields declared below; the class works through
    /// those fields, and OnDestroy nulls most of them.
    /// </summary>
    [Inject] public IVisualDataService VisualDataService { private get { return _visualDataService; } set { _visualDataService = value; } }
    [Inject] public INeonService NeonService { private get { return _neonService; } set { _neonService = value; } }
    [Inject] public GameObjectContext Context { private get { return _context; } set { _context = value; } }
    [Inject] public PawnFlagChangedSignal PawnFlagChangedSignal { private get { return _pawnFlagChangedSignal; } set { _pawnFlagChangedSignal = value; } }
    [Inject] public PawnShieldChangedSignal PawnShieldChangedSignal { private get { return _pawnShieldChangedSignal; } set { _pawnShieldChangedSignal = value; } }
    [Inject] public ActorAngleChangedSignal ActorAngleChangedSignal { private get { return _actorAngleChangedSignal; } set { _actorAngleChangedSignal = value; } }
    [Inject] public ActorInclineChangedSignal ActorInclineChangedSignal { private get { return _actorInclineChangedSignal; } set { _actorInclineChangedSignal = value; } }
    [Inject] public ActorSpawnedSignal ActorSpawnedSignal { private get { return _actorSpawnedSignal; } set { _actorSpawnedSignal = value; } }
    [Inject] public ActorCurrentVelocitySignal ActorCurrentVelocitySignal { private get { return _actorCurrentVelocitySignal; } set { _actorCurrentVelocitySignal = value; } }
    [Inject] public PawnWeaponChangedSignal PawnWeaponChangedSignal { private get { return _pawnWeaponChangedSignal; } set { _pawnWeaponChangedSignal = value; } }
    [Inject] public IDataService DataService { private get { return _dataService; } set { _dataService = value; } }
    [Inject] public ActorDiedSignal ActorDiedSignal { private get { return _actorDiedSignal; } set { _actorDiedSignal = value; } }
    [Inject] public PawnAmmoChangedSignal PawnAmmoChangedSignal { private get { return _pawnAmmoChangedSignal; } set { _pawnAmmoChangedSignal = value; } }
    [Inject] public UpdatePerkFillSignal UpdatePerkFillSignal { private get { return _perkFilledSignal; } set { _perkFilledSignal = value; } }
    [Inject] public PlayerShotFiredSignal PawnShotFiredSignal { private get { return _pawnShotFiredSignal; } set { _pawnShotFiredSignal = value; } }
    [Inject] public PlayerHealthChangedSignal HealthChangedSignal { private get { return _healthChangedSignal; } set { _healthChangedSignal = value; } }
    [Inject] public ClientPhysics ClientPhysics { private get { return _clientPhysics; } set { _clientPhysics = value; } }
    [Inject] public Source.Core.NeonService.PostFacadeSpawnedSignal PostEntitySpawned { get { return _postEntitySpawned; } set { _postEntitySpawned = value; } }
    [Inject] public Source.Core.NeonService.EntityDespawnedSignal EntityDespawnedSignal { get { return _entityDespawnedSignal; } set { _entityDespawnedSignal = value; } }
    [Inject] public PawnStuckChangedSignal PlayerStuckSignal { private get { return _pawnStuckChangedSignal; } set { _pawnStuckChangedSignal = value; } }
    [Inject] public Source.Core.ZalbenexClientService.PredictedProjectileSpawnedSignal PredictedProjectileSpawned { get { return _predictedProjectileSpawnedSignal; } set { _predictedProjectileSpawnedSignal = value; } }
    [Inject] public PawnKillStreakChangedSignal PawnKillStreakChangedSignal { private get { return _pawnKillStreakChangedSignal; } set { _pawnKillStreakChangedSignal = value; } }
    [Inject] public ChatMessageReceivedSignal ChatMessageReceivedSignal { private get { return _chatMessageReceivedSignal; } set { _chatMessageReceivedSignal = value; } }
    [Inject] public ChatWindowToggledSignal ChatWindowToggledSignal { private get { return _chatWindowToggledSignal; } set { _chatWindowToggledSignal = value; } }
    [Inject] public Source.Core.ZalbenexClientService.PawnKilledSignal PawnKilledSignal { get { return _pawnKilledSignal; } set { _pawnKilledSignal = value; } }
    /// <summary>
    /// Set-only; read in OnSnapshotReceived to find the projectile that carries a jetpack death.
    /// </summary>
    [Inject] private ProjectilePool ProjectileDepot { set { _projectilePool = value; } }
    [Inject] public IResourceService ResourceService { set { _resourceService = value; } }
    /// <summary>
    /// Subscribed in Initialize with += and removed again in OnDestroy.
    /// </summary>
    [Inject] public PostGameTickSignal PostGameTickSignal { get; set; }
    [Inject] public IZalbenexClientService ZalbenexClientService { get; set; }
    /// <summary>
    /// Fired with a weapon ID and a primary flag when the owner's loadout is first shown or
    /// changes.
    /// </summary>
    [Inject] private LoadoutConfirmedSignal LoadoutConfirmedSignal { get; set; }

    public bool IsInvisible => _isInvisible;

    /// <summary>
    /// Set by SetEntity, cleared by OnEntityDespawned and OnDestroy; most members guard against it
    /// being null.
    /// </summary>
    private CharacterEntity _entity;
    /// <summary>
    /// Null until the prefab loaded by OnEntitySpawned arrives in OnPawnCreated, so every view call
    /// must tolerate it being missing.
    /// </summary>
    private PawnView _visualAsset;
    /// <summary>
    /// Created in Initialize, fed one frame per simulation tick by PostGameTick, and sampled in
    /// LateUpdate for position and in Update for remote look angles.
    /// </summary>
    private Interpolator<PawnFrameData> _interpolator;
    private IVisualDataService _visualDataService;
    private INeonService _neonService;
    private GameObjectContext _context;
    private PawnFlagChangedSignal _pawnFlagChangedSignal;
    private PlayerShotFiredSignal _pawnShotFiredSignal;
    private PawnShieldChangedSignal _pawnShieldChangedSignal;
    private PawnStuckChangedSignal _pawnStuckChangedSignal;
    private Source.Core.ZalbenexClientService.PredictedProjectileSpawnedSignal _predictedProjectileSpawnedSignal;
    private ActorAngleChangedSignal _actorAngleChangedSignal;
    private ActorInclineChangedSignal _actorInclineChangedSignal;
    /// <summary>
    /// Holds the rendered position from before the latest LateUpdate, used only by LocalVelocity.
    /// </summary>
    private Vector3 _previousPosition;
    private Vector3 _position;
    private ActorSpawnedSignal _actorSpawnedSignal;
    private ActorCurrentVelocitySignal _actorCurrentVelocitySignal;
    /// <summary>
    /// Copied from the entity velocity each LateUpdate and sent with the current-velocity signal.
    /// </summary>
    private Vector2 _serverVelocity;
    private PawnWeaponChangedSignal _pawnWeaponChangedSignal;
    private IDataService _dataService;
    /// <summary>
    /// Starts at 0, so the first OnSnapshotReceived with a nonzero equipped weapon ID reports a
    /// weapon change.
    /// </summary>
    private int _previousEquippedWeaponID;
    private ActorDiedSignal _actorDiedSignal;
    private GameTeam _previousTeam;
    private Vector2 _serverPosition;
    /// <summary>
    /// Set by the first snapshot comparison that shows no other spawn, death or unghost transition,
    /// and read by OnPawnCreated to decide whether to replay the spawn.
    /// </summary>
    private bool _hasSpawned;
    private bool _isAiming;
    private float _lookAngle;
    /// <summary>
    /// Owner-only edge detection in Update compares the current input and grounding against these
    /// values from the previous frame.
    /// </summary>
    private PlayerInputState _previousInput;
    private bool _wasGrounded;
    /// <summary>
    /// Exact float comparison in OnSnapshotReceived, so any change in perk charge re-fires the perk
    /// fill signal.
    /// </summary>
    private float _previousPerkChargeAmount;
    /// <summary>
    /// Scratch vector for the muzzle origin handed to the laser sight and trajectory views.
    /// </summary>
    private Vector2 _vectorCache;
    private Vector2 _laserEndCache;
    private ClientPhysics _clientPhysics;
    private UpdatePerkFillSignal _perkFilledSignal;
    private PlayerHealthChangedSignal _healthChangedSignal;
    private PawnAmmoChangedSignal _pawnAmmoChangedSignal;
    private PawnKillStreakChangedSignal _pawnKillStreakChangedSignal;
    private ChatMessageReceivedSignal _chatMessageReceivedSignal;
    private ChatWindowToggledSignal _chatWindowToggledSignal;
    private Source.Core.ZalbenexClientService.PawnKilledSignal _pawnKilledSignal;
    private Source.Core.NeonService.PostFacadeSpawnedSignal _postEntitySpawned;
    private Source.Core.NeonService.EntityDespawnedSignal _entityDespawnedSignal;
    private BatchInstanceInfo _batchInfo;
    /// <summary>
    /// Shared by OnSnapshotReceived and OnPawnCreated, so the kill-streak signal fires only when
    /// the value differs from the last one sent.
    /// </summary>
    private int _previousKillStreak;
    private JetpackDeath _jetpackDeathInstance;
    private ProjectilePool _projectilePool;
    /// <summary>
    /// Jetpack-death object whose joint is tied to the avatar's root rigidbody until its projectile
    /// explodes.
    /// </summary>
    private JetpackDeath _jetpackDeath;
    /// <summary>
    /// Death details cached by OnPreSnapshotReceived and consumed, then reset, by the following
    /// OnSnapshotReceived.
    /// </summary>
    private bool _isDead;
    private bool _isJetpackDeath;
    private Vector2D _cachedVelocity;
    private bool _isGibbed;
    private IResourceService _resourceService;
    /// <summary>
    /// Kept after loading so OnDestroy can release the view through its InGamePrefab.
    /// </summary>
    private AvatarVisualData _avatarVisualData;
    /// <summary>
    /// Limits the owner's predicted muzzle flash to one per frame; LateUpdate resets it.
    /// </summary>
    private bool _hasShotThisFrame;
    /// <summary>
    /// Last Spawn arguments, replayed by OnPawnCreated when the view finishes loading after the
    /// spawn.
    /// </summary>
    private bool _cachedSpawnStateGhosted;
    private bool _cachedSpawnStateInitial;
    private bool _isInvisible;

    /// <summary>
    /// Each missing dependency is logged and startup continues, so a null signal fails later when
    /// fired rather than here. Only the stuck, chat, kill, post-spawn, despawn,
    /// predicted-projectile and post-tick signals get handlers; the others are only fired from this
    /// class.
    /// </summary>
    public void Initialize()
    {
      if (_context == null)
      {
        LogError("Context not injected!");
      }

      if (_visualDataService == null)
      {
        LogError("Visual data service not injected!");
      }

      if (_pawnFlagChangedSignal == null)
      {
        LogError("_pawnFlagChangedSignal not injected!");
      }

      if (_pawnShieldChangedSignal == null)
      {
        LogError("_pawnShieldChangedSignal not injected!");
      }

      if (_actorAngleChangedSignal == null)
      {
        LogError("Actor angle signal not injected!");
      }

      if (_actorInclineChangedSignal == null)
      {
        LogError("Actor incline signal not injected!");
      }

      if (_actorCurrentVelocitySignal == null)
      {
        LogError("Actor current velocity not injected!");
      }

      if (_pawnWeaponChangedSignal == null)
      {
        LogError("Player weapon signal not injected!");
      }

      if (_dataService == null)
      {
        LogError("Data service not injected!");
      }

      if (_actorSpawnedSignal == null)
      {
        LogError("actor died signal not injected!");
      }

      if (_actorDiedSignal == null)
      {
        LogError("Actor died signal not injected!");
      }

      if (_pawnAmmoChangedSignal == null)
      {
        LogError("_pawnAmmoChangedSignal not injected!");
      }

      if (_pawnShotFiredSignal == null)
      {
        LogError("_pawnShotFiredSignal not injected!");
      }

      if (_pawnStuckChangedSignal != null)
      {
        _pawnStuckChangedSignal.Register(OnPlayerStuck);
      }
      else
      {
        LogError("_pawnStuckChangedSignal not injected!");
      }

      if (_pawnKillStreakChangedSignal == null)
      {
        LogError("_pawnKillStreakChangedSignal not injected!");
      }

      if (_chatMessageReceivedSignal != null)
      {
        _chatMessageReceivedSignal.Register(OnChatMessageReceived);
      }
      else
      {
        LogError("_chatMessageReceivedSignal not injected!");
      }

      if (_chatWindowToggledSignal != null)
      {
        _chatWindowToggledSignal.Register(OnChatWindowToggled);
      }
      else
      {
        LogError("_chatWindowToggledSignal not injected!");
      }

      if (_pawnKilledSignal != null)
      {
        _pawnKilledSignal.Register(OnPawnKilled);
      }
      else
      {
        LogError("_pawnKilledSignal failed to be injected!");
      }

      if (_postEntitySpawned != null)
      {
        _postEntitySpawned.Register(OnPostFacadeSpawned);
      }
      else
      {
        LogError("Post Facade spanwed signal failed to be injected");
      }

      if (_entityDespawnedSignal != null)
      {
        _entityDespawnedSignal.Register(OnEntityDespawned);
      }
      else
      {
        LogError("Entity Despawn Signal Failed to be injected");
      }

      // Uses a C# event instead of Register; OnDestroy removes it with the matching -=.
      if (_predictedProjectileSpawnedSignal != null)
      {
        _predictedProjectileSpawnedSignal.Event += OnPredictedProjectileSpawned;
      }
      else
      {
        LogError("Predicted projectile spawned signal failed to be injected");
      }

      if (_resourceService == null)
      {
        _logger.LogError("Resource service is null");
      }

      if (PostGameTickSignal != null)
      {
        PostGameTickSignal.Event += PostGameTick;
      }
      else
      {
        _logger.LogError("Post game tick signal not injected");
      }

      // LateUpdate samples the interpolator every frame, so Initialize must run before the first
      // LateUpdate.
      _interpolator = new Interpolator<PawnFrameData>(ZalbenexClientService.Timestep);
    }

    /// <summary>
    /// Appends a frame only while an entity is bound, so the interpolator receives no new frames
    /// after despawn.
    /// </summary>
    void PostGameTick(float dt)
    {
      if (_entity != null)
      {
        _interpolator.AppendFrame(new PawnFrameData
        {
          Pos = _entity.Position,
          Angle = _entity.Angle
        });
      }
    }

    /// <summary>
    /// For the owning pawn, flags are derived by XOR against the previous frame, so each fires once
    /// per change: MoveLeft going false to true fires MoveLeft true a single time.
    /// </summary>
    void Update()
    {
      if (_entity != null)
      {
        if (_entity.IsOwner)
        {
          PlayerInputState input = _entity.InputState;
          if (_previousInput.MoveLeft ^ input.MoveLeft)
          {
            _pawnFlagChangedSignal.Fire(PawnFlag.MoveLeft, input.MoveLeft);
          }

          if (_previousInput.MoveRight ^ input.MoveRight)
          {
            _pawnFlagChangedSignal.Fire(PawnFlag.MoveRight, input.MoveRight);
          }

          if (_previousInput.MoveUp ^ input.MoveUp)
          {
            _pawnFlagChangedSignal.Fire(PawnFlag.Jetpacking, input.MoveUp);
          }

          // Unlike the edge-triggered flags, Still is fired on every frame with no horizontal
          // input.
          if (!input.MoveLeft && !input.MoveRight)
          {
            _pawnFlagChangedSignal.Fire(PawnFlag.Still, true);
          }

          // Landing sends the current server velocity; leaving the ground fires Jump as well as
          // Grounded false.
          if (_wasGrounded ^ _entity.IsGrounded)
          {
            _pawnFlagChangedSignal.Fire(PawnFlag.Grounded, _entity.IsGrounded);
            if (_entity.IsGrounded)
            {
              _actorCurrentVelocitySignal.Fire(_serverVelocity, _entity.IsOwner);
            }
            else
            {
              _pawnFlagChangedSignal.Fire(PawnFlag.Jump, true);
            }
          }

          // ^ binds tighter than &&, so this is a fire-state change that is only reported while
          // alive and not ghosted.
          if (_previousInput.Fire ^ input.Fire && _entity.IsAlive && !_entity.IsGhosted)
          {
            _pawnFlagChangedSignal.Fire(PawnFlag.WeaponCharging, input.Fire);
          }

          // Stored after all comparisons so that the next frame compares against this one.
          _wasGrounded = _entity.IsGrounded;
          _previousInput = _entity.InputState;
        }

        // The owner's look angle comes straight from the input device; other pawns use the
        // interpolated snapshot angle. Both are converted to the Y-up convention before the angle
        // signal fires.
        if (_entity.IsAlive)
        {
          if (IsOwner)
          {
            _lookAngle = MathUtility.ConvertNeonToYUpAngle(InputDevice.Angle);
          }
          else
          {
            PawnFrameData frame = _interpolator.Interpolate();
            _lookAngle = MathUtility.ConvertNeonToYUpAngle(frame.Angle);
          }
          _actorAngleChangedSignal.Fire(_lookAngle);

          if (_entity.IsGrounded)
          {
            if (_visualAsset != null)
            {
              // The ground normal's angle in degrees minus 180, e.g. a GetAngle result that
              // converts to 180 degrees yields an adjustment of 0.
              float angleAdjustment = MathUtility.ToDegrees(MathUtility.GetAngle(_visualAsset.GroundNormal)) - 180.0f;
              _actorInclineChangedSignal.Fire(angleAdjustment);
            }
          }
          else
          {
            // While airborne the velocity signal is fired every frame rather than only on landing.
            _actorCurrentVelocitySignal.Fire(_serverVelocity, _entity.IsOwner);
          }
        }
      }
    }

    /// <summary>
    /// Samples the interpolator every frame, but moves the transform only once both an entity and a
    /// view exist. _previousPosition receives the position from before this update, so
    /// LocalVelocity measures this frame's motion.
    /// </summary>
    void LateUpdate()
    {
      PawnFrameData frameData = _interpolator.Interpolate();
      Vector3 previousPos = _position;
      if (_entity != null && _visualAsset != null)
      {
        _position.x = frameData.Pos.X;
        _position.y = frameData.Pos.Y;
        _serverVelocity.x = _entity.Velocity.X;
        _serverVelocity.y = _entity.Velocity.Y;
        _transform.position = _position;
        if (_entity.IsOwner)
        {
          // Only the owner draws the laser sight and projectile trajectory.
          UpdateLaserSight(frameData);
          UpdateProjectileTrajectory();
        }
      }
      _previousPosition = previousPos;
      _hasShotThisFrame = false;
    }

    /// <summary>
    /// The sight starts at the interpolated position raised by the equipped weapon's offset; ammo
    /// is normalised as remaining over full, e.g. 3 of 12 gives 0.25.
    /// </summary>
    private void UpdateLaserSight(PawnFrameData frameData)
    {
      bool isAiming = _entity.IsAlive && !_entity.IsGhosted && _isAiming;
      bool isFiring = _entity.IsAlive && !_entity.IsGhosted && IsFiring;
      _vectorCache.x = frameData.Pos.X;
      _vectorCache.y = frameData.Pos.Y + _entity.GetWeaponOffset(CurrentWeapon);
      float normalizedAmmo = _entity.EquippedWeaponContext.AmmoRemaining / (float)_entity.EquippedWeaponInfo.Ammo;
      if (_visualAsset != null)
      {
        _visualAsset.UpdateLaserSight(isAiming, isFiring, normalizedAmmo, _vectorCache, frameData.Angle);
      }
    }

    /// <summary>
    /// Uses _position, which LateUpdate has just set from the same interpolated frame, and passes
    /// no angle to the view.
    /// </summary>
    private void UpdateProjectileTrajectory()
    {
      bool isAiming = _entity.IsAlive && !_entity.IsGhosted && _isAiming;
      bool isFiring = _entity.IsAlive && !_entity.IsGhosted && IsFiring;
      if (_visualAsset != null)
      {
        _vectorCache.x = _position.x;
        _vectorCache.y = _position.y + _entity.GetWeaponOffset(CurrentWeapon);
        float normalizedAmmo = _entity.EquippedWeaponContext.AmmoRemaining / (float)_entity.EquippedWeaponInfo.Ammo;
        _visualAsset.UpdateProjectileTrajectory(isAiming, isFiring, normalizedAmmo, _vectorCache);
      }
    }

    /// <summary>
    /// Removes every subscription made in Initialize, releases the view through the avatar's
    /// in-game prefab, and resets the spawn caches so a reused instance starts clean.
    /// </summary>
    protected override void OnDestroy()
    {
      base.OnDestroy();
      if (_entity != null)
      {
        _neonService.UnregisterFacade(_entity);
      }

      if (_pawnStuckChangedSignal != null)
      {
        _pawnStuckChangedSignal.UnRegister(OnPlayerStuck);
      }
      if (_chatMessageReceivedSignal != null)
      {
        _chatMessageReceivedSignal.UnRegister(OnChatMessageReceived);
      }
      
      if (_chatWindowToggledSignal != null)
      {
        _chatWindowToggledSignal.UnRegister(OnChatWindowToggled);
      }

      if (_pawnKilledSignal != null)
      {
        _pawnKilledSignal.UnRegister(OnPawnKilled);
      }

      if (_predictedProjectileSpawnedSignal != null)
      {
        _predictedProjectileSpawnedSignal.Event -= OnPredictedProjectileSpawned;
      }

      if (PostGameTickSignal != null)
      {
        PostGameTickSignal.Event -= PostGameTick;
      }

      _resourceService.ReleaseAsset<PawnView>(_avatarVisualData.InGamePrefab, _visualAsset);
      _neonService = null;
      _visualDataService = null;
      _context = null;
      _pawnFlagChangedSignal = null;
      _actorAngleChangedSignal = null;
      _actorInclineChangedSignal = null;
      _actorCurrentVelocitySignal = null;
      _pawnWeaponChangedSignal = null;
      _pawnShieldChangedSignal = null;
      _pawnKillStreakChangedSignal = null;
      _chatMessageReceivedSignal = null;
      _chatWindowToggledSignal = null;
      _dataService = null;
      _actorSpawnedSignal = null;
      _actorDiedSignal = null;
      _visualAsset = null;
      _entity = null;
      _pawnKilledSignal = null;
      _resourceService = null;
      _cachedSpawnStateGhosted = false;
      _cachedSpawnStateInitial = false;
      _hasSpawned = false;
    }

    /// <summary>
    /// Clears _entity before Despawn, which reports a zero velocity without gib or jetpack death,
    /// then destroys the view and this GameObject.
    /// </summary>
    public void OnEntityDespawned()
    {
      _entity = null;
      Despawn(Vector2D.Zero, false, false);

      if (_visualAsset != null)
      {
        Destroy(_visualAsset.gameObject);
      }

      if (gameObject != null)
      {
        Destroy(gameObject);
      }
    }

    /// <summary>
    /// Looks up both the gameplay weapon and its visual data by the same ID and fires them
    /// together.
    /// </summary>
    private void UpdateWeaponChanged(bool primary, int weaponID)
    {
      Weapon weapon = _dataService.GetWeapon(weaponID);
      WeaponVisualData weaponVisualData = _visualDataService.GetWeapon(weaponID);
      _pawnWeaponChangedSignal.Fire(primary, weapon, weaponVisualData);
    }

    /// <summary>
    /// Only a positive VisualID starts the asynchronous low-res prefab load that ends in
    /// OnPawnCreated; otherwise an error is logged and no view is ever created.
    /// </summary>
    public void OnEntitySpawned()
    {
      if (_entity.VisualID > 0)
      {
        _avatarVisualData = _visualDataService.GetAvatar(_entity.VisualID);
        _visualDataService.LoadAvatar(_entity.VisualID, AssetType.PrefabLowRes, OnPawnCreated);
      }
      else
      {
        _logger.LogError("Invalid visual ID! VisualID: {0}", _entity.VisualID);
      }
    }

    /// <summary>
    /// The first snapshot, with no previous state, only reports grounding. After that at most one
    /// transition is taken per snapshot, in this order: health 0 to positive respawns, positive to
    /// 0 or below dies, ghosted to unghosted spawns, and otherwise the first comparison counts as
    /// the initial spawn.
    /// </summary>
    public void OnPreSnapshotReceived(ISerializable prevState, ISerializable newState)
    {
      CharacterEntityNetState oldPlayerEntity = prevState as CharacterEntityNetState;
      CharacterEntityNetState newPlayerEntity = newState as CharacterEntityNetState;
      if (oldPlayerEntity == null)
      {
        _pawnFlagChangedSignal.Fire(PawnFlag.Grounded, newPlayerEntity.WasGrounded);
      }
      else
      {
        _serverPosition.x = newPlayerEntity.PosX;
        _serverPosition.y = newPlayerEntity.PosY;
        if (oldPlayerEntity.Health == 0 && newPlayerEntity.Health > 0)
        {
          Spawn(newPlayerEntity.IsGhosted, false);
        }
        else if (oldPlayerEntity.Health > 0 && newPlayerEntity.Health <= 0)
        {
          // A jetpack death postpones Despawn to OnSnapshotReceived, where the matching jetpack
          // projectile can be found; other deaths despawn at once with the cached velocity.
          _isDead = true;
          _isJetpackDeath = newPlayerEntity.IsJetpackDeath;
          _isGibbed = newPlayerEntity.IsGibbed;
          _cachedVelocity.X = newPlayerEntity.VelX;
          _cachedVelocity.Y = newPlayerEntity.VelY;
          if (!_isJetpackDeath)
          {
            Despawn(_cachedVelocity, newPlayerEntity.IsGibbed, newPlayerEntity.IsJetpackDeath);
          }
        }
        else if (oldPlayerEntity.IsGhosted && !newPlayerEntity.IsGhosted)
        {
          Spawn(false, false);
        }
        else if (!_hasSpawned)
        {
          Spawn(newPlayerEntity.IsGhosted, true);
          _hasSpawned = true;
        }

        // Remote pawns derive movement flags from snapshot differences, mirroring the owner path
        // in Update; Jump fires on every snapshot where the old state was grounded and the new one
        // is jetpacking.
        if (!_entity.IsOwner)
        {
          if (oldPlayerEntity.MoveLeft ^ newPlayerEntity.MoveLeft)
          {
            _pawnFlagChangedSignal.Fire(PawnFlag.MoveLeft, newPlayerEntity.MoveLeft);
          }

          if (oldPlayerEntity.MoveRight ^ newPlayerEntity.MoveRight)
          {
            _pawnFlagChangedSignal.Fire(PawnFlag.MoveRight, newPlayerEntity.MoveRight);
          }

          if (!newPlayerEntity.MoveLeft && !newPlayerEntity.MoveRight)
          {
            _pawnFlagChangedSignal.Fire(PawnFlag.Still, true);
          }

          if (oldPlayerEntity.Jetpacking ^ newPlayerEntity.Jetpacking)
          {
            _pawnFlagChangedSignal.Fire(PawnFlag.Jetpacking, newPlayerEntity.Jetpacking);
          }

          if (oldPlayerEntity.WasGrounded && newPlayerEntity.Jetpacking)
          {
            _pawnFlagChangedSignal.Fire(PawnFlag.Jump, true);
          }

          if (oldPlayerEntity.WasGrounded ^ newPlayerEntity.WasGrounded)
          {
            _actorCurrentVelocitySignal.Fire(_serverVelocity, _entity.IsOwner);
            _pawnFlagChangedSignal.Fire(PawnFlag.Grounded, newPlayerEntity.WasGrounded);
          }

          if (oldPlayerEntity.IsWeaponFiring ^ newPlayerEntity.IsWeaponFiring && _entity.IsAlive && !_entity.IsGhosted)
          {
            _pawnFlagChangedSignal.Fire(PawnFlag.WeaponCharging, newPlayerEntity.IsWeaponFiring);
          }
        }
        else
        {
          // The owner confirms loadout changes instead, with true for the primary slot and false
          // for the secondary.
          if (oldPlayerEntity.PrimaryWeaponID != newPlayerEntity.PrimaryWeaponID)
          {
            LoadoutConfirmedSignal.Fire((int)newPlayerEntity.PrimaryWeaponID, true);
          }

          if (oldPlayerEntity.SecondaryWeaponID != newPlayerEntity.SecondaryWeaponID)
          {
            LoadoutConfirmedSignal.Fire((int)newPlayerEntity.SecondaryWeaponID, false);
          }
        }

        // Status flags from here on are reported for every pawn, owner or not, each only when its
        // value flips.
        if (oldPlayerEntity.IsWeaponOverheated ^ newPlayerEntity.IsWeaponOverheated)
        {
          _pawnFlagChangedSignal.Fire(PawnFlag.WeaponOverheating, newPlayerEntity.IsWeaponOverheated);
        }

        if (oldPlayerEntity.IsInvisible ^ newPlayerEntity.IsInvisible)
        {
          _pawnFlagChangedSignal.Fire(PawnFlag.IsInvisible, newPlayerEntity.IsInvisible);
          _isInvisible = newPlayerEntity.IsInvisible;
        }

        if (oldPlayerEntity.IsDoubleDamage ^ newPlayerEntity.IsDoubleDamage)
        {
          _pawnFlagChangedSignal.Fire(PawnFlag.IsDoubleDamage, newPlayerEntity.IsDoubleDamage);
        }

        if (oldPlayerEntity.OnFire ^ newPlayerEntity.OnFire)
        {
          _pawnFlagChangedSignal.Fire(PawnFlag.OnFire, newPlayerEntity.OnFire);
        }

        // Sends shield as a fraction of the entity's MaxShield.
        if (oldPlayerEntity.Shield != newPlayerEntity.Shield)
        {
          _pawnShieldChangedSignal.Fire(newPlayerEntity.Shield / _entity.MaxShield);
        }

        if (oldPlayerEntity.IsStunned ^ newPlayerEntity.IsStunned)
        {
          _pawnFlagChangedSignal.Fire(PawnFlag.IsStunned, newPlayerEntity.IsStunned);
        }

        if (oldPlayerEntity.IsSuperspeed ^ newPlayerEntity.IsSuperspeed)
        {
          _pawnFlagChangedSignal.Fire(PawnFlag.IsSuperSpeed, newPlayerEntity.IsSuperspeed);
        }

        if (oldPlayerEntity.IsSuperShield ^ newPlayerEntity.IsSuperShield)
        {
          _pawnFlagChangedSignal.Fire(PawnFlag.IsSuperShield, newPlayerEntity.IsSuperShield);
        }

        if (oldPlayerEntity.IsSuperHealth ^ newPlayerEntity.IsSuperHealth)
        {
          _pawnFlagChangedSignal.Fire(PawnFlag.IsSelfHeal, newPlayerEntity.IsSuperHealth);
        }

        if (oldPlayerEntity.IsTriggerHappy ^ newPlayerEntity.IsTriggerHappy)
        {
          _pawnFlagChangedSignal.Fire(PawnFlag.IsTriggerHappy, newPlayerEntity.IsTriggerHappy);
        }

        // Remote shots are detected through a changed shot sequence; the owner's flashes come from
        // OnPredictedProjectileSpawned instead.
        if (oldPlayerEntity.ShotSequence != newPlayerEntity.ShotSequence && !newPlayerEntity.IsOwner)
        {
          FireShot();
        }

        // Running out of secondary ammo, or ceasing to carry the bomb while SelectedWeapon is set,
        // reports a switch back to the primary weapon.
        if (oldPlayerEntity.SecondaryAmmo > 0 && newPlayerEntity.SecondaryAmmo <= 0)
        {
          PawnWeaponSwitched?.Invoke(true, newPlayerEntity.PrimaryWeaponID);
        }

        if (newPlayerEntity.SelectedWeapon && oldPlayerEntity.IsCarryingBomb && !newPlayerEntity.IsCarryingBomb)
        {
          PawnWeaponSwitched?.Invoke(true, newPlayerEntity.PrimaryWeaponID);
        }

        // Both ammo channels are skipped when no one subscribes to PawnAmmoChanged, so the ammo
        // signal then stays silent as well.
        if (PawnAmmoChanged != null && _pawnAmmoChangedSignal != null)
        {
          if (oldPlayerEntity.PrimaryWeaponID == newPlayerEntity.PrimaryWeaponID)
          {
            // A one-shot primary reports empty as soon as its shot sequence changes, and an ammo
            // change in the same snapshot is reported after it, e.g. 6 of 30 as 0.2.
            if (_entity.PrimaryWeaponContext.IsOneShot &&
                oldPlayerEntity.ShotSequence != newPlayerEntity.ShotSequence && !newPlayerEntity.SelectedWeapon)
            {
              PawnAmmoChanged.Invoke(true, 0.0f);
              _pawnAmmoChangedSignal.Fire(true, 0.0f);
            }
            if (oldPlayerEntity.PrimaryAmmo != newPlayerEntity.PrimaryAmmo)
            {
              float normalizedUpdate = newPlayerEntity.PrimaryAmmo / (float)_entity.PrimaryWeapon.Ammo;
              PawnAmmoChanged.Invoke(true, normalizedUpdate);
              _pawnAmmoChangedSignal.Fire(true, normalizedUpdate);
            }
          }
          else
          {
            // A different primary weapon ID reports a full magazine.
            PawnAmmoChanged.Invoke(true, 1.0f);
            _pawnAmmoChangedSignal.Fire(true, 1.0f);
          }

          if (oldPlayerEntity.SecondaryAmmo != newPlayerEntity.SecondaryAmmo)
          {
            // Secondary ammo changes are reported only while the new health is above 0.
            if (newPlayerEntity.Health > 0)
            {
              float normalizedUpdate = newPlayerEntity.SecondaryAmmo / (float)_entity.SecondaryWeapon.Ammo;
              PawnAmmoChanged.Invoke(false, normalizedUpdate);
              _pawnAmmoChangedSignal.Fire(false, normalizedUpdate);
            }
          }

        }

        // Fuel is handed to the view and to listeners as the raw value, not normalised.
        if (oldPlayerEntity.Fuel != newPlayerEntity.Fuel)
        {
          if (_visualAsset != null)
          {
            _visualAsset.UpdateFuel(newPlayerEntity.Fuel);
          }

          if (PawnFuelChanged != null)
          {
            PawnFuelChanged.Invoke(newPlayerEntity.Fuel);
          }
        }

        // The dodge effect plays only when dodging starts.
        if (!oldPlayerEntity.IsDodging && newPlayerEntity.IsDodging && _visualAsset != null)
        {
          _visualAsset.PlayDodgeEffect();
        }

        if (oldPlayerEntity.IsCarryingBomb ^ newPlayerEntity.IsCarryingBomb)
        {
          _pawnFlagChangedSignal.Fire(PawnFlag.IsCarryingBomb, newPlayerEntity.IsCarryingBomb);
        }

        // Health is reported only for the owner, truncated to an int.
        if (_entity.IsOwner && oldPlayerEntity.Health != newPlayerEntity.Health)
        {
          _healthChangedSignal.Fire((int)newPlayerEntity.Health);
        }
      }
    }

    /// <summary>
    /// Caches its arguments first so OnPawnCreated can replay the spawn if the view is not loaded
    /// yet; the view, when present, has its secondary disabled.
    /// </summary>
    private void Spawn(bool isGhosted, bool isInitialSpawn)
    {
      _cachedSpawnStateGhosted = isGhosted;
      _cachedSpawnStateInitial = isInitialSpawn;
      if (_actorSpawnedSignal != null)
      {
        _actorSpawnedSignal.Fire(isGhosted, _entity.IsOwner, isInitialSpawn);
      }

      PawnSpawned?.Invoke(isGhosted);

      FacadeSpawned?.Invoke(this);
      if (_visualAsset != null)
      {
        _visualAsset.DisableSecondary();
      }
    }

    /// <summary>
    /// Does not read _entity, so OnEntityDespawned can call it after clearing the entity.
    /// </summary>
    private void Despawn(Vector2D projectileVelocity, bool isGibbed, bool isJetpackDeath)
    {
      if (_actorDiedSignal != null)
      {
        _actorDiedSignal.Fire(projectileVelocity, isGibbed, isJetpackDeath);
      }

      FacadeDied?.Invoke(this);
      PawnDespawned?.Invoke();
    }

    /// <summary>
    /// Runs after a snapshot has been applied and reads _entity unguarded. Weapon, team, perk and
    /// kill-streak changes are reported against cached previous values, and a death cached by
    /// OnPreSnapshotReceived is resolved.
    /// </summary>
    public void OnSnapshotReceived()
    {
      if (_previousEquippedWeaponID != _entity.EquippedWeaponID)
      {
        _previousEquippedWeaponID = _entity.EquippedWeaponID;
        // The primary flag is true when the equipped weapon context is the primary one.
        UpdateWeaponChanged(_entity.EquippedWeaponContext == _entity.PrimaryWeaponContext, _entity.EquippedWeaponID);
        if (PawnWeaponSwitched != null)
        {
          PawnWeaponSwitched(_entity.EquippedWeaponContext == _entity.PrimaryWeaponContext, _entity.EquippedWeaponID);
        }
      }

      if (_entity.Owner != null)
      {
        GameTeam team = _entity.Owner.Team;
        if (team != _previousTeam)
        {
          TeamChanged?.Invoke(team);
          _previousTeam = team;
        }

        float perkCharge = _entity.PerkCharge;
        // Perk fill is reported only for the owner.
        if (_entity.IsOwner && _previousPerkChargeAmount != perkCharge)
        {
          _perkFilledSignal.Fire(perkCharge);
          _previousPerkChargeAmount = perkCharge;
        }

        int killStreak = _entity.Owner.KillStreak;
        if (killStreak != _previousKillStreak)
        {
          _pawnKillStreakChangedSignal.Fire(killStreak);
          _previousKillStreak = killStreak;
        }
        
        // Resolved only when the owner is present, so otherwise the cached death waits for a later
        // snapshot.
        if (_isDead)
        {
          bool DeathJetpackCreated = false;
          if (_isJetpackDeath)
          {
            ProjectileFactory factory = null;
            // Searches the pool registered under key 1001 for the first active projectile whose
            // owner has this pawn's player ID, ties its joint to the avatar's root rigidbody and
            // waits for its explosion.
            if (_projectilePool.ProjectileDepot.Depot.ContainsKey(1001))
            {
              factory = _projectilePool.ProjectileDepot.Depot[1001];
            }

            if (factory != null)
            {
              List<ProjectileFacade> facades = factory.Objects;
              for (int i = 0, length = facades.Count; i < length; ++i)
              {
                ProjectileFacade facade = facades[i];
                if (facade.Active && facade.ProjectileEntity != null)
                {
                  bool isSameOwner = facade.ProjectileEntity.Owner.PlayerID == PlayerID;
                  if (isSameOwner)
                  {
                    DeathJetpackCreated = true;
                    _jetpackDeath = facade.JetpackDeath;
                    _jetpackDeath.Joint.connectedBody = _visualAsset.RootRigidBody;
                    facade.ProjectileFacadeExplodedEvent += OnJetpackDeathExplode;
                    break;
                  }
                }
              }
            }
            else
            {
              Logger.LogError("Factory for Jetpack Death Not Yet Created.");
            }
            Despawn(_cachedVelocity, _isGibbed, _isJetpackDeath);
          }

          // When no matching projectile exists, the jetpack death ends at once at the pawn's
          // current position.
          if (_isJetpackDeath && !DeathJetpackCreated)
          {
            _visualAsset.EndJetpackDeath(_transform.position);
          }

          // Reset so that the next snapshot does not process the same death again.
          _isDead = false;
          _isJetpackDeath = false;
          _isGibbed = false;
          _cachedVelocity.X = 0.0f;
          _cachedVelocity.Y = 0.0f;
        }
      }
    }

    /// <summary>
    /// The as cast leaves _entity null for any entity that is not a CharacterEntity.
    /// </summary>
    public void SetEntity(INetworkedEntity entity)
    {
      _entity = entity as CharacterEntity;
    }

    /// <summary>
    /// Exact type match, so subclasses of CharacterEntity are not accepted.
    /// </summary>
    public bool SupportsEntityType(Type entityType)
    {
      return entityType == typeof(CharacterEntity);
    }

    /// <summary>
    /// Returns false and logs which reference was missing when the other facade, the entity or its
    /// owner is null; otherwise the owner compares its team against the other facade's Team.
    /// </summary>
    public bool CompareTeam(PawnFacade other)
    {
      bool result = false;
      if (other != null && _entity != null && _entity.Owner != null)
      {
        result = _entity.Owner.CompareTeam(other.Team);
      }
      else
      {
        LogError("Unable to compare team as Other Null: {0} Entity Null: {1} Entities Owner Null: {2}", (other != null), (_entity != null), (_entity != null && _entity.Owner != null));
      }

      return result;
    }

    public void SetTeamColor(GameTeam team, GameTeam localPlayerTeam, bool isLocalPlayerSpectating)
    {
      if (_visualAsset != null)
      {
        _visualAsset.SetTeamColor(team, localPlayerTeam, isLocalPlayerSpectating);
      }
    }

    /// <summary>
    /// The muzzle flash's second argument is true only when alive, not ghosted and holding the
    /// primary weapon; the shot signal is fired even without a view.
    /// </summary>
    private void FireShot()
    {
      if (_visualAsset != null)
      {
        _visualAsset.FireMuzzleFlash(_entity.IsOwner, _entity.IsAlive && !_entity.IsGhosted && _entity.EquippedWeaponInfo == _entity.PrimaryWeapon);
      }

      if (_pawnShotFiredSignal != null)
      {
        _pawnShotFiredSignal.Fire(this);
      }
    }

    /// <summary>
    /// Requires the view to exist.
    /// </summary>
    public void EncodeInstanceID(int value)
    {
      _visualAsset.EncodeInstanceID(value);
    }

    public void HidePlayerUI()
    {
      if (_visualAsset != null)
      {
        _visualAsset.HidePlayerUI();
      }
    }

    public void ShowPlayerUI()
    {
      if (_visualAsset != null)
      {
        _visualAsset.ShowPlayerUI();
      }
    }

    /// <summary>
    /// Accepts only projectiles fired by a character that are not fragments, and only for the
    /// owning pawn; the per-frame flag means several projectiles spawned in one frame produce a
    /// single flash.
    /// </summary>
    private void OnPredictedProjectileSpawned(ProjectileEntity projectile)
    {
      if (_entity != null && _entity.IsOwner && projectile.FiredByCharacter && !projectile.IsFragment && !_hasShotThisFrame)
      {
        FireShot();
        _hasShotThisFrame = true;
      }
    }

    /// <summary>
    /// Instantiates the avatar as a child of this transform and links its dependency context to
    /// this one, injecting by hand, before any view method is called.
    /// </summary>
    private void OnPawnCreated(GameObject avatar)
    {
      if (avatar != null && _entity != null)
      {
        GameObject spawnedAvatar = Instantiate(avatar, _transform);
        _visualAsset = spawnedAvatar.GetComponent<PawnView>();
        if (_visualAsset != null)
        {
          GameObjectContext context = _visualAsset.GetComponent<GameObjectContext>();
          context.CreateCrossLink(_context);
          context.ManualInject();

          int primaryWeaponID = _entity.PrimaryWeapon.ID;
          int secondWeaponID = _entity.SecondaryWeapon.ID;
          if (!_entity.IsOwner)
          {
            GameTeam localPlayerTeam;
            // Spectating means no local player or a local player with team None; spectators colour
            // pawns as if seen from Team1.
            bool isSpectating = (_entity.GameInstance.LocalPlayer == null || _entity.GameInstance.LocalPlayer.Team == GameTeam.None);
            if (!isSpectating)
            {
              localPlayerTeam = _entity.GameInstance.LocalPlayer.Team;
            }
            else
            {
              // if the local player is in the game, use their team, otherwise if they are spectating use team1
              localPlayerTeam = GameTeam.Team1;
            }
            _visualAsset.InitializePawnView(_entity.VisualID, _entity.Owner.Name, _entity.Owner.Team, localPlayerTeam, isSpectating, _transform, _entity.Owner.PlayerID);
           
            // Remote pawns replay their current status, shield and kill streak here, since the
            // snapshot handlers fire these only when a value changes.
            if (_entity.IsInvisible)
            {
              _isInvisible = true;
              _pawnFlagChangedSignal.Fire(PawnFlag.IsInvisible, true);
            }

            if (_entity.DoubleDamageEnabled)
            {
              _pawnFlagChangedSignal.Fire(PawnFlag.IsDoubleDamage, true);
            }

            if (_entity.IsIgnited)
            {
              _pawnFlagChangedSignal.Fire(PawnFlag.OnFire, true);
            }

            if (_entity.Shield > 0.0f)
            {
              _pawnShieldChangedSignal.Fire(_entity.Shield / _entity.MaxShield);
            }

            if (_entity.IsStunned)
            {
              _pawnFlagChangedSignal.Fire(PawnFlag.IsStunned, true);
            }

            if (_entity.SuperSpeedEnabled)
            {
              _pawnFlagChangedSignal.Fire(PawnFlag.IsSuperSpeed, true);
            }

            if (_entity.SuperShieldEnabled)
            {
              _pawnFlagChangedSignal.Fire(PawnFlag.IsSuperShield, true);
            }

            if (_entity.SelfHealEnabled)
            {
              _pawnFlagChangedSignal.Fire(PawnFlag.IsSelfHeal, true);
            }

            if (_entity.TriggerHappyEnabled)
            {
              _pawnFlagChangedSignal.Fire(PawnFlag.IsTriggerHappy, true);
            }

            if (_entity.Owner != null)
            {
              int killStreak = _entity.Owner.KillStreak;
              _pawnKillStreakChangedSignal.Fire(killStreak);
              _previousKillStreak = killStreak;
            }
          }
          else
          {
            // The owner gets the local UI and a confirmation of both loadout slots instead.
            _visualAsset.InitializeLocalPlayerUI();
            LoadoutConfirmedSignal.Fire(_entity.PrimaryWeapon.ID, true);
            LoadoutConfirmedSignal.Fire(_entity.SecondaryWeapon.ID, false);
          }
          
          // Shared by both paths: the current weapon, grounding, look angle and incline are pushed
          // so the new view starts in the entity's present state.
          _visualAsset.CreateJetPackEffect();
          _visualAsset.InitializePlayerData(_entity.VisualID, PlayerID);

          UpdateWeaponChanged(_entity.EquippedWeaponContext == _entity.PrimaryWeaponContext, _entity.EquippedWeaponID);
          _pawnFlagChangedSignal.Fire(PawnFlag.Grounded, _entity.IsGrounded);

          _lookAngle = MathUtility.ConvertNeonToYUpAngle(_entity.Angle);
          _actorAngleChangedSignal.Fire(_lookAngle);

          float angleAdjustment = MathUtility.ToDegrees(MathUtility.GetAngle(_visualAsset.GroundNormal)) - 180.0f;
          _actorInclineChangedSignal.Fire(angleAdjustment);

          // Replays a spawn that was processed before the view existed.
          if (_hasSpawned)
          {
            Spawn(_cachedSpawnStateGhosted, _cachedSpawnStateInitial);
          }
        }
        else
        {
          _logger.LogError("Pawn view that was created was invalid! ID: {0}", _entity.VisualID);
        }
      }
      else
      {
        _logger.LogError("Unable to get Prefab from bundle! ID: {0}", _entity != null ? _entity.VisualID : -9999);
      }
    }

    private void OnEntityDespawned(INetworkedEntity entity)
    {
      if (_entity == null || _entity.Owner == null)
      {
        return;
      }
    }

    private void OnPostFacadeSpawned(INetworkedEntity entity)
    {
      if (_entity == null)
      {
        return;
      }
    }

    /// <summary>
    /// Shows the stuck effect only on the owning pawn whose player ID matches the signal's.
    /// </summary>
    private void OnPlayerStuck(ProjectileFacade projectile, int playerID, bool isStuck)
    {
      if (_visualAsset != null && _entity.IsOwner && playerID == _entity.Owner.PlayerID)
      {
        _visualAsset.SetStuckEffect(isStuck);
      }
    }

    /// <summary>
    /// The owner is matched by reference against the speaking player.
    /// </summary>
    private void OnChatMessageReceived(BasePlayerController player, string name, string message, ushort userID)
    {
      if (_visualAsset != null && _entity != null && player == _entity.Owner)
      {
        _visualAsset.SetChatMessage(message);
      }
    }

    private void OnChatWindowToggled(BasePlayerController player, bool enabled)
    {
      if (_visualAsset != null && _entity != null && player == _entity.Owner)
      {
        _visualAsset.ToggleTypingEffect(enabled);
      }
    }

    /// <summary>
    /// The victim's view shows the kill info; if this pawn is owned locally and its player was the
    /// instigator, an XP effect plays at the victim's position.
    /// </summary>
    private void OnPawnKilled(BasePlayerController victim, BasePlayerController instigator, KillInfo killInfo)
    {
      if (_visualAsset != null && _entity != null && victim == _entity.Owner)
      {
        _visualAsset.SetKilledInfo(killInfo);
      }

      if (_entity != null && instigator == _entity.Owner && _entity.IsOwner && victim.ControlledEntity != null)
      {
        var entity = victim.ControlledEntity as CharacterEntity;
        if (entity != null)
        {
          _visualAsset.PlayXPEffect(new Vector2(entity.Position.X, entity.Position.Y));
        }
      }
    }

    /// <summary>
    /// Detaches the joint and ends the jetpack death at the explosion point, then unsubscribes;
    /// when the view or the projectile transform is missing it only logs a warning.
    /// </summary>
    private void OnJetpackDeathExplode(ProjectileFacade facade)
    {
      if (_jetpackDeath != null && _jetpackDeath.Joint != null)
      {
        _jetpackDeath.Joint.connectedBody = null;
      }
      _jetpackDeath = null;
      if (_visualAsset != null && facade != null && facade.Transform != null)
      {
        _visualAsset.EndJetpackDeath(facade.Transform.position);
        facade.ProjectileFacadeExplodedEvent -= OnJetpackDeathExplode;
      }
      else
      {
        _logger.LogWarning($"Jetpack explosion failed: Is Visual Asset Valid {_visualAsset != null} Is Facade Valid {facade != null} Is Transform Valid {(facade != null ? facade.Transform != null : false)}");
      }
    }
  
    /// <summary>
    /// Interpolation frame; Lerp ignores its own instance and blends lhs to rhs, with position
    /// blended linearly and angle through Mathf.LerpAngle, which wraps at 360 degrees: 350 and 10
    /// at t = 0.5 give 360, not 180.
    /// </summary>
    private struct PawnFrameData : IInterpolator<PawnFrameData>
    {
      public Vector2D Pos;
      public float Angle;

      public PawnFrameData Lerp(ref PawnFrameData lhs, ref PawnFrameData rhs, ref float t)
      {
        return new PawnFrameData
        {
          Pos = Vector2D.Lerp(lhs.Pos, rhs.Pos, t),
          Angle = Mathf.LerpAngle(lhs.Angle, rhs.Angle, t)
        };
      }
    }
  }
}
