/*
 * Base behaviour for a menu screen that shows, hides and slides itself when a menu-change signal
 * names it. After injection, Initialize subscribes to the menu-change and back-button signals and
 * parents the view under the menu root, and MenuChangeSignalHandler then drives each change. A
 * screen that leaves or enters either snaps into place or runs LerpCoroutine, which calls
 * PlaceScreen every frame to move the anchors and registered 3D objects between placements taken
 * from the root controller. The 3D objects are offset from world positions cached when they were
 * registered. Their active state is snapshotted so that hiding and showing the panel restores it.
 */
using Source.Core.Tweens;
using Source.Game.UI.Signals;
using SBM;
using SBM.DependencyInjection;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;


namespace Source.Game.UI.Menus
{
    public abstract class MenuView : SBMBehaviour, IInitialize, IDisplayable
    {
        [SerializeField]
        protected int _verticalOffset;
        [SerializeField]
        protected ScreenId _id;
        /// <summary>
        /// Scene objects that move with this screen. Index i here must always line up with index i
        /// in _cached3dPositions, so add and remove them through Register3DElement and
        /// Unregister3DElement, which change both lists together.
        /// </summary>
        [SerializeField]
        private List<GameObject> _registered3d;
        [SerializeField]
        private RectTransform _overrideTransform;
        [SerializeField]
        private RectTransform _contentsOverride;
        [SerializeField]
        protected bool _hideNavigation;
        /// <summary>
        /// Optional; when it is set, ActivatePanel toggles the canvas instead of the whole
        /// GameObject, so the object stays active while it is hidden.
        /// </summary>
        [SerializeField]
        private Canvas _canvas;

        public ScreenId Id
        {
            get { return _id; }
        }

        public int VerticalOffset
        {
            get { return _verticalOffset; }
        }

        /// <summary>
        /// A read-only wrapper, so callers cannot add or remove elements and break the pairing with
        /// the cached positions.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<GameObject> Registered3d
        {
            get { return _registered3d.AsReadOnly(); }
        }

        protected RectTransform _rectTransform;
        protected Camera _camera;
        protected UIRootController _roots;
        /// <summary>
        /// The rest world position of each registered 3D element. Placement offsets are added to
        /// these and not to the current position, so repeated placements never pile up.
        /// </summary>
        private List<Vector3> _cached3dPositions;
        /// <summary>
        /// A snapshot of each registered element's activeSelf, taken on the first ActivatePanel
        /// call; showing the panel again restores from it instead of forcing every element on.
        /// </summary>
        protected bool[] _cached3dVisibility;

        protected MenuChangedSignal _menuChangeSignal;
        protected bool _isVisible;
        /// <summary>
        /// Set only by the ScreenPlacement overload of PlaceScreen. Interpolated frames leave it
        /// unchanged, so during an animation it keeps the value from the last snapped placement.
        /// </summary>
        protected bool _inView;

        protected SBMCoroutine _coroutine;

        BackButtonPressedSignal _backButtonPressedSignal;
        protected RequestActiveMenuSignal _requestActiveMenuSignal;
        /// <summary>
        /// An extra shift applied only to the Lobby screen's 3D elements; every GetPlacementData
        /// call rewrites it as a side effect.
        /// </summary>
        private Vector3 _lobbyDisplacement;
        
        List<UIRenderable> _uIRenderables;
        /// <summary>
        /// Set when the screen transitions in, so that the next transition out recalculates the
        /// stencils exactly once.
        /// </summary>
        bool _dirty;

        public RectTransform RectTransform { get { return _rectTransform; }}
        public bool Visible { get { return _isVisible; } }
        public bool HideNavigation { get { return _hideNavigation; }}

        /// <summary>
        /// Created on first access, so subclasses can add to it at any time; the transition methods
        /// skip their loops while the list has never been touched.
        /// </summary>
        public List<UIRenderable> UIRenderables
        {
            get
            {
                if (_uIRenderables == null)
                    _uIRenderables = new List<UIRenderable>();

                return _uIRenderables;
            }
        }


        #region Injected Fields

        [Inject]
        public Camera Camera
        {
            set { _camera = value; }
        }

        [Inject]
        public UIRootController Roots
        {
            set { _roots = value; }
        }

        [Inject]
        public MenuChangedSignal MenuChangeSignal
        {
            set { _menuChangeSignal = value; }
        }

        [Inject]
        public BackButtonPressedSignal BackButtonPressedSignal
        {
            set { _backButtonPressedSignal = value; }
        }
        
        [Inject]
        public RequestActiveMenuSignal RequestActiveMenuSignal
        {
            set { _requestActiveMenuSignal = value; }
        }

        [Inject]
        public ValidRenderArea ValidRenderArea { get; set; }

        #endregion

        protected override void Awake()
        {
            base.Awake();

            _rectTransform = _transform as RectTransform;
            // Positions taken here become the rest positions that every later PlaceScreen offsets
            // from, so serialized elements must already be in place at Awake.
            _cached3dPositions = new List<Vector3>();
            for (int i = 0; i < _registered3d.Count; i++)
            {
                _cached3dPositions.Add(_registered3d[i].transform.position);
            }

            if (_rectTransform == null)
            {
                LogError("Add a rect transform to this object! GameObject: {0}", name);
            }
        }
                
        /// <summary>
        /// Missing dependencies are only logged and do not stop the method, which still subscribes
        /// what it can and reparents the view.
        /// </summary>
        public virtual void Initialize()
        {

            if (_roots == null)
            {
                LogError("MenuView Roots not set");
            }

            if (_camera == null)
            {
                LogError("MenuView Camera not set");
            }

            if (_menuChangeSignal != null)
            {
                _menuChangeSignal.Register(MenuChangeSignalHandler);
            }
            else
            {
                LogError("MenuChangeSignal is null!, GameObject: {0}", name);
            }

            if (_backButtonPressedSignal != null)
            {
                _backButtonPressedSignal.Register(OnBackButtonPressed);
            }
            else
            {
                LogError("_backButtonPressedSignal is null");
            }
            
            if (_requestActiveMenuSignal == null)
            {
                LogError("_setActiveMenuSignal is null");
            }
            
            // worldPositionStays is false, so the view keeps its local layout values under the
            // menu root instead of being adjusted to hold its old world position.
            _rectTransform.SetParent(_roots.MenuRoot, false);
        }
        
        /// <summary>
        /// Unsubscribes both handlers so the signals stop calling into this destroyed view, then
        /// drops the injected references.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_backButtonPressedSignal != null)
            {
                _backButtonPressedSignal.UnRegister(OnBackButtonPressed);
            }
            
            if (_menuChangeSignal != null)
            {
                _menuChangeSignal.UnRegister(MenuChangeSignalHandler);
            }
            
            _backButtonPressedSignal = null;
            _menuChangeSignal = null;
            _roots = null;
            _camera = null;
            ValidRenderArea = null;
        }

        #region Implementation
        
        /// <summary>
        /// Turns the panel on; with display true it also snaps the screen to InView. It calls
        /// neither OnMenuActive nor the transition hooks.
        /// </summary>
        public void Display(bool display = false)
        {
            ActivatePanel(true);
            if (display)
            {
                PlaceScreen(ScreenPlacement.InView);
            }
        }
        
        /// <summary>
        /// Shows or hides the panel together with its 3D elements. Hiding deactivates every
        /// registered element; showing sets each one back to the state recorded in the snapshot.
        /// </summary>
        public virtual void ActivatePanel(bool isActive = false)
        {
            if (_canvas != null)
            {
                _canvas.enabled = isActive;
            }
            else
            {
                gameObject.SetActive(isActive);
            }

            // The snapshot is taken once, before any element has been deactivated, so it holds the
            // visibility the elements had at that first call.
            if (_cached3dVisibility == null)
            {
                _cached3dVisibility = new bool[_registered3d.Count];
                for (int i = 0; i < _registered3d.Count; i++)
                {
                    GameObject go = _registered3d[i];
                    _cached3dVisibility[i] = go.activeSelf;
                }
            }

            if (!isActive)
            {
                for (int i = 0; i < _registered3d.Count; i++)
                {
                    GameObject go = _registered3d[i];
                    go.SetActive(isActive);
                }
            }
            else
            {
                // Elements registered after the snapshot have no recorded state; Min keeps the
                // index in range and leaves those elements untouched when the panel is shown.
                int count = Mathf.Min(_cached3dVisibility.Length, _registered3d.Count);
                for (int i = 0; i < count; i++)
                {
                    GameObject go = _registered3d[i];
                    go.SetActive(_cached3dVisibility[i]);
                }
            }

            _isVisible = isActive;
        }

        protected void Register3DElement(GameObject objectToRegister)
        {
            _registered3d.Add(objectToRegister);
            _cached3dPositions.Add(objectToRegister.transform.position);

            // Both lists grow together here, so a mismatch means one of them was changed somewhere
            // else.
            if (_registered3d.Count != _cached3dPositions.Count)
            {
                _logger.LogError(
                    "_registered3d.Count != _cached3dPositions , Ensure that 3D element registering/unregistering is only done via the designated methods!");
            }
        }

        /// <summary>
        /// Removes the element and its cached position at the same index; an object that was never
        /// registered is logged and ignored.
        /// </summary>
        protected void Unregister3DElement(GameObject objectToUnregister)
        {
            int index = _registered3d.IndexOf(objectToUnregister);

            if (index == -1)
            {
                _logger.LogError("Attempted to unregister an unregistered 3d element");
                return;
            }

            _registered3d.RemoveAt(index);
            _cached3dPositions.RemoveAt(index);


            if (_registered3d.Count != _cached3dPositions.Count)
            {
                _logger.LogError(
                    "_registered3d.Count != _cached3dPositions , Ensure that 3D element registering/unregistering is only done via the designated methods!");
            }
        }

        /// <summary>
        /// Only forgets the elements: they stay in the scene with whatever position and active
        /// state they have.
        /// </summary>
        protected void UnregisterAll3dElements()
        {
            _registered3d.Clear();
            _cached3dPositions.Clear();
        }

        protected void SetAllRegistered3DElementsActive(bool isActive)
        {
            int count = _registered3d.Count;
            for (int i = 0; i < count; i++)
            {
                _registered3d[i].SetActive(isActive);
            }
        }

        protected void DestroyAllRegistered3dElements()
        {
            int count = _registered3d.Count;

            for (int i = 0; i < count; i++)
            {
                Destroy(_registered3d[i]);
            }

            _registered3d.Clear();
            _cached3dPositions.Clear();
        }

        /// <summary>
        /// Looks up the root controller's data for a placement and, as a side effect, sets the
        /// lobby displacement to 10 units in that direction, or to zero for InView. An unsupported
        /// value is logged and a default PlacementData is returned.
        /// </summary>
        PlacementData GetPlacementData(ScreenPlacement placement)
        {
            PlacementData data = new PlacementData();

            switch (placement)
            {
                case ScreenPlacement.InView:
                    data = _roots.InView;
                    _lobbyDisplacement = Vector3.zero;
                    break;

                case ScreenPlacement.Above:
                    data = _roots.Above;
                    _lobbyDisplacement = new Vector3(0f, 10f, 0f);
                    break;

                case ScreenPlacement.Right:
                    data = _roots.Right;
                    _lobbyDisplacement = new Vector3(10f, 0f, 0f);
                    break;

                case ScreenPlacement.Below:
                    data = _roots.Below;
                    _lobbyDisplacement = new Vector3(0f, -10f, 0f);
                    break;

                case ScreenPlacement.Left:
                    data = _roots.Left;
                    _lobbyDisplacement = new Vector3(-10f, 0f, 0f);
                    break;

                default:
                    _logger.LogError("Unsupported placement type!");
                    break;
            }

            return data;
        }
        
        /// <summary>
        /// Marks the stencils dirty and lets every renderable draw while the screen comes in;
        /// ValidRenderArea must be injected whenever there are renderables.
        /// </summary>
        protected virtual void OnMenuTransitionIn(object menuContext) 
        {
            _dirty = true;
            if (_uIRenderables != null)
            {
                int count = _uIRenderables.Count;
                for (int i = 0; i < count; i++)
                {
                    UIRenderable renderable = _uIRenderables[i];
                    renderable.SetStencilInfo(ValidRenderArea.RenderStencilInfo);
                }
            }
        }

        /// <summary>
        /// Does its work once after each transition in. Renderables that have bounds and lie inside
        /// the valid render rect keep drawing, and all others get the stencil that hides them.
        /// </summary>
        protected virtual void OnMenuTransitionOut() 
        {
            if (_dirty && _uIRenderables != null)
            {
                int count = _uIRenderables.Count;
                for (int i = 0; i < count; i++)
                {
                    UIRenderable renderable = _uIRenderables[i];
                    if (renderable.Bounds != null && ValidRenderArea.IsInValidRenderRect(renderable.CollisionRect))
                    {
                        renderable.SetStencilInfo(ValidRenderArea.RenderStencilInfo);
                    }
                    else
                    {
                        renderable.SetStencilInfo(ValidRenderArea.DontRenderStencilInfo);
                    }    
                }

                _dirty = false;
            }
        }
        
        protected virtual void OnMenuActive() { }
        protected virtual void OnMenuDeactivated() { }

        #endregion

        #region Transitional Methods

        /// <summary>
        /// This is the only overload that updates _inView.
        /// </summary>
        protected void PlaceScreen(ScreenPlacement placement)
        {
            _inView = placement == ScreenPlacement.InView;
            PlaceScreen(GetPlacementData(placement));
        }

        /// <summary>
        /// Applies one placement. 3D elements go to their rest position plus offset3d, and the
        /// anchors go to the override transform if it is set, otherwise to the view's own
        /// RectTransform.
        /// </summary>
        protected void PlaceScreen(PlacementData screenPosition)
        {
            Vector3 offset = screenPosition.offset3d;

            if (_cached3dPositions != null)
            {
                for (int i = 0; i < _registered3d.Count; i++)
                {
                    Vector3 rootPosition = _cached3dPositions[i];
                    Vector3 elementPosition = _registered3d[i].transform.position;

                    elementPosition.x = rootPosition.x + offset.x;
                    elementPosition.y = rootPosition.y + offset.y;
                    elementPosition.z = rootPosition.z + offset.z;

                    // Uses whatever displacement the last GetPlacementData call left. In the
                    // interpolating overload that is the destination, so the Lobby shift is at
                    // full strength from the first frame; a move to Right, for example, adds
                    // (10,0,0) on every frame.
                    if(_id == ScreenId.Lobby)
                        elementPosition += _lobbyDisplacement;

                    _registered3d[i].transform.position = elementPosition;
                }
            }

            if (_overrideTransform != null)
            {
                if (_contentsOverride != null)
                {
                    Vector2 originalSize = _overrideTransform.sizeDelta;
                    float width = _contentsOverride.rect.width;

                    _overrideTransform.sizeDelta = originalSize;
                }
                else
                {
                    _overrideTransform.anchorMin = screenPosition.anchorMin;
                    _overrideTransform.anchorMax = screenPosition.anchorMax;
                }
            }
            else
            {
                _rectTransform.anchorMin = screenPosition.anchorMin;
                _rectTransform.anchorMax = screenPosition.anchorMax;
            }
        }

        /// <summary>
        /// Blends the anchors and the 3D offset linearly between two placements: interpolant 0
        /// gives from, and 1 gives to.
        /// </summary>
        protected virtual void PlaceScreen(ScreenPlacement from, ScreenPlacement to, float interpolant)
        {
            PlacementData fromValues = GetPlacementData(from);
            PlacementData toValues = GetPlacementData(to);

            PlacementData interpolatedValue = new PlacementData
            {
                anchorMin = Vector2.Lerp(fromValues.anchorMin, toValues.anchorMin, interpolant),
                anchorMax = Vector2.Lerp(fromValues.anchorMax, toValues.anchorMax, interpolant),
                offset3d = Vector3.Lerp(fromValues.offset3d, toValues.offset3d, interpolant)
            };

            PlaceScreen(interpolatedValue);
        }

        /// <summary>
        /// Slides over 0.5 seconds with an eased interpolant, then snaps exactly to the
        /// destination, because the last frame's interpolant stays below 1. Arriving InView fires
        /// OnMenuActive; any other destination hides the panel and fires OnMenuDeactivated.
        /// </summary>
        protected virtual IEnumerator LerpCoroutine(ScreenPlacement from, ScreenPlacement to)
        {
            float elapsed = 0f;
            float duration = 0.5f;

            while (elapsed < duration)
            {
                float interpolant = Quart.EaseOut(elapsed, 0f, 1f, duration);
                PlaceScreen(from, to, interpolant);

                elapsed += Time.deltaTime;
                yield return null;
            }

            PlaceScreen(to);

            // if screen is to be "in view"
            if (to == ScreenPlacement.InView)
            {
                OnMenuActive();
            }
            else
            {
                ActivatePanel(false);
                OnMenuDeactivated();
            }

            // Cleared only when the run completes; a stopped run leaves the field set until the
            // next transition replaces it.
            _coroutine = null;
        }

        #endregion


        /// <summary>
        /// Handles every menu change. The same view can be both the old and the new screen, and
        /// then both blocks run in that order.
        /// </summary>
        void MenuChangeSignalHandler(MenuChangeData data)
        {
            if (data.OldScreen == _id)
            {
                OnMenuTransitionOut();
                
                // The outgoing screen leaves on the side opposite to the one the new screen comes
                // from; a new screen arriving from Right, for example, sends this one Left.
                if (data.Animate)
                {
                    ScreenPlacement destinationPlacement = ScreenPlacement.Above;
                    switch (data.FromPlacement)
                    {
                        case ScreenPlacement.Above:
                            destinationPlacement = ScreenPlacement.Below;
                            break;

                        case ScreenPlacement.Right:
                            destinationPlacement = ScreenPlacement.Left;
                            break;

                        case ScreenPlacement.Below:
                            destinationPlacement = ScreenPlacement.Above;
                            break;

                        case ScreenPlacement.Left:
                            destinationPlacement = ScreenPlacement.Right;
                            break;

                        case ScreenPlacement.InView:
                            destinationPlacement = ScreenPlacement.InView;
                            break;
                        default:
                            // An unknown placement keeps the default destination, Above.
                            LogWarning("Unsupported screen placement!");
                            break;
                    }

                    if (_coroutine != null)
                    {
                        _coroutine.Stop();
                    }

                    // Always starts from InView, whatever the screen's actual position.
                    _coroutine = SBMStartCoroutine(LerpCoroutine(ScreenPlacement.InView, destinationPlacement));
                }
                else
                {
                    ActivatePanel(false);
                    OnMenuDeactivated();
                }
            }

            if (data.NewScreen == _id)
            {
                if (!_isVisible)
                {
                    ActivatePanel(true);
                }

                if (data.Animate)
                {
                    // A stopped run never reaches its closing callbacks, so OnMenuDeactivated is
                    // called here in its place.
                    if (_coroutine != null)
                    {
                        _coroutine.Stop();
                        OnMenuDeactivated();
                    }

                    OnMenuTransitionIn(data.Context);
                    
                    _coroutine = SBMStartCoroutine(LerpCoroutine(data.FromPlacement, ScreenPlacement.InView));
                }
                else
                {
                    // Without animation the screen snaps into view and becomes active within the
                    // same call.
                    OnMenuTransitionIn(data.Context);
                    
                    PlaceScreen(ScreenPlacement.InView);
                    OnMenuActive();
                }
            }
        }

        protected virtual void OnBackButtonPressed()
        {
            // Only the screen in view pops: the screen that the pop shows is visible before the press reaches it
            if (_isVisible && _inView)
            {
                if (_requestActiveMenuSignal != null)
                {
                    _requestActiveMenuSignal.Fire(ScreenTransitionType.Pop, ScreenId.Back, true);
                }
            }
        }
    }
}
