/*
 * A modal message box overlay. Show fills in the title, body and button labels, chooses which of
 * the confirm, cancel and X buttons appear from a MessageBoxType, stores two callbacks and
 * activates the root. A button press first closes the box and then runs its stored callback, and
 * the X button shares the cancel path. Awake checks and wires the serialized UI references.
 * Initialize registers the injected signals, so the box opens itself on connection and
 * game-request failures and closes on a reload to login. Show and Close fire the same menu signal,
 * so Visible tells listeners which state it is in.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;
using SBM;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Signals;
using Source.Core.WebServices;
using Source.Core.Connectivity;
using Source.Core.NeonService;
using Source.Core.WebServices.Responses;
using Source.Game.Signals;
	
namespace Source.Core.Overlays
{  
    public sealed class MessageBox : SBMBehaviour, IMessageBox, SBM.DependencyInjection.IInitialize
    {
        [SerializeField] GameObject _root;
        [SerializeField] TextMeshProUGUI _titleText;
        [SerializeField] TextMeshProUGUI _descriptionText;
        [SerializeField] Button _okButton;
        [SerializeField] Button _cancelButton;
        [SerializeField] Button _xButton;
        [SerializeField] TextMeshProUGUI _okButtonText;
        [SerializeField] TextMeshProUGUI _cancelButtonText;
        [Inject] InGameMenusSignal InGameMenusSignal { get; set; }
        [Inject] ApplicationReloadSignal ApplicationReloadSignal { get; set; }
        [Inject] ConnectionFailedSignal ConnectionFailedSignal { get; set; }
        [Inject] RequestingGameFailedSignal RequestingGameFailedSignal { get; set; }

        // Constants
        const string DefaultConfirmText = "CONFIRM";
        const string DefaultCancelText = "CANCEL";

        // Properties
        public bool Visible { get; private set; }

        // Vars
        MessageCallbackHandler _okButtonCallback;
        MessageCallbackHandler _cancelButtonCallback;

        // Lifecycle
        protected override void Awake()
        {
            base.Awake();

            // ReferenceEquals skips Unity's overloaded null check, so only a truly unassigned root
            // is reported here; the root starts hidden until Show.
            if(!object.ReferenceEquals(_root, null))
                _root.SetActive(false);
            else LogError("Root reference not set! GameObject: {0}", name);

            if(_titleText == null)
                LogError("Title reference not set! GameObject: {0}", name);

            if(_descriptionText == null)
                LogError("Description reference not set! GameObject: {0}", name);

            if(_okButton != null)
                _okButton.onClick.AddListener(OnOkButtonPressed);
            else LogError("Ok button reference not set! GameObject: {0}", name);

            if(_cancelButton != null)
                _cancelButton.onClick.AddListener(OnCancelButtonPressed);
            else LogError("Cancel button reference not set! GameObject: {0}", name);

            // The X button uses the cancel handler, so it closes the box and then runs the cancel
            // callback.
            if(_xButton != null)
                _xButton.onClick.AddListener(OnCancelButtonPressed);
            else LogError("Cancel button reference not set! GameObject: {0}", name);
        }

        /// <summary>
        /// Registration happens here because it needs the injected signals; each one is
        /// null-checked, so a null signal leaves that trigger unregistered.
        /// </summary>
        public void Initialize()
        {
            if(ConnectionFailedSignal != null)
                ConnectionFailedSignal.Register(OnConnectionFailed);

            if(RequestingGameFailedSignal != null)
                RequestingGameFailedSignal.Register(OnRequestingGameFailed);

            if(ApplicationReloadSignal != null)
                ApplicationReloadSignal.Register(OnApplicationReloaded);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if(_okButton != null)
                _okButton.onClick.RemoveListener(OnOkButtonPressed);

            if(_cancelButton != null)
                _cancelButton.onClick.RemoveListener(OnCancelButtonPressed);

            if(_xButton != null)
                _xButton.onClick.RemoveListener(OnCancelButtonPressed);

            if(ConnectionFailedSignal != null)
                ConnectionFailedSignal.UnRegister(OnConnectionFailed);

            if(RequestingGameFailedSignal != null)
                RequestingGameFailedSignal.UnRegister(OnRequestingGameFailed);

            if(ApplicationReloadSignal != null)
                ApplicationReloadSignal.UnRegister(OnApplicationReloaded);

            // These are cleared only after unregistering, so the destroyed component keeps no
            // references to the signals.
            InGameMenusSignal = null;
            ApplicationReloadSignal = null;
            ConnectionFailedSignal = null;
            RequestingGameFailedSignal = null;
        }
        
        // Methods
        public void Show(string title, string description, MessageBoxType type = MessageBoxType.Confirm, string confirmText = DefaultConfirmText, string cancelText = DefaultCancelText, MessageCallbackHandler okCallback = null, MessageCallbackHandler cancelCallback = null)
        {
            _titleText.text = title;
            _descriptionText.text = description;
            _okButtonText.text = confirmText;
            _cancelButtonText.text = cancelText;
            // The confirm button appears whenever the type's underlying value is above zero.
            _okButton.gameObject.SetActive(type > 0);
            // Cancel appears only for ConfirmCancel and ConfirmCancelX, and X only for the three X
            // types; for example, ConfirmX shows X but no cancel.
            _cancelButton.gameObject.SetActive(type == MessageBoxType.ConfirmCancelX || type == MessageBoxType.ConfirmCancel);
            _xButton.gameObject.SetActive(type == MessageBoxType.ConfirmCancelX || type == MessageBoxType.ConfirmX || type == MessageBoxType.X);

            // A Show on a box that is already open replaces the earlier callbacks, so the first
            // caller's callbacks are dropped and not queued.
            _okButtonCallback = okCallback;
            _cancelButtonCallback = cancelCallback;

            // Visible is set before the signal fires, so listeners that read it see the box as
            // open.
            Visible = true;

            _root.SetActive(true);
            InGameMenusSignal.Fire(InGameMenuSignalType.MessageBox);
        }

        public void ShowServerError(Response response)
        {
            string description;

            // The description is chosen in this order: the server's error message, then a generic
            // text when the response has data but no error, then a no-contact text when the
            // response is null or has neither.
            if(response != null && response.Error != null)
                description = response.Error.Message;
            else if(response != null && response.HasData)
                description = "An error occurred";
            else description = "Couldn't contact the server!";

            // Only the confirm button is shown, and Close is its callback.
            Show("Error",
                 description,
                 MessageBoxType.Confirm,
                 DefaultConfirmText, DefaultCancelText,
                 Close);
        }

        public void UpdateDescription(string description)
        {
            _descriptionText.text = description;
        }

        public void Close()
        {
            // Visible is cleared before the same MessageBox value that Show sends is fired, so
            // listeners must read Visible to tell closing from opening.
            _root.SetActive(false);
            Visible = false; 
            InGameMenusSignal.Fire(InGameMenuSignalType.MessageBox);
        }

        // Callbacks
        private void OnCancelButtonPressed()
        {
            // Closing first means a callback that calls Show again keeps its new box open and does
            // not hide it right away.
            Close();

            if(_cancelButtonCallback != null)
                _cancelButtonCallback();
        }

        private void OnOkButtonPressed()
        {
            Close();

            if(_okButtonCallback != null)
                _okButtonCallback();
        }

        private void OnApplicationReloaded(SceneLocation sceneLocation)
        {
            // Only a reload to the login scene dismisses the box; reloads to other scene locations
            // leave it as it is.
            if(sceneLocation == SceneLocation.Login)
                Close();
        }
        
        private void OnConnectionFailed(Neon.Core.Client.ConnectionStatus connectionStatus, string message)
        {
            // The status and message are ignored, and no callbacks are passed, so confirming only
            // closes the box.
            Show("Failed to connect",
                 "Failed to connect to game server",
                 MessageBoxType.Confirm,
                 DefaultConfirmText, DefaultCancelText);
        }

        private void OnRequestingGameFailed()
        {
            Show("Failed to connect",
                 "Failed to connect to game server!",
                 MessageBoxType.Confirm,
                 DefaultConfirmText, DefaultCancelText);
        }
    }
}
