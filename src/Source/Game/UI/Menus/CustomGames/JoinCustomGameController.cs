using Neon.Core.Client;
using SBM;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Signals;
using Source.Core.NeonService;
using Source.Core.WebServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.CustomGames
{
    /// <summary>
    /// This controller handles driving join custom game functionality
    /// </summary>
    public sealed class JoinCustomGameController : SBMBehaviour, IInitialize
    {
        /// <summary>
        /// Number of characters in a valid Room Code
        /// </summary>
        private const int ValidRoomCodeLength = 5;

        /// <summary>
        /// Client validation display error text
        /// </summary>
        private const string ClientValidationErrorText = "This game key is not valid";

        /// <summary>
        /// Input field for the room code to join
        /// </summary>
        [SerializeField]
        private TMP_InputField _codeEntry;

        /// <summary>
        /// Invokes attempted Join code to game
        /// </summary>
        [SerializeField]
        private Button _joinGameButton;

        /// <summary>
        /// The service used to connect to neon
        /// </summary>
        [Inject]
        private INeonService NeonService { get; set; }

        /// <summary>
        /// Signal subscribed to for requesting room events
        /// </summary>
        [Inject]
        private RequestingGameSignal RequestingGameSignal { get; set; }

        /// <summary>
        /// Signal subscribed to for connection failed events
        /// </summary>
        [Inject]
        private ConnectionFailedSignal ConnectionFailedSignal { get; set; }

        /// <summary>
        /// Signal subscribed to for the requesting room failed events
        /// </summary>
        [Inject]
        private RequestingGameFailedSignal RequestingGameFailedSignal { get; set; }

        /// <summary>
        /// Reference to the Joined Failed Signal used to notify when the attempt to join a game fails
        /// </summary>
        [Inject]
        private JoinCustomGameFailedSignal JoinedCustomGameFailedSignal { get; set; }

        /// <summary>
        /// This reference to be used to display error messages to the player
        /// </summary>
        [Inject]
        private BlockingMessage Message { get; set; }

        /// <summary>
        /// Awake to Add listener to button
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // add the listeners
            if (_joinGameButton != null)
            {
                _joinGameButton.onClick.AddListener(OnJoinGameClicked);
            }
        }

        /// <summary>
        /// Performs initialization after the MonoBehaviour Awake has fired
        /// </summary>
        public void Initialize()
        {
            // add listeners to the events
            RequestingGameSignal?.Register(OnRequestingGame);
            ConnectionFailedSignal?.Register(OnConnectionFailed);
            RequestingGameFailedSignal?.Register(OnRequestingGameFailed);
        }

        private void OnEnable()
        {
            _codeEntry.text = string.Empty;

            // We want to delay activating the input field
            // Since we are in the activation phase of this menu,
            // calling ActivateInputField can fail. Use a coroutine to wait for the
            // End of the frame before we call it
            StartCoroutine(DelayedOnEnable());
        }

        private System.Collections.IEnumerator DelayedOnEnable()
        {
            yield return new WaitForEndOfFrame();

            _codeEntry.ActivateInputField();
        }

        /// <summary>
        /// We are being destroyed, unregister from signals and clean up
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_joinGameButton != null)
            {
                _joinGameButton.onClick.RemoveListener(OnJoinGameClicked);
            }

            RequestingGameSignal?.UnRegister(OnRequestingGame);
            ConnectionFailedSignal?.UnRegister(OnConnectionFailed);
            RequestingGameFailedSignal?.UnRegister(OnRequestingGameFailed);

            RequestingGameSignal = null;
            ConnectionFailedSignal = null;
            RequestingGameFailedSignal = null;

            NeonService = null;

            JoinedCustomGameFailedSignal = null;

            Message = null;
        }

        /// <summary>
        /// Callback for when the user has selected to join a custom game.
        /// Connects to the game with specified room code.
        /// </summary>
        private void OnJoinGameClicked()
        {
            // make sure we have enough characters to send
            if (_codeEntry.text.Length != ValidRoomCodeLength)
            {
                // don't proceed or allow the user to do this again
                Message.Display(ClientValidationErrorText, 1.5f);
                return;
            }

            NeonService.ConnectWithRoomCode(_codeEntry.text, null);
        }

        /// <summary>
        /// Callback for when a request for a room has been sent
        /// </summary>
        private void OnRequestingGame()
        {
            // prevent from pressing button more than once.
            if (_joinGameButton != null)
            {
                _joinGameButton.interactable = false;
            }
        }

        /// <summary>
        /// Callback for when the socket connection fails when requesting a room
        /// </summary>
        /// <param name="connectionStatus">Did we not connect, or did we get disconnected</param>
        /// <param name="message">Information about why we failed</param>
        private void OnConnectionFailed(ConnectionStatus connectionStatus, string message)
        {
            // allow to attmpt again since this might be a timeout
            if (_joinGameButton != null)
            {
                _joinGameButton.interactable = true;
            }
        }

        /// <summary>
        /// Callback for when the server responded with an error for requesting a game
        /// </summary>
        private void OnRequestingGameFailed()
        {
            // allow to attmpt again since this might be a server error
            if (_joinGameButton != null)
            {
                _joinGameButton.interactable = true;
            }

            JoinedCustomGameFailedSignal?.Fire();
        }
    }
}
