/*
 * Binds the part list's sort-by dropdown to a stored preference in both directions. Choosing an
 * item writes the matching SortByT, as an int, into the preference. The label is set from the
 * preference at start and again on each preference change event.
 */
using System;
using UnityEngine;

namespace Script.InstructionMaker.StepEditor
{
    public class Ins_StepEditor_PartList_SortByDropDown : MonoBehaviour
    {
        public DropDownList dropDownList;
        
        /// <summary>
        /// These strings are both the labels shown and the keys matched in HandleItemSelected, so
        /// the dropdown's items must carry exactly these texts.
        /// </summary>
        [SerializeField]
        private string _buildingOrderText = "Building order";
        
        [SerializeField]
        private string _colorSizeAscText = "Color, Size Asc.";
        
        [SerializeField]
        private string _colorSizeDescText = "Color, Size Desc.";
        
        [SerializeField]
        private string _partSizeAscText = "Part, Size Asc.";
        
        [SerializeField]
        private string _partSizeDescText = "Part, Size Desc.";

        void Start()
        {
            // Selecting only writes the preference; the label follows through the preference's
            // event subscribed below.
            dropDownList.onItemSelect += HandleItemSelected;
            Preferences.Instance.InstructionMakerPref.onStepEditorPartListSortBy += UpdateDropDownListLabel;
            // Sets the label once for the value already stored.
            UpdateDropDownListLabel();
        }

        void OnDestroy()
        {
            // Removes the handler so the singleton's event no longer calls into this destroyed
            // component.
            Preferences.Instance.InstructionMakerPref.onStepEditorPartListSortBy -= UpdateDropDownListLabel;
        }

        private void UpdateDropDownListLabel()
        {
            // The stored int is cast to SortByT; a value outside the five cases throws instead of
            // showing a label.
            var text = (SortByT) Preferences.Instance.InstructionMakerPref.StepEditorPartListSortBy switch
            {
                SortByT.Chronological => _buildingOrderText,
                SortByT.ColorSizeAsc => _colorSizeAscText,
                SortByT.ColorSizeDesc => _colorSizeDescText,
                SortByT.PartSizeAsc => _partSizeAscText,
                SortByT.PartSizeDesc => _partSizeDescText,
                _ => throw new Exception(
                    $"{Preferences.Instance.InstructionMakerPref.StepEditorPartListSortBy} is not supported.")
            };

            dropDownList.SetText(text);
        }

        private void HandleItemSelected(SBMenuItem item)
        {
            // Chronological is the default, so a null or unmatched item text selects building
            // order.
            var sortBy = SortByT.Chronological;

            if (item.OriginalText != null)
            {
                if (item.OriginalText.Equals(_buildingOrderText))
                {
                    sortBy = SortByT.Chronological;
                }
                else if (item.OriginalText.Equals(_colorSizeAscText))
                {
                    sortBy = SortByT.ColorSizeAsc;
                }
                else if (item.OriginalText.Equals(_colorSizeDescText))
                {
                    sortBy = SortByT.ColorSizeDesc;
                }
                else if (item.OriginalText.Equals(_partSizeAscText))
                {
                    sortBy = SortByT.PartSizeAsc;
                }
                else if (item.OriginalText.Equals(_partSizeDescText))
                {
                    sortBy = SortByT.PartSizeDesc;
                }
            }

            // Stored as an int, the same form UpdateDropDownListLabel casts back.
            Preferences.Instance.InstructionMakerPref.StepEditorPartListSortBy = (int)sortBy;
        }
    }
}
