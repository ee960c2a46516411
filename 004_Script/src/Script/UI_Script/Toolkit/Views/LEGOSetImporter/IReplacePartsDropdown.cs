/*
 * Contract for a dropdown that offers replacement parts built from suggested and custom parts and
 * reports either the chosen part or a request to open the part designer. Its factory takes both
 * part arrays.
 */
using System;
using Script.UI_Script.Toolkit.Views.Dropdown;
using Zenject;

#nullable enable
namespace Script.UI_Script.Toolkit.Views.LEGOSetImporter;

public interface IReplacePartsDropdown : ICustomDropdown
{
    event Action OpenPartDesigner;
    event Action<PartItemData> ReplacementOptionSelected;

    public struct InitializationData
    {
        public PartItemData[] SuggestedReplacements { get; set; }
        public PartItemData[] AllCustomParts { get; set; }
    }
    public class Factory : PlaceholderFactory<InitializationData, IReplacePartsDropdown>
    { }
}
