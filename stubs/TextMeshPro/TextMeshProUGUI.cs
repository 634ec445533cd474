// Stand-in for TMPro.TextMeshProUGUI: the TextMeshPro text of a UI canvas.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text { }
}
