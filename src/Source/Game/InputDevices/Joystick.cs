/*
 * Drives an on-screen touch joystick from an injected input service's TouchDown, TouchDrag and
 * TouchUp events, and exposes the result as a normalized Value. Initialize must run first: it maps
 * the area sprite to a screen-space rect, caches the UI camera and subscribes the handlers. The
 * handlers ignore input until EnableJoystick(true) or TweenTitle sets the enabled flag. A touch
 * down places the origin at the touch (adaptive) or at a fixed center, and drags move the nob
 * within _movementRange. A release near a side or bottom edge can defer the reset, which Tick
 * later applies; Tick also advances the title fade tween.
 */
using SBM;
using SBM.DependencyInjection;
using SBM.Tickers;
using Source.Core.Tweens;
using Source.Game.Cameras;
using Source.Game.UI.Menus.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.InputDevices
{
    public sealed class Joystick : SBMBehaviour, IInitialize, ITickable, IBaseTicker
    {
        private const float AllowedOffScreenTime = 0.35f;
        private const float OffscreenDragThreshold = 32f;
        private const float FixedVerticalJoysickOffset = 0.2f;
        private const float FixedHorizontalJoystickOffset = 0.3f;
        /// <summary>
        /// A point left of and below the screen origin, sized from the screen at type
        /// initialization; it marks the start as unset until Reset or a touch down replaces it.
        /// </summary>
        private static readonly Vector3 InvalidStartPosition = new Vector3(-Screen.width, -Screen.height);
        private Vector3 _startPosition;
        /// <summary>
        /// Finger currently driving the joystick; Reset sets it to -1, meaning no finger is
        /// tracked.
        /// </summary>
        private int _fingerIndex;
        /// <summary>
        /// Nob offset from the origin divided by _movementRange; because drags are clamped to that
        /// range, its magnitude never exceeds 1 apart from rounding.
        /// </summary>
        private Vector2 _joystickValue;
        private Transform _touchPadArea;
        private Transform _touchPadNob;
        private IInputService _inputService;
        /// <summary>
        /// Screen-space touch region, with its origin at the area sprite's screen position and its
        /// size taken directly from the sprite's rect.
        /// </summary>
        private Rect _area;
        /// <summary>
        /// Screen position of the current origin; TouchDrag ignores input unless this lies inside
        /// _area.
        /// </summary>
        private Vector3 _startPositionScreenSpace;
        private bool _enabled = false;
        private bool _inUse = false;
        private Vector3 _lastTouchPosition;
        /// <summary>
        /// Time.time after which Tick resets a joystick whose finger was lifted near an edge.
        /// </summary>
        private float _offScreenTime;
        /// <summary>
        /// Set when the finger lifts near an edge with the delay on; while it is set, a new touch
        /// resumes dragging around the old origin.
        /// </summary>
        private bool _isOffScreen;
        private Camera _uiCamera;
        private ISceneCameras _sceneCameras;
        private bool _toggleOffScreenDelay;
        private InputDeviceSettings _settings;
        private bool _userPrefShowControls;
        private ShowVirtualControlsSignal _showVirtualJoystickSignal;
        /// <summary>
        /// Screen-space center used in fixed mode, written only by ComputeFixedJoystickOffset.
        /// </summary>
        private Vector2 _joystickCenter;
        private bool _adaptiveControls;
        private ITween<float> _titleTween;
        /// <summary>
        /// World position of the pad captured in Initialize, which TweenTitle restores.
        /// </summary>
        private Vector3 _startTouchPadPosition;

        [Inject]
        public IInputService InputService
        {
            private get { return _inputService; }
            set { _inputService = value; }
        }

        [Inject]
        public ISceneCameras SceneCameras
        {
            private get { return _sceneCameras; }
            set { _sceneCameras = value; }
        }

        [Inject]
        public InputDeviceSettings InputSettings
        {
            private get { return _settings; }
            set { _settings = value; }
        }

        /// <summary>
        /// Write-only injection point; the signal is only subscribed to in Initialize and
        /// unsubscribed in OnDestroy.
        /// </summary>
        [Inject]
        private ShowVirtualControlsSignal ShowVirtualControlsSignal
        {
            set { _showVirtualJoystickSignal = value; }
        }

        [Inject]
        private ITween<float> TitleTween
        {
            set { _titleTween = value;}
        }
        
        public Vector2 Value { get { return _joystickValue; } }

        public bool InUse { get { return _inUse; } }
        public int FingerIndex { get { return _fingerIndex; } }

        /// <summary>
        /// When true, a release near an edge keeps the joystick live for AllowedOffScreenTime; if
        /// cleared while that grace period is pending, the next Tick resets at once.
        /// </summary>
        public bool ToggleOffScreenDelay
        {
            get { return _toggleOffScreenDelay; }
            set { _toggleOffScreenDelay = value; }
        }

        /// <summary>
        /// Receives Value widened to Vector3, so z is always zero.
        /// </summary>
        public delegate void ValueChangedHandler(Vector3 joystickValue);

        public event ValueChangedHandler ValueChanged;

        ///
        /// Called when the joystick is touched
        ///
        public delegate void TouchDownEventHandler();
        public event TouchDownEventHandler InputTouchDown;

        ///
        /// Called when the joystick is released
        ///
        public delegate void TouchUpEventHandler();
        public event TouchUpEventHandler InputTouchUp;

        [Header("References")]
        [SerializeField] private Image _touchPadAreaImage;
        [SerializeField] private Image _touchPadNobImage;

        [SerializeField] private Sprite _touchPadNobOn;
        [SerializeField] private Sprite _touchPadNobOff;

        [SerializeField] private RectTransform _areaSprite;

        [SerializeField] private TextMeshProUGUI _title;

        [Header("Settings")]
        [SerializeField] private Vector3 _offset;
        /// <summary>
        /// Maximum nob travel in world units, and also the divisor that turns that travel into
        /// Value.
        /// </summary>
        [SerializeField] private float _movementRange = 2;
        [SerializeField] private float _titleTweenDuration = 0.25f;
        [SerializeField] private EasingTypes _titleTweenType = EasingTypes.CubicOut;

        /// <summary>
        /// Picks whether a release near the left or the right side edge counts as leaving the area;
        /// the bottom edge counts in both cases.
        /// </summary>
        [Tooltip("If checked, this joystick is understood to be near the left side of the screen. Otherwise will be treated as being by the right side.")]
        [SerializeField] private bool _nearLeftEdge;

        public void Initialize()
        {
            // The start stays off-screen until the first Reset replaces it with the fixed center.
            _startPositionScreenSpace = InvalidStartPosition;
            _joystickValue = Vector3.zero;

            _userPrefShowControls = true;
            _adaptiveControls = true;
            
            if (_sceneCameras != null)
            {
                _uiCamera = _sceneCameras.UICamera;
            }
            else
            {
                LogError("Scene Camera reference not valid!");
            }

            if (_areaSprite != null)
            {
                // Without a UI camera the area origin falls back to zero.
                var screenSpacePos = _uiCamera != null ? _uiCamera.WorldToScreenPoint(_areaSprite.position) : Vector3.zero;
                _area = new Rect
                {
                    x = screenSpacePos.x,
                    y = screenSpacePos.y,
                    width = _areaSprite.rect.width,
                    height = _areaSprite.rect.height
                };

                // Must follow the _area assignment because the fixed center is derived from the
                // area rect.
                ComputeFixedJoystickOffset();

            }
            else
            {
                LogError("area sprite reference not set! gameObject: {0}", name);
            }

            if (_touchPadAreaImage != null)
            {
                _touchPadArea = _touchPadAreaImage.transform;
                _startTouchPadPosition = _touchPadArea.position;
            }
            else
            {
                LogError("Touch pad area reference not set! GameObject: {0}", name);
            }

            if (_touchPadNobImage != null)
            {
                _touchPadNob = _touchPadNobImage.transform;
                // The nob's initial world position serves as the origin until a touch or
                // EnableJoystick moves it.
                _startPosition = _touchPadNob.position;
            }
            else
            {
                LogError("Touch pad nob reference not set! GameObject: {0}", name);
            }

            if (_touchPadNobOn == null)
            {
                LogError("Touch pad nob on reference not set! GameObject: {0}", name);
            }

            if (_touchPadNobOff == null)
            {
                LogError("touch pad nob off reference not set! GameObject: {0}", name);
            }

            if (_uiCamera == null)
            {
                LogError("UI Camera reference not set! GameObject: {0}", name);
            }

            // Handlers are attached here only, so touch input has no effect before Initialize.
            if (_inputService != null)
            {
                _inputService.TouchDown += OnTouchDown;
                _inputService.TouchUp += OnTouchUp;
                _inputService.TouchDrag += OnTouchDrag;
            }
            else
            {
                LogError("Touch service not found! GameObject: {0}", name);
            }

            if (_showVirtualJoystickSignal != null)
            {
                _showVirtualJoystickSignal.Event += OnShowVirtualJoystickChanged;
            }
            else
            {
                _logger.LogError($"{nameof(_showVirtualJoystickSignal)} is not injected!");
            }

            if(_settings == null)
            {
                LogError("Input device settings failed to be injected into the joystick");
            }

            if (_title != null)
            {
                _title.enabled = false;
            }
        }

        /// <summary>
        /// Applies deferred resets and animates the title; it requires the injected title tween.
        /// </summary>
        public void Tick()
        {
            if (_isOffScreen)
            {
                // Both branches apply the same reset: with the delay on, it waits for the
                // deadline, and with it off, it happens on the next tick.
                if (_toggleOffScreenDelay && Time.time > _offScreenTime)
                {
                    _isOffScreen = false;
                    Reset();
                    // Adaptive mode hides the pad until the next touch, while fixed mode keeps it
                    // visible at its center.
                    SetAlpha(_adaptiveControls ? 0f : 1f);
                }
                else if (!_toggleOffScreenDelay)
                {
                    _isOffScreen = false;
                    Reset();
                    SetAlpha(_adaptiveControls ? 0f : 1f);
                }
            }

            if (_titleTween.State == TweenState.Running)
            {
                _titleTween.Update();
                _title.alpha = _titleTween.Value;
            }
        }

        /// <summary>
        /// Detaches every handler that Initialize attached, so input events no longer reach this
        /// joystick after it is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_inputService != null)
            {
                _inputService.TouchDown -= OnTouchDown;
                _inputService.TouchUp -= OnTouchUp;
                _inputService.TouchDrag -= OnTouchDrag;
            }

            if (_showVirtualJoystickSignal != null)
            {
                _showVirtualJoystickSignal.Event -= OnShowVirtualJoystickChanged;
            }

            _inputService = null;
            _settings = null;
            _showVirtualJoystickSignal = null;
        }

        /// <summary>
        /// Shows the on sprite while a finger holds the joystick and the off sprite otherwise.
        /// </summary>
        public void ToggleNob(bool enable = true)
        {
            if (_touchPadNobImage != null)
            {
                _touchPadNobImage.sprite = enable ? _touchPadNobOn : _touchPadNobOff;
            }
        }

        /// <summary>
        /// Enabling always resets; only fixed mode moves and shows the pad here, while adaptive
        /// mode leaves the pad as it is until a touch places it.
        /// </summary>
        public void EnableJoystick(bool enable)
        {
            _enabled = enable;
            
            if (_enabled)
            {
                Reset();
                
                if (!_adaptiveControls)
                {
                    ComputeFixedJoystickOffset();
                    // Converts the screen-space center to world space, falling back to the raw
                    // screen coordinates if there is no camera.
                    var center = _uiCamera != null ? _uiCamera.ScreenToWorldPoint(_joystickCenter) : (Vector3)_joystickCenter;
                    // Flattens to z 0 so the pad lies on the same plane as touch points converted
                    // in TouchDrag.
                    center.z = 0f;
                    _startPosition = center;
                    if (_touchPadArea != null)
                    {
                        _touchPadArea.position = _startPosition + _offset;
                    }
                    if (_touchPadNob != null)
                    {
                        _touchPadNob.position = _startPosition + _offset;
                    }
                    SetAlpha();
                }
            }
            else
            {
                SetAlpha(0f);
                _isOffScreen = false;
            }
        }

        /// <summary>
        /// An alpha of 0 also disables both images, and the user's hide-controls preference keeps
        /// them disabled at any alpha.
        /// </summary>
        public void SetAlpha(float alpha = 1f)
        {
            if (_touchPadAreaImage != null)
            {
                _touchPadAreaImage.SetAlpha(alpha);
                _touchPadAreaImage.enabled = alpha > 0f && _userPrefShowControls;
            }

            if (_touchPadNobImage != null)
            {
                _touchPadNobImage.SetAlpha(alpha);
                _touchPadNobImage.enabled = alpha > 0f && _userPrefShowControls;
            }
        }

        /// <summary>
        /// Centers the nob, zeroes Value and raises ValueChanged, and clears the finger, in-use and
        /// off-screen state so any new touch in the area can start.
        /// </summary>
        private void Reset()
        {
            if (_touchPadNob != null)
            {
                _touchPadNob.localPosition = Vector3.zero;
            }

            UpdateValue(_startPosition);
            ToggleNob(false);

            // Points the screen-space origin at the fixed center so the TouchDrag area check has a
            // valid position before the next touch down.
            _startPositionScreenSpace = _joystickCenter;
            _inUse = false;
            _isOffScreen = false;
            _fingerIndex = -1;
        }

        /// <summary>
        /// Switches between adaptive and fixed placement; in fixed mode the origin is set to the
        /// fixed center before Reset zeroes Value against it.
        /// </summary>
        internal void FixedControl(bool adaptive)
        {
            _adaptiveControls = adaptive;
            
            if (!_adaptiveControls)
            {
                ComputeFixedJoystickOffset();
                _startPosition = _joystickCenter;
            }
            
            Reset();
        }

        /// <summary>
        /// Replaces the nob sprites and shows the off sprite at once.
        /// </summary>
        internal void UpdateSprites(Sprite onSprite, Sprite offSprite)
        {
            _touchPadNobOn = onSprite;
            _touchPadNobOff = offSprite;
            ToggleNob(false);
        }

        /// <summary>
        /// Areas starting at or right of mid-screen put the center at 70% of their width, and
        /// others at 30%; height is always 20% up from the bottom. For example, with a 1920 px
        /// screen and an area at x=1200, y=50, 600×400, the center is (1620, 130).
        /// </summary>
        private void ComputeFixedJoystickOffset()
        {
            var xPosition = _area.x >= Screen.width * 0.5f ? 0.7f : FixedHorizontalJoystickOffset;
            _joystickCenter.x = _area.x + _area.width * xPosition;
            _joystickCenter.y = _area.y + _area.height * FixedVerticalJoysickOffset;
        }

        /// <summary>
        /// Requires _title to be assigned; the text is left unchanged while controls are hidden by
        /// preference.
        /// </summary>
        internal void UpdateTitle(string title)
        {
            if (_userPrefShowControls)
            {
                _title.text = title;
            }
        }

        /// <summary>
        /// Fades the title in from 0 to 1, returns the pad to its initial spot with a centered off
        /// nob, and enables input without calling Reset.
        /// </summary>
        public void TweenTitle()
        {
            if (_userPrefShowControls)
            {
                _title.enabled = true;
                _title.alpha = 0f;
                _titleTween.Start(0f, 1f, _titleTweenType, _titleTweenDuration);

                if (_touchPadArea != null)
                {
                    _touchPadArea.position = _startTouchPadPosition + _offset;
                }
                if (_touchPadNob != null)
                {
                    _touchPadNob.localPosition = Vector3.zero;
                }

                ToggleNob(false);
                SetAlpha();
                _enabled = true;
            }
        }

        /// <summary>
        /// Acts only while the title is showing; the pad is shown at full alpha only if it is
        /// requested and no finger holds it, and otherwise it is hidden.
        /// </summary>
        public void HideTitle(bool showJoystick = true)
        {
            if (_title != null && _title.enabled)
            {
                _titleTween.Stop();
                _title.enabled = false;
                SetAlpha(showJoystick && !_inUse ? 1f : 0f);
            }
        }

        /// <summary>
        /// Computes the offset from the origin scaled by range: with the origin at (0,0), position
        /// (1,0.5) and range 2, Value is (0.5,0.25). ValueChanged is raised on every call, even
        /// when the value is unchanged.
        /// </summary>
        private void UpdateValue(Vector3 position)
        {
            var value = position - _startPosition;
            value /= _movementRange;
            _joystickValue = value;

            if (ValueChanged == null) { return; }
            ValueChanged(_joystickValue);
        }

        /// <summary>
        /// Inclusive bounds test in screen space, matching the coordinate space of _area and of
        /// touch positions.
        /// </summary>
        public bool InArea(Vector3 point)
        {
            return point.x >= _area.x && point.x <= _area.x + _area.width &&
                   point.y >= _area.y && point.y <= _area.y + _area.height;
        }

        public bool ValidTouch(InputEventData data)
        {
            // After Reset _fingerIndex is -1, so this passes for any non-negative touch count.
            var withinFingerIndex = data.Count >= _fingerIndex;
            var withinArea = InArea(data.Position);
            
            return withinFingerIndex && withinArea;
        }

        /// <summary>
        /// True only for points inside the area within OffscreenDragThreshold pixels of the given
        /// edge; for example, with xMin 0, x=20 is near the left edge and x=40 is not.
        /// </summary>
        private bool IsNearEdge(Vector3 point, JoystickSide side)
        {
            var nearSide = false;
            switch (side)
            {
                case JoystickSide.Top:
                    nearSide = point.y <= _area.yMax && point.y >= _area.yMax - OffscreenDragThreshold;
                    break;
                case JoystickSide.Bottom:
                    nearSide = point.y >= _area.yMin && point.y <= _area.yMin + OffscreenDragThreshold;
                    break;
                case JoystickSide.Left:
                    nearSide = point.x >= _area.xMin && point.x <= _area.xMin + OffscreenDragThreshold;
                    break;
                case JoystickSide.Right:
                    nearSide = point.x <= _area.xMax && point.x >= _area.xMax - OffscreenDragThreshold;
                    break;
            }
            return nearSide;
        }

        /// <summary>
        /// The dead zone lies below the configured threshold, the aim zone runs from there up to 1,
        /// and the fire zone is reached only when the nob sits at full range.
        /// </summary>
        public bool InDeadZone()
        {
            return Value.magnitude < _settings.JoystickFireDeadzone;
        }

        public bool InAimZone()
        {
            return Value.magnitude >= _settings.JoystickFireDeadzone && Value.magnitude < 1f;
        }

        public bool InFireZone()
        {
            return Value.magnitude >= 1f;
        }
        
        private void OnTouchDown(InputEventData data)
        {
            if(!_enabled)
            {
                return;
            }
            
            if (!ValidTouch(data) || _uiCamera == null)
            {
                return;
            }

            // A new touch is taken only when the joystick is free or a lifted-near-edge grace
            // period is pending.
            var holdingOutsideArea = _inUse && _isOffScreen;

            if (holdingOutsideArea || !_inUse)
            {
                _fingerIndex = data.FingerIndex;

                if (!_isOffScreen)
                {
                    // Adaptive mode puts the origin under the finger, while fixed mode always uses
                    // the fixed center.
                    var position = _adaptiveControls ? data.Position : _joystickCenter;
                    var touchPoint = _uiCamera.ScreenToWorldPoint(position);
                    touchPoint.z = 0f;

                    _startPosition = touchPoint;
                    _startPositionScreenSpace = position;

                    if (_touchPadArea != null)
                    {
                        _touchPadArea.position = _startPosition + _offset;
                    }

                    if (_touchPadNob != null)
                    {
                        _touchPadNob.position = _startPosition + _offset;
                    }

                    // Value becomes zero here because the position equals the new origin.
                    UpdateValue(_startPosition);

                    if (InputTouchDown != null) { InputTouchDown(); }
                }
                else
                {
                    //This will bypass the previous checks to prevent updating the startPosition when returning input while being off the area.
                    OnTouchDrag(data);
                }

                ToggleNob();
                SetAlpha();

                _inUse = true;
                _isOffScreen = false;
            }
        }

        /// <summary>
        /// Only the tracked finger moves the nob, and only while the origin lies inside the area.
        /// </summary>
        private void OnTouchDrag(InputEventData data)
        {
            if (!_enabled)
            {
                return;
            }

            var isInvalidJoystickTouchState = !_inUse || !InArea(_startPositionScreenSpace);

            if (isInvalidJoystickTouchState || _touchPadNob == null || _uiCamera == null || data.FingerIndex != _fingerIndex)
            {
                return;
            }

            _lastTouchPosition = _uiCamera.ScreenToWorldPoint(data.Position);
            _lastTouchPosition.z = 0;
            // Works relative to the origin so that ClampMagnitude limits the distance from it.
            _lastTouchPosition.x = _lastTouchPosition.x - _startPosition.x;
            _lastTouchPosition.y = _lastTouchPosition.y - _startPosition.y;

            // For example, with range 2, an offset of (3,4) clamps to (1.2,1.6), giving Value
            // (0.6,0.8) with magnitude 1, which is the fire zone.
            _lastTouchPosition = Vector3.ClampMagnitude(_lastTouchPosition, _movementRange) + _startPosition;
            _touchPadNob.position = _lastTouchPosition + _offset;
            _isOffScreen = false;

            UpdateValue(_lastTouchPosition);
        }

        private void OnTouchUp(InputEventData data)
        {
            if (!_enabled)
            {
                return;
            }
            
            if (!_inUse || data.FingerIndex != _fingerIndex)
            {
                return;
            }

            // The side edge is chosen by _nearLeftEdge, and the bottom edge always counts.
            var nearEdge = (_nearLeftEdge && IsNearEdge(data.Position, JoystickSide.Left)) ||
                           (!_nearLeftEdge && IsNearEdge(data.Position, JoystickSide.Right)) ||
                           IsNearEdge(data.Position, JoystickSide.Bottom);

            // Keeps _inUse set so that Tick or a new touch down can settle the state; InputTouchUp
            // is not raised on this path.
            if (nearEdge && _toggleOffScreenDelay)
            {
                _offScreenTime = Time.time + AllowedOffScreenTime;
                _isOffScreen = true;
            }
            else
            {
                Reset();
                SetAlpha(_adaptiveControls ? 0f : 1f);

                if (InputTouchUp == null) { return; }
                InputTouchUp();
            }
        }
        
        /// <summary>
        /// The signal carries a hide flag, so the stored preference is its inverse.
        /// </summary>
        private void OnShowVirtualJoystickChanged(bool hideControls)
        {
            _userPrefShowControls = !hideControls;
            HideTitle(_userPrefShowControls);
        }
        
    }
}
