/*
 * Shows overlay shadow panels at a depth (default 10000), optionally tagged, and hides one or all
 * of them.
 */
namespace Script.UI_Script
{
    public interface IShadowRoot
    {
        bool HasAtLeastOneOverlayShadowPanel { get; }
        OverlayShadowPanel Show(int depth = 10000, string tag = null, bool enableShadowColor = false);
        void Hide();
        void HideAll();
    }
}
