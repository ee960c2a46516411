using System;
using Studio.NorveVik.Models.Account;
using UnityEngine;

namespace Studio.NorveVik.Settings
{
    public interface ISessionSettings
    {
        string SessionId { get; set; }
        UserAccount LoggedInUser { get; set; }
        event Action SessionIdChanged;
    }

    /// <summary>
    /// The session of the running program; nothing of it is saved with the asset.
    /// </summary>
    public class SessionSettings : ScriptableObject, ISessionSettings
    {
        private string _sessionId;

        public event Action SessionIdChanged;
        public UserAccount LoggedInUser { get; set; }

        /// <summary>
        /// SessionIdChanged fires only when the value changes.
        /// </summary>
        public string SessionId
        {
            get => _sessionId;
            set
            {
                if (_sessionId == value)
                {
                    return;
                }
                _sessionId = value;
                SessionIdChanged?.Invoke();
            }
        }
    }
}
