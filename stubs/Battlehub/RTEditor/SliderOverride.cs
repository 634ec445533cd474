// Stand-in for Battlehub's SliderOverride: the slider of a RangeEditor.
namespace Battlehub.RTEditor
{
    public class SliderOverride : UnityEngine.UI.Slider
    {
    }
}
