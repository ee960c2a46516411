/*
 * An item exposing a gallery model, an optional liked-display override and a call that refreshes
 * its view.
 */
using Studio.NorveVik.Models.Gallery;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface ICanToggleLikeStatus
    {
        UserModel ModelInfo { get; }
        bool? OverrideDisplayAsLiked { get; set; }

        void UpdateViewFromModelLikeStatus();
    }
}
