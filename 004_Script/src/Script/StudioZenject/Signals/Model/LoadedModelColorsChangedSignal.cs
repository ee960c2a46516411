/*
 * Signal payload holding a list of color codes; the list reference is stored as given and the
 * property stays settable.
 */
using System.Collections.Generic;

namespace Script.StudioZenject.Signals.Model
{
    public class LoadedModelColorsChangedSignal
    {
        public List<int> Colors { get; set; }

        public LoadedModelColorsChangedSignal(List<int> colorCodes)
        {
            Colors = colorCodes;
        }
    }
}
