/*
 * Login dialog calls with optional success and cancel callbacks; ShowLogin's autoClose defaults to
 * false.
 */
using System;

namespace Script.Services
{
    public interface IPriviNexLoginDialogService
    {
        public void ShowLogin(Action loginSuccessCallback = null, Action loginCancelCallback = null, bool autoClose = false);

        public void DoLoggedInAction(Action loggedInAction = null, Action loginCancelCallback = null);
    }
}
