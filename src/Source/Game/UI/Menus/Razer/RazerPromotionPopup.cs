/*
 * Shows a popup with one fixed weapon card, from which the player can collect a promotion through
 * the web API or dismiss it. Awake wires the two buttons and Start fills the card. OnDestroy
 * unhooks the buttons and drops the injected services. Pressing collect starts a spinner and calls
 * the API; the callback stops the spinner and then closes, closes with an already-redeemed
 * message, or shows a server error.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;
using SBM.DependencyInjection;
using Source.Core.WebServices;
using Source.Core.WebServices.Responses.User;
using Source.Game.UI.OtherMenus;

namespace Source.Game.UI.Menus.Razer
{
    public sealed class RazerPromotionPopup : OtherMenu
    {
        /// <summary>
        /// Weapon ID that Start passes to the card view, so the card always shows this one item.
        /// </summary>
        const int RazerModID = 1730;

        [SerializeField]
        PressedButton _collectButton = null;

        [SerializeField]
        PressedButton _cancelButton = null;

        [SerializeField]
        SpinnerTarget _collectSpinnerTarget;

        [SerializeField]
        CardView _card = null;

        [Inject]
        IClientAPIService APIService { get; set; }

        [Inject]
        Spinner Spinner { get; set; }

        [Inject]
        BlockingMessage BlockingMessage { get; set; }

        protected override void Awake()
        {
            base.Awake();

            // Either button may be unassigned; each is wired only if present, and OnDestroy
            // applies the same checks when unhooking.
            if (_collectButton != null)
            {
                _collectButton.onClick.AddListener(OnCollectPressed);
            }

            if (_cancelButton != null)
            {
                _cancelButton.onClick.AddListener(OnCancelPressed);
            }
        }

        public void Start()
        {
            _card.SetWeapon(RazerModID);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_collectButton != null)
            {
                _collectButton.onClick.RemoveListener(OnCollectPressed);
            }

            if(_cancelButton != null)
            {
                _cancelButton.onClick.RemoveListener(OnCancelPressed);
            }

            APIService = null;
            Spinner = null;
            BlockingMessage = null;
        }

        void OnCollectPressed()
        {
            // The spinner stays on the collect target until OnCollected turns it off, whatever the
            // outcome.
            Spinner.SetIsSpinning(true, _collectSpinnerTarget);

            APIService.CollectChromaPromotion(OnCollected);
        }

        void OnCollected(CollectChromaResponse response)
        {
            Spinner.SetIsSpinning(false, _collectSpinnerTarget);

            // Success closes the popup. A failure whose APISuccess is false is read as an
            // already-redeemed promotion: the popup closes first and then the message is shown
            // with the value 1.5. Any other failure shows the server error and leaves the popup
            // open, so the player can retry.
            if (response.Success)
            {
                Close();
            }
            else
            {
                if (response.APISuccess == false)
                {
                    Close();
                    BlockingMessage.Display("You have already redeemed this promotion", 1.5f);
                }
                else
                {
                    BlockingMessage.DisplayServerError(response);
                }
            }
        }

        void OnCancelPressed()
        {
            Close();
        }
    }
}
