// Stand-in for Battlehub's SceneView: the view of the scene window.
namespace Battlehub.RTEditor.Views
{
    public class SceneView : View
    {
    }
}
