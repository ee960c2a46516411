/*
 * Keeps the PriviNex login session. LoginAsync calls the account API. Logout clears the user and
 * fetches a fresh session ID from the gallery API. Both fire a LoginStateChangedSignal carrying
 * the current user. The logged-in state is read from the shared session settings, and a flag
 * guarded by a lock stops logins from overlapping. Once Initialize subscribes to session ID
 * changes, a change made while logged in logs out and logs back in with the saved credentials.
 */
using System;
using Cysharp.Threading.Tasks;
using Script.StudioZenject.Signals;
using Studio.NorveVik;
using Studio.NorveVik.Models.Account;
using Studio.NorveVik.Settings;
using UnityEngine;
using Zenject;

namespace Script.Services
{
    public class PriviNexLoginService : IPriviNexLoginService, IInitializable, IDisposable
    {
        /// <summary>
        /// Set by the constructor and cleared by Dispose, so it refers to the most recently
        /// constructed instance.
        /// </summary>
        public static PriviNexLoginService Instance { get; private set; }

        private readonly AccountAPI _accountAPI;
        private readonly GalleryAPI _galleryAPI;
        private readonly ISessionSettings _sessionSettings;
        private readonly ISaveLoginInfoService _saveLoginInfoService;
        private readonly SignalBus _signalBus;
        private readonly object _loginMutex = new object();
        private bool _isLoggingIn;

        public UserAccount LoggedInUser => _sessionSettings.LoggedInUser;
        public bool IsLoggedIn { get { return LoggedInUser != null; } }

        public PriviNexLoginService(
            AccountAPI accountAPI,
            GalleryAPI galleryAPI,
            ISessionSettings sessionSettings,
            ISaveLoginInfoService saveLoginInfoService,
            SignalBus signalBus)
        {
            _accountAPI = accountAPI;
            _galleryAPI = galleryAPI;
            _sessionSettings = sessionSettings;
            _saveLoginInfoService = saveLoginInfoService;
            _signalBus = signalBus;
            Instance = this;
        }

        public async UniTask<LoginResponse> LoginAsync(string username, string password, string machineID = null)
        {
            // Only the check-and-set of the flag is locked; a call made while another login is
            // running returns null instead of waiting.
            lock (_loginMutex)
            {
                if (_isLoggingIn)
                {
                    return null;
                }
                _isLoggingIn = true;
            }

            try
            {
                machineID ??= SystemInfo.deviceUniqueIdentifier;

                if (string.IsNullOrEmpty(username))
                {
                    // An empty username returns null without calling the API; the finally block
                    // still clears the flag.
                    return null;
                }

                var response = await _accountAPI.LoginAsync(username, password, machineID);
                // The signal fires for each API response, failed ones included, carrying whatever
                // user the session settings now hold.
                NotifyLoginStateChanged();
                return response;
            }
            finally
            {
                _isLoggingIn = false;
            }
        }

        public async UniTask Logout()
        {
            await Logout(forget: true);
        }

        private void OnSessionIdChanged()
        {
            if (IsLoggedIn && !_isLoggingIn)
            {
                LogoutThenLogin().Forget();
            }
        }

        private async UniTask LogoutThenLogin()
        {
            await Logout(forget: false);

            if (_saveLoginInfoService.GetSavedLoginInfo(out string username, out string password))
            {
                await LoginAsync(username, password);
            }
        }

        private async UniTask Logout(bool forget)
        {
            if (!IsLoggedIn || _isLoggingIn)
            {
                return;
            }

            if (forget)
            {
                _saveLoginInfoService.ForgetLoginInfo();
            }

            // The user is cleared before the session ID changes, so if that change raises
            // SessionIdChanged, OnSessionIdChanged sees IsLoggedIn as false and starts no second
            // logout.
            _sessionSettings.LoggedInUser = null;
            _sessionSettings.SessionId = string.Empty;
            _sessionSettings.SessionId = await _galleryAPI.GetSessionIdAsync();
            NotifyLoginStateChanged();
        }

        private void NotifyLoginStateChanged()
        {
            _signalBus.Fire(new LoginStateChangedSignal()
            {
                LoggedInUser = LoggedInUser
            });
        }

        public void Initialize()
        {
            _sessionSettings.SessionIdChanged += OnSessionIdChanged;
        }

        public void Dispose()
        {
            Instance = null;
            _sessionSettings.SessionIdChanged -= OnSessionIdChanged;
        }
    }
}
