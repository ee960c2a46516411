/*
 * Declares the login dialog. It raises Cancelled, or Submitted with a LoginInfo holding the
 * entered username, password and stay-logged-in choice, and callers drive its display through
 * State. The Factory builds a dialog from a LoginInfo.
 */
using System;
using Zenject;

namespace Script.UI_Script.Toolkit.Views
{
    public interface ILoginDialog : IView
    {
        event Action Cancelled;
        event Action<LoginInfo> Submitted;

        StateType State { get; set; }
        
        public struct LoginInfo
        {
            public string Username { get; set; }
            public string Password { get; set; }
            public bool StayLoggedIn { get; set; }

            #region IEquatable

            /// <summary>
            /// Strings compare ordinally here, so usernames that differ only in case are not equal.
            /// </summary>
            public bool Equals(LoginInfo other)
            {
                return Username == other.Username && Password == other.Password && StayLoggedIn == other.StayLoggedIn;
            }

            public override bool Equals(object obj)
            {
                return obj is LoginInfo info && Equals(info);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(Username, Password, StayLoggedIn);
            }            
            
            #endregion
        }
        
        public class Factory : PlaceholderFactory<LoginInfo, ILoginDialog>
        {
        }

        public enum StateType
        {
            Default,
            Error,
            InProgress,
            Success
        }
    }
}
