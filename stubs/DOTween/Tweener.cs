// Stand-in for DOTween's Tweener: moves a value from its start to an end value over a duration (or at a speed).
using System;

namespace DG.Tweening
{
    public class Tweener : Tween
    {
        private readonly Func<float> distance;
        private readonly Action start;
        private readonly Action<float> apply;
        private readonly float durationOrSpeed;
        private float elapsed;
        private bool started;

        internal Tweener(float durationOrSpeed, Action start, Action<float> apply, Func<float> distance)
        {
            this.durationOrSpeed = durationOrSpeed;
            this.start = start;
            this.apply = apply;
            this.distance = distance;
        }

        private float Duration => speedBased ? (durationOrSpeed <= 0f ? 0f : distance() / durationOrSpeed) : durationOrSpeed;

        internal override bool IsComplete => started && elapsed >= Duration;

        internal override float Advance(float dt)
        {
            if (!started) { start(); started = true; }
            float duration = Duration;
            elapsed += dt;
            // Progress is linear here; DOTween eases with OutQuad by default.
            apply(duration <= 0f ? 1f : Math.Min(1f, elapsed / duration));
            return elapsed >= duration ? elapsed - duration : -1f;
        }
    }
}
