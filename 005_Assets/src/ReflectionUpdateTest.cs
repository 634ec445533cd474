/*
 * Asks the HDRP reflection data on this GameObject to re-render its probe on the next update, on
 * demand; Start must cache that component before ReflectionUpdate is called.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace WelmeTor.UnityApp.Simulation
{
    public class ReflectionUpdateTest : MonoBehaviour
    {
        ReflectionProbe rp;
        HDAdditionalReflectionData reflexionData;

        private void Start()
        {
            reflexionData = GetComponent<HDAdditionalReflectionData>();
        }

        public void ReflectionUpdate()
        {
            reflexionData.RequestRenderNextUpdate();
        }
    }
}
