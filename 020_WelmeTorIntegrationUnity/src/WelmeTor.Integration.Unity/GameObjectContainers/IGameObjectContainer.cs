namespace WelmeTor.Integration.Unity
{
	/// <summary>
	/// What a LayerController holds: a piece of the cache that builds its GameObjects under the layer's GameObject
	/// (Rendering, Inspection and Prefab containers).
	/// </summary>
	public interface IGameObjectContainer
	{
		void BuildGameObjects(LayerController layerController);
	}
}
