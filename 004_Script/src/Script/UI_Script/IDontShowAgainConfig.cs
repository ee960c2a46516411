/*
 * Exposes whether the don't-show-again flag is set.
 */
namespace Script.UI_Script
{
    public interface IDontShowAgainConfig
    {
        bool IsDontShowAgain { get; }
    }
}
