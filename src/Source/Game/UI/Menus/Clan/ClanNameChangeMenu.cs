/*
 * Renames a clan through the web API. OnMenuTransitionIn takes the ClanData context and fills the
 * input with its name. The confirm listener, added in Awake and removed in Dispose, trims the
 * input and rejects an empty name. An unchanged name pops straight back; any other starts the
 * spinner and calls EditClanName. OnClanNameEdited stops the spinner, then either writes the name
 * into the ClanData and pops, or shows the server error.
 */
namespace Source.Game.UI.Menus.Clan
{
    using System;
    using SBM.DependencyInjection;
    using Source.Core.WebServices;
    using Source.Core.WebServices.Data;
    using Source.Core.WebServices.Responses.Clan;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// The ClanNameChange screen that the clan edit screen pushes with the clan being edited: the player types
    /// a new name and confirms; once the server has renamed the clan, the edited clan takes the name and the
    /// screen goes back.
    /// </summary>
    public sealed class ClanNameChangeMenu : MenuView, IDisposable
    {
        private ClanData _clan;
        private string _requestedName;

        [SerializeField] private TMP_InputField _nameInput;
        [SerializeField] private PressedButton _confirmButton;
        [SerializeField] private SpinnerTarget _confirmSpinnerTarget;

        [Inject] private IClientAPIService APIService { get; set; }
        [Inject] private BlockingMessage BlockingMessage { get; set; }
        [Inject] private Spinner Spinner { get; set; }

        protected override void Awake()
        {
            base.Awake();

            if (_confirmButton != null)
            {
                _confirmButton.onClick.AddListener(OnConfirmPressed);
            }
        }

        protected override void OnMenuTransitionIn(object menuContext)
        {
            // Any other context, null included, leaves _clan null, so confirm does nothing until a
            // ClanData is given.
            _clan = menuContext as ClanData;
            if (_clan == null)
            {
                LogError("A ClanData is required to open this menu");
                return;
            }

            if (_nameInput != null)
            {
                _nameInput.text = _clan.Name;
            }
        }

        public void Dispose()
        {
            if (_confirmButton != null)
            {
                _confirmButton.onClick.RemoveListener(OnConfirmPressed);
            }

            APIService = null;
            BlockingMessage = null;
            Spinner = null;
        }

        private void OnConfirmPressed()
        {
            if (_clan == null || _nameInput == null)
            {
                return;
            }

            string name = _nameInput.text == null ? string.Empty : _nameInput.text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                BlockingMessage?.Display("Please enter a clan name", 1.5f);
                return;
            }

            // An unchanged name needs no request: the screen just goes back.
            if (name == _clan.Name)
            {
                _requestActiveMenuSignal?.Fire(ScreenTransitionType.Pop, ScreenId.Back, true);
                return;
            }

            // Stored so the answer writes the name that was sent, even if the input changes
            // meanwhile.
            _requestedName = name;
            Spinner?.SetIsSpinning(true, _confirmSpinnerTarget, true);
            APIService.EditClanName(_clan.ClanID, name, OnClanNameEdited);
        }

        private void OnClanNameEdited(EditClanNameResponse response)
        {
            Spinner?.SetIsSpinning(false, _confirmSpinnerTarget, true);

            if (response != null && response.Success)
            {
                // The ClanData object from the menu context is changed in place, so every holder
                // of that object sees the new name.
                _clan.Name = _requestedName;
                _requestActiveMenuSignal?.Fire(ScreenTransitionType.Pop, ScreenId.Back, true);
            }
            else
            {
                // On failure the screen stays open, with the typed name still in the input.
                BlockingMessage?.DisplayServerError(response);
            }
        }
    }
}
