/*
 * Drives a computer-controlled player on the server. On each server update where it controls a
 * living entity on a fighting difficulty, it refreshes its target, the nearby pickups, the bomb
 * carriers and capture points. It then picks and runs one AITask, steers the aim, decides whether
 * to fire and checks for incoming projectiles to dodge. Tasks share cached state (target, closest
 * pickups, nearest capture point, dodge timer) and write movement into the single PlayerInputState
 * that GetInput returns. Targets are chosen from an aggro list that grows when the bot is hurt and
 * decays every update. Movement follows paths from a Pathfinder whose node costs this class adds,
 * penalising nodes near teammate bots' paths.
 */
using System;
using System.Collections.Generic;
using NorviRio.Core.Pathfinding;
using NorviRio.Core.Utils;
using Neon.Core.GameEngine;
using Neon.Core.Utils;
using Source.Core.WebServices.Data;
using UnityEngine;

namespace NorviRio.Core
{
    /// <summary>
    /// Implements ICustomNodeCostProvider so that the pathfinder created in OnStart adds
    /// CalculateNodeCost's extra cost to each graph node it considers.
    /// </summary>
    public class BotPlayerController : BasePlayerController, ICustomNodeCostProvider
    {

        /// <summary>
        /// One aggro entry per tracked entity in _aggro. Because it is a struct, an entry read from
        /// the list is a copy, so a change only takes effect once it is written back into the list,
        /// which the second UpdateAggro overload does.
        /// </summary>
        private struct TargetAggro : IEquatable<TargetAggro>
        {
            public IMoveableEntity Target;
            public float Aggro;

            public bool Equals(TargetAggro other)
            {
                return false;
            }
        }

        /// <summary>
        /// A behaviour the bot can run. UpdateTasks calls UpdatePriority on every update and stores
        /// the result in Priority. The winning task gets EnterState once, UpdateState on each
        /// update while it stays active, and ExitState when it is replaced. EnterState and
        /// ExitState may be null, but UpdatePriority and UpdateState are called without null
        /// checks, so both must be set.
        /// </summary>
        public class AITask
        {
            public float Priority;
            public string Name;
            public Func<float> UpdatePriority;
            public Action<float> UpdateState;
            public Action EnterState;
            public Action ExitState;
        }

        /// <summary>
        /// Fixed base aggro for sentry robots at each difficulty. GetBaseAggro returns these
        /// instead of using its distance and line-of-sight formula; any other difficulty value
        /// falls through to that formula.
        /// </summary>
        private const float SENTRY_AGGRO_EASY = 3.0f;
        private const float SENTRY_AGGRO_MED = 4.0f;
        private const float SENTRY_AGGRO_HARD = 5.0f;
        /// <summary>
        /// Upper clamp for accumulated aggro, the multiplier GetBaseAggro uses when there is line
        /// of sight, and the fixed base aggro for an opponent carrying the bomb.
        /// </summary>
        private const float MAX_AGGRO = 5.0f;
        private const float MINIMUM_FUEL_THRESHOLD = 0.8f;

        /// <summary>
        /// Throttle intervals in seconds, compared against Engine.NetworkTime. INTERVAL_AIM_TARGET
        /// is not a throttle: UpdateAiming uses it to weight velocity in the miss offset.
        /// </summary>
        private const float INTERVAL_TARGET_SCAN = 0.5f;
        private const float INTERVAL_FIND_PATH = 1f;
        private const float INTERVAL_FOLLOW_PATH = 0.1f;
        private const float INTERVAL_AIM_TARGET = 0.02f;
        private const float INTERVAL_FIRE_TARGET = 0.2f;
        private const float MAXIMUM_DISTANCE_CHASE = 20f;
        private const float MAXIMUM_DISTANCE_FIRE = 20f;
        private const float INTERVAL_SWITCH_WEAPON = 2.0f;
        private const float INTERVAL_MOVE_VERTICAL_CHANGE = 0.2f;
        private const float INTERVAL_MOVE_HORIZONTAL_CHANGE = 0f;
        private const float INTERVAL_ANGLE_TURN = 0.5f;
        private const float DISTANCE_THRESHOLD = 0.2f;
        /// <summary>
        /// Window in seconds after a target change during which FollowPath may steer to a point
        /// around the target. The allowed distance shrinks linearly to zero across this window.
        /// </summary>
        private const float TARGET_RANGE_TIME_SCALER = 15f;
        /// <summary>
        /// Time step of CheckProjectileArc's flight simulation, and also the unit of
        /// UpdateTaskStrafe's random re-roll delay.
        /// </summary>
        private const float PROJECTILE_ARC_SIM_DT = 0.25f;
        /// <summary>
        /// Zero, so ScanProjectiles scans again on any update where no dodge is running.
        /// </summary>
        private const float DODGE_PROJECTILE_SCAN_TIMER = 0f;
        /// <summary>
        /// Dodge trigger radius for non-exploding projectiles. Exploding ones use DamageRadius / 64
        /// × EXPLOSIVE_AVOID_RADIUS_MULTIPLIER; for example, DamageRadius 128 gives 2 × 4 = 8
        /// units.
        /// </summary>
        private const float NON_EXPLOSIVE_AVOID_RADIUS = 1f;
        private const float EXPLOSIVE_AVOID_RADIUS_MULTIPLIER = 4f;

        /// <summary>
        /// When at least CROWD_DISPERSAL_COUNT other players are within CROWD_DISPERSAL_DISTANCE,
        /// Chase heads for high ground for CROWD_DISPERSAL_TIME seconds. OnServerUpdate reuses that
        /// time as the jet lock-out after fuel runs out.
        /// </summary>
        private const float CROWD_DISPERSAL_DISTANCE = 20f;
        private const float CROWD_DISPERSAL_COUNT = 4f;
        private const float CROWD_DISPERSAL_TIME = 4f;

        /// <summary>
        /// The only output of this controller. Tasks, aiming and firing all write into it, and
        /// GetInput returns it.
        /// </summary>
        private PlayerInputState _input;
        /// <summary>
        /// True after an update spent alive, so the random loadout is chosen only on the first
        /// update after death.
        /// </summary>
        private bool _wasAlive;

        private BotData _botData;
        private BotBehavior _behavior = BotBehavior.Medium;
        private List<PathWaypoint> _path = new List<PathWaypoint>();
        /// <summary>
        /// Index into _path of the waypoint currently being approached.
        /// </summary>
        private int _currentNodeIndex = 0;
        private Pathfinder _pathfinder;

        private IMoveableEntity _target;
        private IMoveableEntity _previousTarget;

        /// <summary>
        /// Accumulated aggro per entity; ScanTargets uses it to choose the target.
        /// </summary>
        private List<TargetAggro> _aggro;
        /// <summary>
        /// Engine.NetworkTime stamps of the last run of each throttled step. _forceWaitRecharge
        /// instead holds the time until which jetting up is blocked.
        /// </summary>
        private double _lastScanTime;
        private double _lastTargetChange;
        private double _lastPathfindTime;
        private double _lastFollowTime;
        private double _lastFireTime;
        private double _lastWeaponSwitch;
        private double _lastMoveUpChange;
        private double _lastMoveLeftChange;
        private double _lastMoveRightChange;
        private double _lastTurnChange;
        private double _forceWaitRecharge;

        /// <summary>
        /// Refilled from the game on each update, then searched by GetClosestPickup.
        /// </summary>
        private List<PickupBase> _pickups;
        private List<BombCapturePointEntity> _bombCapturePts = new List<BombCapturePointEntity>();
        /// <summary>
        /// The pickup each grab task heads for. It is kept while any pickup of that kind exists, so
        /// the pickup whose SlotManager got this team in EnterState is the same one ExitState
        /// removes it from.
        /// </summary>
        private HealthPickup _closestHealthPickup;
        private ShieldPickup _closestShieldPickup;
        private BombPickup _closestBombPickup;
        private PickupBase _closestPowerupPickup;

        // Behavior: 
        // Low health: find the nearest available health pickup
        // Can't see the target: navigate towards the target using pathfinding
        // Can see the target: if the weapon is controllable
        //                  Point the weapon at the target
        //                  Fire the weapon at the target
        //              else  
        //                  Stop firing
        //              Jump in alternating intervals
        // 
        // Target strategy: after X interval, choose a new target based on aggro
        // Fire strategy: fire when there is a clear path to the target, based on Y interval
        // Movement strategy: Follow pathfinding path

        private List<AITask> _tasks;
        /// <summary>
        /// Task whose UpdateState runs on each update; null while the bot is dead or has no entity.
        /// </summary>
        private AITask _activeTask;

        /// <summary>
        /// Time since the last strafe re-roll, and the delay before the next one.
        /// </summary>
        private float _buttonMashTimer;
        private float _buttonMashNext;
        /// <summary>
        /// Turns the aim angle error into an angular velocity. OnServerUpdate sets its gains per
        /// difficulty on each update.
        /// </summary>
        private AnglePIDController _aimController;
        private float _currentLookVelocity;
        /// <summary>
        /// Angle the aim controller steers _input.Angle towards. It is kept unchanged when a newly
        /// computed angle is NaN.
        /// </summary>
        private float _currentTargetLookAngle;

        private BombCapturePointEntity _nearestBombCap;
        private CharacterEntity _teammateWithBomb;
        private CharacterEntity _opponentWithBomb;
        private PathWaypoint _lastGoalWaypoint;
        /// <summary>
        /// Waypoint FollowPath chose last. FindPath uses it to resume inside a freshly computed
        /// path, and FollowPath reads its IsGround flag.
        /// </summary>
        private PathWaypoint _targetNode;

        /// <summary>
        /// High-ground node that Chase heads for while it has no target or is dispersing; a new one
        /// is picked once the bot reaches it.
        /// </summary>
        private GraphNode _highGroundTarget;
        
        /// <summary>
        /// Time of the last projectile scan.
        /// </summary>
        private double _scanProjectileTimer = 0;
        /// <summary>
        /// Direction UpdateTaskDodge turns into button presses. _dodgeTimer counts down while
        /// dodging and gives the Dodge task its priority while above zero.
        /// </summary>
        private Vector2D _dodgeVector;
        private float _dodgeTimer;

        /// <summary>
        /// Last time Chase saw a crowd; dispersal lasts CROWD_DISPERSAL_TIME after it.
        /// </summary>
        private double _disperseTimer;
        
        public BotPlayerController()
        {
            
        }

        public override bool IsHuman => false;

        public override bool IsReady
        {
            get { return _isReady; }
            set
            {
            }
        }

        public BotBehavior Behavior
        {
            get
            {
                return _behavior;
            }
            set
            {
                _behavior = value;
            }
        }

        public BotData SourceBot
        {
            get { return _botData; }
            set { _botData = value; }
        }

        public override PlayerInputState GetInput()
        {
            return _input;
        }

        /// <summary>
        /// Clones as a BotPlayerController and casts with as, so a CloneType that the bot cannot be
        /// converted to yields null.
        /// </summary>
        public override CloneType CloneEntity<CloneType>()
        {
            return base.CloneEntity<BotPlayerController>() as CloneType;
        }

        /// <summary>
        /// Returns this instance to the ObjectPool for reuse.
        /// </summary>
        public override void Release()
        {
            ObjectPool<BotPlayerController>.Return(this);
        }

        /// <summary>
        /// Restores Medium behavior along with the base state, so a pooled bot does not keep its
        /// previous difficulty.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            _behavior = BotBehavior.Medium;
        }

        /// <summary>
        /// Builds the per-match state that OnServerUpdate relies on, so it must run before the
        /// first server update. Registering this instance with the pathfinder makes
        /// CalculateNodeCost shape every path it requests.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            _aggro = new List<TargetAggro>();
            _pathfinder = new Pathfinder(GameInstance.GameArena.NavGraph);
            _pathfinder.RegisterNodeCostProvider(this);
            _aimController = new AnglePIDController(10f, 0, 0f);
            _pickups = new List<PickupBase>();
            _isReady = true;

            _tasks = new List<AITask>();
            // List order matters on ties. UpdateTasks switches only when a later task beats the
            // best so far by more than 0.1, so an earlier task keeps control against an equal
            // later one.
            _tasks.Add(new AITask() { UpdateState = UpdateTaskChase, UpdatePriority = GetTaskChasePriority, Name = "Chase" });
            _tasks.Add(new AITask() { UpdateState = UpdateTaskDodge, UpdatePriority = GetTaskDodgePriority, ExitState = ExitTaskDodge, Name = "Dodge" });
            _tasks.Add(new AITask() { UpdateState = UpdateTaskStrafe, UpdatePriority = GetTaskStrafePriority, Name = "Strafe" });
            _tasks.Add(new AITask() { UpdateState = UpdateTaskGrabHealth, UpdatePriority = GetTaskGrabHealthPriority, EnterState = EnterTaskGrabHealth, ExitState = ExitTaskGrabHealth, Name = "GrabHealth" });
            _tasks.Add(new AITask() { UpdateState = UpdateTaskGrabShield, UpdatePriority = GetTaskGrabShieldPriority, EnterState = EnterTaskGrabShield, ExitState = ExitTaskGrabShield, Name = "GrabShield" });
            _tasks.Add(new AITask() { UpdateState = UpdateTaskGrabPowerup, UpdatePriority = GetTaskGrabPowerupPriority, EnterState = EnterTaskGrabPowerup, ExitState = ExitTaskGrabPowerup, Name = "GrabPowerup" });
            _tasks.Add(new AITask() { UpdateState = UpdateTaskGrabBomb, UpdatePriority = GetTaskGrabBombPriority, Name = "GrabBomb" });
            _tasks.Add(new AITask() { UpdateState = UpdateTaskScoreBomb, UpdatePriority = GetTaskScoreBombPriority, Name = "ScoreBomb" });
            _tasks.Add(new AITask() { UpdateState = UpdateTaskEscortBomb, UpdatePriority = GetTaskEscortBombPriority, Name = "EscortBomb" });

            // Chase starts as the active task. Its stored Priority is 0 until the first
            // UpdateTasks, so any task scoring above 0.1 can take over at once.
            _activeTask = _tasks[0];
            _activeTask.EnterState?.Invoke();
            
            _highGroundTarget = null;
            
            // All throttle stamps go back to zero so that every throttled step can run on the
            // first update.
            _lastScanTime = 0;
            _lastFollowTime = 0;
            _lastPathfindTime = 0;
            _lastFireTime = 0;
            _lastMoveLeftChange = 0;
            _lastMoveRightChange = 0;
            _lastMoveUpChange = 0;
            _lastTargetChange = 0;
            _lastTurnChange = 0;
            _lastWeaponSwitch = 0;
            _buttonMashTimer = 0;
            _forceWaitRecharge = 0;
            _scanProjectileTimer = 0;
            _disperseTimer = 0;
            _dodgeTimer = 0f;
            
            _path.Clear();
            _currentNodeIndex = 0;
            _target = null;
            _previousTarget = null;

            _closestHealthPickup = null;
            _closestBombPickup = null;
            _closestShieldPickup = null;
            _closestPowerupPickup = null;

            _teammateWithBomb = null;
            _nearestBombCap = null;
        }

        /// <summary>
        /// Damage taken by the controlled entity feeds the aggro list through
        /// OnCharacterTookDamage.
        /// </summary>
        public override void Control(IPlayableEntity entity)
        {
            base.Control(entity);

            if (entity is IDamageable)
            {
                (entity as IDamageable).OnTookDamage += OnCharacterTookDamage;
            }
        }

        /// <summary>
        /// Unsubscribes from ControlledEntity before base.EndControl runs, matching the
        /// subscription made in Control.
        /// </summary>
        public override void EndControl()
        {
            if (ControlledEntity is IDamageable)
            {
                (ControlledEntity as IDamageable).OnTookDamage -= OnCharacterTookDamage;
            }

            base.EndControl();
        }

        /// <summary>
        /// Steps run in this order: early exits for no entity, ghosted, Still and Jumping; then
        /// death handling; then the world scan; then tasks, aiming, firing and the projectile scan.
        /// The fuel gate comes last so it can override any MoveUp set earlier in the same update.
        /// </summary>
        public override void OnServerUpdate(float dt)
        {
            base.OnServerUpdate(dt);
            
            // Without an entity, task and target state are dropped and the timers reset, so the
            // next controlled entity starts fresh.
            if (this.ControlledEntity == null)
            {
                _activeTask = null;

                _target = null;
                _previousTarget = null;
                _lastTargetChange = 0;
                _lastFollowTime = 0;
                _lastPathfindTime = 0;
                _lastScanTime = 0;
                return;
            }

            if (ControlledEntity is CharacterEntity && (ControlledEntity as CharacterEntity).IsGhosted)
            {
                // Do nothing until the player is able to respawn.
                return;
            }

            // Still bots send empty input on every update.
            if (_behavior == BotBehavior.Still)
            {
                _input = new PlayerInputState(); // clear input
                return;
            }

            if (_behavior == BotBehavior.Jumping)
            {
                // NetworkTime % 2 lies in [0, 2), so MoveUp is held for the first second of every
                // two. For example, t = 10.4 gives 0.4 (up) and t = 11.5 gives 1.5 (not up).
                double dif = Engine.NetworkTime % 2.0;
                _input = new PlayerInputState(); // clear input
                _input.MoveUp = dif <= 1.0;
                return;
            }

            // Proportional aim gain by difficulty; a higher gain turns faster toward the target
            // angle. Other behaviors keep the previous gains.
            if (_behavior == BotBehavior.Easy)
            {
                _aimController.P = 20f;
                _aimController.I = 0f;
            }
            else if (_behavior == BotBehavior.Medium)
            {
                _aimController.P = 25f;
                _aimController.I = 0f;
            }
            else if (_behavior == BotBehavior.Hard)
            {
                _aimController.P = 30f;
                _aimController.I = 0f;
            }

            // Wait until re-spawn
            if (ControlledEntity is IDamageable && !(ControlledEntity as IDamageable).IsAlive)
            {
                // True only on the first dead update, because _wasAlive is cleared below.
                if (_wasAlive)
                {
                    SelectLoadout(GameInstance.RNG.Next(0, Loadouts.Count));
                }

                _input.Fire = false;
                _input.MoveLeft = false;
                _input.MoveRight = false;
                _input.MoveUp = false;
                _input.MoveDown = false;
                _input.IsSecondary = false;
                _input.Dodge = false;
                _input.Angle = 0f;
                _wasAlive = false;

                _activeTask?.ExitState?.Invoke();
                _activeTask = null;
                return;
            }

            // A ready perk is used as soon as possible and, for a character, applied straight
            // away.
            if (CanUsePerk())
            {
                Perk perk = UsePerk();

                if (ControlledEntity is CharacterEntity)
                {
                    (ControlledEntity as CharacterEntity).ApplyPerk(perk);
                }
            }

            _wasAlive = true;

            // BotTargetOverride cheat command
            BasePlayerController controller = GameInstance.Cheats.BotTargetOverride.Get();
            // The override applies only to an enemy controller. Its entity becomes the target
            // directly, bypassing ScanTargets and SetTarget's slot bookkeeping.
            if (controller != null && !CompareTeam(controller))
            {
                _target = controller.ControlledEntity;
            }
            else
            {
                ScanTargets(dt);
            }

            // Pickup and capture-point lists are rebuilt from scratch on each update.
            _pickups.Clear();
            GameInstance.GetEntitiesOfType<PickupBase>(_pickups);

            _bombCapturePts.Clear();
            GameInstance.GetEntitiesOfType<BombCapturePointEntity>(_bombCapturePts);

            // Picks the nearest capture point whose team matches this bot's, by squared distance.
            _nearestBombCap = null;
            float closestCap = float.PositiveInfinity;
            for (int i = 0; i < _bombCapturePts.Count; ++i)
            {
                if (!CompareTeam(_bombCapturePts[i].Team))
                    continue;

                float sqrDist = (_bombCapturePts[i].Position - ControlledEntity.Position).SquareMagnitude;
                if (sqrDist < closestCap)
                {
                    closestCap = sqrDist;
                    _nearestBombCap = _bombCapturePts[i];
                }
            }

            // Finds the first player carrying the bomb. Because of the break, only one of
            // _teammateWithBomb and _opponentWithBomb can be set.
            _teammateWithBomb = null;
            _opponentWithBomb = null;
            for (int i = 0; i < GameInstance.Players.Count; ++i)
            {
                BasePlayerController player = GameInstance.Players[i];
                CharacterEntity playerEnt = player.ControlledEntity as CharacterEntity;
                if (playerEnt != null && playerEnt.IsCarryingBomb)
                {
                    if (CompareTeam(player))
                        _teammateWithBomb = playerEnt;
                    else
                        _opponentWithBomb = playerEnt;
                    break;
                }
            }

            // The cached pickup changes only when none is cached or none of that type remains, so
            // a grab task keeps its original goal.
            HealthPickup hp = (HealthPickup)GetClosestPickup(typeof(HealthPickup));
            if (_closestHealthPickup == null || hp == null)
                _closestHealthPickup = hp;

            ShieldPickup sp = (ShieldPickup)GetClosestPickup(typeof(ShieldPickup));
            if (_closestShieldPickup == null || sp == null)
                _closestShieldPickup = sp;

            BombPickup bp = (BombPickup)GetClosestPickup(typeof(BombPickup));
            if (_closestBombPickup == null || bp == null)
                _closestBombPickup = bp;

            // A double-damage pickup is preferred over invisibility regardless of which one is
            // closer.
            PickupBase iP = GetClosestPickup(typeof(InvisibilityPickup));
            PickupBase dDP = GetClosestPickup(typeof(DoubleDamagePickup));
            PickupBase pp = dDP != null ? dDP : iP;
            if (_closestPowerupPickup == null || pp == null)
                _closestPowerupPickup = pp;

            // Tasks write movement first; UpdateAiming then reads MoveLeft and MoveRight to choose
            // a facing when there is no target.
            UpdateTasks(dt);
            UpdateAiming(dt);
            UpdateFiring(dt);

            // The projectile scan sets _dodgeTimer, which the Dodge task's priority picks up in
            // the next UpdateTasks.
            ScanProjectiles(dt);

            // While the wait is running, jetting is blocked. Once fuel is at or below
            // float.Epsilon, a new wait of CROWD_DISPERSAL_TIME (4 s) starts.
            if (Engine.NetworkTime < _forceWaitRecharge)
            {
                _input.MoveUp = false;
            }
            else if (GetCurrentFuel() <= float.Epsilon)
            {
                _forceWaitRecharge = Engine.NetworkTime + CROWD_DISPERSAL_TIME;
            }
        }

        /// <summary>
        /// Runs only when no dodge is in progress. If the nearest incoming enemy projectile is
        /// inside its avoid radius, it starts a 0.5 s dodge.
        /// </summary>
        private void ScanProjectiles(float dt)
        {
            if (Engine.NetworkTime - _scanProjectileTimer > DODGE_PROJECTILE_SCAN_TIMER && _dodgeTimer <= 0f)
            {
                _scanProjectileTimer = Engine.NetworkTime;

                float sqrDist;
                ProjectileEntity nearestProj = GetNearestProjectile(out sqrDist);
                if (nearestProj != null)
                {
                    // For an exploding projectile with DamageRadius 64, the radius is 1 × 4 = 4
                    // units; every non-exploding projectile uses 1 unit.
                    float avoidRadius = nearestProj.WeaponInfo.IsExploding ? (nearestProj.WeaponInfo.DamageRadius / 64f) * EXPLOSIVE_AVOID_RADIUS_MULTIPLIER : NON_EXPLOSIVE_AVOID_RADIUS;
                    // Compared squared so no square root is needed unless the dodge triggers.
                    if (sqrDist < avoidRadius * avoidRadius)
                    {
                        float dist = MathUtils.Sqrt(sqrDist);
                        
                        Vector2D dodgeVector = new Vector2D(0f, 1f);
                        if (dist > float.Epsilon)
                        {
                            dodgeVector.X = (ControlledEntity.Position.X - nearestProj.Position.X) / dist;
                            if ((nearestProj.Position.Y - ControlledEntity.Position.Y) < 1f)
                            {
                                dodgeVector.Y = 1f;
                            }
                            else
                            {
                                dodgeVector.Y = 0f;
                            }
                        }
                        // The stored dodge direction has each component drawn from NextDouble
                        // scaled to the range -1 to 1, and UpdateTaskDodge turns it into button
                        // presses.
                        _dodgeVector = new Vector2D(((float)GameInstance.RNG.NextDouble() * 2f) - 1f, (float)GameInstance.RNG.NextDouble() * 2f - 1f);
                        // The dodge lasts 0.5 s of dt decrements in UpdateTaskDodge; no new scan
                        // starts until it ends.
                        _dodgeTimer = 0.5f;
                    }
                }
            }
        }

        /// <summary>
        /// With a target, it solves for a launch angle to a point offset by a wobbling miss term.
        /// Without a target, it faces the direction of movement. In both cases the PID controller
        /// turns _input.Angle gradually toward the chosen angle.
        /// </summary>
        private void UpdateAiming(float dt)
        {
            if (ControlledEntity is IWeaponHolder)
            {
                Weapon weapon = (ControlledEntity as IWeaponHolder).EquippedWeaponInfo;

                float targetLookAngle = _currentTargetLookAngle;
                if (_target != null)
                {
                    // Speeds enter squared, so the miss offset grows quickly while either side
                    // moves. For example, a target speed of 5 and own speed of 0 give 25 × 0.02 =
                    // 0.5.
                    float diff = _target.Velocity.SquareMagnitude + ControlledEntity.Velocity.SquareMagnitude;
                    float velocityScale = diff * INTERVAL_AIM_TARGET;

                    float dist = (_target.Position - ControlledEntity.Position).SquareMagnitude;
                    float distanceScale = dist * 0.01f;

                    // For two still entities 10 units apart: 1 + 0 + 100 × 0.01 = 2. Medium scales
                    // this to 1.5 and Hard to 1.
                    float adjustAim = 1.0f + velocityScale + distanceScale;
                    if (_behavior == BotBehavior.Easy)
                    {
                        adjustAim *= 1f;
                    }
                    else if (_behavior == BotBehavior.Medium)
                    {
                        adjustAim *= 0.75f;
                    }
                    else if (_behavior == BotBehavior.Hard)
                    {
                        adjustAim *= 0.5f;
                    }

                    // The miss offset wanders smoothly over time with a length of up to about 1.41
                    // before scaling, so the aim never settles exactly on the target.
                    Vector2D missDelta = new Vector2D((float)Math.Sin(Engine.NetworkTime * 1.5f), (float)Math.Cos(Engine.NetworkTime * 2f));
                    missDelta *= adjustAim;
                    // Weapon force and gravity are divided by CoordScale to match entity position
                    // units before solving for the angle.
                    GetLaunchAngle(_target.Position + missDelta, _target.Velocity, weapon.Force / (float)Neon.Core.GameEngine.GameEntity.CoordScale, weapon.ForceGravity / (float)Neon.Core.GameEngine.GameEntity.CoordScale, out targetLookAngle);
                }
                else
                {
                    // Without a target, the bot faces 180 when moving left and 0 when moving
                    // right; otherwise it keeps its current angle.
                    float lookAngle = _input.Angle;
                    if (_input.MoveLeft)
                    {
                        lookAngle = 180f;
                    }
                    else if (_input.MoveRight)
                    {
                        lookAngle = 0f;
                    }

                    // The facing is adopted at most once per INTERVAL_ANGLE_TURN, so quick strafe
                    // changes do not swing the aim back and forth.
                    if (Engine.NetworkTime >= _lastTurnChange + INTERVAL_ANGLE_TURN)
                    {
                        _lastTurnChange = Engine.NetworkTime;
                        targetLookAngle = lookAngle;
                    }
                }

                // A NaN angle is dropped, leaving the previous target angle in place.
                if (!float.IsNaN(targetLookAngle))
                {
                    _currentTargetLookAngle = targetLookAngle;
                }

                // The PID output is an angular velocity clamped to ±360 per second, integrated
                // over dt and wrapped by MathUtils.WrapAngle.
                _currentLookVelocity = MathUtils.Clamp(_aimController.Compute(_input.Angle, _currentTargetLookAngle, dt), -360f, 360f);
                _input.Angle += _currentLookVelocity * dt;
                _input.Angle = MathUtils.WrapAngle(_input.Angle);
            }
        }

        /// <summary>
        /// Runs at most every INTERVAL_FIRE_TARGET. It chooses between primary and secondary
        /// weapons, then sets Fire only when the target is in range and a simulated shot along the
        /// current facing reaches it.
        /// </summary>
        private void UpdateFiring(float dt)
        {
            if (Engine.NetworkTime < _lastFireTime + INTERVAL_FIRE_TARGET)
            {
                return;
            }

            // Player throttles when to fire (every 0.2 seconds)
            _lastFireTime = Engine.NetworkTime;

            // The controlled entity is treated as an IWeaponHolder here and as a CharacterEntity
            // below.
            Weapon weapon = (ControlledEntity as IWeaponHolder).EquippedWeaponInfo;

            if (_target != null && _behavior != BotBehavior.Quiet)
            {
                // If we have a target, we should decide if we want to fire.
                CharacterEntity c = ControlledEntity as CharacterEntity;
                // A bomb carrier is forced back to primary, and the switch time is stamped so
                // firing pauses briefly.
                if (c.IsCarryingBomb && _input.IsSecondary)
                {
                    _input.IsSecondary = false;
                    _lastWeaponSwitch = Engine.NetworkTime;
                }
                else if (ControlledEntity is CharacterEntity)
                {
                    
                    // At most one switch per INTERVAL_SWITCH_WEAPON, and never while carrying the
                    // bomb.
                    if (Engine.NetworkTime > _lastWeaponSwitch + INTERVAL_SWITCH_WEAPON && !c.IsCarryingBomb)
                    {
                        // Switches to secondary only when the primary is empty and the secondary
                        // has ammo, and then only with a 10% chance per check, so the switch is
                        // delayed at random.
                        if (!_input.IsSecondary && c.SecondaryWeaponContext.AmmoRemaining > 0 && c.PrimaryWeaponContext.AmmoRemaining == 0 && GameInstance.RNG.NextDouble() > .9f)
                        {
                            _input.IsSecondary = true;
                            _lastWeaponSwitch = Engine.NetworkTime;
                        }
                        else if (_input.IsSecondary && c.PrimaryWeaponContext.AmmoRemaining > 0)
                        {
                            // Goes back to primary once it has ammo, when the secondary is fully
                            // charged or empty, or with a 25% chance per check.
                            if (c.SecondaryWeaponContext.ChargeAmount >= 1f || c.SecondaryWeaponContext.AmmoRemaining == 0 || GameInstance.RNG.NextDouble() > .75)
                            {
                                _input.IsSecondary = false;
                                _lastWeaponSwitch = Engine.NetworkTime;
                            }
                        }
                    }
                }

                float maxRange = GetWeaponRange();
                float targetDistance = (ControlledEntity.Position - _target.Position).Magnitude;
                // Firing pauses for 0.5 s after a switch and whenever the target is beyond
                // GetWeaponRange.
                if (Engine.NetworkTime < _lastWeaponSwitch + 0.5f || targetDistance > maxRange)
                {
                    _input.Fire = false;
                }
                else
                {
                    // Uses the entity's actual Angle rather than the input angle, with a 2-unit
                    // hit tolerance. ExplodeTime is in milliseconds, hence × 0.001 for the
                    // lifetime in seconds.
                    _input.Fire = CheckProjectileArc(ControlledEntity.Angle, weapon.Force / (float)Neon.Core.GameEngine.GameEntity.CoordScale, weapon.ForceGravity / (float)Neon.Core.GameEngine.GameEntity.CoordScale, weapon.ExplodeTime * 0.001f, _target.Position, 2f);
                }
            }
            else
            {
                _input.Fire = false;
            }
        }

        /// <summary>
        /// Draws the active task name, the weapon slot and the current path over the bot.
        /// </summary>
        public override void DrawDebugOverlay()
        {
            base.DrawDebugOverlay();

            if (ControlledEntity == null || _activeTask == null)
            {
                return;
            }

            lock (_activeTask)
            {
                DebugDrawer.SetColor(1f, 1f, 0f, 1f);
                if (_activeTask != null)
                {
                    DebugDrawer.DrawLabel(ControlledEntity.Position.X + 0.65f, ControlledEntity.Position.Y + 3f, _activeTask.Name);
                }
                else if (_target == null)
                {
                    DebugDrawer.DrawLabel(ControlledEntity.Position.X + 0.65f, ControlledEntity.Position.Y + 3f, "NO TARGET " + _aggro.Count);
                }
                DebugDrawer.DrawLabel(ControlledEntity.Position.X + 0.65f, ControlledEntity.Position.Y + 2f, _input.IsSecondary ? "SECONDARY" : "PRIMARY");

                // Segments up to the current waypoint are drawn opaque and later ones at half
                // alpha; a white line joins the bot to its current waypoint.
                if (_path.Count > 0)
                {
                    Vector2D lastWaypoint = _path[0].Position;
                    Vector2D nextWaypoint;
                    for (int i = 1; i < _path.Count; i++)
                    {
                        nextWaypoint = _path[i].Position;

                        if (i <= _currentNodeIndex)
                        {
                            DebugDrawer.SetColor(0f, 1f, 0f, 1f);
                        }
                        else
                        {
                            DebugDrawer.SetColor(0f, 1f, 0f, 0.5f);
                        }

                        DebugDrawer.DrawLine(lastWaypoint.X, lastWaypoint.Y, nextWaypoint.X, nextWaypoint.Y);
                        DebugDrawer.DrawLabel(lastWaypoint.X, lastWaypoint.Y, "Waypt" + i);
                        lastWaypoint = nextWaypoint;
                    }

                    if (_currentNodeIndex >= 0 && _currentNodeIndex < _path.Count)
                    {
                        lastWaypoint = ControlledEntity.Position;
                        nextWaypoint = _path[_currentNodeIndex].Position;
                        DebugDrawer.SetColor(1f, 1f, 1f, 1f);
                        DebugDrawer.DrawLine(lastWaypoint.X, lastWaypoint.Y, nextWaypoint.X, nextWaypoint.Y);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a task once. The task takes part in UpdateTasks from then on, so its UpdatePriority
        /// and UpdateState must be set.
        /// </summary>
        public void EnableTask(AITask task)
        {
            if (!_tasks.Contains(task))
            {
                _tasks.Add(task);
            }
        }

        /// <summary>
        /// Extra path cost for a node: for each other bot on the same team, ComparePathCost over
        /// that bot's current path. For example, two teammate bots each with 3 waypoints near the
        /// node add 600, so this bot's paths favour routes away from teammates.
        /// </summary>
        public float CalculateNodeCost(GraphNode node)
        {
            float cost = 0f;

            for (int i = 0; i < GameInstance.Players.Count; i++)
            {
                BotPlayerController bot = GameInstance.Players[i] as BotPlayerController;
                if (bot == null || bot == this)
                {
                    continue;
                }

                if (!bot.CompareTeam(this))
                {
                    continue;
                }

                if (bot._path != null)
                {
                    cost += ComparePathCost(node, bot._path);
                }
            }

            return cost;
        }

        /// <summary>
        /// Adds 100 for each waypoint within 10 units of the node, compared as squared distance
        /// against 100.
        /// </summary>
        private float ComparePathCost(GraphNode node, List<PathWaypoint> path)
        {
            float cost = 0;
            for (int i = 0; i < path.Count; ++i)
            {
                PathWaypoint wayPnt = path[i];

                float distanceToNode = (node.Position - wayPnt.Position).SquareMagnitude;
                
                if (distanceToNode < 10f *10f)
                {
                    cost += 100;
                }
            }

            return cost;
        }

        /// <summary>
        /// Holds the dodge button and presses toward _dodgeVector. For example, X = -0.5 gives
        /// left; X = 0.05 also gives left, since the left test is X &lt; 0.1; X = 0.1 gives
        /// neither.
        /// </summary>
        private void UpdateTaskDodge(float dt)
        {
            _input.MoveLeft = _dodgeVector.X < 0.1f;
            _input.MoveRight = _dodgeVector.X > 0.1f;
            _input.MoveUp = _dodgeVector.Y > 0.1f;
            _input.Dodge = true; 
            _dodgeTimer -= dt;
        }

        private void ExitTaskDodge()
        {
            _input.Dodge = false;
        }

        /// <summary>
        /// 9999 outranks every other task, so a running dodge always takes over; it drops to 0 once
        /// the timer has run out.
        /// </summary>
        private float GetTaskDodgePriority()
        {
            return _dodgeTimer > 0f ? 9999f : 0f;
        }

        /// <summary>
        /// Heads to random high ground when there is no target or the bot is crowded, and otherwise
        /// paths to the target. It strafes when it has no path or is waiting for fuel.
        /// </summary>
        private void UpdateTaskChase(float dt)
        {
            Vector2D chasePos = new Vector2D();
            int count = 0;
            for (int i = 0; i < GameInstance.Players.Count; ++i)
            {
                BasePlayerController player = GameInstance.Players[i];
                if (player == this)
                {
                    continue;
                }

                if (player.ControlledEntity != null)
                {
                    float sqrDist = (player.ControlledEntity.Position - ControlledEntity.Position).SquareMagnitude;
                    // Other players are counted within CROWD_DISPERSAL_DISTANCE, compared squared;
                    // players without an entity are skipped.
                    if (sqrDist < CROWD_DISPERSAL_DISTANCE * CROWD_DISPERSAL_DISTANCE)
                    {
                        count++;
                    }
                }
            }

            // With 4 or more players near, the dispersal window is refreshed; it stays open for 4
            // s after the last crowded update.
            if (count >= CROWD_DISPERSAL_COUNT)
            {
                _disperseTimer = Engine.NetworkTime;
            }

            bool disperse = Engine.NetworkTime <= _disperseTimer + CROWD_DISPERSAL_TIME;

            if (_target == null || disperse)
            {
                if (_pathfinder.HighGroundNodes.Count > 0)
                {
                    // A new high-ground node is picked at random when there is none yet or the bot
                    // is within 1 unit of the current one.
                    if (_highGroundTarget == null || (_highGroundTarget.Position - ControlledEntity.Position).SquareMagnitude < 1f)
                    {
                        _highGroundTarget = _pathfinder.HighGroundNodes[GameInstance.RNG.Next(0, _pathfinder.HighGroundNodes.Count)];
                    }

                    FindPath(_highGroundTarget.Position, dt);
                }
            }
            else
            {
                _highGroundTarget = null;
                chasePos = _target.Position;
                FindPath(chasePos, dt);
            }

            // Strafing stands in for movement while there is no path or jetting is locked out.
            if (_path.Count > 0 && Engine.NetworkTime >= _forceWaitRecharge)
            {
                FollowPath(dt);
            }
            else
            {
                UpdateTaskStrafe(dt);
            }
        }

        private float GetTaskChasePriority()
        {
            // Always have the lowest priority
            // Strafe will kick in if target is visible
            return 0.5f;
        }

        /// <summary>
        /// Re-rolls the movement buttons after a random delay: the side roll gives 0 for left, 1
        /// for right and anything else for neither; the vertical roll gives 0 for jump.
        /// </summary>
        private void UpdateTaskStrafe(float dt)
        {
            _buttonMashTimer += dt;

            if (_buttonMashTimer >= _buttonMashNext)
            {
                int sideMash = GameInstance.RNG.Next(0, 3);
                int verticalMash = GameInstance.RNG.Next(0, 3);
                _input.MoveLeft = sideMash == 0;
                _input.MoveRight = sideMash == 1;
                _input.MoveUp = verticalMash == 0;
                _input.MoveDown = false;
                _buttonMashTimer = 0;
                // The next delay is a whole multiple of PROJECTILE_ARC_SIM_DT from RNG.Next(1, 4),
                // such as 0.25 or 0.5 s.
                _buttonMashNext = GameInstance.RNG.Next(1, 4) * PROJECTILE_ARC_SIM_DT;
            }
        }

        /// <summary>
        /// With line of sight the score is 1 - distance / 80. At 20 units that is 0.75, which beats
        /// Chase's 0.5 + 0.1 and takes over; at 40 units it is 0.5, so Chase stays active.
        /// </summary>
        private float GetTaskStrafePriority()
        {
            if (_target == null)
            {
                return 0f;
            }

            bool losToTarget = CheckLOS(_target.Position);
            float distToTarget = (_target.Position - ControlledEntity.Position).Magnitude;

            return losToTarget ? 1f - distToTarget / 80f : 0f;
        }

        /// <summary>
        /// Paths to the cached health pickup and follows the path; it does nothing while none
        /// exists.
        /// </summary>
        private void UpdateTaskGrabHealth(float dt)
        {
            if (_closestHealthPickup == null)
            {
                return;
            }

            FindPath(_closestHealthPickup.Position, dt);

            FollowPath(dt);
        }

        /// <summary>
        /// Registers this team on the pickup's SlotManager so that teammates' priorities for it are
        /// divided down; ExitTaskGrabHealth removes the registration.
        /// </summary>
        private void EnterTaskGrabHealth()
        {
            if (_closestHealthPickup == null)
            {
                return;
            }

            _closestHealthPickup.SlotManager.Add(Team);
        }

        private void ExitTaskGrabHealth()
        {
            if (_closestHealthPickup == null)
            {
                return;
            }

            _closestHealthPickup.SlotManager.Remove(Team);
        }

        private void UpdateTaskGrabShield(float dt)
        {
            if (_closestShieldPickup == null)
            {
                return;
            }

            FindPath(_closestShieldPickup.Position, dt);

            FollowPath(dt);
        }

        private void EnterTaskGrabShield()
        {
            if (_closestShieldPickup == null)
            {
                return;
            }

            _closestShieldPickup.SlotManager.Add(Team);
        }

        private void ExitTaskGrabShield()
        {
            if (_closestShieldPickup == null)
            {
                return;
            }

            _closestShieldPickup.SlotManager.Remove(Team);
        }

        private void UpdateTaskGrabPowerup(float dt)
        {
            if (_closestPowerupPickup == null)
            {
                return;
            }

            FindPath(_closestPowerupPickup.Position, dt);

            FollowPath(dt);
        }

        private void EnterTaskGrabPowerup()
        {
            if(_closestPowerupPickup == null)
            {
                return;
            }

            _closestPowerupPickup.SlotManager.Add(Team);
        }

        private void ExitTaskGrabPowerup()
        {
            if(_closestPowerupPickup == null)
            {
                return;
            }

            _closestPowerupPickup.SlotManager.Remove(Team);
        }

        private void UpdateTaskGrabBomb(float dt)
        {
            if (_closestBombPickup == null)
            {
                return;
            }

            FindPath(_closestBombPickup.Position, dt);

            FollowPath(dt);
        }

        private void UpdateTaskScoreBomb(float dt)
        {
            if (_nearestBombCap == null)
            {
                return;
            }

            FindPath(_nearestBombCap.Position, dt);

            FollowPath(dt);
        }

        private void UpdateTaskEscortBomb(float dt)
        {
            if (_teammateWithBomb == null)
            {
                return;
            }

            FindPath(_teammateWithBomb.Position, dt);

            FollowPath(dt);
        }

        /// <summary>
        /// Score = (1 - HealthPercent) × 2 × closeness ÷ (1 + the team count from the pickup's
        /// SlotManager). Closeness falls from 1 to 0 over 20 units. Zero at full health, when the
        /// bot cannot take damage, or when there is no pickup.
        /// </summary>
        private float GetTaskGrabHealthPriority()
        {
            if (_closestHealthPickup == null)
            {
                return 0f;
            }

            if (!(ControlledEntity is IDamageable))
            {
                return 0f;
            }

            IDamageable damageEnt = (ControlledEntity as IDamageable);
            if (!damageEnt.CanTakeDamage || damageEnt.IsFullHealth)
            {
                return 0f;
            }

            float priority = 1f - damageEnt.HealthPercent;
            float distnessWeight = 1f - MathUtils.Clamp01((_closestHealthPickup.Position - ControlledEntity.Position).SquareMagnitude / (20f * 20f));

            // At 40% health, 10 units away, with one registration: 0.6 × 2 × (1 - 100/400) / 2 =
            // 0.45.
            priority = priority * 2f * distnessWeight / (1 + _closestHealthPickup.SlotManager.GetTotalTargetting(Team));
            return priority;
        }

        /// <summary>
        /// Like the health score, but for missing shields: weight 1.5 and closeness over 30 units.
        /// Zero at full shields.
        /// </summary>
        private float GetTaskGrabShieldPriority()
        {
            if (_closestShieldPickup == null)
            {
                return 0f;
            }

            if (!(ControlledEntity is IShieldable))
            {
                return 0f;
            }

            IShieldable shieldEnt = (ControlledEntity as IShieldable);
            if (shieldEnt.IsFullShields)
            {
                return 0f;
            }

            float priority = 1f - shieldEnt.ShieldPercent;
            float distnessWeight = 1f - MathUtils.Clamp01((_closestShieldPickup.Position - ControlledEntity.Position).SquareMagnitude / (30f * 30f));
            priority = priority * 1.5f * distnessWeight / (1 + _closestShieldPickup.SlotManager.GetTotalTargetting(Team));
            return priority;
        }

        /// <summary>
        /// Healthier bots want powerups more. For a damageable entity the base is 0.5 +
        /// HealthPercent × 0.5; any other entity scores 0. Closeness falls off over 40 units, with
        /// weight 2.
        /// </summary>
        private float GetTaskGrabPowerupPriority()
        {
            if (_closestPowerupPickup == null)
            {
                return 0f;
            }

            float priority = 0f;

            if (ControlledEntity is IDamageable)
            {
                IDamageable damageEnt = (ControlledEntity as IDamageable);

                priority = 0.5f + (damageEnt.HealthPercent * 0.5f);
            }

            float distnessWeight = 1f - MathUtils.Clamp01((_closestPowerupPickup.Position - ControlledEntity.Position).SquareMagnitude / (40f * 40f));

            // At full health, 20 units away, unclaimed: 1 × 2 × (1 - 400/1600) / 1 = 1.5.
            priority = priority * 2f * distnessWeight / (1 + _closestPowerupPickup.SlotManager.GetTotalTargetting(Team));
            return priority;
        }

        /// <summary>
        /// A flat 200 whenever a bomb pickup exists, so it beats everything except Dodge.
        /// </summary>
        private float GetTaskGrabBombPriority()
        {
            if(_closestBombPickup == null)
            {
                return 0f;
            }
            return 200f;
        }

        /// <summary>
        /// 100 while carrying the bomb with a friendly capture point available, which beats pickups
        /// and escort but not Dodge or grabbing a bomb.
        /// </summary>
        private float GetTaskScoreBombPriority()
        {
            if(_nearestBombCap == null)
            {
                return 0f;
            }

            CharacterEntity ent = (ControlledEntity as CharacterEntity);
            if(ent == null)
            {
                return 0f;
            }

            if(!ent.IsCarryingBomb)
            {
                return 0f;
            }

            return 100f;
        }

        /// <summary>
        /// 10 while a teammate carries the bomb, which beats the health, shield, powerup and strafe
        /// scores shown.
        /// </summary>
        private float GetTaskEscortBombPriority()
        {
            if (_teammateWithBomb == null)
            {
                return 0f;
            }

            return 10f;
        }

        /// <summary>
        /// Nearest projectile fired by an enemy that is still a threat, reported with its squared
        /// distance. When none qualifies, it returns null and positive infinity.
        /// </summary>
        private ProjectileEntity GetNearestProjectile(out float sqrDist)
        {
            ProjectileEntity nearestProj = null;
            float proxDist = float.PositiveInfinity;
            List<ProjectileEntity> projectileList = GameInstance.Projectiles;
            for (int i = 0; i < projectileList.Count; ++i)
            {
                ProjectileEntity projEnt = projectileList[i];
                // Projectiles from teammates or from this controller are ignored.
                if (projEnt.Owner.CompareTeam(this) || projEnt.Owner == this)
                {
                    continue;
                }

                Vector2D deltaPos = ControlledEntity.Position - projEnt.Position;
                // A non-exploding projectile whose relative velocity does not point toward the bot
                // (dot product below epsilon) is skipped. Exploding ones count regardless of
                // heading because their blast reaches around them.
                if (!projEnt.WeaponInfo.IsExploding)
                {
                    Vector2D deltaVel = projEnt.Velocity - ControlledEntity.Velocity;
                    if (Vector2D.Dot(deltaVel, deltaPos) < float.Epsilon)
                    {
                        // projectile is moving away
                        continue;
                    }
                }

                float sqrMag = deltaPos.SquareMagnitude;
                if (sqrMag < proxDist)
                {
                    nearestProj = projEnt;
                    proxDist = sqrMag;
                }
            }
            
            sqrDist = proxDist;
            return nearestProj;
        }

        /// <summary>
        /// Matches the exact runtime type, so subclasses of pickupType are not counted.
        /// </summary>
        private PickupBase GetClosestPickup(System.Type pickupType)
        {
            PickupBase closest = null;
            float closestDist = float.PositiveInfinity;

            for (int i = 0; i < _pickups.Count; i++)
            {
                if (_pickups[i].GetType() == pickupType)
                {
                    float distToPickup = (_pickups[i].Position - ControlledEntity.Position).SquareMagnitude;

                    if (distToPickup < closestDist)
                    {
                        closestDist = distToPickup;
                        closest = _pickups[i];
                    }
                }
            }

            return closest;
        }

        /// <summary>
        /// Nearest pickup in the given list by squared distance; null for an empty list.
        /// </summary>
        private T GetClosestPickupOfType<T> (List<T> pickups) where T : PickupBase
        {
            if(pickups.Count == 0)
            {
                return null;
            }

            T closest = null;
            float closestDist = float.PositiveInfinity;
            for(int i = 0;i<pickups.Count;++i)
            {
                float distToPickup = (pickups[i].Position - ControlledEntity.Position).SquareMagnitude;
                if(distToPickup < closestDist)
                {
                    closestDist = distToPickup;
                    closest = pickups[i];
                }
            }

            return closest;
        }

        /// <summary>
        /// Recomputes every task's priority, switches to a better one if any, calls ExitState on
        /// the old task and EnterState on the new one, then runs the active task's UpdateState.
        /// </summary>
        private void UpdateTasks(float dt)
        {
            // We re-evaluate the priority for each task
            // We then switch to the highest priority task
            // We then run the update function of that task
            AITask previousTask = _activeTask;
            // The bar starts at the active task's Priority as stored by the previous evaluation,
            // so another task needs more than that plus 0.1 to take over. A task that has just
            // lost priority therefore keeps control for one more update.
            float highestPriority = 0f;
            if (_activeTask != null)
            {
                highestPriority = _activeTask.Priority;
            }

            for (int i = 0; i < _tasks.Count; ++i)
            {
                _tasks[i].Priority = _tasks[i].UpdatePriority();

                if (_tasks[i].Priority > highestPriority + 0.1f)
                {
                    _activeTask = _tasks[i];
                    highestPriority = _activeTask.Priority;
                }
            }

            // Exit and enter run only on an actual change, never for the same task twice in a row.
            if (_activeTask != previousTask)
            {
                previousTask?.ExitState?.Invoke();
                _activeTask?.EnterState?.Invoke();
            }

            if (_activeTask != null)
            {
                _activeTask.UpdateState(dt);
            }
        }

        /// <summary>
        /// Damage from a player with an entity raises that entity's aggro by 0.2 × damage; for
        /// example, 10 damage adds 2, capped at MAX_AGGRO.
        /// </summary>
        private void OnCharacterTookDamage(DamageMessage dmg)
        {
            // Track the person who fired at us
            if (dmg.Instigator != null && dmg.Instigator.ControlledEntity != null)
            {
                UpdateAggro(dmg.Instigator.ControlledEntity, 0.2f * dmg.Damage);
            }
        }

        /// <summary>
        /// Moves this team's registration on the targets' SlotManagers from the old target to the
        /// new one, so teammates can see how many are already on a target. Does nothing when the
        /// target is unchanged.
        /// </summary>
        private void SetTarget(IMoveableEntity target)
        {
            if (_target != target)
            {
                if (_target != null && _target is ITargetable)
                {
                    (_target as ITargetable).SlotManager.Remove(Team);
                }

                if (target != null && target is ITargetable)
                {
                    (target as ITargetable).SlotManager.Add(Team);
                }

                _target = target;
            }
        }

        /// <summary>
        /// On every update it drops an invalid target, prunes and decays aggro, and adds newly seen
        /// enemies. Once per INTERVAL_TARGET_SCAN it picks the strongest in-range candidate.
        /// </summary>
        private void ScanTargets(float dt)
        {
            // The target is dropped when dead, destroyed, owned by a teammate or invisible.
            if (_target != null)
            {
                if (_target is IDamageable && !(_target as IDamageable).IsAlive)
                {
                    SetTarget(null);
                }
                else if ((_target as GameEntity).IsDestroyed)
                {
                    SetTarget(null);
                }
                else if (_target is IOwnableEntity && (_target as IOwnableEntity).Owner != null && (_target as IOwnableEntity).Owner.CompareTeam(this))
                {
                    SetTarget(null);
                }
                else if (_target is CharacterEntity && (_target as CharacterEntity).IsInvisible)
                {
                    SetTarget(null);
                }
            }

            // Clear aggro targets which are no longer targetable
            for (int i = _aggro.Count - 1; i >= 0; i--)
            {
                TargetAggro targetAggro = _aggro[i];
                // The list is walked backwards so RemoveAt does not skip entries.
                if (!(_aggro[i].Target as IDamageable).IsAlive ||
                    (_aggro[i].Target as GameEntity).IsDestroyed ||
                    (_aggro[i].Target is IOwnableEntity && (_aggro[i].Target as IOwnableEntity).Owner != null && (_aggro[i].Target as IOwnableEntity).Owner.CompareTeam(this)) ||
                    (_aggro[i].Target is CharacterEntity && (_aggro[i].Target as CharacterEntity).IsInvisible))
                {
                    _aggro.RemoveAt(i);
                }
                else
                {
                    // Aggro decays by dt per update and stops at zero. For example, 0.3 with dt
                    // 0.5 gives a delta of -0.3, leaving 0.
                    UpdateAggro(_aggro[i], MathUtils.Max(0f, targetAggro.Aggro - dt) - targetAggro.Aggro);
                }
            }

            // Track targets
            for (int i = 0; i < Engine.Entities.Count; ++i)
            {
                // Every hittable, visible, non-allied moveable entity gets an entry with zero
                // aggro if missing; for existing entries a zero delta changes nothing.
                IMoveableEntity ent = Engine.Entities[i] as IMoveableEntity;
                if (ent == null)
                {
                    continue;
                }

                IDamageable targetIDamageable = ent as IDamageable;
                if (targetIDamageable == null)
                {
                    continue;
                }

                CharacterEntity targetCharacter = ent as CharacterEntity;

                if (!targetIDamageable.CanTakeDamage || !targetIDamageable.IsAlive) // Target is hittable
                {
                    continue;
                }

                if (targetCharacter != null && targetCharacter.IsInvisible)
                {
                    continue;
                }

                IOwnableEntity targetOwnable = ent as IOwnableEntity;
                if (targetOwnable != null && targetOwnable.Owner != null && targetOwnable.Owner.CompareTeam(Team)) // Target isn't an ally ent
                {
                    continue;
                }

                UpdateAggro(ent, 0f);
            }

            // Everything above runs on every update; only the choice of a new target is throttled.
            if (Engine.NetworkTime < _lastScanTime + INTERVAL_TARGET_SCAN)
            {
                return;
            }

            _lastScanTime = Engine.NetworkTime;

            // A challenger must beat the current target's base aggro plus 0.25. The current
            // target's accumulated aggro is not included, which gives a small bias against
            // switching.
            float highestAggroTraveled = 0f; // Start searching based on current target aggro from start
            if (_target != null)
            {
                highestAggroTraveled = GetBaseAggro(_target) + 0.25f;
            }

            for (int i = 0; i < _aggro.Count; ++i)
            {
                IMoveableEntity target = _aggro[i].Target;
                float aggroWithBase = _aggro[i].Aggro + GetBaseAggro(target);
                float distToTarget = (target.Position - ControlledEntity.Position).SquareMagnitude;
                // Only candidates within 20 units count, compared squared as 400.
                if (aggroWithBase > highestAggroTraveled && distToTarget < 20 * 20) // Found a new target which is in range and has greater aggro than the current target
                {
                    bool shortCircuitChange = false;
                    if (target is ITargetable)
                    {
                        // A targetable candidate is taken when at most one registration is on it
                        // or its aggro exceeds 1; that spreads low-aggro picks across teammates.
                        if ((target as ITargetable).SlotManager.GetTotalTargetting(Team) <= 1 || aggroWithBase > 1f)
                        {
                            shortCircuitChange = true;
                        }
                        else
                        {
                            shortCircuitChange = false;
                        }
                    }
                    else
                    {
                        shortCircuitChange = true;
                    }

                    if (shortCircuitChange)
                    {
                        SetTarget(target);
                        highestAggroTraveled = aggroWithBase;
                    }
                }
            }

            // A change of target stamps _lastTargetChange, which starts FollowPath's approach
            // window; losing the target also clears the path.
            if (_previousTarget != _target)
            {
                _previousTarget = _target;
                _lastTargetChange = Engine.NetworkTime;

                if (_target == null)
                {
                    ResetPath();
                }
            }
        }

        /// <summary>
        /// An opponent with the bomb gets MAX_AGGRO and sentries get a difficulty value. Otherwise
        /// aggro falls off with squared distance over 50 units and is multiplied by 5 with line of
        /// sight or by 3 without. For example, 25 units away with line of sight: (1 - 625/2500) × 5
        /// = 3.75.
        /// </summary>
        private float GetBaseAggro(IMoveableEntity entity)
        {
            if (entity == null || ControlledEntity == null)
            {
                return 0f;
            }
            if (entity == _opponentWithBomb)
                return MAX_AGGRO;

            // Force aggro on sentries based on bot difficulty
            if (entity is SentryRobotBase)
            {
                switch (Behavior)
                {
                    case BotBehavior.Easy:
                        return SENTRY_AGGRO_EASY;
                    case BotBehavior.Medium:
                        return SENTRY_AGGRO_MED;
                    case BotBehavior.Hard:
                        return SENTRY_AGGRO_HARD;
                }
            }

            bool losToTarget = CheckLOS(entity.Position);

            // Base aggro falls off with distance
            float baseAggro = 1f - MathUtils.Clamp01((ControlledEntity.Position - entity.Position).SquareMagnitude / (50f * 50f));

            // Higher if there is LOS, lower if there isn't
            baseAggro *= losToTarget ? MAX_AGGRO : MAX_AGGRO - 2f;

            return baseAggro;
        }

        /// <summary>
        /// Adds the delta to the entity's existing entry, or creates one with the delta as its
        /// starting aggro.
        /// </summary>
        private void UpdateAggro(IMoveableEntity entity, float aggro)
        {
            for (int i = 0; i < _aggro.Count; ++i)
            {
                if (_aggro[i].Target == entity)
                {
                    UpdateAggro(_aggro[i], aggro);
                    return;
                }
            }

            TargetAggro targetAggro = new TargetAggro { Target = entity, Aggro = aggro };
            _aggro.Add(targetAggro);
        }

        /// <summary>
        /// Works on a struct copy, clamps it at MAX_AGGRO and writes it back over the matching
        /// entry. A zero delta changes nothing.
        /// </summary>
        private void UpdateAggro(TargetAggro targetAggro, float aggro)
        {
            if (aggro != 0f)
            {
                targetAggro.Aggro += aggro;
                if (targetAggro.Aggro > MAX_AGGRO)
                {
                    targetAggro.Aggro = MAX_AGGRO;
                }

                // The entry's full aggro, not just the delta, is added to the target's TotalAggro
                // on every nonzero change.
                if (targetAggro.Target is ITargetable)
                {
                    (targetAggro.Target as ITargetable).TotalAggro += targetAggro.Aggro;
                }

                for (int i = 0; i < _aggro.Count; ++i)
                {
                    if (_aggro[i].Target == targetAggro.Target)
                    {
                        _aggro[i] = targetAggro;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Line of sight from the controlled entity, ignoring the hit point.
        /// </summary>
        private bool CheckLOS(Vector2D targetPos)
        {
            return CheckLOS(ControlledEntity.Position, targetPos, out _);
        }

        /// <summary>
        /// Clear when GameInstance.ProjectileScan reports no hit, or when it hits a collider owned
        /// by an enemy. hitPos is the hit point pushed 0.5 units out along the surface normal.
        /// </summary>
        private bool CheckLOS(Vector2D startPos, Vector2D targetPos, out Vector2D hitPos)
        {
            RayHit2D hit;
            bool isClear = !GameInstance.ProjectileScan(startPos, targetPos, out hit);
            hitPos = hit.Point + (hit.Normal * 0.5f);

            // Hitting an enemy-owned collider still counts as a clear line
            if (!isClear)
            {
                IOwnableEntity ownable = hit.HitCollider as IOwnableEntity;
                if(ownable != null && !CompareTeam(ownable.Owner))
                {
                    isClear = true;
                }
            }

            return isClear;
        }

        /// <summary>
        /// True when a circle of radius 1 can sweep from the bot to targetPos without hitting the
        /// arena, a stricter test than line of sight.
        /// </summary>
        private bool CheckDirectReach(Vector2D targetPos)
        {
            RayHit2D hit;
            Vector2D start = ControlledEntity.Position;
            return !GameInstance.GameArena.SweepCircle(ref start, ref targetPos, 1f, -1, out hit);
        }

        /// <summary>
        /// Simulates a shot in PROJECTILE_ARC_SIM_DT steps and returns true if any flight segment
        /// passes within threshold of the target. The flight stops early at an obstacle.
        /// </summary>
        private bool CheckProjectileArc(float launchAngle, float projectileSpeed, float projectileGravity, float projectileLifetime, Vector2D targetPosition, float threshold)
        {
            // If the projectile has no gravity, then it just moves linear
            if (!MathUtils.NonZero(projectileGravity))
            {
                // Without gravity the shot counts as hitting when it reaches the target within its
                // lifetime and line of sight is clear. For example, 10 units at speed 20 takes 0.5
                // s against a 1 s lifetime.
                float totalTimeToTarget = (targetPosition - ControlledEntity.Position).Magnitude / projectileSpeed;
                return (totalTimeToTarget < projectileLifetime) && CheckLOS(targetPosition);
            }

            Vector2D startingPosition = ControlledEntity.Position;
            Vector2D delta = Vector2D.Rotate(new Vector2D(projectileSpeed, 0f), launchAngle);
            Vector2D hitPosition;
            for (float f = 0; f < projectileLifetime; f += PROJECTILE_ARC_SIM_DT)
            {
                Vector2D nextPosition = startingPosition + (delta * PROJECTILE_ARC_SIM_DT);
                if (!CheckLOS(startingPosition, nextPosition, out hitPosition))
                {
                    startingPosition = hitPosition;
                    break;
                }

                float proximity = CollisionUtils.DistanceToLine(ref targetPosition, ref startingPosition, ref nextPosition, true);
                if (proximity < threshold)
                {
                    return true;
                }

                startingPosition = nextPosition;
                // Gravity lowers the vertical speed each step, so a positive projectileGravity
                // pulls shots downward.
                delta -= new Vector2D(0f, projectileGravity * PROJECTILE_ARC_SIM_DT);
            }

            // Did we miss by a lot?
            return (startingPosition - targetPosition).SquareMagnitude < threshold * threshold && CheckLOS(startingPosition, targetPosition, out _);
        }

        /// <summary>
        /// Draws up to 5 s of flight in 0.1 s steps, with a final segment to the point where the
        /// arc first hits something.
        /// </summary>
        private void DebugProjectileArc(float projectileSpeed, float projectileGravity, float launchAngle)
        {
            Vector2D startingPosition = ControlledEntity.Position;
            Vector2D delta = Vector2D.Rotate(new Vector2D(projectileSpeed, 0f), launchAngle);
            for (float f = 0; f < 5; f += 0.1f)
            {
                Vector2D nextPosition = startingPosition + (delta * 0.1f);
                DebugDrawer.DrawLine(startingPosition.X, startingPosition.Y, nextPosition.X, nextPosition.Y);

                Vector2D hitPosition;
                if (!CheckLOS(startingPosition, nextPosition, out hitPosition))
                {
                    DebugDrawer.DrawLine(startingPosition.X, startingPosition.Y, hitPosition.X, hitPosition.Y);
                    startingPosition = hitPosition;
                    break;
                }

                startingPosition = nextPosition;
                delta -= new Vector2D(0f, projectileGravity) * 0.1f;
            }
        }

        /// <summary>
        /// Rough reach: speed × lifetime minus a tenth of gravity, capped at MAXIMUM_DISTANCE_FIRE.
        /// For example, speed 30, ExplodeTime 500 ms and gravity 10 give 15 - 1 = 14. Zero for an
        /// entity that holds no weapon.
        /// </summary>
        private float GetWeaponRange()
        {
            float result = 0f;
            if (ControlledEntity is IWeaponHolder)
            {
                Weapon weaponInfo = (ControlledEntity as IWeaponHolder).EquippedWeaponInfo;

                result = weaponInfo.Force / (float)Neon.Core.GameEngine.GameEntity.CoordScale;
                result *= weaponInfo.ExplodeTime * 0.001f; // seconds
                result -= weaponInfo.ForceGravity / (float)Neon.Core.GameEngine.GameEntity.CoordScale * 0.1f;
                result = MathUtils.Min(result, MAXIMUM_DISTANCE_FIRE);
            }

            return result;
        }

        /// <summary>
        /// Recomputes the path at most once per INTERVAL_FIND_PATH, passing current fuel to the
        /// pathfinder. The index handling below tries to resume toward the waypoint already being
        /// followed.
        /// </summary>
        private void FindPath(Vector2D pos, float dt)
        {
            if (Engine.NetworkTime < _lastPathfindTime + INTERVAL_FIND_PATH)
            {
                return;
            }

            _lastPathfindTime = Engine.NetworkTime;

            float fuel = GetCurrentFuel();
            _pathfinder.FindPath(ControlledEntity.Position, pos, fuel, _path);

            if (_path.Count > 0)
            {
                // If the previous target waypoint is in the new path beyond index 0, following
                // resumes at index 1. If it sits at index 0 it stays there, and if it is missing
                // it starts at 0.
                _currentNodeIndex = _path.IndexOf(_targetNode);
                if (_currentNodeIndex > 0)
                {
                    _currentNodeIndex = 1;
                }

                if (_currentNodeIndex == -1)
                {
                    _currentNodeIndex = 0;
                }
                else
                {
                    Vector2D deltaWaypt = _path[_currentNodeIndex].Position - ControlledEntity.Position;
                    // Falls back to the first waypoint when the resumed one is more than 5 units
                    // above or cannot be reached directly.
                    if (deltaWaypt.Y > 5f || !CheckDirectReach(_path[_currentNodeIndex].Position))
                    {
                        _currentNodeIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the path and the waypoint index; used when the target is lost or the final
        /// waypoint is reached.
        /// </summary>
        private void ResetPath()
        {
            _path.Clear();
            _currentNodeIndex = 0;
        }

        /// <summary>
        /// At most every INTERVAL_FOLLOW_PATH, it advances along the path, may swap the goal for a
        /// point around the target, and then turns the remaining offset into left, right, up and
        /// dodge presses.
        /// </summary>
        private void FollowPath(float dt)
        {
            if (ControlledEntity == null || Engine.NetworkTime < _lastFollowTime + INTERVAL_FOLLOW_PATH)
            {
                return;
            }

            _lastFollowTime = Engine.NetworkTime;

            // Follow the path to the target
            Vector2D deltaWaypoint = new Vector2D();
            if (_path.Count > 0)
            {
                PathWaypoint nextWaypoint = new PathWaypoint();
                while (_currentNodeIndex < _path.Count - 1)
                {
                    nextWaypoint = _path[_currentNodeIndex + 1];
                    deltaWaypoint = _path[_currentNodeIndex].Position - ControlledEntity.Position;
                    // A waypoint is passed when within 1 unit, or, when the node followed last
                    // time is airborne, when within 10 units and the next waypoint is directly
                    // reachable. Advancing stops after arriving at a ground waypoint.
                    if (deltaWaypoint.SquareMagnitude < 1 || (_targetNode.IsGround == false && deltaWaypoint.SquareMagnitude < 10 * 10 && CheckDirectReach(nextWaypoint.Position)))
                    {
                        _currentNodeIndex += 1;
                        if (nextWaypoint.IsGround)
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                _targetNode = _path[_currentNodeIndex];
                deltaWaypoint = _targetNode.Position - ControlledEntity.Position;
                // Arriving within 1 unit of the final waypoint clears the path.
                if(deltaWaypoint.SquareMagnitude < 1 && _currentNodeIndex == _path.Count - 1)
                {
                    ResetPath();
                }
            }

            double timeToChase = Engine.NetworkTime - _lastTargetChange;
            if (_target != null && timeToChase < TARGET_RANGE_TIME_SCALER)
            {
                // Navigate towards target
                Vector2D deltaTarget = _target.Position - ControlledEntity.Position;
                // The allowed distance shrinks over the 15 s window; for example, with range 14
                // and 5 s elapsed it is 14 × (1 - 5/15) ≈ 9.33.
                float weaponRange = (float)(GetWeaponRange() * (1f - timeToChase / TARGET_RANGE_TIME_SCALER));
                if (deltaTarget.SquareMagnitude <= weaponRange * weaponRange && CheckDirectReach(_target.Position))
                {
                    Vector2D deltaNormal = deltaTarget.Normalized;
                    float baseAngle = MathUtils.Atan2(deltaNormal.Y, deltaNormal.X) * MathUtils.ToDegrees;

                    baseAngle += (float)(GameInstance.RNG.NextDouble() - 0.5) * 120f;
                    // The goal moves to a point weaponRange away from the target, in a direction
                    // rotated from the target direction by that direction's own angle plus up to
                    // ±60 degrees of random jitter.
                    deltaWaypoint = _target.Position - ControlledEntity.Position + (Vector2D.Rotate(deltaNormal, baseAngle) * weaponRange);
                }
            }

            float fuel = GetCurrentFuel();

            // Now that we have our target waypoint
            bool shouldMoveUp = _input.MoveUp;
            bool shouldMoveLeft = _input.MoveLeft;
            bool shouldMoveRight = _input.MoveRight;

            Vector2D shouldDecelerateIn = new Vector2D();
            if (ControlledEntity is CharacterEntity)
            {
                // The character's distance needed to stop; the bot pushes only when the goal lies
                // beyond it, so it coasts in rather than overshooting.
                shouldDecelerateIn = (ControlledEntity as CharacterEntity).GetDecelerationDistance();
                if (Math.Abs(shouldDecelerateIn.X) < DISTANCE_THRESHOLD)
                {
                    shouldDecelerateIn.X = 0f;
                }
                if (Math.Abs(shouldDecelerateIn.Y) < DISTANCE_THRESHOLD)
                {
                    shouldDecelerateIn.Y = 0f;
                }
            }

            // Offsets under DISTANCE_THRESHOLD count as zero so the bot does not jitter around a
            // waypoint.
            if (Math.Abs(deltaWaypoint.X) < DISTANCE_THRESHOLD)
            {
                deltaWaypoint.X = 0f;
            }
            if (Math.Abs(deltaWaypoint.Y) < DISTANCE_THRESHOLD)
            {
                deltaWaypoint.Y = 0f;
            }

            // For example, deltaX = 3 with a stopping distance of 1.5 presses right; deltaX = 1
            // presses neither button.
            if (deltaWaypoint.X < -shouldDecelerateIn.X)
            {
                shouldMoveLeft = true;
                shouldMoveRight = false;
            }
            else if (deltaWaypoint.X > shouldDecelerateIn.X)
            {
                shouldMoveLeft = false;
                shouldMoveRight = true;
            }
            else
            {
                shouldMoveLeft = false;
                shouldMoveRight = false;
            }

            // The bot does not jump when the goal is a ground waypoint more than 0.5 below.
            if (_targetNode.IsGround && deltaWaypoint.Y < -0.5f)
            {
                // In testing, we sometimes return to the ground waypoint, we do not want to jump in this case
                shouldMoveUp = false;
            }
            else if (deltaWaypoint.Y > shouldDecelerateIn.Y) // Need higher elevation
            {
                // When higher ground is needed, a grounded bot jumps only for gaps over 1 unit,
                // while an airborne bot keeps thrusting.
                if (IsGrounded())
                {
                    if (deltaWaypoint.Y > 1f)
                    {
                        shouldMoveUp = true;
                    }
                    else
                    {
                        shouldMoveUp = false;
                    }
                }
                else
                {
                    shouldMoveUp = true;
                }
            }
            else if (Math.Abs(deltaWaypoint.X) > 5f) // Need to reach target horizontally
            {
                _input.Dodge = false;
                if (IsGrounded())
                {
                    shouldMoveUp = true;
                }
                else if (_input.MoveUp && _lastMoveUpChange < Engine.NetworkTime - 0.1f)
                {
                    if (fuel > 0.9f && GameInstance.RNG.NextDouble() > .9f)
                    {
                        _input.Dodge = true;
                    }

                    shouldMoveUp = false;
                }
            }
            else
            {
                shouldMoveUp = false;
            }

            // Changes to up are limited to one per INTERVAL_MOVE_VERTICAL_CHANGE. Left and right
            // may change on any later update.
            if (_input.MoveUp != shouldMoveUp && Engine.NetworkTime > _lastMoveUpChange + INTERVAL_MOVE_VERTICAL_CHANGE)
            {
                _lastMoveUpChange = Engine.NetworkTime;
                _input.MoveUp = shouldMoveUp;
            }

            if (_input.MoveLeft != shouldMoveLeft && Engine.NetworkTime > _lastMoveLeftChange)
            {
                _lastMoveLeftChange = Engine.NetworkTime;
                _input.MoveLeft = shouldMoveLeft;
            }

            if (_input.MoveRight != shouldMoveRight && Engine.NetworkTime > _lastMoveRightChange)
            {
                _lastMoveRightChange = Engine.NetworkTime;
                _input.MoveRight = shouldMoveRight;
            }
        }

        /// <summary>
        /// Fuel fraction of a flying entity; 0 for anything else.
        /// </summary>
        private float GetCurrentFuel()
        {
            if (!(ControlledEntity is IFlyingEntity))
            {
                return 0f;
            }

            return (ControlledEntity as IFlyingEntity).CurrentFuelPercent;
        }

        /// <summary>
        /// A non-flying entity always counts as grounded.
        /// </summary>
        private bool IsGrounded()
        {
            if (!(ControlledEntity is IFlyingEntity))
            {
                return true;
            }

            return (ControlledEntity as IFlyingEntity).IsGrounded;
        }

        /// <summary>
        /// Leads a moving target. Without gravity, it aims at the target's position after dist /
        /// speed seconds; for example, 10 units at speed 20 with target velocity (4, 0) aims 2
        /// units ahead. With gravity, it solves the angle once, estimates flight time from the
        /// horizontal distance and horizontal speed, shifts the target by that time and solves
        /// again. If the second solve fails, the first angle is kept.
        /// </summary>
        private bool GetLaunchAngle(Vector2D targetPosition, Vector2D targetDelta, float projectileVelocity, float projectileGravity, out float launchAngle)
        {
            Vector2D start = ControlledEntity.Position;
            Vector2D offsetTarget = targetPosition;
            if (!MathUtils.NonZero(projectileGravity))
            {
                // For gravity-less projectiles, just fire directly at the target (much simpler)
                float dist = (targetPosition - start).Magnitude;
                float velocity = projectileVelocity;
                float timeToIntercept = dist / velocity;
                offsetTarget = offsetTarget + (targetDelta * timeToIntercept);

                // This method is just the same as from player aiming
                Vector2D deltaNormal = (offsetTarget - start).Normalized;
                launchAngle = MathUtils.Atan2(deltaNormal.Y, deltaNormal.X) * MathUtils.ToDegrees;

                return true;
            }

            // Calculate the direct angle and time to target
            if (!GetLaunchAngle(offsetTarget, projectileVelocity, projectileGravity, out launchAngle))
            {
                return false;
            }

            float distX = offsetTarget.X - start.X;
            float flightTime = MathUtils.Abs(distX) / MathUtils.Abs(projectileVelocity * MathUtils.Cos(launchAngle * MathUtils.ToRadians));
            offsetTarget = offsetTarget + (targetDelta * flightTime);

            if (!GetLaunchAngle(offsetTarget, projectileVelocity, projectileGravity, out float newLaunchAngle))
            {
                return true;
            }

            launchAngle = newLaunchAngle;
            return true;
        }

        /// <summary>
        /// Ballistic angle for gravity g and speed v: atan((v² - sqrt(v⁴ - g(g x² + 2 y v²))) / (g
        /// x)). The minus root picks the flatter of the two arcs. A target out of reach makes the
        /// root NaN, and the method then returns false with angle 0. A target on the left adds 180
        /// degrees. Zero gravity returns true with angle 0.
        /// </summary>
        private bool GetLaunchAngle(Vector2D targetPosition, float projectileVelocity, float projectileGravity, out float launchAngle)
        {
            Vector2D start = ControlledEntity.Position;
            launchAngle = 0f;
            if (MathUtils.NonZero(projectileGravity))
            {
                Vector2D dist = targetPosition - start;
                float xDist = dist.X;
                float yDist = dist.Y;
                bool flip = xDist < 0f;

                float velocity = projectileVelocity;
                float gravity = projectileGravity;

                float inner = velocity * velocity * velocity * velocity - gravity * ((gravity * (xDist * xDist)) + (2 * yDist * (velocity * velocity)));
                float angle = MathUtils.Atan((velocity * velocity - MathUtils.Sqrt(inner)) / (gravity * xDist));
                if (float.IsNaN(angle))
                {
                    return false;
                }

                launchAngle = angle * MathUtils.ToDegrees;
                if (flip)
                {
                    launchAngle = launchAngle + 180;
                }

                return true;
            }

            return true;
        }
    }
}
