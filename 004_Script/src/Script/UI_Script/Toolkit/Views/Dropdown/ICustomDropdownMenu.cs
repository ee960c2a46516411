/*
 * Contract for a dropdown that can add checkable items and optionally scroll to the first checked
 * one, with its injection factory.
 */
using System;
using JetBrains.Annotations;
using Zenject;

namespace Script.UI_Script.Toolkit.Views.Dropdown
{
    public interface ICustomDropdownMenu : ICustomDropdown
    {
        public class Factory : PlaceholderFactory<ICustomDropdownMenu>
        {
        }
        
        bool ScrollToFirstCheckedItem { get; set; }
        void AddItem(string itemName, bool isChecked, Action action);
    }
}
