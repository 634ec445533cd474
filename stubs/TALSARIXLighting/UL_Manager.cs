// Stand-in for the TALSARIX lighting core's manager: the scene's lighting settings (the layers its rays hit).
using UnityEngine;

public class UL_Manager : MonoBehaviour
{
    public static UL_Manager instance;

    public LayerMask layersToRayTrace = -1;

    private void OnEnable() => instance = this;

    private void OnDisable()
    {
        if (instance == this) instance = null;
    }
}
