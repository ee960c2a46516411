/*
 * Extends the dropdown menu contract with a search placeholder; its Factory hides the inherited
 * one.
 */
using Zenject;

namespace Script.UI_Script.Toolkit.Views.Dropdown
{
    public interface ISearchableDropdownMenu : ICustomDropdownMenu
    {
        public new class Factory : PlaceholderFactory<ISearchableDropdownMenu>
        {
        }
        
        string SearchTextPlaceholder { get; set; }
    }
}
