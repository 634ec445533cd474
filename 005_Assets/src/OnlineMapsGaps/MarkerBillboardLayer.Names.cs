// The billboard drawer's map under the name it kept from the obfuscated build.
public partial class MarkerBillboardLayer
{
    private OnlineMaps KPLCLKCIEMM { get { return Map; } set { Map = value; } }
}
