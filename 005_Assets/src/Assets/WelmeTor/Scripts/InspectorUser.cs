/*
 * Abstract Unity component base class; every concrete subclass must implement its own
 * SetupInspector logic.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
    public abstract class InspectorUser : MonoBehaviour
    {
        public abstract void SetupInspector();
    }
}
