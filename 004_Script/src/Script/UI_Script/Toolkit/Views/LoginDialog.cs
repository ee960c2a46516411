/*
 * Drives a sign-in popup that reports the user's choice through the Cancelled and Submitted events
 * and does not sign in itself. It finds its fields and buttons by element name, fills them from
 * the LoginInfo it was given, and copies every edit back into that stored LoginInfo, so a view
 * reload rebuilds the controls from the latest typed values. Assigning State moves the dialog
 * between Default, Error, InProgress and Success. That swaps a style class on the root, refocuses
 * the matching control and rechecks whether the sign-in button may be pressed. Keyboard handlers
 * link the forgot-password button and the inherited close button so focus can move between them in
 * both directions.
 */
using System;
using Cysharp.Threading.Tasks;
using Script.UI_Script.Toolkit.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views
{
    public class LoginDialog : PopupView, ILoginDialog
    {
        /// <summary>
        /// Names looked up with Q in SetupUI. Each must match an element in the loaded layout,
        /// because a name Q does not find leaves the property null and later calls on it fail.
        /// </summary>
        private const string k_UsernameFieldName = "UsernameInput";
        private const string k_PasswordFieldName = "PasswordInput";
        private const string k_StayLoggedInToggleName = "StaySignedInToggle";
        private const string k_LoginButtonName = "SignInButton";
        private const string k_CreateAccountButtonName = "CreateAccountButton";
        private const string k_ForgotPasswordButtonName = "ForgotPasswordButton";
        private const string k_DoneButtonName = "DoneButton";
        
        /// <summary>
        /// Root style classes chosen by ClassNameForState; the Default state maps to no class.
        /// </summary>
        public const string ErrorStyleClass = "login-dialog--error";
        public const string ProgressStyleClass = "login-dialog--progress";
        public const string SuccessStyleClass = "login-dialog--success";

        private const string k_CreateNewAccountURL = "https://www.marketplace.example/v3/register/main.page";
        private const string k_PasswordResetURL = "https://www.marketplace.example/v3/user/forgot_password.page";
        
        /// <summary>
        /// Holds the values last shown or typed. The change callbacks write into it, and
        /// SetupInitialState reads it back after a reload.
        /// </summary>
        private ILoginDialog.LoginInfo _loginInfo;
        /// <summary>
        /// Starts at the enum's zero value. The setter returns early when given the current value,
        /// so that assignment swaps no class and moves no focus.
        /// </summary>
        private ILoginDialog.StateType _stateType;

        public ILoginDialog.StateType State
        {
            get
            {
                return _stateType;
            }
            set
            {
                if (value == _stateType) return;
                
                // The old state's class is removed before the field changes, because both of these
                // lines look the class up from _stateType.
                VisualElement.SetContainsClass(ClassNameForState(_stateType), false);
                _stateType = value;
                VisualElement.SetContainsClass(ClassNameForState(_stateType), true);
                
                // Refocus for the new state; for example, moving to Error puts the cursor in the
                // password field. Then recheck the sign-in button, which is disabled while
                // InProgress.
                FocusInitialElement();
                UpdateLoginButtonEnabled();
            }
        }

        public TextField UsernameField { get; private set; }
        public TextField PasswordField { get; private set; }
        public Toggle StayLoggedInToggle { get; private set; }
        public Button LoginButton { get; private set; }
        public Button CreateAccountButton { get; private set; }
        public Button ForgotPasswordButton { get; private set; }
        public Button DoneButton { get; private set; }

        public event System.Action Cancelled;
        public event System.Action<ILoginDialog.LoginInfo> Submitted;
        
        /// <summary>
        /// SetupUI runs after _loginInfo is stored because SetupInitialState reads it. The key
        /// handler is registered in the trickle-down phase, so the root sees Shift+Tab before the
        /// focused child handles it.
        /// </summary>
        public LoginDialog(IViewRoot document, IShadowRoot shadowRoot, ILoginDialog.LoginInfo loginInfo) : base(document, shadowRoot)
        {
            _loginInfo = loginInfo;
            SetupUI();

            VisualElement.RegisterCallback<KeyDownEvent>(HandleVisualElementKeyDown, TrickleDown.TrickleDown);
        }

        /// <summary>
        /// The base first re-resolves TitleLabel and CloseButton, then this re-resolves the
        /// dialog's own elements and callbacks in the reloaded tree.
        /// </summary>
        protected override void HandleViewReloaded()
        {
            base.HandleViewReloaded();
            SetupUI();
        }

        /// <summary>
        /// Elements must be resolved before callbacks are attached and values are set. Focus comes
        /// last because it depends on the current State.
        /// </summary>
        private void SetupUI()
        {
            UsernameField = VisualElement.Q<TextField>(k_UsernameFieldName);
            PasswordField = VisualElement.Q<TextField>(k_PasswordFieldName);
            StayLoggedInToggle = VisualElement.Q<Toggle>(k_StayLoggedInToggleName);
            LoginButton = VisualElement.Q<Button>(k_LoginButtonName);
            CreateAccountButton = VisualElement.Q<Button>(k_CreateAccountButtonName);
            ForgotPasswordButton = VisualElement.Q<Button>(k_ForgotPasswordButtonName);
            DoneButton = VisualElement.Q<Button>(k_DoneButtonName);
                
            SetupCallbacks();
            SetupInitialState(_loginInfo);

            FocusInitialElement();
        }

        /// <summary>
        /// InProgress has no case, so focus stays where it was while a sign-in is pending.
        /// </summary>
        private void FocusInitialElement()
        {
            switch (State)
            {
                case ILoginDialog.StateType.Default:
                    UsernameField.Focus();
                    break;
                case ILoginDialog.StateType.Error:
                    PasswordField.Focus();
                    break;
                case ILoginDialog.StateType.Success:
                    DoneButton.Focus();
                    break;
            }
        }

        /// <summary>
        /// A navigation submit on the password field signs in the same way as the button, and the
        /// Done button goes through the same close path as the close button.
        /// </summary>
        private void SetupCallbacks()
        {
            UsernameField.RegisterCallback<ChangeEvent<string>>(OnChangeUsername);
            PasswordField.RegisterCallback<ChangeEvent<string>>(OnChangePassword);
            StayLoggedInToggle.RegisterCallback<ChangeEvent<bool>>(OnChangeStayLoggedIn);
            PasswordField.RegisterCallback<NavigationSubmitEvent>(OnSubmitPassword);
            
            LoginButton.clicked += OnClickLogin;
            CreateAccountButton.clicked += OnClickCreateAccount;
            ForgotPasswordButton.clicked += OnClickForgotPassword;
            DoneButton.clicked += OnClickClose;

            // This button overrides navigation moves, and it gets the link cursor state from
            // MouseCursorManager while hovered.
            ForgotPasswordButton.RegisterCallback<NavigationMoveEvent>(HandleForgotPasswordButtonNavigationMove);
            ForgotPasswordButton.AddManipulator(new CursorManipulator(MouseCursorManager.MouseState.Link, false));
        }

        /// <summary>
        /// Shift+Tab while the close button has focus sends focus to the forgot-password button.
        /// The Focus call is scheduled, so it takes effect after the current key event has been
        /// processed.
        /// </summary>
        private void HandleVisualElementKeyDown(KeyDownEvent evt)
        {
            if (VisualElement.focusController.focusedElement == CloseButton
                && evt.keyCode == KeyCode.Tab && evt.modifiers == EventModifiers.Shift)
            {
                VisualElement.schedule.Execute(() => ForgotPasswordButton.Focus());
            }
        }

        /// <summary>
        /// Down or Next goes to the close button, and Up or Previous goes to the create-account
        /// button. PreventDefault runs for every direction, so Left and Right move focus nowhere
        /// from here.
        /// </summary>
        private void HandleForgotPasswordButtonNavigationMove(NavigationMoveEvent evt)
        {
            switch (evt.direction)
            {
                case NavigationMoveEvent.Direction.Down:
                case NavigationMoveEvent.Direction.Next:
                    CloseButton.Focus();
                    break;
                case NavigationMoveEvent.Direction.Up:
                case NavigationMoveEvent.Direction.Previous:
                    CreateAccountButton.Focus();
                    break;
            }
            
            evt.PreventDefault();
        }

        /// <summary>
        /// A null username or password is shown as an empty string. Only the error class is removed
        /// here; any other state class set by State stays.
        /// </summary>
        private void SetupInitialState(ILoginDialog.LoginInfo loginInfo)
        {
            StayLoggedInToggle.value = loginInfo.StayLoggedIn;
            UsernameField.value = loginInfo.Username ?? string.Empty;
            PasswordField.value = loginInfo.Password ?? string.Empty;
            
            VisualElement.RemoveFromClassList(ErrorStyleClass);
            
            UpdateLoginButtonEnabled();
        }

        /// <summary>
        /// Enabled only with a non-empty username, a non-empty password and a state other than
        /// InProgress. For example, username "a" with an empty password leaves the button disabled.
        /// </summary>
        private void UpdateLoginButtonEnabled()
        {
            LoginButton.SetEnabled(!string.IsNullOrEmpty(UsernameField.value)
                                   && !string.IsNullOrEmpty(PasswordField.value)
                                   && _stateType != ILoginDialog.StateType.InProgress);
        }

        /// <summary>
        /// Keeps _loginInfo in step with the field so a reload restores the typed text.
        /// </summary>
        private void OnChangeUsername(ChangeEvent<string> evt)
        {
            _loginInfo.Username = evt.newValue;
            
            UpdateLoginButtonEnabled();
        }
        
        private void OnChangePassword(ChangeEvent<string> evt)
        {
            _loginInfo.Password = evt.newValue;
            
            UpdateLoginButtonEnabled();
        }

        private void OnChangeStayLoggedIn(ChangeEvent<bool> evt)
        {
            _loginInfo.StayLoggedIn = evt.newValue;
        }

        /// <summary>
        /// Opens the fixed account-creation address through Application.OpenURL.
        /// </summary>
        private void OnClickCreateAccount()
        {
            Application.OpenURL(k_CreateNewAccountURL);
        }

        private void OnClickForgotPassword()
        {
            Application.OpenURL(k_PasswordResetURL);
        }

        private void OnClickLogin()
        {
            Login();
        }

        private void OnSubmitPassword(NavigationSubmitEvent evt)
        {
            Login();
        }

        /// <summary>
        /// Ignored while InProgress. Any state except Success raises Cancelled first, so closing
        /// after a successful sign-in closes without a cancel.
        /// </summary>
        protected override void OnClickClose()
        {
            if (State == ILoginDialog.StateType.InProgress) return;
            
            if (State != ILoginDialog.StateType.Success)
            {
                Cancelled?.Invoke();
            }
            
            base.OnClickClose();
        }

        /// <summary>
        /// Back navigation follows the same rules as the close button.
        /// </summary>
        public override void HandleBackNavigation()
        {
            OnClickClose();
        }

        /// <summary>
        /// Builds a new LoginInfo from the current control values instead of sending _loginInfo.
        /// State is not changed here; it changes only when something assigns State.
        /// </summary>
        private void Login()
        {
            Submitted?.Invoke(new ILoginDialog.LoginInfo
            {
                Username = UsernameField.value,
                Password = PasswordField.value,
                StayLoggedIn = StayLoggedInToggle.value
            });
        }

        /// <summary>
        /// Default maps to null (no class), and an undefined enum value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private string ClassNameForState(ILoginDialog.StateType state)
        {
            return state switch
            {
                ILoginDialog.StateType.Default => null,
                ILoginDialog.StateType.Error => ErrorStyleClass,
                ILoginDialog.StateType.InProgress => ProgressStyleClass,
                ILoginDialog.StateType.Success => SuccessStyleClass,
                _ => throw new ArgumentOutOfRangeException(nameof(state), state, null)
            };
        }
    }
}
