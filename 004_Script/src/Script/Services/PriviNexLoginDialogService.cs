/*
 * Drives the login dialog for the PriviNex account. ShowLogin creates one dialog and subscribes to
 * its events. A submit checks the server status, then calls the login service, and the result
 * either marks the dialog successful or maps the error code to a message dialog. The open dialog,
 * the pending callbacks, the success flag and the auto-close flag are shared state that lives from
 * ShowLogin until the dialog's Closed event resets it. DoLoggedInAction skips the dialog entirely
 * when a user is already logged in.
 */
using System;
using Cysharp.Threading.Tasks;
using Script.PriviNex.Analytics;
using Script.UI_Script.Toolkit.Views;
using Studio.NorveVik;
using Studio.NorveVik.Models.Account;
using UnityEngine;

namespace Script.Services
{
    public class PriviNexLoginDialogService : IPriviNexLoginDialogService
    {
        /// <summary>
        /// Static message presets shown through the okay-dialog factory, one for each login failure
        /// that closes the login dialog instead of showing an inline error.
        /// </summary>
        public static readonly IOkayDialog.InitializationData MaintenanceMessageData =
            new IOkayDialog.InitializationData()
            {
                Title = "Maintenance Time",
                Content = "Login to PriviNex is temporary unavailable due to server maintenance. Please try it later."
            };

        public static readonly IOkayDialog.InitializationData BetaErrorMessageData = new IOkayDialog.InitializationData()
        {
            Title = "Error",
            Content = "Your account has not been approved for beta service.\r\n" +
                "If this is a mistake, please contact help@app-support.example",
        };

        public static readonly IOkayDialog.InitializationData TimeoutMessageData = new IOkayDialog.InitializationData()
        {
            Title = "Timeout",
            Content = "Login to PriviNex timed out. This could be an one time issue or a connection issue.\r\n" +
                "Please try again.",
        };

        public static readonly IOkayDialog.InitializationData PasswordResetMessageData = new IOkayDialog.InitializationData()
        {
            Title = "Error",
            Content = "Password reset required. \nPlease proceed with the process on the PriviNex webpage.",
        };

        public static readonly IOkayDialog.InitializationData AccountRecoveryMessageData = new IOkayDialog.InitializationData()
        {
            Title = "Error",
            Content = "Account recovery required. \nPlease proceed with the process on the PriviNex webpage.",
        };

        public static readonly IOkayDialog.InitializationData DeviceBlockedMessageData = new IOkayDialog.InitializationData()
        {
            Title = "Error",
            Content = "Device blocked.",
        };

        private readonly IPriviNexLoginService _loginService;
        private readonly ILoginDialog.Factory _dialogFactory;
        private readonly ISaveLoginInfoService _saveLoginInfoService;
        private readonly IStudioAnalyticsService _analyticsService;
        private readonly IStudioServerStatusAPI _studioServerStatusAPI;
        private readonly IOkayDialog.Factory _okayDialogFactory;
        /// <summary>
        /// Non-null only while a login dialog is open; ShowLogin uses it to avoid creating a second
        /// dialog, and the handlers use it to tell whether a dialog is still tracked.
        /// </summary>
        private ILoginDialog _loginDialogInstance;
        /// <summary>
        /// Multicast delegates: each ShowLogin call made while a dialog is open adds to them, so
        /// every requester is notified by the one dialog, and LoginDialog_Closed clears them.
        /// </summary>
        private Action _loginSuccessCallback;
        private Action _loginCancelCallback;
        /// <summary>
        /// Set by a successful login and read on close to decide whether the success callbacks run.
        /// </summary>
        private bool _didSucceed = false;
        private bool _autoClose;
        private const string k_PasswordResetURL = "https://www.parts-market.example/v3/user/forgot_password.page";
        private const string k_AccountRecoveryURL = "https://www.parts-market.example/v3/user/account_recovery.page";

        public PriviNexLoginDialogService(
            IPriviNexLoginService loginService,
            ILoginDialog.Factory dialogFactory,
            ISaveLoginInfoService saveLoginInfoService, 
            IStudioAnalyticsService analyticsService,
            IStudioServerStatusAPI studioServerStatusAPI,
            IOkayDialog.Factory okayDialogFactory)
        {
            _loginService = loginService;
            _dialogFactory = dialogFactory;
            _saveLoginInfoService = saveLoginInfoService;
            _analyticsService = analyticsService;
            _studioServerStatusAPI = studioServerStatusAPI;
            _okayDialogFactory = okayDialogFactory;
        }
        
        public void ShowLogin(Action loginSuccessCallback = null, Action loginCancelCallback = null, bool autoClose = false)
        {
            // Callbacks are combined before the open-dialog check so that a second caller is still
            // notified; combining with null leaves the delegate unchanged.
            _loginSuccessCallback += loginSuccessCallback;
            _loginCancelCallback += loginCancelCallback;

            if (_loginDialogInstance != null)
            {
                return;
            }

            // Only the first call's autoClose counts for a given dialog, because later calls
            // return above.
            _autoClose = autoClose;
            
            // Pre-populate the login fields from any saved login info.
            ILoginDialog.LoginInfo initialLoginInfo = default;
            if (_saveLoginInfoService.GetSavedLoginInfo(out string username, out string password))
            {
                initialLoginInfo.Username = username;
                initialLoginInfo.Password = password;
                // Credentials are saved only after a successful login with StayLoggedIn set, so
                // finding them means the box starts ticked.
                initialLoginInfo.StayLoggedIn = true;
            }

            _loginDialogInstance = _dialogFactory.Create(initialLoginInfo);
            _loginDialogInstance.Submitted += LoginDialog_Submitted;
            _loginDialogInstance.Cancelled += LoginDialog_Cancelled;
            _loginDialogInstance.Closed += LoginDialog_Closed;
        }
        
        /// <summary>
        /// Runs loggedInAction at once when a user is logged in. Otherwise it becomes the success
        /// callback of an auto-closing dialog, so it runs after a successful login closes that
        /// dialog.
        /// </summary>
        public void DoLoggedInAction(Action loggedInAction = null, Action loginCancelCallback = null)
        {
            if (_loginService.IsLoggedIn)
            {
                loggedInAction?.Invoke();
            }
            else
            {
                ShowLogin(loggedInAction, loginCancelCallback, autoClose: true);
            }
        }

        /// <summary>
        /// Ignores a Closed event when no dialog is tracked. Success callbacks run while the old
        /// instance is still stored, so a ShowLogin call made from inside one only adds callbacks
        /// that the following lines then clear.
        /// </summary>
        private void LoginDialog_Closed()
        {
            if (_loginDialogInstance == null)
            {
                return;
            }
            
            if (_didSucceed)
            {
                _loginSuccessCallback?.Invoke();
            }

            // Clean up the dialog.
            _loginDialogInstance = null;
            _loginCancelCallback = null;
            _loginSuccessCallback = null;
            _didSucceed = false;
            _autoClose = false;
        }

        /// <summary>
        /// Only notifies; closing the dialog and clearing the callbacks is left to the Closed
        /// event.
        /// </summary>
        private void LoginDialog_Cancelled()
        {
            _loginCancelCallback?.Invoke();
        }

        private void LoginDialog_Submitted(ILoginDialog.LoginInfo loginInfo)
        {
            // Puts the dialog in its in-progress state before the fire-and-forget login, which
            // later sets Success or Error, or closes the dialog.
            _loginDialogInstance.State = ILoginDialog.StateType.InProgress;
            LoginAsync(loginInfo.Username, loginInfo.Password, loginInfo.StayLoggedIn).Forget();
        }

        private async Cysharp.Threading.Tasks.UniTask LoginAsync(string username, string password, bool remember)
        {
            // When the server reports offline, the attempt ends before any credentials are sent,
            // with the same maintenance message as the MaintenanceMode return code.
            if (!await _studioServerStatusAPI.CheckOnlineStatusAsync())
            {
                _okayDialogFactory.Create(MaintenanceMessageData);
                _loginDialogInstance?.Close();
                return;
            }
            
            var response = await _loginService.LoginAsync(username, password);
            // A null response, which the login service returns for an empty username or while
            // another login is running, fails this test and reaches HandleLoginError, where it
            // falls into the default case.
            if (response?.ReturnCode == 0)
            {
                if (remember) 
                {
                    _saveLoginInfoService.SaveLoginInfo(username, password);
                }

                _analyticsService.ReportLogIn(true);
                _loginDialogInstance.State = ILoginDialog.StateType.Success;
                _didSucceed = true;
                // Without auto-close the dialog stays open in its Success state, and the success
                // callbacks wait until the user closes it.
                if (_autoClose)
                {
                    _loginDialogInstance.Close();
                }
            }
            else
            {
                HandleLoginError(response);
            }
        }

        private void HandleLoginError(Studio.NorveVik.Models.Account.LoginResponse response)
        {
            // Each recognised code shows a message and closes the login dialog, which triggers the
            // cleanup in LoginDialog_Closed. Unknown codes and a null response keep the dialog
            // open in its Error state so the user can retry.
            switch (response?.ReturnCodeInType)
            {
                case AccountResponse.ReturnCodeType.MaintenanceMode:
                    _okayDialogFactory.Create(MaintenanceMessageData);
                    _loginDialogInstance?.Close();
                    break;
                case AccountResponse.ReturnCodeType.TimeoutError:
                    _okayDialogFactory.Create(TimeoutMessageData);
                    _loginDialogInstance?.Close();
                    break;
                case AccountResponse.ReturnCodeType.PasswordResetRequired:
                    // The web page is opened only when the message dialog's Submitted event
                    // reports true.
                    _okayDialogFactory.Create(PasswordResetMessageData).Submitted += value =>
                    {
                        if (value)
                        {
                            Application.OpenURL(k_PasswordResetURL);
                        }
                    };
                    _loginDialogInstance?.Close();
                    break;
                case AccountResponse.ReturnCodeType.AccountRecoveryRequired:
                    _okayDialogFactory.Create(AccountRecoveryMessageData).Submitted += value =>
                    {
                        if (value)
                        {
                            Application.OpenURL(k_AccountRecoveryURL);
                        }
                    };
                    _loginDialogInstance?.Close();
                    break;
                case AccountResponse.ReturnCodeType.BetaError:
                    _okayDialogFactory.Create(BetaErrorMessageData);
                    _loginDialogInstance?.Close();
                    break;
                case AccountResponse.ReturnCodeType.DeviceBlocked:
                    _okayDialogFactory.Create(DeviceBlockedMessageData);
                    _loginDialogInstance?.Close();
                    break;
                default:
                    if (_loginDialogInstance != null)
                    {
                        _loginDialogInstance.State = ILoginDialog.StateType.Error;
                    }
                    break;
            }
        }
    }
}
