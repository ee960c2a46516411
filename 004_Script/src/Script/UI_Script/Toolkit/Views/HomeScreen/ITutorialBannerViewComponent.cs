/*
 * Tutorial banner that raises launch and dismiss events, with a Dismiss call and a banner image
 * set from a RenderTexture.
 */
using System;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public interface ITutorialBannerViewComponent
    {
        event Action LaunchTutorialButtonPressed;
        event Action DismissButtonPressed;

        void Dismiss();
        void SetBannerImage(RenderTexture renderedImage);
    }
}
