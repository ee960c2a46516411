/*
 * Switches between tabs keyed by a struct ID, with at most one tab current at a time. Each
 * registered tab keeps its optional button, its content element and an optional listener in a
 * TabInfo. When a tab becomes current, the previous tab is first deactivated: its active and
 * inactive CSS classes are swapped and its listener is told to deactivate. Then the new tab gets
 * the reverse treatment, and CurrentTabChanged is raised. Clicking a tab's button sets CurrentTab
 * to that tab's ID.
 */
#nullable enable
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Script.UI_Script.Toolkit.Utility;
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
    public class TabViewComponent<T> : ITabViewComponent<T> where T : struct
    {
        public event Action<T?>? CurrentTabChanged;
        
        public T? CurrentTab
        {
            get => _currentTab;
            set
            {
                // Setting the tab that is already current, including null onto null, does not
                // deactivate the tab or raise the event again.
                if (Equals(_currentTab, value))
                    return;

                ChangeTab(value);
            }
        }
        
        public string TabActiveClass { get; }
        public string TabInactiveClass { get; }
        public string TabButtonActiveClass { get; }
        public string TabButtonInactiveClass { get; }

        private readonly Dictionary<T, TabInfo> _tabs = new();
        private bool _isAnyTabActive;
        private T? _currentTab;

        public TabViewComponent(string tabActiveClass, string tabInactiveClass, string tabButtonActiveClass, string tabButtonInactiveClass = null)
        {
            TabActiveClass = tabActiveClass;
            TabInactiveClass = tabInactiveClass;
            TabButtonActiveClass = tabButtonActiveClass;
            TabButtonInactiveClass = tabButtonInactiveClass;
        }

        public void AddTab(T tab, VisualElement buttonElement, VisualElement tabElement, bool startsVisible = false)
        {
            if (_tabs.ContainsKey(tab))
                throw new ArgumentException($"Tab with ID {tab} already exists.");

            var info = new TabInfo(tab, buttonElement, tabElement, this);
            _tabs.Add(tab, info);

            // A visible start goes through the CurrentTab setter, so whichever tab was current
            // before is deactivated; otherwise only the new tab's classes are set to inactive.
            if (startsVisible)
            {
                CurrentTab = tab;
            }
            else
            {
                info.SetActive(false);
            }
        }

        public void SetListenerForTab(ITabListener listener, T tab)
        {
            if (listener == null)
                throw new ArgumentNullException(nameof(listener));

            if (!_tabs.TryGetValue(tab, out var info))
                throw new ArgumentException($"Tab with ID {tab} does not exist.");
            
            if (info.Listener != null)
                throw new ArgumentException($"$Tab with ID {tab} already has a listener.");

            info.Listener = listener;
            
            // When the listener is attached to the tab that is already current, it is activated
            // right away, because it missed that tab's earlier activation.
            if (Equals(_currentTab, tab))
                listener.Activate();
        }

        public void Dispose()
        {
            // Clearing the current tab first deactivates its listener and raises CurrentTabChanged
            // with null, before the button callbacks are unregistered.
            CurrentTab = null;
            
            foreach (var tab in _tabs.Values)
                tab.Dispose();
            
            return;
        }

        private void ChangeTab(T? value)
        {
            // The ID is validated before any state changes, so an unknown ID leaves the current
            // tab active.
            if (value.HasValue && !_tabs.ContainsKey(value.Value))
                throw new ArgumentException($"Tab with ID {value.Value} does not exist.");

            if (_currentTab.HasValue)
                _tabs[_currentTab.Value].SetActive(false);
            _currentTab = value;
            if (_currentTab.HasValue)
                _tabs[_currentTab.Value].SetActive(true);
            CurrentTabChanged?.Invoke(value);
        }

        private class TabInfo : IDisposable
        {
            public readonly T ID;
            public readonly VisualElement? TabButtonElement;
            public readonly VisualElement TabElement;
            public readonly TabViewComponent<T> Owner;
            public ITabListener? Listener;

            public TabInfo(T id, VisualElement? tabButtonElement, VisualElement tabElement, TabViewComponent<T> owner)
            {
                ID = id;
                TabButtonElement = tabButtonElement;
                TabElement = tabElement;
                Owner = owner;

                // The button is optional; a tab without one can only be selected through
                // CurrentTab or AddTab.
                TabButtonElement?.RegisterCallback<ClickEvent>(OnClickTabButton);
            }

            public void Dispose()
            {
                TabButtonElement?.UnregisterCallback<ClickEvent>(OnClickTabButton);
            }

            private void OnClickTabButton(ClickEvent evt)
            {
                Owner.CurrentTab = ID;
            }

            /// <summary>
            /// Writes both classes of each pair, so exactly one of the active or inactive classes
            /// is present on each element.
            /// </summary>
            public void SetActive(bool value)
            {
                if (TabButtonElement != null)
                {
                    TabButtonElement.SetContainsClass(Owner.TabButtonActiveClass, value);
                    TabButtonElement.SetContainsClass(Owner.TabButtonInactiveClass, !value);
                }
                TabElement.SetContainsClass(Owner.TabActiveClass, value);
                TabElement.SetContainsClass(Owner.TabInactiveClass, !value);
                
                if (value)
                {
                    Listener?.Activate();
                }
                else
                {
                    Listener?.Deactivate();
                }
                
                return;
            }
        }
    }
}
