/*
 * A lobby tab button that shows its assigned panel when selected and hides it when deselected. At
 * Initialize, the Summary button hides itself unless round-end stats exist with a valid result and
 * the build's feature settings enable the lobby summary.
 */
using Source.Core.ZalbenexClientService;
using Source.Core.Settings;
using Source.Core.UI;
using SBM;
using SBM.DependencyInjection;
using UnityEngine;

namespace Source.Game.UI.Menus.Lobby
{
    public sealed class LobbyNavigationButton : SelectionButton, IInitialize
    {
        #region Private Fields

        private BuildSettings _buildSettings;
        private RoundEndStats _roundEndStats;

        [SerializeField] private GameObject _panel;
        [SerializeField] private LobbyButtonType _buttonType;
        #endregion

        #region Injections

        [Inject]
        public BuildSettings BuildSettings
        {
            set { _buildSettings = value; }
        }

        [Inject]
        public RoundEndStats RoundEndStats
        {
            set { _roundEndStats = value; }
        }

        #endregion

        public LobbyButtonType LobbyButtonType
        {
            get { return _buttonType; }
        }

        #region Awake

        protected override void Awake()
        {
            base.Awake();
            if (_panel == null)
                LogError("Panel reference not set! GameObject: {0}", gameObject.name);
        }

        #endregion

        #region IInitialize

        public void Initialize()
        {
            // Null stats count as invalid. A RoundResult of Invalid also hides the Summary button,
            // even when the feature flag is on.
            bool valid = _roundEndStats is not null && _roundEndStats.RoundResult != RoundResult.Invalid;
            // Other button types are never hidden here.
            if (_buttonType == LobbyButtonType.Summary)
                gameObject.SetActive(valid && _buildSettings.FeatureSettings.LobbySummary);
        }

        #endregion

        #region Core Methods

        public override void Select()
        {
            base.Select();
            _panel.SetActive(true);
        }

        public override void Deselect()
        {
            base.Deselect();
            _panel.SetActive(false);
        }

        #endregion        
    }
}
