// OnlineMapsRange's members under the names its callers use (several kept from the obfuscated build).
public partial class OnlineMapsRange
{
    public bool InRange(float value) { return IsWithinBounds(value); }
    public bool Contains(float value) { return IsWithinBounds(value); }
    public bool IsInRange(float value) { return IsWithinBounds(value); }
    public bool IsWithinLimits(float value) { return IsWithinBounds(value); }
    public bool AHCDACBMBEN(float value) { return IsWithinBounds(value); }
    public float MCGFNCHGIIN(float value) { return ClampToBounds(value); }
    public float AIGLLDFACLA { get { return max; } }
    public int DFBAMKLGGEM { get { return (int)min; } }
}
