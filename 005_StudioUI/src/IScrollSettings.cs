/*
 * Exposes one read-only scroll speed value for scrolling code to read.
 */
namespace Studio.UI
{
    public interface IScrollSettings
    {
        float ScrollSpeed { get; }
    }
}
