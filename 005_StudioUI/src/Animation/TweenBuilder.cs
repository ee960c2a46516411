/*
 * Composes timelines of progress callbacks and hands them to Tween for playing. Each Step holds an
 * absolute start and length. AddSequential shifts the other builder's steps by this builder's
 * Duration, and AddConcurrent merges them and keeps the longer Duration. Reverse mirrors start
 * times and inverts progress. Play copies the steps into a Tween and gives its Update to the
 * runner. Empty is the default struct, whose null step array reads as no steps.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Studio.UI.Animation
{
    /// <summary>
    /// A timeline of steps; each step is handed its progress from 0 to 1 while its time runs, a callback is a step of no
    /// length. Every method returns a new builder.
    /// </summary>
    public struct TweenBuilder
    {
        internal readonly struct Step
        {
            public readonly float Start;
            public readonly float Duration;
            public readonly Action<float> Apply;

            public Step(float start, float duration, Action<float> apply)
            {
                Start = start;
                Duration = duration;
                Apply = apply;
            }
        }

        private readonly Step[] _steps;

        private float Duration { get; }

        public static TweenBuilder Empty => default;

        private Step[] Steps => _steps ?? Array.Empty<Step>();

        public TweenBuilder(float duration, Action<float> apply) : this(new[] { new Step(0f, duration, apply) }, duration)
        {
        }

        private TweenBuilder(Step[] steps, float duration)
        {
            _steps = steps;
            Duration = duration;
        }

        public TweenBuilder AddConcurrent(ref TweenBuilder other)
        {
            // Durations don't add here: two 1-second tweens run together last 1 second.
            return new TweenBuilder(Steps.Concat(other.Steps).ToArray(), Mathf.Max(Duration, other.Duration));
        }

        public TweenBuilder AddSequential(ref TweenBuilder other)
        {
            // Example: this builder lasts 2 and the other has a step at 0.5. That step moves to
            // 2.5, and the result lasts 2 plus the other's Duration.
            float offset = Duration;
            return new TweenBuilder(Steps.Concat(other.Steps.Select(s => new Step(s.Start + offset, s.Duration, s.Apply))).ToArray(),
                Duration + other.Duration);
        }

        public TweenBuilder AddCallback(Action callback)
        {
            // A zero-length step placed at the current end. Tween gives it progress 1 and marks it
            // done, so the callback runs once.
            var step = new TweenBuilder(0f, _ => callback());
            return AddSequential(ref step);
        }

        public TweenBuilder AddDelay(float delay)
        {
            // Only the length grows and no step is added, so a trailing delay just postpones the
            // end.
            return new TweenBuilder(Steps, Duration + delay);
        }

        public TweenBuilder Reverse()
        {
            float duration = Duration;
            // Mirroring example: in a 2-second tween, a step at 0.5 lasting 1 starts at 2 - 0.5 -
            // 1 = 0.5 and sees 1 - p. Leading delays of the original become trailing ones.
            return new TweenBuilder(Steps.Select(s => new Step(duration - s.Start - s.Duration, s.Duration, p => s.Apply(1f - p)))
                .ToArray(), duration);
        }

        /// <summary>
        /// Plays the tween count times in a row, every second time backwards.
        /// </summary>
        public TweenBuilder PingPong(int count)
        {
            // A count of 0 or less yields Empty. A count of 3 plays forward, backward, forward and
            // lasts three times Duration.
            TweenBuilder result = Empty;
            TweenBuilder reversed = Reverse();
            for (int i = 0; i < count; i++)
            {
                TweenBuilder leg = i % 2 == 0 ? this : reversed;
                result = result.AddSequential(ref leg);
            }

            return result;
        }

        public Tween Play(ITweenRunner runner)
        {
            var tween = new Tween(Steps, Duration);
            runner.Run(tween.Update);
            return tween;
        }
    }

    public enum TweenCancellationAction
    {
        Stop,
        Complete
    }
}
