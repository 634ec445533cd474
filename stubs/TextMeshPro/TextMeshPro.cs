// Stand-in for TMPro.TextMeshPro: text placed in the 3D scene (no glyphs are drawn).
namespace TMPro
{
    public class TextMeshPro : TMP_Text
    {
    }
}
