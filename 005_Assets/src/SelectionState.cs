/*
 * Holds the current scene selection as a shared reactive value, starting at null.
 */
using UniRx;

public static class SelectionState
{
	public static ReactiveProperty<WelmeTor.UnityApp.Simulation.SceneGameObject> SelectedSceneObject = new ReactiveProperty<WelmeTor.UnityApp.Simulation.SceneGameObject>((WelmeTor.UnityApp.Simulation.SceneGameObject)null);
}
