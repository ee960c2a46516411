/*
 * Shows a dropdown panel under a given rect, keeps it inside the view horizontally and closes it
 * when focus leaves. DropDown stores the anchor rect, enables the panel and takes focus.
 * HandleGeometryChanged re-clamps the left edge on each layout change. OnFocusOut calls Hide
 * unless the pointer is over the scroll area or focus moved inside the panel. Hide then tears the
 * panel down and raises Hidden.
 */
using System;
using JetBrains.Annotations;
using Script.Services;
using Script.UI_Script.Toolkit.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views.Dropdown
{
    public class CustomDropdownContainer : ViewBase
    {
        public class Factory : PlaceholderFactory<CustomDropdownContainer>
        {
        }

        [VisualElementReference]
        public VisualElement DropdownContainer { get; private set; }
        
        [VisualElementReference]
        public ScrollView ScrollView { get; private set; }

        /// <summary>
        /// Last pointer position in world space, read by OnFocusOut to tell scrollbar clicks from
        /// clicks outside.
        /// </summary>
        private Vector2 _mousePosition;
        /// <summary>
        /// Anchor rect from DropDown; horizontal clamping always starts from its x, so repeated
        /// layout passes don't drift.
        /// </summary>
        private Rect _originalPosition;
        
        [CanBeNull]
        private readonly ITooltipService _tooltipService;
        
        public CustomDropdownContainer(IViewRoot viewRoot, IScrollSettings scrollSettings, [CanBeNull] ITooltipService tooltipService = null) : base(viewRoot)
        {
            _tooltipService = tooltipService;
            
            // Must run before the lines below, which use DropdownContainer and ScrollView, and
            // nothing else in this class assigns them.
            VisualElementUtility.GetVisualElementReferences(this, VisualElement);
            
            EnabledState(false);
            
            ScrollView.mouseWheelScrollSize = scrollSettings.ScrollSpeed;
            ScrollView.touchScrollBehavior = ScrollView.TouchScrollBehavior.Clamped;
            
            DropdownContainer.focusable = true;
            
            // Both elements trigger repositioning, so the clamp re-runs when either the view
            // resizes or the panel's own size changes.
            VisualElement.RegisterCallback<GeometryChangedEvent>(HandleGeometryChanged);
            DropdownContainer.RegisterCallback<GeometryChangedEvent>(HandleGeometryChanged);
        }

        /// <summary>
        /// Margin in pixels kept between the panel and the view's left and right edges.
        /// </summary>
        private const int k_ScreenPadding = 16;
        
        public event Action<bool> Hidden;
        
        /// <summary>
        /// Opens the dropdown just below the given world rect and takes focus, so a focus-out closes it.
        /// </summary>
        public void DropDown(Rect position)
        {
            _originalPosition = position;
            DropdownContainer.style.left = position.x;
            DropdownContainer.style.top = position.yMax;
            EnabledState(true);
            // Handlers are attached before Focus, so the focus-out listener is live for the first
            // focus loss.
            RegisterCallbacks();
            DropdownContainer.Focus();
        }

        public void Hide(bool giveFocusBack = false)
        {
            EnabledState(false);
            ScrollView.Clear();

            if (_tooltipService != null && _tooltipService.IsTooltipVisible)
            {
                _tooltipService.HideTooltip();
            }
            
            UnregisterCallbacks();
            Close();
            Hidden?.Invoke(giveFocusBack);
        }

        private void HandleGeometryChanged(GeometryChangedEvent evt)
        {
            Rect viewWorldBounds = VisualElement.worldBound;
            Rect dropDownWorldBounds = DropdownContainer.worldBound;
            
            float posX = _originalPosition.x;

            // Example: view width 800, panel width 300, anchor x 600: 600 + 300 exceeds 784, so
            // posX becomes 800 - 300 - 16 = 484.
            if (posX + dropDownWorldBounds.width > viewWorldBounds.width - k_ScreenPadding)
            {
                posX = viewWorldBounds.width - dropDownWorldBounds.width - k_ScreenPadding;
            }

            // A panel wider than the view gives a negative posX above; this pins it to the left
            // margin instead.
            if (posX < k_ScreenPadding)
            {
                posX = k_ScreenPadding;
            }

            DropdownContainer.style.left = posX;
        }

        private void RegisterCallbacks()
        {
            VisualElement.RegisterCallback<PointerMoveEvent>(OnPointerMove);
            DropdownContainer.RegisterCallback<FocusOutEvent>(OnFocusOut);
        }

        private void UnregisterCallbacks()
        {
            VisualElement.UnregisterCallback<PointerMoveEvent>(OnPointerMove);
            DropdownContainer.UnregisterCallback<FocusOutEvent>(OnFocusOut);
        }

        private void OnPointerMove(PointerMoveEvent evt)
        {
            _mousePosition = evt.position;
            evt.StopPropagation();
        }

        private void OnFocusOut(FocusOutEvent evt)
        {
            //Prevent enabled scrollbars from closing popup
            if (ScrollView.parent.worldBound.Contains(_mousePosition))
            {
                return;
            }
            
            //Prevents closing if the focus out happens in the dropdown
            if (evt.relatedTarget is VisualElement element && DropdownContainer.Contains(element))
            {
                return;
            }
            
            // Any other focus loss closes the panel without returning focus.
            Hide();
        }

        private void EnabledState(bool enabled)
        {
            // Ignore lets pointer input pass through the hidden elements instead of being caught
            // by them.
            VisualElement.pickingMode = enabled ? PickingMode.Position : PickingMode.Ignore;
            ScrollView.pickingMode = enabled ? PickingMode.Position : PickingMode.Ignore;
            ScrollView.contentContainer.pickingMode = enabled ? PickingMode.Position : PickingMode.Ignore;
            DropdownContainer.pickingMode = enabled ? PickingMode.Position : PickingMode.Ignore;
            ScrollView.style.display = enabled ? DisplayStyle.Flex : DisplayStyle.None;
        }
    }
}
