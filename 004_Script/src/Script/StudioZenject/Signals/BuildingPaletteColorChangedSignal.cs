/*
 * Immutable signal payload carrying one integer color code for a building palette change.
 */
namespace Script.StudioZenject.Signals
{
    public class BuildingPaletteColorChangedSignal
    {
        public int ColorCode { get; }

        public BuildingPaletteColorChangedSignal(int colorCode)
        {
            ColorCode = colorCode;
        }
    }
}
