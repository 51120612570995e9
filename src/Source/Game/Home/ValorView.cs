/*
 * Shows the player's valor on the home screen and opens the leaderboard when its button is
 * pressed. Injection fills private fields through setter-only properties. Initialize then hides
 * the whole object when the HomeValor feature is off, wires the button and writes the first value.
 * Refresh can be called again later to update the text from the player cache.
 */
using TMPro;

using UnityEngine;

using SBM;
using SBM.DependencyInjection;

using Source.Core.Settings;
using Source.Core.Caches;
using UnityEngine.UI;
using Source.Game.UI.Signals;
using Source.Game.UI.Menus;

namespace Source.Game.Home
{
    public sealed class ValorView : SBMBehaviour, IInitialize
    {
        #region Fields
        [SerializeField] private TMP_Text _valor;

        [SerializeField] private PressedButton _button;
        #endregion

        #region Dependencies
        private BuildSettings _buildSettings;
        private IPlayerCache _playerCache;

        private RequestActiveMenuSignal _requestActiveMenuSignal;

        /// <summary>
        /// Setter-only injection target; the value is read only through _buildSettings.
        /// </summary>
        [Inject]
        public BuildSettings BuildSettings
        {
            set => _buildSettings = value;
        }

        [Inject]
        public IPlayerCache PlayerCache
        {
            set => _playerCache = value;
        }

        [Inject]
        private RequestActiveMenuSignal RequestActiveMenuSignal { set => _requestActiveMenuSignal = value; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Calling SetActive(false) here hides the view when HomeValor is off. The button listener
        /// and the first Refresh still run regardless.
        /// </summary>
        public void Initialize()
        {
            if (_buildSettings != null)
            {
                gameObject.SetActive(_buildSettings.FeatureSettings.HomeValor);
            }

            if (_button != null)
            {
                _button.onClick.AddListener(OnPressed);
            }

            Refresh();
        }

        /// <summary>
        /// After the cache reference is cleared, Refresh finds _playerCache null and leaves the
        /// text unchanged.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_button != null)
            {
                _button.onClick.RemoveListener(OnPressed);
            }

            _buildSettings = null;
            _playerCache = null;
        }

        /// <summary>
        /// Copies Profile.Valor from the cache into the label as plain integer text. It does
        /// nothing when no cache was injected.
        /// </summary>
        public void Refresh()
        {
            if (_playerCache != null)
            {
                _valor.text = _playerCache.UserData.Profile.Valor.ToString();
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Pushes the Leaderboard screen; nothing happens if the signal was never injected.
        /// </summary>
        private void OnPressed()
        {
            _requestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.Leaderboard);
        }
        #endregion
    }
}
