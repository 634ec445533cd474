// Stand-in for UnityEngine.UI.Text (uGUI).
namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
    }
}
