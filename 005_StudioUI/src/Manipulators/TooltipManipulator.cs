/*
 * Drives a tooltip handler from the target's mouse events. Enter starts a delayed show on a fresh
 * cancellation source and cancels any earlier one. Leave hides the tooltip and cancels the pending
 * show, so a quick pass never shows it. A click can show the tooltip at once when allowClick is
 * set, and can stop the click's propagation according to the tooltip data.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.UI.Handler;
using UnityEngine.UIElements;

namespace Studio.UI.Manipulators
{
    /// <summary>
    /// Shows the tooltip through the handler once the pointer has rested on the target for the delay, and hides it on leave.
    /// </summary>
    public class TooltipManipulator<TTooltip> : Manipulator where TTooltip : ITooltipData
    {
        public TTooltip TooltipData { get; set; }

        private readonly ITooltipHandler<TTooltip> _tooltipHandler;
        private readonly float _timeDelay;
        private readonly bool _allowClick;
        private CancellationTokenSource _cancellationTokenSource;

        public TooltipManipulator(ITooltipHandler<TTooltip> tooltipHandler, TTooltip tooltipData, float timeDelay = 0.5f,
            bool allowClick = false)
        {
            _tooltipHandler = tooltipHandler;
            TooltipData = tooltipData;
            _timeDelay = timeDelay;
            _allowClick = allowClick;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<MouseEnterEvent>(HandleMouseEnter);
            target.RegisterCallback<MouseLeaveEvent>(HandleMouseLeave);
            target.RegisterCallback<ClickEvent>(HandleClick);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<MouseEnterEvent>(HandleMouseEnter);
            target.UnregisterCallback<MouseLeaveEvent>(HandleMouseLeave);
            target.UnregisterCallback<ClickEvent>(HandleClick);
        }

        private async UniTask ShowTooltipAfterDelay(CancellationToken cancellationToken)
        {
            // When the token is cancelled, the Delay ends by cancellation and ShowTooltip is
            // skipped.
            await UniTask.Delay(TimeSpan.FromSeconds(_timeDelay), cancellationToken: cancellationToken);
            _tooltipHandler.ShowTooltip(TooltipData);
        }

        private void HandleMouseEnter(MouseEnterEvent evt)
        {
            // Cancelling before replacing the source leaves at most one pending show.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            ShowTooltipAfterDelay(_cancellationTokenSource.Token).Forget();
        }

        private void HandleMouseLeave(MouseLeaveEvent evt)
        {
            // Hide runs even if the tooltip was never shown, and it also hides a tooltip shown by
            // a click.
            _tooltipHandler.HideTooltip();
            _cancellationTokenSource?.Cancel();
        }

        private void HandleClick(ClickEvent evt)
        {
            if (_allowClick)
                _tooltipHandler.ShowTooltip(TooltipData);

            // This check runs whether or not allowClick is set. TooltipData is read at click time,
            // so a value replaced through the setter takes effect.
            if (TooltipData.StopClickPropagation && (evt.ctrlKey || evt.commandKey))
                evt.StopImmediatePropagation();
        }
    }
}
