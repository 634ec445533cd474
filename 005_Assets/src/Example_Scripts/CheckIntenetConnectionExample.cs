/*
 * On start, asks the map to check its server connection; the callback turns user control of the
 * map on or off to match the result and logs it.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/CheckIntenetConnectionExample")]
    public class CheckIntenetConnectionExample : MonoBehaviour
    {
        private void Start()
        {
            OnlineMaps.instance.CheckServerConnection(OnCheckConnectionComplete);
        }
        private void OnCheckConnectionComplete(bool hasConnection) { OnlineMapsControlBase.instance.allowUserControl = hasConnection; Debug.Log(hasConnection ? "Has connection" : "No connection"); }
    }
}
