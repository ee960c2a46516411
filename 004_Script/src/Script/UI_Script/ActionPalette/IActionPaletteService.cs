/*
 * Controls the action palettes and the rotation and move tools: activating them, destroying all
 * palettes, and querying which are active.
 */
using System.Collections.Generic;
using Studio.Connectivity;

namespace Script.UI_Script.ActionPalette
{
    public interface IActionPaletteService
    {
        bool IsAnyActionPalettesActive { get; }
        bool IsRotationToolActive { get; }
        bool IsMoveToolActive { get; }

        void DestroyAllActionPalettes();
        void ActivateRotationTool();
        void ActivateMoveTool();
        void ActivateActionPaletteForReferenceImage();
        /// <summary>
        /// Besides the bool, outputs the connection points and a hinge flag whose types match
        /// ShowRotationTool's rotationPoints and isForHinge parameters.
        /// </summary>
        bool AreSelectedBricksRotatable(out ICollection<IConnectivity> connectionPoints, out bool isForHinge);
        void ActivateActionPaletteForAssemblyAndFlexibleElement();
        void ShowRotationTool(bool returnToSelectAxis = true, ICollection<IConnectivity> rotationPoints = null, bool isForHinge = false);
        void ShowRotationToolSelectable(ISelectable targetObject);
    }
}
