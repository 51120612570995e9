/*
 * Hosts the omni menu overlay. Initialize shows or hides it by the OmniMenu feature flag, moves
 * its rect under the UI root's 2D root as last sibling, and registers for menu-state and
 * navigation-toggle signals. A click that lands on the background blocker fires CloseRequested.
 * Open and CloseRequested states switch whether that blocker catches raycasts. Navigation toggles
 * can show the menu only while the feature flag also allows it.
 */
using SBM;
using UnityEngine;
using SBM.DependencyInjection;
using Source.Core.Settings;
using Source.Game.UI.Menus;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Source.Game.UI.OmniMenu
{
    public sealed class OmniMenu : SBMBehaviour, IInitialize, IPointerClickHandler
    {
        private OmniMenuStateSignal _omniStateSignal;
        private UIRootController _uiRootController;
        private BuildSettings _buildSettings;
        private NavigationToggleSignal _navigationToggleSignal;
        [SerializeField] private RectTransform _rectTransform;
        [SerializeField] private Image _backgroundBlockerImage;
    
        public RectTransform RectTransform => _rectTransform;

        /// <summary>
        /// The injection properties are setter-only; they store into the private fields used
        /// everywhere else.
        /// </summary>
        [Inject]
        public OmniMenuStateSignal OmniMenuStateSignal
        {
            set => _omniStateSignal = value;
        }

        [Inject]
        public UIRootController UIRootController
        {
            set => _uiRootController = value;
        }

        [Inject]
        public BuildSettings BuildSettings
        {
            set => _buildSettings = value;
        }

        [Inject]
        public NavigationToggleSignal NavigationToggleSignal
        {
            set => _navigationToggleSignal = value;
        }

        public void Initialize()
        {
            // Hides the menu from the start when the feature flag is off; the rest of setup still
            // runs, so handlers are registered either way.
            gameObject.SetActive(_buildSettings.FeatureSettings.OmniMenu);

            // Only logs; setup continues, and SetParent below still uses the reference.
            if (_rectTransform == null)
            {
                LogError("The rect transform reference is null! GameObject: {0}", name);
            }

            if (_uiRootController != null)
            {
                // worldPositionStays false keeps the local layout values under the new parent, and
                // being last sibling draws the menu after, so above, its UI siblings.
                _rectTransform.SetParent(_uiRootController.Root2d, false);
                _rectTransform.SetAsLastSibling();
            }
            else
            {
                LogError("The UIRootController is null! GameObject: {0}", name);
            }

            if (_backgroundBlockerImage == null)
            {
                LogError("The background blocker image is null! GameObject: {0}", name);
            }

            if (_omniStateSignal != null)
            {
                _omniStateSignal.Register(OmniStateSignalHandler);
            }
            else
            {
                LogError("The OmniMenuStateSignal is null! GameObject: {0}", name);
            }

            if (_navigationToggleSignal != null)
            {
                _navigationToggleSignal.Register(OnNavigationToggled);
            }
            else
            {
                LogError("_navigationToggleSignal is null! GameObject: {0}", name);
            }
        }

        /// <summary>
        /// Unregisters the two handlers added in Initialize and drops the signal references.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_omniStateSignal != null)
            {
                _omniStateSignal.UnRegister(OmniStateSignalHandler);
            }

            if (_navigationToggleSignal != null)
            {
                _navigationToggleSignal.UnRegister(OnNavigationToggled);
            }

            _omniStateSignal = null;
            _navigationToggleSignal = null;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (_backgroundBlockerImage != null)
            {
                // Clicks on child objects can bubble up to this handler; comparing the raycast hit
                // with the blocker's GameObject closes the menu only for clicks on the background
                // itself.
                if (eventData.pointerCurrentRaycast.gameObject == _backgroundBlockerImage.gameObject)
                {
                    _omniStateSignal.Fire(OmniMenuState.CloseRequested);
                }
            }
        }
    
        private void OmniStateSignalHandler(OmniMenuState state)
        {
            // The blocker catches clicks only while the menu is open; on CloseRequested it stops,
            // so clicks pass through. Other states leave it unchanged.
            if (state == OmniMenuState.Open)
            {
                _backgroundBlockerImage.raycastTarget = true;
            }
            else if (state == OmniMenuState.CloseRequested)
            {
                _backgroundBlockerImage.raycastTarget = false;
            }
        }

        private void OnNavigationToggled(bool show)
        {
            if (_buildSettings != null)
            {
                // Navigation can show the menu only if the feature flag allows it: show true with
                // the flag off gives false. Without BuildSettings, the requested value is used as
                // is.
                show &= _buildSettings.FeatureSettings.OmniMenu;
            }
            gameObject.SetActive(show);
        }
    }
}
