// Stand-in for the Online Maps core's uGUI control base (absent from the repository).
using UnityEngine;

public abstract partial class OnlineMapsControlBaseUI<T> : OnlineMapsControlBase2D where T : Component
{
    /// <summary>The UI component that shows the map.</summary>
    protected T mapRenderer;

    protected override void Awake()
    {
        base.Awake();
        mapRenderer = GetComponent<T>();
    }
}
