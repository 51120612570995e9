/*
 * Turns two on-screen joysticks into the shared PlayerInputState for the local pawn, and adds a
 * timed auto-aim and aim-centering layer on top. Joystick events write move, dodge and fire flags
 * into _currentState as touches arrive. TickInput then moves a queued dodge into the state for one
 * tick, and GetInput clears a fire queued by releasing the aim stick. LateTick drives aiming: it
 * waits out the auto-aim start delay, lets UpdateAutoAim pick and track the nearest visible enemy,
 * and otherwise tweens the aim or flips it to match the walking direction. The layout signal can
 * swap which physical stick moves and which aims.
 */
using System;
using NorviRio.Core;
using SBM.DependencyInjection;
using SBM.Logging;
using Source.Core.ZalbenexClientService;
using Source.Core.NeonService;
using Source.Core.Tweens;
using Source.Core.Util;
using Source.Game.Atlases;
using Source.Game.Cameras;
using Source.Game.Objects.Pawns.Client;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Menus.Settings;
using UnityEngine;

namespace Source.Game.InputDevices
{
    public sealed class MobileInputDevice : BaseInputDevice
    {
        /// <summary>
        /// Compared in squared form against squared distances, so the effective radius is 20 units.
        /// </summary>
        private const float AutoAimMaxDistance = 20.0f;
        /// <summary>
        /// Seconds _autoAimStartTimer must exceed, counted in LateTick, before auto-aim becomes
        /// eligible again after any reset.
        /// </summary>
        private const float AutoAimStartDelay = 1.0f;
        private const float AutoAimTargetSearchInterval = 0.5f;
        private const int MaxRaycastCount = 5;
        /// <summary>
        /// Seed for the closest-distance search; only candidates inside the squared
        /// AutoAimMaxDistance are ever compared against it.
        /// </summary>
        private const float InitialMaxDistance = 10000.0f;
        private const float MaxAutoAimTrackDistance = 1000.0f;
        private const float AutoCenterIdleTime = 1.0f;
        private const float AutoAimHandicap = 0.1f;
        /// <summary>
        /// ShowHelpText starts at 1 and is post-incremented, so titles tween on the first three
        /// unghosted spawns (values 1, 2, 3) and never after.
        /// </summary>
        private const int MaxHelpShowTimes = 3;
        private static readonly string FireOnSpriteName = "TouchPadShootOn";
        private static readonly string FireOffSpriteName = "TouchPadShootOff";
        private static readonly string MoveOnSpriteName = "TouchPadMoveOn";
        private static readonly string MoveOffSpriteName = "TouchPadMoveOff";
        /// <summary>
        /// Static, so the help-show count is shared by every instance for the life of the process.
        /// </summary>
        private static int ShowHelpText = 1;
        private static readonly string MoveText = "MOVE";
        private static readonly string AimText = "AIM";
        private float _autoAimAngle;
        private bool _autoAimEnabled;
        private ITween<float> _autoCenterTween;
        /// <summary>
        /// Time.time after which the centering tween may start; zero means none is scheduled.
        /// </summary>
        private float _autoCenterTime;
        private bool _autoAimEligible;
        /// <summary>
        /// Seconds counted up in LateTick; reset to zero by manual aiming, fire release and
        /// StopAutoAim.
        /// </summary>
        private float _autoAimStartTimer;
        /// <summary>
        /// Time.time of the last target search, used to space searches by
        /// AutoAimTargetSearchInterval.
        /// </summary>
        private float _autoAimTargetSearchTimer;
        private PawnFacade _autoAimTarget;
        private bool _autoCenterRequired;
        private IZalbenexClientService _zalbenexClientService;
        private Source.Core.WebServices.IDataService _dataService;
        private ICameraController _cameraController;
        private IInputService _inputService;
        private Vector2 _toAutoAimDirection;
        private float _toPlayerAngle;
        private Joystick _moveJoystick;
        private Joystick _fireJoystick;
        private bool _isAimingManually;
        private float _fireInputTime;
        private bool _fireInputPressed;
        /// <summary>
        /// Time.time of the last move-stick press, used to detect a second press within the dodge
        /// interval.
        /// </summary>
        private float _moveInputTime;
        private bool _dodgeEligible;
        /// <summary>
        /// Set when the aim stick is released to fire; GetInput clears Fire on its next call.
        /// </summary>
        private bool _fireQueued;
        /// <summary>
        /// Set by the move handler and copied into the state by TickInput, so a dodge spans a
        /// single tick.
        /// </summary>
        private bool _dodgeQueued;
        private GameObject _virtualControllerRoot;
        private AdaptiveControllerSignal _adpativeControllerSignal;
        private VirtualJoystickLayoutSignal _virtualJoystickLayoutSignal;
        /// <summary>
        /// The two physical sticks; _moveJoystick and _fireJoystick are roles pointing at one of
        /// them each.
        /// </summary>
        private Joystick _leftSitck;
        private Joystick _rightSick;
        private UIHudSpriteAtlas _uiHud;
        private Sprite _fireOnSprite;
        private Sprite _fireOffSprite;
        private Sprite _moveOnSprite;
        private Sprite _moveOffSprite;

        public MobileInputDevice(ISBMLog logger, PlayerInputState playerInputState, Joystick leftStick, Joystick
            rightStick, IInputService inputService, GameObject virtualControllerRoot, InputDeviceSettings inputDeviceSettings,
            InputDeviceSignals inputDeviceSignals, ICoroutine coroutine, ReconnectingSignal reconnectingSignal, ReconnectedSignal reconnectedSignal, UserSettingsData userSettingsData, ControllerInput controllerInput, AdaptiveControllerSignal adaptiveControllerSignal, VirtualJoystickLayoutSignal virtualJoystickLayoutSignal, UIHudSpriteAtlas uiHudSpriteAtlas, MenuButtonPressedSignal menuButtonPressedSignal, Source.Game.Signals.InGameMenusSignal inGameMenusSignal)
            : base(logger, inputDeviceSettings, playerInputState, inputDeviceSignals, coroutine, reconnectingSignal, reconnectedSignal, userSettingsData, controllerInput, menuButtonPressedSignal, inGameMenusSignal)
        {
            // Left stick moves and right stick aims until the layout signal says otherwise.
            _leftSitck = leftStick;
            _rightSick = rightStick;
            _moveJoystick = leftStick;
            _fireJoystick = rightStick;
            _virtualControllerRoot = virtualControllerRoot;
            _inputService = inputService;
            _adpativeControllerSignal = adaptiveControllerSignal;
            _virtualJoystickLayoutSignal = virtualJoystickLayoutSignal;
            _uiHud = uiHudSpriteAtlas;
            // A missing dependency is logged and construction continues without it.
            if (_moveJoystick != null)
            {
                _moveJoystick.EnableJoystick(true);
                _moveJoystick.InputTouchDown += OnMoveJoystickPress;
                _moveJoystick.ValueChanged += OnMoveJoystickChanged;
                _moveJoystick.InputTouchUp += OnMoveJoystickReleased;
                _moveJoystick.UpdateTitle(MoveText);
                _moveJoystick.ToggleOffScreenDelay = true;
            }
            else
            {
                _logger.LogError("Left joystick is invalid!");
            }

            if (_fireJoystick != null)
            {
                _fireJoystick.EnableJoystick(true);
                _fireJoystick.InputTouchDown += OnFireJoystickPress;
                _fireJoystick.ValueChanged += OnFireJoystickChanged;
                _fireJoystick.InputTouchUp += OnFireJoystickReleased;
                _fireJoystick.UpdateTitle(AimText);
                _fireJoystick.ToggleOffScreenDelay = false;
            }
            else
            {
                _logger.LogError("Right joystick is invalid!");
            }

            if (_virtualControllerRoot != null)
            {
                _virtualControllerRoot.SetActive(true);
            }
            else
            {
                _logger.LogError("Virtual controller root not found!");
            }

            if (_inputService == null)
            {
                _logger.LogError("Input service not found!");
            }

            if (_adpativeControllerSignal != null)
            {
                _adpativeControllerSignal.Event += OnAdaptiveControllerChanged;
            }
            else
            {
                _logger.LogError($"{nameof(_adpativeControllerSignal)} is not injected!");
            }

            if (_virtualJoystickLayoutSignal != null)
            {
                _virtualJoystickLayoutSignal.Event += OnVirtualJoystickLayoutChanged;
            }
            else
            {
                _logger.LogError($"{nameof(_virtualJoystickLayoutSignal)} is not injected!");
            }

            if (_uiHud != null)
            {
                // Sprites are cached so a layout swap can give each stick the sprites of its new
                // role.
                _fireOnSprite = _uiHud.GetUIHudSprite(FireOnSpriteName);
                _fireOffSprite = _uiHud.GetUIHudSprite(FireOffSpriteName);
                _moveOnSprite = _uiHud.GetUIHudSprite(MoveOnSpriteName);
                _moveOffSprite = _uiHud.GetUIHudSprite(MoveOffSpriteName);
            }
            else
            {
                _logger.LogError($"{nameof(_uiHud)} is not injected!");
            }
        }

        public Joystick FireJoystick => _fireJoystick;
        public Joystick MoveJoystick => _moveJoystick;

        public override bool IsFiring => _fireJoystick.InUse;
        public override bool IsMoving => _moveJoystick.InUse;

        /// <summary>
        /// Property-injected, so it is not yet set while the constructor runs; the fire-joystick
        /// handler reads its State directly.
        /// </summary>
        [Inject]
        public ITween<float> AutoCenterTween
        {
            get => _autoCenterTween;
            set => _autoCenterTween = value;
        }

        [Inject]
        public IZalbenexClientService ZalbenexClientService
        {
            get => _zalbenexClientService;
            set => _zalbenexClientService = value;
        }

        [Inject]
        public Source.Core.WebServices.IDataService GameData
        {
            get => _dataService;
            set => _dataService = value;
        }

        [Inject]
        public ICameraController CameraController
        {
            get => _cameraController;
            set => _cameraController = value;
        }
        /// <summary>
        /// Unhooks everything subscribed in the constructor and OnLocalPlayerCreated, then drops
        /// the references.
        /// </summary>
        public override void Dispose()
        {
            if (_localPlayer != null)
            {
                _localPlayer.PawnSpawned -= OnLocalPlayerSpawned;
            }
            
            base.Dispose();

            if (_moveJoystick != null)
            {
                _moveJoystick.InputTouchDown -= OnMoveJoystickPress;
                _moveJoystick.ValueChanged -= OnMoveJoystickChanged;
                _moveJoystick.InputTouchUp -= OnMoveJoystickReleased;
            }

            if (_fireJoystick != null)
            {
                _fireJoystick.InputTouchDown -= OnFireJoystickPress;
                _fireJoystick.ValueChanged -= OnFireJoystickChanged;
                _fireJoystick.InputTouchUp -= OnFireJoystickReleased;
            }

            if (_adpativeControllerSignal != null)
            {
                _adpativeControllerSignal.Event -= OnAdaptiveControllerChanged;
            }
            if (_virtualJoystickLayoutSignal != null)
            {
                _virtualJoystickLayoutSignal.Event -= OnVirtualJoystickLayoutChanged;
            }

            _uiHud = null;
            _fireOnSprite = null;
            _fireOffSprite = null;
            _moveOnSprite = null;
            _moveOffSprite = null;
            
            _inputService = null;
            _moveJoystick = null;
            _fireJoystick = null;
            _adpativeControllerSignal = null;
            _virtualJoystickLayoutSignal = null;
        }
        /// <summary>
        /// Consumes a queued dodge: it is true in the state for this tick only and cleared for the
        /// next.
        /// </summary>
        public override void TickInput()
        {
            _currentState.Dodge = _dodgeQueued;
            _dodgeQueued = false;
        }
        /// <summary>
        /// Fire is cleared right after base.GetInput runs, so a release-triggered shot is not
        /// repeated on later calls.
        /// </summary>
        public override PlayerInputState GetInput()
        {
            var input = base.GetInput();

            if (_fireQueued)
            {
                // Queued fire after auto-aim excution
                _currentState.Fire = false;
                _fireQueued = false;
            }            

            return input;
        }
        /// <summary>
        /// Runs only for an owned local pawn, after touch events have updated the state for the
        /// frame.
        /// </summary>
        public override void LateTick()
        {
            // auto-aim is an aim adjustment after local input void based on remote player position
            if (_localPlayer != null && _localPlayer.IsOwner)
            {
                // Once the timer passes the delay it stops counting and auto-aim stays eligible
                // until something resets the timer.
                if (_autoAimStartTimer > AutoAimStartDelay)
                {
                    _autoAimEligible = true;
                }
                else
                {
                    _autoAimStartTimer += Time.deltaTime;
                }

                UpdateAutoAim();

                // Aim assists here act only when the aim stick is not held, not being steered, and
                // auto-aim is not tracking.
                if (
                    !_fireInputPressed
                    && !_isAimingManually
                    && !_autoAimEnabled)
                {
                    // Sticky aim
                    if (_autoCenterTween != null)
                    {
                        // Determine whether to start centering aim.
                        var startRequest = !_autoAimEnabled && _autoCenterTween.State == TweenState.Running;
                        var stopRequest = _autoAimEnabled && !startRequest;
                        // Plays out a scheduled centering only once its time has passed and the
                        // tween is not already running.
                        var playOutRequest = _autoCenterRequired && !startRequest && _autoCenterTime > 0f && Time.time > _autoCenterTime;

                        if (stopRequest)
                        {
                            // Trigger a timer to play out the tween
                            // This provides a sticky effect when auto-aim stops and player isn't actively aiming
                            _autoCenterRequired = true;
                            _autoCenterTime = Time.time + AutoCenterIdleTime;
                        }
                        else if (playOutRequest)
                        {
                            var yUpAngle = _localPlayer.Angle.ConvertNeonToYUpAngle();
                            // Picks the nearest horizontal heading: 100 gives 180, 300 gives 360,
                            // 45 gives 0; 270 matches the first test and gives 180.
                            var center = yUpAngle >= 90 && yUpAngle <= 270 ? 180 :
                                         yUpAngle >= 270 && yUpAngle <= 360 ? 360 : 0;

                            // Start centering angle
                            _autoCenterTween.Start(yUpAngle, center, EasingTypes.CircOut, 1.25f);
                            // Clearing the schedule makes the tween start once rather than restart
                            // every frame.
                            _autoCenterTime = 0f;
                            _autoCenterRequired = false;
                        }
                        else if (startRequest)
                        {
                            // Process centering aim
                            _autoCenterTween.Update();
                            // Wraps the tweened angle into 0 to 360, so 370 becomes 10 and -20
                            // becomes 340.
                            var yu = Mathf.Repeat(_autoCenterTween.Value, 360f);
                            SetAngle(yu);
                        }
                    }

                    // Auto face to center wall for a brief delay
                    if (Time.time > _autoTurnTime)
                    {
                        // Runs once _autoTurnTime, set one second after the aim stick is released,
                        // has passed.
                        var moveLeft = _currentState.MoveLeft;
                        var moveRight = _currentState.MoveRight;
                        // The pawn counts as facing left when its angle lies in (90, 270].
                        var playerFaceDirection = _localPlayer.Angle > 90 && _localPlayer.Angle <= 270;

                        // Walking left while facing right turns to 180; walking right while facing
                        // left turns to 0; the running centering tween is stopped so it does not
                        // pull the aim back.
                        if ((moveLeft && !playerFaceDirection) || (moveRight && playerFaceDirection))
                        {
                            _autoCenterTween?.Stop();
                            var turnAngle = moveLeft ? 180 : 0;
                            SetAngle(turnAngle);
                        }
                    }
                }
            }
        }

        protected override void TickImplementation()
        {
            // Touch input arrives through the joystick events, and the auto-aim runs in LateTick: nothing to poll
        }

        /// <summary>
        /// On show, the state angle is synced from the pawn so aiming resumes from its current
        /// facing.
        /// </summary>
        public override void ShowDevice(bool visible = true)
        {
            _moveJoystick.EnableJoystick(visible);
            _fireJoystick.EnableJoystick(visible);

            if (visible && _localPlayer != null)
            {
                _currentState.Angle = _localPlayer.Angle.ConvertNeonToYUpAngle();
            }
        }

        /// <summary>
        /// Picks a target, then starts, keeps or stops tracking it; needs a living, unghosted local
        /// pawn and an aim stick.
        /// </summary>
        public void UpdateAutoAim()
        {
            if (_localPlayer != null && _fireJoystick != null &&
                !_localPlayer.IsGhosted && _localPlayer.IsAlive)
            {
                // Searches when there is no living target or while eligible, so an eligible pawn
                // may switch to a closer enemy on each interval.
                if (_autoAimTarget == null || !_autoAimTarget.IsAlive ||
                    _autoAimEligible)
                {
                    // Simplified, find closest player with no consideration of cones
                    // Keep in mind this is not the actual distance, but just the squared value
                    // as a means of quick comparison
                    if (Time.time > _autoAimTargetSearchTimer + AutoAimTargetSearchInterval)
                    {
                        // Searches run at most every 0.5 seconds of Time.time.
                        _autoAimTargetSearchTimer = Time.time;
                        PawnFacade targetPawn = null;
                        var closestDistance = InitialMaxDistance;

                        var pawns = _zalbenexClientService.PawnFacades;
                        foreach (var pawn in pawns)
                        {
                            // Skips the local player's own pawn.
                            if (pawn != null && !pawn.IsOwner)
                            {
                                var isTargetAlive = pawn.IsAlive || !pawn.IsGhosted;

                                if (isTargetAlive)
                                {
                                    // Only pawns on another team are candidates.
                                    var validTeam = !_localPlayer.CompareTeam(pawn);
                                    if (validTeam)
                                    {
                                        // Distance to player squared
                                        var distance = (pawn.Position - _localPlayer.Position).sqrMagnitude;
                                            
                                        // With the 20-unit radius the limit is 400: a pawn 15
                                        // units away (225) passes, one 25 units away (625) does
                                        // not.
                                        if (distance < AutoAimMaxDistance * AutoAimMaxDistance)
                                        {
                                            // Check visibility with raycast to determine whether target passes walls
                                            if (IsTargetVisible(pawn))
                                            {
                                                // Keeps the nearest candidate that passed the range
                                                // and visibility checks.
                                                if (ReferenceEquals(targetPawn, null) || distance < closestDistance)
                                                {
                                                    targetPawn = pawn;
                                                    closestDistance = distance;                                                    
                                                }
                                            }
                                        }                                            
                                    }
                                }
                            }
                        }

                        // Null when nothing qualified, which drops the previous target.
                        _autoAimTarget = targetPawn;
                    }
                }
                
                // Begin automatic aim when player is not manually aiming
                // and an available target exists within a certain range
                if ((_autoAimEnabled && ReferenceEquals(_autoAimTarget, null)) || _isAimingManually)
                {
                    // The flag tells StopAutoAim whether the old target still lives; only when it
                    // does not is centering rescheduled.
                    StopAutoAim(_autoAimTarget != null && _autoAimTarget.IsAlive && !_autoAimTarget.IsGhosted);
                    // Eligibility is lost until LateTick counts past the start delay again, since
                    // StopAutoAim reset the timer.
                    _autoAimEligible = false;
                }

                // Determine whether auto aim target is valid, else automatically loses target
                if (_autoAimEligible)
                {
                    TrackTarget(_autoAimTarget);
                }
                else if (_autoAimEnabled)
                {
                    StopAutoAim(false);
                }
            }
        }

        /// <summary>
        /// True only when a projectile scan from the local pawn to the target hits no static
        /// collider and the target lies inside the camera view.
        /// </summary>
        private bool IsTargetVisible(PawnFacade player)
        {
            var targetObstructed = false;
            var targetVisible = false;

            if (player != null && player.IsAlive && !player.IsGhosted)
            {
                var playerPosition = new Vector2D(player.Position.x, player.Position.y);
                var localPlayerPosition = new Vector2D(_localPlayer.Position.x, _localPlayer.Position.y);
                var playerVector = new Vector2(playerPosition.X - localPlayerPosition.X, playerPosition.Y - localPlayerPosition.Y);

                var game = _zalbenexClientService.GameInstance;
                game.ProjectileScan(localPlayerPosition, playerPosition, out var raycast);
                // Only a static collider counts as blocking; other hits leave the target
                // unobstructed.
                targetObstructed = raycast.HitCollider is IStaticCollider;

                if (!targetObstructed)
                {
                    var viewPortPoint = _cameraController.Camera.WorldToViewportPoint(new Vector2(playerPosition.X, playerPosition.Y));
                    // Viewport bounds are exclusive, so a target exactly on a screen edge counts
                    // as not visible.
                    targetVisible = (viewPortPoint.x > 0 && viewPortPoint.x < 1 && viewPortPoint.y > 0 && viewPortPoint.y < 1);
                }
            }

            return !targetObstructed && targetVisible;
        }

        /// <summary>
        /// Steers the pawn's angle a fraction of the way toward the target each call; an invalid
        /// target ends tracking.
        /// </summary>
        private void TrackTarget(PawnFacade target)
        {
            if (target != null && target.IsAlive && !target.IsGhosted)
            {
                if (!_autoAimEnabled)
                {
                    _autoAimEnabled = true;
                }

                _toAutoAimDirection.x = target.Position.x - _localPlayer.Position.x;
                _toAutoAimDirection.y = target.Position.y - _localPlayer.Position.y;
                var direction = _toAutoAimDirection.normalized;
                // Angle of the direction to the target, measured from up.
                _toPlayerAngle = MathUtility.GetAngle(Vector2.up, direction);

                // AutoAim is taking over,
                // Aggressively turn towards predicted target
                if (_autoAimEnabled)
                {
                    // Wraps the difference to the shorter turn: target 350 with pawn at 10 gives
                    // 340, which becomes -20.
                    var angleDistance = _toPlayerAngle - _localPlayer.Angle;
                    if (angleDistance > 180)
                    {
                        angleDistance -= 360;
                    }
                    else if (angleDistance < -180)
                    {
                        angleDistance += 360;
                    }

                    // Moves 10% of the gap per call, so the -20 example turns the pawn by -2 to 8.
                    _localPlayer.Angle += angleDistance * AutoAimHandicap;
                    // Within one degree the exact target angle is used rather than the eased one.
                    var checkAim = Math.Abs(angleDistance) < 1f ? _toPlayerAngle : _localPlayer.Angle;

                    // Wrapped into 0 to 360 and converted to the Y-up convention that SetAngle
                    // receives elsewhere.
                    checkAim = Mathf.Repeat(checkAim, 360f).ConvertNeonToYUpAngle();
                    SetAngle(checkAim);
                }
            }
            else
            {
                _autoAimEnabled = false;
                _autoAimTarget = null;
            }
        }

        /// <summary>
        /// Ends tracking and resets the start timer, so auto-aim needs the full delay before it can
        /// begin again.
        /// </summary>
        private void StopAutoAim(bool targetsAvailable)
        {
            if (_autoAimEnabled &&
                _autoCenterTween != null &&
                _autoCenterTween.State == TweenState.Running)
            {
                _autoCenterTween.Stop();
            }
            
            _autoAimTarget = null;
            _autoAimEnabled = false;
            _autoCenterRequired = true;
            _autoAimStartTimer = 0f;

            // Delay re-centering the aim to give lethal shot time to propagate
            // Occassionally a valid target with targetsAvailable is false
            if (!targetsAvailable)
            {
                // Without a living target, centering waits one idle second; otherwise
                // _autoCenterTime is left as it was.
                _autoCenterTime = Time.time + AutoCenterIdleTime;
            }
            
            _toPlayerAngle = 0f;
        }

        /// <summary>
        /// A second press within DodgeInterval of the previous one arms a dodge; for an interval of
        /// 0.3, presses at 5.0 and 5.2 arm it.
        /// </summary>
        private void OnMoveJoystickPress()
        {
            if (Time.time < _moveInputTime + _settings.DodgeInterval)
            {
                _dodgeEligible = true;
            }
            else
            {
                _dodgeEligible = false;
            }
            _moveInputTime = Time.time;

            // Hides the title of the stick being touched and shows the other.
            _moveJoystick.HideTitle(true);
            _fireJoystick.HideTitle(false);
        }

        private void OnMoveJoystickChanged(Vector3 joystickValue)
        {
            // Horizontal movement and the upward flag use separate dead zones; there is no
            // downward flag.
            _currentState.MoveRight = joystickValue.x > _settings.JoystickMovementDeadzone;
            _currentState.MoveLeft = joystickValue.x < -_settings.JoystickMovementDeadzone;
            _currentState.MoveUp = joystickValue.y > _settings.JoystickJetpackDeadzone;

            if (_dodgeEligible)
            {
                // Dodge needs to be queued to the next frame after Tick to make sure the Dodge is happening only one single input frame
                if (_currentState.MoveRight || _currentState.MoveLeft || _currentState.MoveUp)
                {
                    // An armed dodge fires on the first movement past a dead zone and disarms, so
                    // one double-tap gives one dodge.
                    _dodgeEligible = false;
                    _dodgeQueued = true;
                }
            }
        }

        /// <summary>
        /// Marks the aim stick as held and the pawn as aiming until release.
        /// </summary>
        private void OnFireJoystickPress()
        {
            _fireInputPressed = true;
            _localPlayer.IsAiming = true;

            _moveJoystick.HideTitle(false);
            _fireJoystick.HideTitle(true);
        }

        /// <summary>
        /// Runs per value change while the aim stick is held, handling manual aim angle and
        /// hold-to-fire.
        /// </summary>
        private void OnFireJoystickChanged(Vector3 joystickValue)
        {
            if (_fireInputPressed)
            {
                // Time is added only when a change event arrives, not every frame.
                _fireInputTime += Time.deltaTime;

                // Hold time needed to fire grows with stick deflection: for a minimum of 0.2, a
                // maximum of 1.0 and squared deflection 0.25, it is 0.4 seconds.
                var fireTimer = _settings.MinAutoFireTime + joystickValue.sqrMagnitude * 
                    (_settings.MaxAutoFireTime - _settings.MinAutoFireTime);

                _isAimingManually = !_fireJoystick.InDeadZone();

                // A squared magnitude of 0.01 is a deflection of 0.1.
                var isSignificantMovement = joystickValue.sqrMagnitude > 0.01f;

                // Update only when input has changed from last checked
                if (isSignificantMovement)
                {
                    // Begin process of manual aim
                    if (_isAimingManually)
                    {
                        // Manual aim cancels centering, reschedules it one idle second later and
                        // restarts the auto-aim delay.
                        if (_autoCenterTween.State == TweenState.Running)
                        {
                            _autoCenterTween.Stop();
                        }
                        _autoCenterRequired = true;
                        _autoCenterTime = Time.time + AutoCenterIdleTime;
                        _autoAimStartTimer = 0f;
                    }

                    // The stick angle is applied only when no centering tween runs and auto-aim is
                    // not tracking.
                    if (_autoCenterTween.State != TweenState.Running &&
                        !_autoAimEnabled)
                    {
                        var angle = MathUtility.GetAngle(Vector2.up, joystickValue.normalized);
						angle = angle.ConvertNeonToYUpAngle();
                        SetAngle(angle);
                    }
                }

                // Weapons without CanAim fire while held; CanAim weapons fire on release instead.
                if (!_currentState.Fire && !_localPlayer.CanAim)
                {
                    _currentState.Fire = _localPlayer.CurrentWeapon.ShootRelease > 0 || (_fireInputTime > fireTimer && !_localPlayer.HasOneShotWeapon);
                }
            }

            if (_settings.LogInput)
                _logger.Log("State: {0}", _currentState);
        }

        private void OnFireJoystickReleased()
        {
            // If the weapon doesn't use fire release (i.e. doesn't have a CanAim property (and only supports "Fire") then we need to use queue the fire for the next tick.
            var startShootRelease = _localPlayer.CanAim || (_fireInputPressed && !_currentState.Fire);
            if (startShootRelease)
            {
                _currentState.Fire = true;
                _fireQueued = true;
            }
            else
            {
                _currentState.Fire = false;
            }

            _isAimingManually = false;
            _fireInputPressed = false;
            _fireInputTime = 0f;
            // Delays the walk-direction auto-turn in LateTick by one idle second after release.
            _autoTurnTime = Time.time + AutoCenterIdleTime;
            _localPlayer.IsAiming = false;
            _autoAimStartTimer = 0f;
        }

        /// <summary>
        /// Clears movement and disarms any pending dodge.
        /// </summary>
        private void OnMoveJoystickReleased()
        {
            _currentState.MoveRight = false;
            _currentState.MoveLeft = false;
            _currentState.MoveUp = false;
            _dodgeEligible = false;
        }

        /// <summary>
        /// Queued actions are cleared, then the release handlers reset movement and aiming; the
        /// fire release can still set Fire and re-queue it when its own conditions hold.
        /// </summary>
        protected override void OnLocalPlayerDespawned()
        {
            base.OnLocalPlayerDespawned();
            _fireQueued = false;
            _dodgeQueued = false;
            OnMoveJoystickReleased();
            OnFireJoystickReleased();

            _moveJoystick.HideTitle(false);
            _fireJoystick.HideTitle(false);
        }

        /// <summary>
        /// Passes the adaptive flag to both sticks' fixed-control setting.
        /// </summary>
        private void OnAdaptiveControllerChanged(bool adaptive)
        {
            _fireJoystick.FixedControl(adaptive);
            _moveJoystick.FixedControl(adaptive);
        }

        /// <summary>
        /// Handlers are detached before roles swap, so after reattaching each event is hooked once.
        /// </summary>
        private void OnVirtualJoystickLayoutChanged(bool rightHanded)
        {
            // Remove delegates temporarily
            _moveJoystick.InputTouchDown -= OnMoveJoystickPress;
            _moveJoystick.ValueChanged -= OnMoveJoystickChanged;
            _moveJoystick.InputTouchUp -= OnMoveJoystickReleased;

            _fireJoystick.InputTouchDown -= OnFireJoystickPress;
            _fireJoystick.ValueChanged -= OnFireJoystickChanged;
            _fireJoystick.InputTouchUp -= OnFireJoystickReleased;

            // Right-handed puts aiming on the right stick and movement on the left; otherwise they
            // are reversed.
            _fireJoystick = rightHanded ? _rightSick : _leftSitck;
            _moveJoystick = rightHanded ? _leftSitck : _rightSick;

            _moveJoystick.InputTouchDown += OnMoveJoystickPress;
            _moveJoystick.ValueChanged += OnMoveJoystickChanged;
            _moveJoystick.InputTouchUp += OnMoveJoystickReleased;
            _moveJoystick.ToggleOffScreenDelay = true;
            _moveJoystick.UpdateSprites(_moveOnSprite, _moveOffSprite);
            _moveJoystick.UpdateTitle(MoveText);

            _fireJoystick.InputTouchDown += OnFireJoystickPress;
            _fireJoystick.ValueChanged += OnFireJoystickChanged;
            _fireJoystick.InputTouchUp += OnFireJoystickReleased;
            _fireJoystick.ToggleOffScreenDelay = false;
            _fireJoystick.UpdateSprites(_fireOnSprite, _fireOffSprite);
            _fireJoystick.UpdateTitle(AimText);
        }

        /// <summary>
        /// Hooks the pawn's spawn event, which Dispose unhooks.
        /// </summary>
        protected override void OnLocalPlayerCreated(PawnFacade localPlayer)
        {
            base.OnLocalPlayerCreated(localPlayer);
            _localPlayer.PawnSpawned += OnLocalPlayerSpawned;
        }

        private void OnLocalPlayerSpawned(bool isGhosted)
        {
            if (!isGhosted)
            {
                // The counter advances on every unghosted spawn, even one where a touch is active
                // and no title is shown.
                if (ShowHelpText++ <= MaxHelpShowTimes)
                {
                    if (!_inputService.IsTouching)
                    {
                        _moveJoystick.TweenTitle();
                        _fireJoystick.TweenTitle();
                    }
                }
            }
        }
    }
}
