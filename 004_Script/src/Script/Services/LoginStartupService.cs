/*
 * Runs once when the container initializes. When login details are saved, it starts the
 * saved-credential login without blocking startup and checks server status before any credentials
 * are sent.
 */
using Studio.NorveVik;
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.UI_Script.Toolkit.Views;
using UnityEngine;
using Zenject;

namespace Script.Services
{
    /// <summary>
    /// At startup, logs in with saved PriviNex credentials when some are stored. If the server is
    /// offline it shows a maintenance dialog instead.
    /// </summary>
    public class LoginStartupService : ILoginStartupService, IInitializable
    {
        public LoginStartupService(
            IPriviNexLoginService priviNexLoginService,
            IStudioServerStatusAPI studioServerStatusAPI,
            ISaveLoginInfoService saveLoginInfoService,
            IOkayDialog.Factory okayDialogFactory
        )
        {
            _priviNexLoginService = priviNexLoginService;
            _studioServerStatusAPI = studioServerStatusAPI;
            _saveLoginInfoService = saveLoginInfoService;
            _okayDialogFactory = okayDialogFactory;
        }

        public async UniTask LoginWithSavedInfoAsync()
        {
            // Initialize calls this only when info is saved, so this branch logs an error only for
            // other callers that reach it with nothing stored.
            if (!_saveLoginInfoService.GetSavedLoginInfo(out var userId, out var password))
            {
                Debug.LogError("Trying to load saved login info with no info saved.");
                return;
            }

            if (!await _studioServerStatusAPI.CheckOnlineStatusAsync())
            {
                await ShowWarningMessage();
            }
            else
            {
                
                // The device identifier is sent with the login request alongside the saved user id
                // and password.
                var deviceID = SystemInfo.deviceUniqueIdentifier;
                await _priviNexLoginService.LoginAsync(userId, password, deviceID);
            }
        }

        private async UniTask ShowWarningMessage()
        {
            // Yields to the next Update so the dialog is created on the player loop rather than
            // inside the awaiting call.
            await UniTask.Yield(PlayerLoopTiming.Update);

            _okayDialogFactory.Create(new IOkayDialog.InitializationData()
            {
                Title = "Maintenance Time",
                Content = "Login to PriviNex is temporary unavailable due to server maintenance. Please try it later."
            });
        }

        public void Initialize()
        {
           
            if (_saveLoginInfoService.IsLoginInfoSaved)
            {
                // Forget discards the task, so Initialize returns before the login finishes and
                // callers cannot assume a logged-in state afterwards.
                LoginWithSavedInfoAsync().Forget();
            }
        }

        private readonly IPriviNexLoginService _priviNexLoginService;
        private readonly IStudioServerStatusAPI _studioServerStatusAPI;
        private readonly ISaveLoginInfoService _saveLoginInfoService;
        private readonly IOkayDialog.Factory _okayDialogFactory;
    }
}
