using WelmeTor.UnityApp.Simulation;
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
    /// <summary>
    /// Concrete implementation of the Simulate SDK.
    /// Each virtual method here can be overriden in the Host or a Mod.
    /// For this simple example we will just log each call to the Hosts Unity console.
    /// </summary>
    public class SimulateSDKImpl : SimulateSDK
    {
        /// <summary>
        /// Objects switched off when the UI is hidden; nothing here turns them back on.
        /// </summary>
        public GameObject[] simulateUIComponents;

        /// <summary>
        /// Only logs the value; no range is checked or clamped.
        /// </summary>
        public override void SetRainStrength(float value) {
            Debug.Log($"Host: SetRainStrength {value}");
        }

        public override void ShowSimulateUI(bool show) {
            if (show == true) {
                Debug.LogWarning("Enable Simulate UI is not implemented!");
            }
            else {
                // Hiding deactivates every listed object; the array and each entry must be
                // non-null, or the loop throws.
                foreach (GameObject go in simulateUIComponents) {
                    go.SetActive(false);
                }
            }
        }

        public override void SetSnowStrength(float value) {
            Debug.Log($"Host: SetSnowStrength {value}");
        }
    }
}
