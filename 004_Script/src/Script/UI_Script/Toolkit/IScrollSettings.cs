/*
 * Supplies a scroll speed as a float setting.
 */
namespace Script.UI_Script.Toolkit
{
    public interface IScrollSettings
    {
        float ScrollSpeed { get; }
    }
}
