// Stand-in for TMPro.TextMeshPro: text drawn in the 3D scene.
namespace TMPro
{
    public class TextMeshPro : TMP_Text
    {
    }
}
