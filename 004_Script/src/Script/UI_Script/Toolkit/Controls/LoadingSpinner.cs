/*
 * Rotates an element about its Z axis while it is attached to a panel and its resolved display is
 * Flex. Attach, detach and geometry-change callbacks all lead into UpdateState. UpdateState either
 * starts an async per-frame loop tied to a new CancellationTokenSource or cancels and drops the
 * running one, so at most one loop runs at a time. Each frame the loop turns stopwatch time into
 * an angle through a shared ping-pong curve.
 */
using System.Diagnostics;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Controls
{
    public class LoadingSpinner : VisualElement
    {
        /// <summary>
        /// Zero tangents at both keys ease the value in and out between 0 and 1, and PingPong
        /// wrapping makes it run back down after 1, so the spinner turns a full circle forward and
        /// then back.
        /// </summary>
        private static AnimationCurve s_AnimationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f),
            new Keyframe(1f, 1f, 0f, 0f)) { preWrapMode = WrapMode.PingPong, postWrapMode = WrapMode.PingPong };

        private CancellationTokenSource _animationToken;
        private Stopwatch _stopwatch;
        private bool _inPanel;

        public new class UxmlFactory : UxmlFactory<LoadingSpinner, UxmlTraits> { }

        public new class UxmlTraits : VisualElement.UxmlTraits
        {
            private readonly UxmlFloatAttributeDescription _speedAttribute = new UxmlFloatAttributeDescription { name = "speed", defaultValue = 360 };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                (ve as LoadingSpinner)!.Speed = _speedAttribute.GetValueFromBag(bag, cc);
            }
        }

        public LoadingSpinner()
        {
            RegisterCallback<AttachToPanelEvent>(HandleAttachToPanel);
            RegisterCallback<DetachFromPanelEvent>(HandleDetachFromPanel);
            RegisterCallback<GeometryChangedEvent>(HandleGeometryChanged);
        }

        private void HandleAttachToPanel(AttachToPanelEvent evt)
        {
            _inPanel = true;
            UpdateState();
        }

        private void HandleDetachFromPanel(DetachFromPanelEvent evt)
        {
            _inPanel = false;
            UpdateState();
        }

        private void HandleGeometryChanged(GeometryChangedEvent evt)
        {
            if (_inPanel)
                UpdateState();
        }

        private void UpdateState()
        {
            // Setting display to None stops the loop the next time UpdateState runs, and showing
            // the spinner again restarts it from zero rotation.
            var needsRunning = resolvedStyle.display == DisplayStyle.Flex && _inPanel;
            var isRunning = _animationToken != null;

            if (isRunning && !needsRunning)
            {
                _animationToken.Cancel();
                _animationToken.Dispose();
                _animationToken = null;
            }
            else if (!isRunning && needsRunning)
            {
                _animationToken = new CancellationTokenSource();
                AnimateTask(_animationToken.Token).Forget();
            }
        }

        public float Speed { get; set; } = 360;

        private async UniTaskVoid AnimateTask(CancellationToken token)
        {
            transform.rotation = Quaternion.identity;

            _stopwatch ??= new Stopwatch();
            _stopwatch.Restart();

            while (!token.IsCancellationRequested)
            {
                await UniTask.NextFrame(token);
                var elapsedSeconds = (float)_stopwatch.Elapsed.TotalSeconds;
                // At Speed 360 one curve sweep of 0 to 360 degrees takes one second; for example,
                // 0.5 s evaluates the curve at 0.5 (180 degrees), and 1.5 s ping-pongs back to
                // 0.5, also 180 degrees.
                transform.rotation = Quaternion.Euler(0f, 0f, s_AnimationCurve.Evaluate(elapsedSeconds * Speed / 360) * 360);
            }
        }
    }
}
