/*
 * A value-type bundle of text, button labels, alignment, overlay panel and vertical spacing. The
 * yes/no dialog factories take it as their parameter.
 */
using UnityEngine;

namespace Script.UI_Script.PopUpDialog
{
    public struct YesNoDialogInitializationData
    {
        public string Text { get; set; }
        public string Title { get; set; }
        public string YesText { get; set; }
        public string NoText { get; set; }
        public bool CenterAlign { get; set; }
        public PanelForOverlayT PanelForOverlay { get; set; }
        public int SpaceY { get; set; }
    }
}
