/*
 * Stores and reads a username and password under two PlayerPrefs keys, writing them to disk on
 * each save or forget.
 */
using UnityEngine;

namespace Script.Services
{
    /// <summary>
    /// Keeps the sign-in of "keep me logged in" in the preferences store.
    /// </summary>
    public class SaveLoginInfoService : ISaveLoginInfoService
    {
        private const string k_UsernameKey = "SavedLoginInfo_Username";
        private const string k_PasswordKey = "SavedLoginInfo_Password";

        /// <summary>
        /// Saved means the username is non-empty; the password isn't checked.
        /// </summary>
        public bool IsLoginInfoSaved => !string.IsNullOrEmpty(PlayerPrefs.GetString(k_UsernameKey, ""));

        public void SaveLoginInfo(string username, string password)
        {
            PlayerPrefs.SetString(k_UsernameKey, username);
            PlayerPrefs.SetString(k_PasswordKey, password);
            PlayerPrefs.Save();
        }

        public bool GetSavedLoginInfo(out string username, out string password)
        {
            username = PlayerPrefs.GetString(k_UsernameKey, "");
            password = PlayerPrefs.GetString(k_PasswordKey, "");
            // The out values are filled even when nothing is saved, as empty strings.
            return IsLoginInfoSaved;
        }

        public void ForgetLoginInfo()
        {
            // The keys are set to empty rather than deleted, which IsLoginInfoSaved reads as not
            // saved.
            PlayerPrefs.SetString(k_UsernameKey, "");
            PlayerPrefs.SetString(k_PasswordKey, "");
            PlayerPrefs.Save();
        }
    }
}
