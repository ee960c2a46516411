/*
 * Displays a single tooltip label inside an anchor element, both looked up by name in the view's
 * tree, and starts hidden. ShowTooltip places the anchor at the mouse position, then waits until
 * the end of the frame to measure it and shifts it left if it runs past the screen width. While
 * InterceptClicks is on, a handler on UICamera.onPress consumes presses made with Command or Ctrl
 * held and raises Clicked. Hiding or closing turns interception off again.
 */
#nullable enable
using System;
using Cysharp.Threading.Tasks;
using Infohazard.Core;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views
{
    public class TooltipPanel : ViewBase
    {
        private const string k_TooltipLabelName = "TooltipLabel";
        private const string k_TooltipAnchorName = "TooltipAnchor";

        public class Factory : PlaceholderFactory<TooltipPanel> { }

        public event Action? Clicked;


        private bool _interceptClicks;
        public bool InterceptClicks
        {
            get => _interceptClicks;
            set
            {
                // The guard keeps the handler from being added to UICamera.onPress twice or
                // removed when it was never added.
                if (_interceptClicks == value)
                {
                    return;
                }

                _interceptClicks = value;
                
                if (value)
                {
                    UICamera.onPress += BlockUICameraOnPress;
                }
                else
                {
                    UICamera.onPress -= BlockUICameraOnPress;
                }
            }
        }

        public bool IsVisible => _tooltipAnchor.resolvedStyle.display == DisplayStyle.Flex;
        public string CurrentText => _tooltipLabel.text;
        
        private readonly Label _tooltipLabel;
        private readonly VisualElement _tooltipAnchor;

        public TooltipPanel(IViewRoot viewRoot) : base(viewRoot)
        {
            _tooltipLabel = VisualElement.Q<Label>(k_TooltipLabelName);
            _tooltipAnchor = VisualElement.Q<VisualElement>(k_TooltipAnchorName);
            HideTooltip();
        }

        private void BlockUICameraOnPress(GameObject pressObject, bool state)
        {
            if (!KeyboardShortCutManager.IsCommand && !KeyboardShortCutManager.IsCtrl)
            {
                return;
            }
            // Clearing pressed and dragged on the current touch stops the press from carrying on
            // to UICamera's own targets.
            UICamera.currentTouch.pressed = null;
            UICamera.currentTouch.dragged = null;
            Clicked?.Invoke();
        }
        
        public void ShowTooltip(string text)
        {
            _tooltipAnchor.style.display = DisplayStyle.Flex;
            _tooltipLabel.text = text;

            var pos = Input.mousePosition.ToXY();

            // Input.mousePosition counts y from the bottom of the screen, which is why it is
            // applied as the bottom offset.
            _tooltipAnchor.style.left = pos.x;
            _tooltipAnchor.style.bottom = pos.y;

            ClampTooltipPosition(pos).Forget();
        }

        private async UniTaskVoid ClampTooltipPosition(Vector2 pos)
        {
            // Layout has to run first so that worldBound reflects the new text and position.
            await UniTask.WaitForEndOfFrame();

            float maxX = _tooltipLabel.parent.worldBound.xMax;
            if (maxX > Screen.width)
            {
                // The extra 8 keeps a margin from the edge: on a 1920-wide screen, xMax 2000 gives
                // an overflow of 88, and left becomes pos.x - 88.
                float overflow = maxX - Screen.width + 8;
                _tooltipAnchor.style.left = pos.x - overflow;
            }
        }

        public void HideTooltip()
        {
            _tooltipAnchor.style.display = DisplayStyle.None;
            InterceptClicks = false;
        }

        public override void Close()
        {
            base.Close();
            InterceptClicks = false;
        }
    }
}
