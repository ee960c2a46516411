using UnityEngine;

namespace PriviNex.Backend.Framework
{
    /// <summary>
    /// The Sketchfab export's preferences; it keeps no value of its own yet, so flushing only
    /// writes the stored preferences out.
    /// </summary>
    public class SketchfabPref
    {
        public void flush() => PlayerPrefs.Save();
    }
}
