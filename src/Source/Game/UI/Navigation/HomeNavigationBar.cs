using UnityEngine;
using SBM;
using SBM.DependencyInjection;
using Source.Core.Overlays;
using Source.Core.WebServices;
using Source.Core.Settings;
using Source.Core.NeonService;
using Source.Game.UI.Menus;

namespace Source.Game.UI.Navigation
{
    /// <summary>
    /// Shown only while both the FeatureSettings.HomeNavigation flag and the latest navigation
    /// toggle allow it.
    /// </summary>
    public sealed class HomeNavigationBar : SBMBehaviour, IInitialize
    {
        #region Fields

        private BuildSettings _buildSettings;
        private NavigationToggleSignal _navigationToggleSignal;

        #endregion

        #region Properties 

        [Inject] public BuildSettings BuildSettings { set => _buildSettings = value; }
        [Inject] public NavigationToggleSignal NavigationToggleSignal { set => _navigationToggleSignal = value; }

        #endregion

        #region Methods

        public void Initialize()
        {
            // Set the initial visibility of the home navigation bar based on the build settings
            if (_buildSettings != null)
            {
                // A disabled feature flag hides the bar from the start, before any toggle arrives.
                gameObject.SetActive(_buildSettings.FeatureSettings.HomeNavigation);
            }
            else { LogError("_buildSettings not found!"); }

            // Register for navigation toggle events
            if (_navigationToggleSignal != null)
            {
                // Registration happens even when the flag hides the bar, so later toggles still
                // run through OnNavigationToggled.
                _navigationToggleSignal.Register(OnNavigationToggled);
            }
            else { LogError("_navigationToggleSignal not found!"); }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Unregister from navigation toggle events
            _navigationToggleSignal?.UnRegister(OnNavigationToggled);

            // Cleared only after UnRegister above, which needs the signal reference.
            _buildSettings = default;
            _navigationToggleSignal = default;
        }

        // When navigation is toggled on the home screen, set the navigation bar to active only if 
        // it's enabled in the build settings
        private void OnNavigationToggled(bool show)
        {
            // Show and the build setting are both true
            if (_buildSettings != null)
            {
                // With no build settings, the toggle value alone decides visibility.
                show &= _buildSettings.FeatureSettings.HomeNavigation;
            }

            // Set the navigation bar visibility based on the show flag
            gameObject.SetActive(show);
        }

        #endregion
    }
}
