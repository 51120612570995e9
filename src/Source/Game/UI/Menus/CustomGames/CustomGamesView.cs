/*
 * Switches a custom-games menu between a create panel and a join panel with two nav buttons.
 * _isInCreateScreen records which panel is showing. Each click handler returns at once if its
 * panel is already active; otherwise it activates its panel, hides the other, turns its own button
 * text white and makes its button non-interactable, and leaves the other button grey and
 * clickable. Awake logs every missing reference, subscribes the buttons and opens the create
 * panel; OnDestroy unsubscribes them.
 */
namespace Source.Game.UI.Menus.CustomGames
{
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class CustomGamesView : MenuView
    {
        /// <summary>
        /// Starts false, so the call at the end of Awake passes the guard in
        /// OnCreateNavButtonClicked and actually builds the create screen.
        /// </summary>
        private bool _isInCreateScreen;

        /// <summary>
        /// Button to navigate to the Create Custom Game page. The text in this button must also be set since the positions of the buttons will be swapped
        /// </summary>
        [SerializeField] private Button _createNavButton;
        [SerializeField] private TextMeshProUGUI _createNavText;

        /// <summary>
        /// Button to navigate to the Join Custom Game page. The text in this button must also be set since the positions of the buttons will be swapped
        /// </summary>
        [SerializeField] private Button _joinNavButton;
        [SerializeField] private TextMeshProUGUI _joinNavText;

        [SerializeField] private CreateCustomGameController _createCustomGameController;
        [SerializeField] private JoinCustomGameController _joinCustomGameController;

        /// <summary>
        /// A mid grey for the nav text of the panel that is not showing; the showing panel's text
        /// uses SelectedButtonTextColor.
        /// </summary>
        private Color UnselectedButtonTextColor = new Color(0.6f, 0.6f, 0.6f);
        private Color SelectedButtonTextColor = Color.white;

        protected override void Awake()
        {
            base.Awake();

            if (_createNavButton != null)
            {
                _createNavButton.onClick.AddListener(OnCreateNavButtonClicked);
            }
            else
            {
                // A missing reference is only logged, and Awake goes on to the next check.
                LogError($"{nameof(_createNavButton)} is null!");
            }

            if (_createNavText == null)
            {
                LogError($"{nameof(_createNavText)} is null!");
            }

            if (_joinNavButton != null)
            {
                _joinNavButton.onClick.AddListener(OnJoinNavButtonClicked);
            }
            else
            {
                LogError($"{nameof(_joinNavButton)} is null!");
            }
            if (_joinNavText == null)
            {
                LogError($"{nameof(_joinNavText)} is null!");
            }

            if (_createCustomGameController == null)
            {
                LogError($"{nameof(_createCustomGameController)} is null!");
            }

            if (_joinCustomGameController == null)
            {
                LogError($"{nameof(_joinCustomGameController)} is null!");
            }

            // Puts the view in a known state on load: create panel shown, join panel hidden, both
            // button styles set.
            OnCreateNavButtonClicked();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_createNavButton != null)
            {
                _createNavButton.onClick.RemoveListener(OnCreateNavButtonClicked);
            }

            if (_joinNavButton != null)
            {
                _joinNavButton.onClick.RemoveListener(OnJoinNavButtonClicked);
            }
        }

        private void OnCreateNavButtonClicked()
        {
            // Makes clicking the nav button of the panel already showing a no-op, so a panel is
            // never toggled twice.
            if (_isInCreateScreen)
            {
                return;
            }

            // Create
            _createCustomGameController.gameObject.SetActive(true);
            _createNavText.color = SelectedButtonTextColor;
            // The active panel's button is made non-clickable, so only the other button can change
            // the screen.
            _createNavButton.interactable = false;

            // Join
            _joinCustomGameController.gameObject.SetActive(false);
            _joinNavText.color = UnselectedButtonTextColor;
            _joinNavButton.interactable = true;

            _isInCreateScreen = true;
        }

        private void OnJoinNavButtonClicked()
        {
            if (!_isInCreateScreen)
            {
                return;
            }

            // Create
            _createCustomGameController.gameObject.SetActive(false);
            _createNavText.color = UnselectedButtonTextColor;
            _createNavButton.interactable = true;

            // Join
            _joinCustomGameController.gameObject.SetActive(true);
            _joinNavText.color = SelectedButtonTextColor;
            _joinNavButton.interactable = false;

            // Flipping the flag last keeps the guards in both handlers consistent with which panel
            // is now active.
            _isInCreateScreen = false;
        }
    }
}
