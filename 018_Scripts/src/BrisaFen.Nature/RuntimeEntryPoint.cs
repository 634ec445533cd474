using UnityEngine;

namespace BrisaFen.Nature
{
    /// <summary>
    /// The nature runtime's start in the scene: EntryPoint is the enabled one, Resources what it shares with the shaders.
    /// </summary>
    public class RuntimeEntryPoint : MonoBehaviour
    {
        public static RuntimeEntryPoint EntryPoint { get; private set; }

        public RuntimeResources Resources { get; } = new RuntimeResources();

        void OnEnable()
        {
            EntryPoint = this;
        }

        void OnDisable()
        {
            if (EntryPoint == this) EntryPoint = null;
        }
    }
}
