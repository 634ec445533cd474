// Stand-in for the Online Maps core's uGUI Image control (absent from the repository): the map shown in an Image.
using UnityEngine.UI;

public partial class OnlineMapsUIImageControl : OnlineMapsControlBaseUI<Image>
{
}
