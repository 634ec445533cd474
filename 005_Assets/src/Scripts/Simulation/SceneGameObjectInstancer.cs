/*
 * Scene object type adding a template instance ID that starts at long.MaxValue.
 */
namespace WelmeTor.UnityApp.Simulation
{
    public class SceneGameObjectInstancer : SceneGameObject
    {
        public long templateInstanceID = long.MaxValue;
    }
}
