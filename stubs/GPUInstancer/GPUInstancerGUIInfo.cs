// Stand-in for GPU Instancer's GUI info component.
using UnityEngine;

namespace GPUInstancer
{
    public class GPUInstancerGUIInfo : MonoBehaviour
    {
    }
}
