using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Cysharp.Threading.Tasks;
using Studio.UI.Dropdown;
using Studio.UI.Handler;
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.UI.Utility
{
    public static class VisualElementUtility
    {
        /// <summary>
        /// Used for formatting links in a TextElement.
        /// <para/>
        /// These tags can be used inside any Unity Web Content <br/>
        /// By calling VisualElement's RegisterCallbackOnce with TrickleDown.TrickleDown on <see cref="TextElement.LinkTagEvent.ClassName"/>
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string FormatLabelLinkOpeningTag(string url) => $"<link=\"{url}\"><color={LinkColor}><u>";

        public const string LinkClosingTag = "</u></color></link>";

        public static void SetContainsClass(this VisualElement element, string className, bool value)
        {
            // A null or empty class name makes this call do nothing, whatever value is passed.
            if (string.IsNullOrEmpty(className))
                return;

            if (value)
                element.AddToClassList(className);
            else
                element.RemoveFromClassList(className);
        }

        public static async UniTask ScrollOverTime(this ScrollView scrollView, Vector2 target,  float time)
        {
            // Clamping keeps a target that lies outside the range from snapping at the end.
            target.x = Mathf.Clamp(target.x, scrollView.horizontalScroller.lowValue,
                scrollView.horizontalScroller.highValue);
            target.y = Mathf.Clamp(target.y, scrollView.verticalScroller.lowValue,
                scrollView.verticalScroller.highValue);

            Vector2 current = scrollView.scrollOffset;
            var s = Stopwatch.StartNew();
            // A time of zero or less skips the loop and jumps straight to the target.
            int totalMs = Mathf.RoundToInt(time * 1000);

            while (s.ElapsedMilliseconds < totalMs)
            {
                float progress = (float)s.ElapsedMilliseconds / totalMs;
                scrollView.scrollOffset = Vector2.Lerp(current, target, progress);
                // One step per player-loop frame; the final assignment below makes sure the exact
                // target is reached.
                await UniTask.Yield();
            }

            scrollView.scrollOffset = target;
        }

        public static void GetVisualElementReferences(this object obj, VisualElement root)
        {
            const BindingFlags propertyBindingFlags = BindingFlags.Instance | BindingFlags.Public |
                                                      BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

            // FlattenHierarchy has no effect on instance members. Inherited public properties are
            // found anyway, but inherited private ones are not.
            foreach (var prop in obj.GetType().GetProperties(propertyBindingFlags))
            {
                VisualElementReferenceAttribute attr =
                    (VisualElementReferenceAttribute)prop.GetCustomAttribute(typeof(VisualElementReferenceAttribute));

                if (attr != null)
                {
                    var element = root;

                    var path = attr.ElementPath;

                    if (path == null || path.Length == 0)
                        path = new[] { prop.Name };

                    foreach (string childName in path)
                    {
                        // Each name is searched among all descendants of the previous match, not
                        // only its direct children.
                        var childElement = element.Q<VisualElement>(childName);
                        if (childElement == null)
                        {
                            UnityEngine.Debug.LogError(
                                $"Could not find element with name {childName} in parent element {element.name}");
                            element = null;
                            break;
                        }
                        else
                        {
                            element = childElement;
                        }
                    }
                    
                    // If a name is not found, the property is set to null, not left unchanged.
                    prop.SetValue(obj, element);
                }
            }
        }

        /// <summary>
        ///     Stops wheel events over the scrollview from also scrolling its parent scrollviews.
        /// </summary>
        /// <param name="scrollView"></param>
        public static void DisallowChildScrolling(this ScrollView scrollView)
        {
            // This reads a non-public ScrollView member through reflection. If the method is
            // missing, onScrollWheelMethod is null and the handler throws.
            MethodInfo onScrollWheelMethod =
                typeof(ScrollView).GetMethod("OnScrollWheel", BindingFlags.NonPublic | BindingFlags.Instance);
            // TrickleDown runs this before the ScrollView's own wheel handling, so scrolling
            // happens here and propagation is then stopped.
            scrollView.RegisterCallback<WheelEvent>(
                (evt) =>
                {
                    // Required so that the ScrollView can scroll
                    onScrollWheelMethod.Invoke(scrollView, new object[] { evt });

                    // Stops the event from bubbling up to the parent ScrollView
                    evt.StopPropagation();
                }, TrickleDown.TrickleDown);
        }

        public static void AddMenuItem<T>(this GenericDropdownMenuWrapper menu, IObservableValue<T> observableValue, T value, string displayName)
        {
            // An item is checked when its value equals the current value. Choosing it sets the
            // value, which notifies only if the value changed.
            menu.AddItem(displayName, EqualityComparer<T>.Default.Equals(value, observableValue.Value), () => { observableValue.Value = value; } );
        }
        
        public static void AddMenuItems<T>(this GenericDropdownMenuWrapper menu, IObservableValue<T> observableValue, T[] values, Func<T,string> valueToDisplayName)
        {
            foreach (T unit in values)
                AddMenuItem(menu, observableValue, unit, valueToDisplayName(unit));
        }

        /// <summary>
        ///     Gets the closest ancestor with the specified class, including itself. 
        /// </summary>
        /// <param name="element">The element to start the search for.</param>
        /// <param name="className">The class to find.</param>
        /// <returns>The closest ancestor element (or self) with the class, or null if the class wasn't found.</returns>
        public static VisualElement GetFirstAncestorWithClass(this VisualElement element, string className)
        {
            // A null element or reaching the root ends the recursion with null.
            if (element == null) return null;

            // Returns this if it has the class
            if (element.ClassListContains(className))
                return element;

            // Otherwise, recursive checks the parent
            return GetFirstAncestorWithClass(element.parent, className);
        }

        /// <summary>
        /// This is inserted straight into the color tag, so it must be a valid rich-text color.
        /// Changing it affects only tags formatted afterwards.
        /// </summary>
        public static string LinkColor { get; set; } = "#42C0FB";

        /// <summary>
        ///     Sets the scroll speed of the scrollview nested in the GenericDropdownMenu
        /// </summary>
        /// <param name="menu"></param>
        /// <param name="value"></param>
        public static void SetScrollSpeed(this GenericDropdownMenuWrapper menu, float value)
        {
            var scrollView = menu.ScrollView;
            if (scrollView == null)
            {
                UnityEngine.Debug.LogError("Could not find ScrollView in GenericDropdownMenu");
                return;
            }
            scrollView.mouseWheelScrollSize = value;
        }

        public static float GetScale(VisualElement visualElement)
        {
            var panel = visualElement.panel;
            // An element that is not attached to a panel reports a scale of 1.
            if (panel == null)
                return 1f;

            // This reads a non-public property of the panel through reflection, so a missing
            // property throws.
            return (float)panel.GetType().GetProperty("scale", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
        }
    }
}
