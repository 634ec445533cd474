/*
 * Declares an empty Unity component that adds no fields or behaviour of its own.
 */
namespace WelmeTor.UnityApp.Simulation
{
	public class PanelContent_Time : UnityEngine.MonoBehaviour
	{

	}
}
