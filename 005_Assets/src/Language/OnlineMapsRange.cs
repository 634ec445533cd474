using System;

/// <summary>
/// Class which represents an interval.
/// </summary>
[Serializable]
public partial class OnlineMapsRange
{
    public float max = float.MaxValue;
    public float maxLimit = 20.999f;
    public float min = float.MinValue;
    public float minLimit = 1;

    /// <summary>
    /// Sets new values of the interval.
    /// </summary>
    /// <param name="min">Minimal value</param>
    /// <param name="max">Max value</param>
    /// <returns>True if the value is changed, otherwise - false</returns>
    public bool TrySetBoundsExact(float min, float max)
    {
        var changed = false;
        // Each bound is compared separately; true means at least one differed by more than
        // float.Epsilon.
        if (Math.Abs(min - this.min) > float.Epsilon)
        {
            this.min = min;
            changed = true;
        }

        if (Math.Abs(max - this.max) > float.Epsilon)
        {
            this.max = max;
            changed = true;
        }

        return changed;
    }

    public bool IsWithinBounds(float val)
    {
        // Both ends are inclusive; NaN fails every comparison, so it is never within bounds.
        return val >= min && val <= max;
    }

    public override string ToString()
    {
        return string.Format("Min: {0}, Max: {1}", min, max);
    }

    /// <summary>
    /// Validates a value. If it is outside the interval, returns the border.
    /// </summary>
    /// <param name="val">Value</param>
    /// <returns></returns>
    public float ClampToBounds(float val)
    {
        // Min is applied before max, so if min exceeds max the result is max: min 5, max 3 gives
        // 3.
        if (val < min) val = min;
        if (val > max) val = max;
        return val;
    }

    /// <summary>
    /// A call with no arguments binds here, not to the defaulted constructor; both yield the same
    /// values.
    /// </summary>
    public OnlineMapsRange()
    {
    }

    /// <summary>
    /// Constructor of the class
    /// </summary>
    /// <param name="min">Minimum value</param>
    /// <param name="max">Maximum value</param>
    /// <param name="minLimit">Lower limit of the minimum value</param>
    /// <param name="maxLimit">Upper limit of the maximum value</param>
    public OnlineMapsRange(float min = float.MinValue, float max = float.MaxValue,
        float minLimit = 1, float maxLimit = 20.999f)
    {
        this.min = min;
        this.max = max;
        this.maxLimit = maxLimit;
        this.minLimit = minLimit;
    }
}
