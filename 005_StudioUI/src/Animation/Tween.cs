using System.Linq;
using System.Threading;
using UnityEngine;

namespace Studio.UI.Animation
{
    /// <summary>
    /// A playing TweenBuilder: each update applies the steps that have begun, in the order they begin.
    /// </summary>
    public class Tween
    {
        private readonly TweenBuilder.Step[] _steps;
        private readonly bool[] _done;
        private readonly float _duration;
        private float _time;
        private bool _stopped;

        internal Tween(TweenBuilder.Step[] steps, float duration)
        {
            _steps = steps.OrderBy(s => s.Start).ToArray();
            _done = new bool[_steps.Length];
            _duration = duration;
        }

        internal bool Update(float deltaTime)
        {
            if (_stopped)
                return false;

            _time += deltaTime;
            // At the end every step is finished, whatever rounding the summed start times carry.
            float time = _time >= _duration ? float.PositiveInfinity : _time;
            for (int i = 0; i < _steps.Length; i++)
            {
                TweenBuilder.Step step = _steps[i];
                if (_done[i] || time < step.Start)
                    continue;

                float progress = step.Duration > 0f ? Mathf.Clamp01((time - step.Start) / step.Duration) : 1f;
                step.Apply(progress);
                _done[i] = progress >= 1f;
            }

            _stopped = _time >= _duration;
            return !_stopped;
        }

        /// <summary>
        /// Once the token is cancelled the tween stops where it is, or with Complete jumps to its end first.
        /// </summary>
        public void UseCancellationToken(CancellationToken cancellationToken,
            TweenCancellationAction action = TweenCancellationAction.Stop)
        {
            cancellationToken.Register(() =>
            {
                if (action == TweenCancellationAction.Complete)
                    Update(float.PositiveInfinity);
                _stopped = true;
            });
        }
    }
}
