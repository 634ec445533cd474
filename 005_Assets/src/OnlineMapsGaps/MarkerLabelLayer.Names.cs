// The map of the marker buffer drawer under the name one of its fragments kept from the obfuscated build.
public partial class MarkerLabelLayer
{
    private OnlineMaps KPLCLKCIEMM { get { return Map; } }
}
