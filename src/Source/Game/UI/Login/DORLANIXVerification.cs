/*
 * Runs a multi-step email login and registration dialog as a small state machine. Initialize
 * chooses the login or registration path from the injected context and enters its first state.
 * Button handlers check the email or code input, call the account service, and on each
 * asynchronous response move to the next state through SetState. SetState pushes every state it
 * enters onto a stack that GoBack unwinds, and it drives the progress slider and an animator
 * trigger. After a successful login, or a registration the context flags for a restart, closing
 * the dialog fires an application reload to the boot scene.
 */
using SBM.DependencyInjection;
using Source.Core.Account;
using Source.Core.Connectivity;
using Source.Core.Overlays;
using Source.Core.WebServices;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Game.UI.OtherMenus;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Login
{
    public sealed class DORLANIXVerification : OtherMenu
    {
        /// <summary>
        /// Steps of the dialog. The registration path runs RegisterIntro, RegisterEmail, Verify,
        /// RegisterComplete and the login path runs LoginEmail, Verify, LoginConfirm. SetState
        /// passes each member's name to the animator as a trigger, so renaming a member also
        /// requires a trigger of the new name in the animator controller.
        /// </summary>
        private enum VerificationState
        {
            RegisterIntro,
            RegisterEmail,
            RegisterComplete,
            Verify,
            LoginEmail,
            LoginConfirm
        }

        // Constants //

        private const string RegisterText = "Register";
        /// <summary>
        /// Login and registration share the middle slider label, so only the first and third labels
        /// differ between the two paths.
        /// </summary>
        private const string LoginText = "Log In";
        private const string VerifyText = "Verify";
        private const string ConfirmText = "Confirm";
        private const string CompleteText = "Complete";
        /// <summary>
        /// Colour value placed inside a rich-text tag that highlights the submitted address in the
        /// verification message.
        /// </summary>
        private const string TextColor = "#ffcc33";
        /// <summary>
        /// Exact number of characters the verification code must have before submit is enabled and
        /// before the code is sent. Only the length is checked, not which characters are used.
        /// </summary>
        private const int VerifyCodeLength = 6;
        /// <summary>
        /// Hashed once so SetKeyboardLayout can set the animator bool without hashing the name on
        /// every focus change.
        /// </summary>
        private static readonly int ShowInputParam = Animator.StringToHash("ShowInput");
        /// <summary>
        /// Shared email pattern used by both the login and registration checks. The input must
        /// match it as a whole from start to end, so text before or after the address fails the
        /// match.
        /// </summary>
        private static readonly Regex EmailRegex = new Regex("^([\\w-\\.]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([\\w-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\\]?)$");

        // Fields //

        [Header("Common")]
        [SerializeField]
        private Animator _animator = null;

        /// <summary>
        /// Hidden by SetState in the Verify, LoginConfirm and RegisterComplete states. It is shown
        /// in the other states, where it calls GoBack.
        /// </summary>
        [SerializeField]
        private PressedButton _backButton = null;

        [SerializeField]
        private PressedButton _xButton = null;

        /// <summary>
        /// Three-step progress bar. SetState sets its value to 0, 0.5 or 1 to match the three
        /// labels below.
        /// </summary>
        [Header("Slider")]
        [SerializeField]
        private Slider _slider = null;

        [SerializeField]
        private TMP_Text _sliderText1 = null;

        [SerializeField]
        private TMP_Text _sliderText2 = null;

        [SerializeField]
        private TMP_Text _sliderText3 = null;

        [Header("Login")]
        [SerializeField]
        private TMP_Text _loginDescriptionText = null;

        [SerializeField]
        private EmailEntry _loginEmail = null;

        [SerializeField]
        private Toggle _rememberMeToggle = null;

        [SerializeField]
        private Toggle _infoToggle = null;

        [SerializeField]
        private GameObject _infoPanel = null;

        [SerializeField]
        private PressedButton _loginButton = null;

        /// <summary>
        /// Each request button has its own spinner target. The spinner runs from the moment a
        /// request is sent until its response callback arrives.
        /// </summary>
        [SerializeField]
        private SpinnerTarget _loginSpinner = null;

        [Header("Register Intro")]
        [SerializeField]
        private PressedButton _registerIntroButton = null;

        [Header("Register Email")]
        [SerializeField]
        private EmailEntry _registerEmail = null;

        [SerializeField]
        private EmailEntry _registerEmailConfirm = null;

        [SerializeField]
        private Toggle _registerNewsletterToggle = null;

        [SerializeField]
        private PressedButton _registerEmailButton = null;

        [SerializeField]
        private SpinnerTarget _registerSpinner = null;

        [Header("Verify")]
        [SerializeField]
        private PressedButton _verifyCancelButton = null;

        [SerializeField]
        private PressedButton _verifySubmitButton = null;

        [SerializeField]
        private TMP_Text _verifyDescriptionText = null;

        [SerializeField]
        private VerifyCode _verifyCode = null;

        [SerializeField]
        private SpinnerTarget _verifySpinner = null;

        [Header("Login Confirm")]
        [SerializeField]
        private PressedButton _loginConfirmOkButton = null;

        [Header("Register Complete")]
        [SerializeField]
        private PressedButton _registerCompleteOkButton = null;

        /// <summary>
        /// Setter-only properties marked for injection. The container assigns the dependencies
        /// through these setters into the private fields below, and Dispose sets those fields back
        /// to null.
        /// </summary>
        [Inject]
        private DORLANIXContext DORLANIXContext
        {
            set => _context = value;
        }
        private DORLANIXContext _context = null;

        [Inject]
        private AccountService AccountService
        {
            set => _accountService = value;
        }
        private AccountService _accountService = null;

        [Inject]
        private IMessageBox MessageBox
        {
            set => _messageBox = value;
        }
        private IMessageBox _messageBox = null;

        [Inject]
        private Spinner Spinner
        {
            set => _spinner = value;
        }
        private Spinner _spinner = null;

        [Inject]
        private ApplicationReloadSignal ApplicationReloadSignal
        {
            set => _applicationReloadSignal = value;
        }
        private ApplicationReloadSignal _applicationReloadSignal = null;

        /// <summary>
        /// History of entered states with the current state on top. SetState pushes onto it and
        /// GoBack pops from it.
        /// </summary>
        private Stack<VerificationState> _stateStack = null;
        private EmailEntry _selectedEntry = null;
        /// <summary>
        /// Address submitted by the last login or registration request. It is reused for the
        /// verification message and for the Verify call, so it has to be set before the Verify
        /// state is reached.
        /// </summary>
        private string _providedEmail = null;
        /// <summary>
        /// Set only in OnVerified after a successful login, or a registration that the context asks
        /// to restart. Close checks it to decide whether to reload the application.
        /// </summary>
        private bool _needsRestart = false;

        /// <summary>
        /// Wires the button, toggle, email-entry and code-entry events once per instance. Dispose
        /// removes the same handlers. Every reference is null-checked, so a prefab that lacks some
        /// of these controls still loads.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            _stateStack = new Stack<VerificationState>();

            if (_backButton != null)
            {
                _backButton.onClick.AddListener(OnBackButtonPressed);
            }

            if (_xButton != null)
            {
                _xButton.onClick.AddListener(OnXButtonPressed);
            }

            if (_infoToggle != null)
            {
                _infoToggle.onValueChanged.AddListener(OnInfoToggled);
            }

            if (_loginButton != null)
            {
                _loginButton.onClick.AddListener(OnLoginPressed);
            }

            if (_verifyCancelButton != null)
            {
                _verifyCancelButton.onClick.AddListener(OnVerifyCancelPressed);
            }

            if (_verifySubmitButton != null)
            {
                _verifySubmitButton.onClick.AddListener(OnVerifySubmitPressed);
            }

            if (_loginConfirmOkButton != null)
            {
                _loginConfirmOkButton.onClick.AddListener(OnLoginConfirmed);
            }

            if (_registerCompleteOkButton != null)
            {
                _registerCompleteOkButton.onClick.AddListener(OnRegisterCompleted);
            }

            if (_registerIntroButton != null)
            {
                _registerIntroButton.onClick.AddListener(OnRegisterIntroPressed);
            }

            if (_registerEmailButton != null)
            {
                _registerEmailButton.onClick.AddListener(OnRegisterEmailPressed);
            }

            if (_registerEmail != null)
            {
                // Both registration entries share the same handlers. A change in either field
                // re-checks the pair as a whole.
                _registerEmail.EntrySelected += OnRegisterEmailEntrySelected;
                _registerEmail.EntryDeselected += OnRegisterEmailEntryDeselected;
                _registerEmail.EntryChanged += OnRegisterEmailChanged;
            }

            if (_registerEmailConfirm != null)
            {
                _registerEmailConfirm.EntrySelected += OnRegisterEmailEntrySelected;
                _registerEmailConfirm.EntryDeselected += OnRegisterEmailEntryDeselected;
                _registerEmailConfirm.EntryChanged += OnRegisterEmailChanged;
            }

            if (_loginEmail != null)
            {
                _loginEmail.EntrySelected += OnLoginEmailEntrySelected;
                _loginEmail.EntryDeselected += OnLoginEmailEntryDeselected;
                _loginEmail.EntryChanged += OnLoginEmailChanged;
            }

            if (_verifyCode != null)
            {
                _verifyCode.Selected += VerifySelected;
                _verifyCode.Deselected += VerifyDeselected;
                _verifyCode.Changed += VerifyChanged;
            }

            // Submit buttons start disabled. Only the change handlers enable them, once the input
            // passes their checks.
            if (_registerEmailButton != null)
            {
                _registerEmailButton.interactable = false;
            }

            if (_loginButton != null)
            {
                _loginButton.interactable = false;
            }

            if (_verifySubmitButton != null)
            {
                _verifySubmitButton.interactable = false;
            }
        }

        /// <summary>
        /// Enters the first state only when the context, login entry and all three slider labels
        /// are present. Otherwise the stack stays empty, and the first back press opens
        /// DORLANIXUpsell.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            if (_context != null && _loginEmail != null && _sliderText1 != null &&
                _sliderText2 != null && _sliderText3 != null)
            {
                if (_context.LogIn)
                {
                    _sliderText1.text = LoginText;
                    _sliderText2.text = VerifyText;
                    _sliderText3.text = ConfirmText;

                    if (!string.IsNullOrEmpty(_context.MidatorID))
                    {
                        // Prefills the login email from the context and clears the stored ID, so
                        // it is used only once. The change handler is then called directly so the
                        // check mark and login button reflect the prefilled text.
                        _loginEmail.Text = _context.MidatorID;
                        _context.MidatorID = null;
                        OnLoginEmailChanged(_loginEmail);
                    }

                    SetState(VerificationState.LoginEmail);
                }
                else
                {
                    _sliderText1.text = RegisterText;
                    _sliderText2.text = VerifyText;
                    _sliderText3.text = CompleteText;

                    SetState(VerificationState.RegisterIntro);
                }
            }
        }

        /// <summary>
        /// Undoes every subscription made in Awake and drops the injected references. A response
        /// that arrives later then finds these fields null, so it skips the message boxes and
        /// spinner updates that depend on them.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (_backButton != null)
            {
                _backButton.onClick.RemoveListener(OnBackButtonPressed);
            }

            if (_xButton != null)
            {
                _xButton.onClick.RemoveListener(OnXButtonPressed);
            }

            if (_infoToggle != null)
            {
                _infoToggle.onValueChanged.RemoveListener(OnInfoToggled);
            }

            if (_loginButton != null)
            {
                _loginButton.onClick.RemoveListener(OnLoginPressed);
            }

            if (_verifyCancelButton != null)
            {
                _verifyCancelButton.onClick.RemoveListener(OnVerifyCancelPressed);
            }

            if (_verifySubmitButton != null)
            {
                _verifySubmitButton.onClick.RemoveListener(OnVerifySubmitPressed);
            }

            if (_loginConfirmOkButton != null)
            {
                _loginConfirmOkButton.onClick.RemoveListener(OnLoginConfirmed);
            }

            if (_registerCompleteOkButton != null)
            {
                _registerCompleteOkButton.onClick.RemoveListener(OnRegisterCompleted);
            }

            if (_registerIntroButton != null)
            {
                _registerIntroButton.onClick.RemoveListener(OnRegisterIntroPressed);
            }

            if (_registerEmailButton != null)
            {
                _registerEmailButton.onClick.RemoveListener(OnRegisterEmailPressed);
            }

            if (_registerEmail != null)
            {
                _registerEmail.EntrySelected -= OnRegisterEmailEntrySelected;
                _registerEmail.EntryDeselected -= OnRegisterEmailEntryDeselected;
                _registerEmail.EntryChanged -= OnRegisterEmailChanged;
            }

            if (_registerEmailConfirm != null)
            {
                _registerEmailConfirm.EntrySelected -= OnRegisterEmailEntrySelected;
                _registerEmailConfirm.EntryDeselected -= OnRegisterEmailEntryDeselected;
                _registerEmailConfirm.EntryChanged -= OnRegisterEmailChanged;
            }

            if (_loginEmail != null)
            {
                _loginEmail.EntrySelected -= OnLoginEmailEntrySelected;
                _loginEmail.EntryDeselected -= OnLoginEmailEntryDeselected;
                _loginEmail.EntryChanged -= OnLoginEmailChanged;
            }

            if (_verifyCode != null)
            {
                _verifyCode.Selected -= VerifySelected;
                _verifyCode.Deselected -= VerifyDeselected;
                _verifyCode.Changed -= VerifyChanged;
            }

            _context = null;
            _accountService = null;
            _messageBox = null;
            _applicationReloadSignal = null;
            _spinner = null;
        }

        /// <summary>
        /// The top of the stack is the current state, so going back pops it and then pops the
        /// previous state, which SetState pushes again. For example, [LoginEmail, Verify] becomes
        /// [LoginEmail] with LoginEmail re-entered. With fewer than two entries there is nothing to
        /// return to, so the upsell menu opens instead.
        /// </summary>
        private void GoBack()
        {
            if (_stateStack.Count < 2)
            {
                this.Open<DORLANIXUpsell>();
            }
            else
            {
                _stateStack.Pop();
                VerificationState state = _stateStack.Pop();
                SetState(state);
            }
        }

        /// <summary>
        /// Applies a state to the view and records it. It shows or hides the back button, sets the
        /// slider progress, pushes the state onto the stack and fires the animator trigger named
        /// after the state.
        /// </summary>
        private void SetState(VerificationState state)
        {
            if (_backButton != null)
            {
                _backButton.gameObject.SetActive(state != VerificationState.Verify &&
                                                 state != VerificationState.LoginConfirm &&
                                                 state != VerificationState.RegisterComplete);
            }

            float sliderValue;

            switch (state)
            {
                case VerificationState.RegisterIntro:
                case VerificationState.RegisterEmail:
                case VerificationState.LoginEmail:
                    sliderValue = 0f;
                    break;
                case VerificationState.Verify:
                    sliderValue = 0.5f;
                    break;
                case VerificationState.LoginConfirm:
                case VerificationState.RegisterComplete:
                    sliderValue = 1f;
                    break;
                default:
                    // Any other value falls back to the first slider position. It is still pushed
                    // onto the stack and passed to the animator.
                    LogError($"Unsupported VerificationState: {state}");
                    sliderValue = 0;
                    break;
            }

            if (_slider != null)
            {
                _slider.value = sliderValue;
            }

            _stateStack.Push(state);

            if (_animator != null)
            {
                _animator.SetTrigger(state.ToString());
            }
        }

        /// <summary>
        /// Does nothing if the target or the injected spinner is missing, for example after
        /// Dispose.
        /// </summary>
        private void ToggleSpinner(SpinnerTarget target, bool enabled)
        {
            if (target != null && _spinner != null)
            {
                _spinner.SetIsSpinning(enabled, target, true);
            }
        }

        /// <summary>
        /// Raises the ShowInput animator flag while any email or code entry has focus, and lowers
        /// it when focus leaves.
        /// </summary>
        private void SetKeyboardLayout(bool enabled)
        {
            if (_animator == null)
            {
                return;
            }

            _animator.SetBool(ShowInputParam, enabled);
        }

        /// <summary>
        /// The base close runs first and the reload is fired afterwards. The reload targets the
        /// boot scene only when a verification has set the restart flag.
        /// </summary>
        protected override void Close()
        {
            base.Close();

            if (_needsRestart)
            {
                _applicationReloadSignal?.Fire(SceneLocation.Boot);
            }
        }

        private void OnBackButtonPressed()
        {
            GoBack();
        }

        private void OnXButtonPressed()
        {
            Close();
        }

        private void OnRegisterIntroPressed()
        {
            SetState(VerificationState.RegisterEmail);
        }

        private void OnRegisterEmailEntrySelected(EmailEntry entry)
        {
            SetKeyboardLayout(true);
        }

        private void OnRegisterEmailEntryDeselected(EmailEntry entry)
        {
            SetKeyboardLayout(false);
        }

        private void OnRegisterEmailChanged(EmailEntry entry)
        {
            if (_registerEmail == null || _registerEmailConfirm == null || _registerEmailButton == null)
            {
                return;
            }

            _registerEmail.IsChecked = EmailRegex.IsMatch(_registerEmail.Text);
            _registerEmailConfirm.IsChecked =
                EmailRegex.IsMatch(_registerEmailConfirm.Text) &&
                _registerEmail.Text == _registerEmailConfirm.Text;
            _registerEmailButton.interactable = _registerEmailConfirm.IsChecked;
        }

        private void OnRegisterEmailPressed()
        {
            if (_registerEmail == null || _registerEmailConfirm == null || _registerNewsletterToggle == null)
            {
                return;
            }

            // Repeats the check from the change handler, so a stale button state cannot send a
            // mismatched or malformed address.
            bool isValid =
                EmailRegex.IsMatch(_registerEmailConfirm.Text) &&
                _registerEmail.Text == _registerEmailConfirm.Text;
            _registerEmailConfirm.IsChecked = isValid;

            if (isValid)
            {
                // Stores the address before the request so OnRegistered and the later Verify call
                // use the same value even if the field is edited meanwhile.
                _providedEmail = _registerEmail.Text;
                ToggleSpinner(_registerSpinner, true);
                _accountService?.Register(_providedEmail, _registerNewsletterToggle.isOn, OnRegistered);
            }
            else
            {
                LogError("The user was able to submit registration with an invalid email");
            }
        }

        /// <summary>
        /// Callback for the registration request. The spinner stops first in every case. A success
        /// where no existing user was found moves to Verify. A found user or a failed request shows
        /// an error dialog and leaves the state unchanged, so the user can edit the address and
        /// retry.
        /// </summary>
        private void OnRegistered(AccountRegisterResponse response)
        {
            ToggleSpinner(_registerSpinner, false);

            if (response.Success)
            {
                if (!response.Data.UserFound)
                {
                    string verificationMessage =
                        $"A verification code has been sent to your email at\n<{TextColor}>{_providedEmail}</color>\n" +
                        "Please enter the verification code below.";

                    if (_verifyDescriptionText != null)
                    {
                        _verifyDescriptionText.text = verificationMessage;
                    }

                    SetState(VerificationState.Verify);
                }
                else if (_messageBox != null)
                {
                    _messageBox.Show(
                        title: "Error",
                        message: "This email is already associated with a different midator ID, please try logging in.",
                        type: MessageBoxType.Confirm,
                        confirmText: "CONFIRM",
                        cancelText: "CANCEL",
                        confirmCallback: null,
                        cancelCallback: null);
                }
            }
            else if (_messageBox != null)
            {
                _messageBox.Show(
                    title: "Error",
                    message: "Registration failed, please try again.",
                    type: MessageBoxType.Confirm,
                    confirmText: "CONFIRM",
                    cancelText: "CANCEL",
                    confirmCallback: null,
                    cancelCallback: null);
            }
        }

        private void OnLoginEmailEntrySelected(EmailEntry entry)
        {
            SetKeyboardLayout(true);
        }

        private void OnLoginEmailEntryDeselected(EmailEntry entry)
        {
            SetKeyboardLayout(false);
        }

        /// <summary>
        /// Enables the login button only while the login email matches the pattern.
        /// </summary>
        private void OnLoginEmailChanged(EmailEntry entry)
        {
            if (_loginEmail == null || _loginButton == null)
            {
                return;
            }

            _loginEmail.IsChecked = EmailRegex.IsMatch(_loginEmail.Text);
            _loginButton.interactable = _loginEmail.IsChecked;
        }

        private void OnInfoToggled(bool value)
        {
            if (_infoPanel == null)
            {
                return;
            }

            _infoPanel.SetActive(value);
        }

        /// <summary>
        /// Re-checks the address and stores it for the verification step, then sends the login
        /// request with OnLoggedIn as its callback.
        /// </summary>
        private void OnLoginPressed()
        {
            if (_loginEmail == null)
            {
                return;
            }

            bool isValid = EmailRegex.IsMatch(_loginEmail.Text);

            if (isValid)
            {
                _providedEmail = _loginEmail.Text;
                ToggleSpinner(_loginSpinner, true);
                _accountService?.LogIn(_providedEmail, OnLoggedIn);
            }
            else
            {
                LogError("The user was able to submit login with an invalid email");
            }
        }

        /// <summary>
        /// Callback for the login request, with the user check reversed from OnRegistered. Here a
        /// found user moves to Verify. A missing user offers to register, and confirming pushes
        /// RegisterEmail on top of LoginEmail, so back returns to the login email step.
        /// </summary>
        private void OnLoggedIn(AccountLoginResponse response)
        {
            ToggleSpinner(_loginSpinner, false);

            if (response.Success)
            {
                if (response.Data.UserFound)
                {
                    string verificationMessage =
                        $"A verification code has been sent to your email at\n<{TextColor}>{_providedEmail}</color>\n" +
                        "Please enter the verification code below.";

                    if (_verifyDescriptionText != null)
                    {
                        _verifyDescriptionText.text = verificationMessage;
                    }

                    SetState(VerificationState.Verify);
                }
                else if (_messageBox != null)
                {
                    _messageBox.Show(
                        title: "Register Email",
                        message: "This email could not be found, would you like to register a new account?",
                        type: MessageBoxType.ConfirmCancelX,
                        confirmText: "REGISTER NOW",
                        cancelText: "CANCEL",
                        confirmCallback: () =>
                        {
                            SetState(VerificationState.RegisterEmail);
                        },
                        cancelCallback: null);
                }
            }
            else if (_messageBox != null)
            {
                _messageBox.Show(
                    title: "Error",
                    message: "Login failed, please try again.",
                    type: MessageBoxType.Confirm,
                    confirmText: "CONFIRM",
                    cancelText: "CANCEL",
                    confirmCallback: null,
                    cancelCallback: null);
            }
        }

        private void VerifySelected()
        {
            SetKeyboardLayout(true);
        }

        private void VerifyDeselected()
        {
            SetKeyboardLayout(false);
        }

        private void VerifyChanged()
        {
            if (_verifyCode == null || _verifySubmitButton == null)
            {
                return;
            }

            // For example, with a length of 6, a five-character entry keeps submit disabled and
            // the sixth character enables it.
            _verifySubmitButton.interactable = _verifyCode.Text.Length == VerifyCodeLength;
        }

        /// <summary>
        /// Sends the stored address, the entered code and the remember-me choice to the account
        /// service. OnVerified handles the result.
        /// </summary>
        private void OnVerifySubmitPressed()
        {
            if (_verifyCode == null || _rememberMeToggle == null)
            {
                return;
            }

            var code = _verifyCode.Text;
            bool isValid = code.Length == VerifyCodeLength;

            if (isValid)
            {
                ToggleSpinner(_verifySpinner, true);
                _accountService?.Verify(_providedEmail, code, _rememberMeToggle.isOn, OnVerified);
            }
            else
            {
                LogError("The user was able to press submit with an invalid code");
            }
        }

        /// <summary>
        /// Callback for the verification request. Checks run in a fixed order: invalid code,
        /// expired code, missing ID or token, and only then success. A success advances only when
        /// the context is present. A login success always sets the restart flag. A registration
        /// success sets it only if the context asks for it, and that request is cleared so it
        /// applies once.
        /// </summary>
        private void OnVerified(AccountVerifyResponse response)
        {
            ToggleSpinner(_verifySpinner, false);

            if (response.Success)
            {
                if (response.Data.CodeInvalid)
                {
                    _messageBox?.Show(
                        title: "Incorrect Code",
                        message: "Please use the most recent code sent to your email.",
                        type: MessageBoxType.Confirm,
                        confirmText: "CONFIRM",
                        cancelText: "CANCEL",
                        confirmCallback: null,
                        cancelCallback: null);
                }
                else if (response.Data.CodeExpired)
                {
                    _messageBox?.Show(
                        title: "Incorrect Code",
                        message: "Please use the most recent code sent to your email.",
                        type: MessageBoxType.Confirm,
                        confirmText: "CONFIRM",
                        cancelText: "CANCEL",
                        confirmCallback: null,
                        cancelCallback: null);
                }
                else if (string.IsNullOrEmpty(response.Data.MidatorID) ||
                         string.IsNullOrEmpty(response.Data.MidatorToken))
                {
                    LogError("Verification succeeded but there is a null midator id or token: " + response);
                    _messageBox?.Show(
                        title: "Error",
                        message: "Verification failed, please try again.",
                        type: MessageBoxType.Confirm,
                        confirmText: "CONFIRM",
                        cancelText: "CANCEL",
                        confirmCallback: null,
                        cancelCallback: null);
                }
                else if (_context != null)
                {
                    if (_context.LogIn)
                    {
                        // Login confirmation leads to a reload on close, so the rest of the
                        // application starts again with the new login.
                        _needsRestart = true;
                        SetState(VerificationState.LoginConfirm);
                    }
                    else if (_context.ForceRestartWhenRegistered)
                    {
                        _context.ForceRestartWhenRegistered = false;
                        _needsRestart = true;
                        SetState(VerificationState.RegisterComplete);
                    }
                    else
                    {
                        SetState(VerificationState.RegisterComplete);
                    }
                }
            }
            else
            {
                _messageBox.Show(
                    title: "Error",
                    message: "Verification failed, please try again.",
                    type: MessageBoxType.Confirm,
                    confirmText: "CONFIRM",
                    cancelText: "CANCEL",
                    confirmCallback: null,
                    cancelCallback: null);
            }
        }

        /// <summary>
        /// Cancelling verification goes back through the stack, since the back button is hidden in
        /// this state. For example, [RegisterIntro, RegisterEmail, Verify] returns to
        /// RegisterEmail.
        /// </summary>
        private void OnVerifyCancelPressed()
        {
            GoBack();
        }

        /// <summary>
        /// Both final confirmations close the dialog. Close then fires the reload if verification
        /// set the restart flag.
        /// </summary>
        private void OnRegisterCompleted()
        {
            Close();
        }

        private void OnLoginConfirmed()
        {
            Close();
        }
    }
}
