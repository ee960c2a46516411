/*
 * Collects extension helpers for UI Toolkit elements: rich-text link markup shared with the HTML
 * formatter, class toggling, timed scrolling, and reflection-based binding of element properties.
 * It also covers wheel-scroll capture, dropdown items tied to observable values, lookup of an
 * ancestor by class, and dropdown scroll speed. The binding helper reads
 * VisualElementReferenceAttribute paths, queries the element tree step by step, and assigns each
 * decorated property of the given object.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Cysharp.Threading.Tasks;
using Script.UI_Script.Toolkit.Controls;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.Dropdown;
using UnityEngine;
using UnityEngine.UIElements;
using System.Reflection;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace Script.UI_Script.Toolkit.Utility
{
    /// <summary>
    /// Marks a property to be filled by GetVisualElementReferences; MeansImplicitUse tells
    /// JetBrains tools the property is assigned even though no code sets it directly.
    /// </summary>
    [MeansImplicitUse(ImplicitUseKindFlags.Assign)]
    [AttributeUsage(AttributeTargets.Property)]
    public class VisualElementReferenceAttribute : Attribute
    {
        /// <summary>
        /// Names to query in turn, each inside the previous match; an empty path means the
        /// property's own name.
        /// </summary>
        public string[] ElementPath { get; }

        public VisualElementReferenceAttribute(params string[] elementPath)
        {
            ElementPath = elementPath;
        }
    }

    public static class VisualElementUtility
    {
        public const string LinkColor = "#42C0FB";
        /// <summary>
        /// The link, color and underline tags are closed in reverse order by LinkClosingTag, so the
        /// two strings must be edited together.
        /// </summary>
        public const string LinkOpeningTag = "<link=\"{0}\"><color=" + LinkColor + "><u>";
        public const string LinkClosingTag = "</u></color></link>";

        public static string FormatLabelLinkOpeningTag(this string url)
        {
            return string.Format(LinkOpeningTag, url);
        }

        public static void SetContainsClass(this VisualElement element, string className, bool value)
        {
            if (string.IsNullOrEmpty(className))
                return;

            if (value)
                element.AddToClassList(className);
            else
                element.RemoveFromClassList(className);
        }
        
        public static async UniTask ScrollOverTime(this ScrollView scrollView, Vector2 target, float time)
        {
            // The target is clamped into each scroller's range, so the final assignment cannot go
            // past the content.
            target.x = Mathf.Clamp(target.x, scrollView.horizontalScroller.lowValue, scrollView.horizontalScroller.highValue);
            target.y = Mathf.Clamp(target.y, scrollView.verticalScroller.lowValue, scrollView.verticalScroller.highValue);
            var current = scrollView.scrollOffset;
            var s = Stopwatch.StartNew();
            // Example: a time of 0.25 gives 250 ms, and at 125 ms the offset is halfway; a time of
            // zero or less skips the loop and jumps straight to the target.
            var totalMs = Mathf.RoundToInt(time * 1000);
            while (s.ElapsedMilliseconds < totalMs)
            {
                var t = s.ElapsedMilliseconds / (float)totalMs;
                scrollView.scrollOffset = Vector2.Lerp(current, target, t);
                await UniTask.Yield();
            }
            scrollView.scrollOffset = target;
        }

        /// <summary>
        /// Takes every property in this object that has <see cref="VisualElementReferenceAttribute"/> and
        /// sets it with the <see cref="VisualElement"/> found within the hierarchy at <paramref name="root"/>.
        /// </summary>
        /// <param name="obj">Any object with a property decorated with <see cref="VisualElementReferenceAttribute"/></param>
        /// <param name="root">The element hierarchy in which to look for the element</param>
        public static void GetVisualElementReferences(this object obj, VisualElement root)
        {
            foreach (var field in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy))
            {
                var attribute = field.GetCustomAttribute<VisualElementReferenceAttribute>();
                if (attribute == null)
                    continue;

                var element = root;
                var path = attribute.ElementPath;
                if (path == null || path.Length == 0)
                    path = new[] { field.Name };

                foreach (var pathName in path)
                {
                    // Q searches all descendants, not only direct children, so each path step may
                    // skip intermediate levels.
                    var child = element.Q<VisualElement>(pathName);
                    if (child == null)
                    {
                        Debug.LogError($"Could not find element with name {pathName} in parent element {element.name}");
                        // A missing step leaves the property null rather than pointing at a
                        // partial match.
                        element = null;
                        break;
                    }

                    element = child;
                }

                field.SetValue(obj, element);
            }
        }

        public static void DisallowChildScrolling(this ScrollView scrollView)
        {
            // Depends on ScrollView having a non-public OnScrollWheel instance method, which is
            // found by name through reflection.
            var mouseWheel = typeof(ScrollView).GetMethod("OnScrollWheel", BindingFlags.Instance | BindingFlags.NonPublic);
            scrollView.RegisterCallback((WheelEvent evt) =>
            {
                mouseWheel.Invoke(scrollView, new object[]{ evt });
                // This view handles the wheel during trickle-down and then stops propagation, so
                // nested scroll views never scroll and this view scrolls instead.
                evt.StopPropagation();
            }, TrickleDown.TrickleDown);
        }

        public static void AddMenuItem<T>(this GenericDropdownMenuWrapper menu, IObservableValue<T> observableValue, T value, string displayName)
        {
            // The item is shown checked when its value equals the current one under the default
            // comparer, and picking it writes that value back.
            menu.AddItem(displayName, EqualityComparer<T>.Default.Equals(value, observableValue.Value),
                () => observableValue.Value = value);
        }

        public static void AddMenuItems<T>(this GenericDropdownMenuWrapper menu, IObservableValue<T> observableValue, T[] values, Func<T, string> valueToDisplayName)
        {
            foreach (var value in values)
            {
                var displayName = valueToDisplayName.Invoke(value);
                AddMenuItem(menu, observableValue, value, displayName);
            }
        }

        public static VisualElement GetFirstAncestorWithClass(this VisualElement element, string className)
        {
            if (element == null)
                return null;
            // The element itself counts, and the search climbs parents up to the root, returning
            // null if none of them has the class.
            if (element.ClassListContains(className))
                return element;
            return GetFirstAncestorWithClass(element.parent, className);
        }

        public static void SetScrollSpeed(this GenericDropdownMenuWrapper menu, float value)
        {
            if (menu.ScrollView == null)
            {
                Debug.LogError($"Could not find ScrollView in GenericDropdownMenu");
                return;
            }

            menu.ScrollView.mouseWheelScrollSize = value;
        }
    }
}
