using UnityEngine;

namespace Script.LDrawFiles
{
    /// <summary>
    /// unsafe color picking interface regardless of IColorPickable
    /// </summary>
    public interface IColorPickableRGB
    {
        /// <summary>
        /// Takes a RaycastHit, so it applies only where a physics ray struck a collider.
        /// </summary>
        Color GetHitColor(RaycastHit hit);
    }
}
