// Stand-in for the Online Maps core's uGUI control base (absent from the repository).
using UnityEngine;

public abstract partial class OnlineMapsControlBaseUI<T> : OnlineMapsControlBase2D where T : Component
{
}
