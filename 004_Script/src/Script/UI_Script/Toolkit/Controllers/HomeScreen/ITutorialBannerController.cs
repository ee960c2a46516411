/*
 * Declares a tutorial banner controller that is activated and deactivated, raises LaunchTutorial
 * and is built from its view. Its nested InitializationData carries the banner's video clip.
 */
using System;
using UnityEngine.Video;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface ITutorialBannerController
    {
        public event Action LaunchTutorial;

        public void Activate();
        public void Deactivate();

        public class Factory : PlaceholderFactory<ITutorialBannerViewComponent, ITutorialBannerController> { }
        public struct InitializationData : IEquatable<InitializationData>
        {
            public VideoClip VideoClip {get;set;}

            /// <summary>
            /// Equality and hashing use only VideoClip; equality compares the clips with Unity's
            /// object equality operator.
            /// </summary>
            public bool Equals(InitializationData other)
            {
                return VideoClip == other.VideoClip;
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(VideoClip);
            }
        }
    }
}
