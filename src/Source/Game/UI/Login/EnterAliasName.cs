/*
 * Sends the alias typed on this screen to the server and applies the answer. The confirm listener,
 * added in Awake and removed in Dispose, checks the trimmed text against the minimum length, locks
 * the button, starts the spinner and calls EditAlias. OnAliasEdited undoes the lock and the
 * spinner, then either writes the alias into the cached profile and closes, or shows why it
 * failed.
 */
using System;
using SBM.DependencyInjection;
using Source.Core.Caches;
using Source.Core.WebServices;
using Source.Core.WebServices.Responses.User;
using Source.Game.UI.OtherMenus;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Login
{
    /// <summary>
    /// The screen the menus open when the player's profile needs a new alias: the player types one and
    /// confirms; once the server has accepted it, the profile takes it and the screen closes (which lets
    /// the menus go on with what waits after it).
    /// </summary>
    public sealed class EnterAliasName : OtherMenu, IDisposable
    {
        private const int MinAliasLength = 3;

        [SerializeField] private TMP_InputField _aliasInput;
        [SerializeField] private PressedButton _confirmButton;
        [SerializeField] private SpinnerTarget _confirmSpinnerTarget;

        [Inject] private IClientAPIService APIService { get; set; }
        [Inject] private IPlayerCache PlayerCache { get; set; }
        [Inject] private BlockingMessage BlockingMessage { get; set; }
        [Inject] private Spinner Spinner { get; set; }

        /// <summary>
        /// The alias that was sent, kept for an answer that carries no alias of its own.
        /// </summary>
        private string _requestedAlias;

        protected override void Awake()
        {
            base.Awake();

            if (_confirmButton != null)
            {
                _confirmButton.onClick.AddListener(OnConfirmPressed);
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            if (_confirmButton != null)
            {
                _confirmButton.onClick.RemoveListener(OnConfirmPressed);
            }

            APIService = null;
            PlayerCache = null;
            BlockingMessage = null;
            Spinner = null;
        }

        private void OnConfirmPressed()
        {
            // A missing field or text counts as empty, which fails the length check; e.g. "  ab "
            // trims to "ab", 2 characters, below the minimum of 3.
            string alias = _aliasInput != null && _aliasInput.text != null ? _aliasInput.text.Trim() : string.Empty;

            if (alias.Length < MinAliasLength)
            {
                BlockingMessage?.Display($"Your alias needs at least {MinAliasLength} characters", 1.5f);
                return;
            }

            if (APIService == null)
            {
                LogError("API service not injected! GameObject: {0}", name);
                return;
            }

            _requestedAlias = alias;

            if (_confirmButton != null)
            {
                // Kept off until the answer arrives, so the alias can't be sent again while a
                // request is pending.
                _confirmButton.interactable = false;
            }

            Spinner?.SetIsSpinning(true, _confirmSpinnerTarget, true);
            APIService.EditAlias(alias, OnAliasEdited);
        }

        private void OnAliasEdited(UserEditAliasResponse response)
        {
            // Spinner and button come back on every answer, so a failed attempt can be retried.
            Spinner?.SetIsSpinning(false, _confirmSpinnerTarget, true);

            if (_confirmButton != null)
            {
                _confirmButton.interactable = true;
            }

            // Success needs the response to succeed and its data, when present, to agree; a
            // response without data counts as accepted.
            if (response != null && response.Success && (response.Data == null || response.Data.Success))
            {
                if (PlayerCache != null && PlayerCache.UserData != null && PlayerCache.UserData.Profile != null)
                {
                    // A non-empty alias from the server wins over the typed one, which it may
                    // differ from.
                    string alias = response.Data != null && !string.IsNullOrEmpty(response.Data.Alias) ? response.Data.Alias : _requestedAlias;
                    PlayerCache.UserData.Profile.Alias = alias;
                    PlayerCache.UserData.Profile.NeedNewAlias = false;
                }

                Close();
            }
            else if (response != null && response.Data != null && response.Data.BadWord)
            {
                // A refused word gets its own text; any other failure, a null response included,
                // goes through DisplayServerError.
                BlockingMessage?.Display("That alias is not allowed", 1.5f);
            }
            else
            {
                BlockingMessage?.DisplayServerError(response);
            }
        }
    }
}
