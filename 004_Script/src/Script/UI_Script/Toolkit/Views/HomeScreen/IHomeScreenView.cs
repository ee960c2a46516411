/*
 * Declares the home screen view. It holds the signed-in account, back-button mode, launch and
 * overlay flags, the tab components and a tab switcher, a DisplayOnStart value and the button
 * events. AccountInfo is a value record compared by username and avatar.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public interface IHomeScreenView : IView
    {
        public class Factory : PlaceholderFactory<IHomeScreenView> { }
        
        public struct AccountInfo : IEquatable<AccountInfo>
        {
            public string Username { get; set; }
            
            /// <summary>
            /// Excluded from JSON, so serialized records carry only Username.
            /// </summary>
            [JsonIgnore]
            public Texture2D Avatar { get; set; }
            
            public bool Equals(AccountInfo other)
            {
                // object.Equals handles a null Avatar on either side, so two accounts without
                // avatars match on name alone.
                return Username == other.Username && Equals(Avatar, other.Avatar);
            }

            public override bool Equals(object obj)
            {
                return obj is AccountInfo other && Equals(other);
            }

            public override int GetHashCode()
            {
                // Uses the same two fields as Equals.
                return HashCode.Combine(Username, Avatar);
            }
        }
        
        /// <summary>
        /// Nullable, so the view can hold no account at all.
        /// </summary>
        AccountInfo? SignedInUser { get; set; }
        HomeScreenBackButtonMode BackButtonMode { get; set; }
        
        bool IsFirstLaunch { get; set; }
        bool IsEarlyAccess { get; set; }
        bool ShowBlockingOverlay { get; set; }

        IHomeScreenHomeTabViewComponent HomeTab { get; }
        IHomeScreenGalleryTabViewComponent GalleryTab { get; }
        IHomeScreenMyStudioAndMyLikesTabViewComponent MyStudioAndMyLikesTab { get; }
        IHomeScreenModelDetailsTabViewComponent ModelDetailsTab { get; }
        IHomeScreenLEGOSetDetailsTabViewComponent LEGOSetDetailsTab { get; }
        IHomeScreenLEGOSetsTabViewComponent LEGOSetsTab { get; }
        ITabViewComponent<HomeScreenTab> TabView { get; }

        IObservableValue<bool> DisplayOnStart { get; }
     
        public event Action SignInButtonPressed;
        public event Action SignOutButtonPressed;
        public event Action NewButtonPressed;
        public event Action OpenButtonPressed;
        public event Action HelpButtonPressed;
        public event Action ForumButtonPressed; 
        public event Action TutorialButtonPressed;
        public event Action FeedbackButtonPressed;
        public event Action BackButtonPressed;
        public event Action ForwardButtonPressed;
        public event Action CloseButtonPressed;
        public event Action StudioLogoImagePressed;
    }
}
