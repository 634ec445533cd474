// OnlineMapsRange's members under the names its callers use.
public partial class OnlineMapsRange
{
    /// <summary>
    /// All four names test the same bounds through IsWithinBounds.
    /// </summary>
    public bool InRange(float value) { return IsWithinBounds(value); }
    public bool Contains(float value) { return IsWithinBounds(value); }
    public bool IsInRange(float value) { return IsWithinBounds(value); }
    public bool IsWithinLimits(float value) { return IsWithinBounds(value); }
}
