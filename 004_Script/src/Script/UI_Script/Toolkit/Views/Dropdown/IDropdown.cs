/*
 * Dropdown opened at a Rect and hidden on request; the custom variant adds a Closed event carrying
 * a bool.
 */
using System;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Views.Dropdown
{
    public interface IDropdown
    {
        void DropDown(Rect position);
        void Hide(bool giveFocusBack = false);
    }

    public interface ICustomDropdown : IDropdown
    {
        event Action<bool> Closed;
    }
}
