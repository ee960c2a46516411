/*
 * Immutable signal payload carrying the new current color as an LDraw color code.
 */
namespace Script.StudioZenject.Signals
{
    public class CurrentColorChangedSignal
    {
        public int LDrawColorCode { get; }

        public CurrentColorChangedSignal(int ldrawColorCode)
        {
            LDrawColorCode = ldrawColorCode;
        }
    }
}
