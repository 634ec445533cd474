/*
 * Keeps a static reference to the live UIManager and forwards each change of the shared scene
 * selection to Notify_Select. The HandleSelection methods are static and take the same
 * SceneGameObject argument, but the subscription in Awake does not reach them.
 */
using UniRx;
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation;

public class UIManager : MonoBehaviour
{
	/// <summary>
	/// This is set in Awake, so it stays null until the component has woken. If several UIManagers
	/// exist, the last one to wake wins.
	/// </summary>
	public static UIManager Instance;

	public static void HandleSelection01(SceneGameObject sceneObject)
	{
	}

	public static void HandleSelection02(SceneGameObject sceneObject)
	{
	}

	public static void HandleSelection03(SceneGameObject sceneObject)
	{
	}

	private void Awake()
	{
		Instance = this;
		// ReactiveProperty sends its current value on subscribe, so Notify_Select runs
		// immediately, with null if nothing is selected yet. After that it runs on each distinct
		// change of selection.
		SelectionState.SelectedSceneObject.Subscribe(c => Notify_Select(c));
	}

	public static void Notify_Select(SceneGameObject sceneObject)
	{
	}

	public static void HandleSelection04(SceneGameObject sceneObject)
	{
	}

	public static void HandleSelection05(SceneGameObject sceneObject)
	{
	}

	public static void HandleSelection06(SceneGameObject sceneObject)
	{
	}

	public static void HandleSelection07(SceneGameObject sceneObject)
	{
	}

	public static void HandleSelection08(SceneGameObject sceneObject)
	{
	}

	public static void HandleSelection09(SceneGameObject sceneObject)
	{
	}

	public static void HandleSelection10(SceneGameObject sceneObject)
	{
	}

	public static void HandleSelection11(SceneGameObject sceneObject)
	{
	}

	public static void HandleSelection12(SceneGameObject sceneObject)
	{
	}

	public static void HandleSelection13(SceneGameObject sceneObject)
	{
	}

	public static void HandleSelection14(SceneGameObject sceneObject)
	{
	}

	public static void HandleSelection15(SceneGameObject sceneObject)
	{
	}

	public static void HandleSelection16(SceneGameObject sceneObject)
	{
	}

	public static void HandleSelection17(SceneGameObject sceneObject)
	{
	}

	public static void HandleSelection18(SceneGameObject sceneObject)
	{
	}
}
