// Stand-in for Battlehub's SceneViewModel: the scene window's view model.
namespace Battlehub.RTEditor.ViewModels
{
    public class SceneViewModel : ViewModel
    {
    }
}
