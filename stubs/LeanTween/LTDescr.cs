// Stand-in for LeanTween's LTDescr: one tween (from its start value to its end value over a time, eased), with its
// start and completion callbacks.
using System;
using UnityEngine;

public class LTDescr
{
    internal GameObject Target;
    internal Action<float> Apply;
    internal float Time;
    internal float Elapsed;
    internal bool Started;
    internal Func<float, float> Ease = t => t;
    internal Action OnStart;
    internal Action OnComplete;

    public LTDescr setOnStart(Action onStart) { OnStart = onStart; return this; }
    public LTDescr setOnComplete(Action onComplete) { OnComplete = onComplete; return this; }
    public LTDescr setEaseInCubic() { Ease = t => t * t * t; return this; }
    public LTDescr setEaseOutCubic() { Ease = t => 1f - Mathf.Pow(1f - t, 3f); return this; }
    public LTDescr setEaseInOutCubic() { Ease = t => t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f; return this; }
    public LTDescr setEaseInExpo() { Ease = t => t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f); return this; }
    public LTDescr setEaseOutExpo() { Ease = t => t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t); return this; }
    public LTDescr setEaseOutElastic()
    {
        Ease = t => t <= 0f ? 0f : t >= 1f ? 1f : Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * (2f * Mathf.PI / 3f)) + 1f;
        return this;
    }

    // Advances the tween; true when it has finished.
    internal bool Step(float deltaTime)
    {
        if (!Started) { Started = true; OnStart?.Invoke(); }
        Elapsed += deltaTime;
        var t = Time <= 0f ? 1f : Mathf.Clamp01(Elapsed / Time);
        Apply(Ease(t));
        if (t < 1f) return false;
        OnComplete?.Invoke();
        return true;
    }
}
