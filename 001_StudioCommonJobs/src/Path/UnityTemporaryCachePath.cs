using UnityEngine;

namespace Studio.Common.Path {
    /// <summary>
    /// The engine's temporary cache folder, whatever root the asset names.
    /// </summary>
    [CreateAssetMenu(menuName = "Studio/Unity Temporary Cache Path")]
    public class UnityTemporaryCachePath : DynamicPathBase {
        public override string Path => Application.temporaryCachePath;
    }
}
