/*
 * Shows a tooltip through ITooltipService once the pointer has rested on the target for a delay,
 * hides it on leave, and can show it at once on click. Each enter cancels any pending delay and
 * starts a new one with a fresh CancellationTokenSource. Leave hides the tooltip and cancels that
 * source, so a delayed show cannot fire after the pointer has gone.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Script.Services;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit {
    public class TooltipManipulator : Manipulator {
        public string TooltipText { get; set; }
        public string HelpLink { get; set; }
        public KeyboardShortcutItemT ShortcutItem { get; set; }
        public bool Enabled { get; set; } = true;

        private readonly ITooltipService _tooltipService;
        private readonly float _timeDelay;
        private readonly bool _allowClick;
        private CancellationTokenSource _cancellationTokenSource;

        public TooltipManipulator(
            ITooltipService tooltipService,
            string tooltipText = null, KeyboardShortcutItemT shortcut = KeyboardShortcutItemT.None, string customHelpUri = null,
            float timeDelay = 0.5f,
            bool allowClick = false) {
            this._tooltipService = tooltipService;
            this.TooltipText = tooltipText;
            this.ShortcutItem = shortcut;
            this.HelpLink = customHelpUri;
            this._allowClick = allowClick;
            this._timeDelay = timeDelay;
        }

        protected override void RegisterCallbacksOnTarget() {
            this.target.RegisterCallback<MouseEnterEvent>(MouseEnter);
            this.target.RegisterCallback<MouseLeaveEvent>(MouseLeave);
            this.target.RegisterCallback<ClickEvent>(MouseClick);
        }

        protected override void UnregisterCallbacksFromTarget() {
            this.target.UnregisterCallback<MouseEnterEvent>(MouseEnter);
            this.target.UnregisterCallback<MouseLeaveEvent>(MouseLeave);
            this.target.UnregisterCallback<ClickEvent>(MouseClick);
        }

        private async UniTask ShowTooltipAfterDelay(CancellationToken cancellationToken) {
            await UniTask.Delay(TimeSpan.FromSeconds(_timeDelay), cancellationToken: cancellationToken);
            ShowTooltip();
        }

        private void MouseEnter(MouseEnterEvent e) {
            try {
                // Cancelling the previous source first means only the latest enter can lead to a
                // show. The source is created even when Enabled is false, so a later leave still
                // has one to cancel; Enabled is read only here, so turning it off during the delay
                // does not stop a pending show.
                _cancellationTokenSource?.Cancel();
                this._cancellationTokenSource = new CancellationTokenSource();
                if (Enabled) {
                    ShowTooltipAfterDelay(_cancellationTokenSource.Token).Forget();
                }
            }
            catch (TaskCanceledException) {
                // do nothing since the app has exited
            }
        }

        private void MouseLeave(MouseLeaveEvent e) {
            this._tooltipService.HideTooltip();
            this._cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// With allowClick a click shows the tooltip at once, ignoring both Enabled and the delay.
        /// </summary>
        private void MouseClick(ClickEvent evt) {
            if (_allowClick) {
                ShowTooltip();
            }

            // When a HelpLink is set, a ctrl or command click is kept from reaching any other
            // handlers.
            if (!string.IsNullOrEmpty(this.HelpLink)) {
                if (evt.ctrlKey || evt.commandKey) {
                    evt.StopImmediatePropagation();
                }
            }
        }

        private void ShowTooltip() {
            // An explicit TooltipText wins; null falls back to the element's own tooltip string,
            // while an empty string is still used as it is.
            this._tooltipService.ShowTooltip(TooltipText ?? target.tooltip, ShortcutItem, HelpLink);
        }
    }
}
