using UnityEngine;
using UMod;

namespace UMod.Example
{
    public class Ex03_UnloadMod : MonoBehaviour
    {
        // the host from a loaded mod
        public ModHost loadedHost;

		/// <summary>
		/// loadedHost must be assigned before Start runs, or UnloadMod throws
		/// NullReferenceException.
		/// </summary>
		private void Start()
		{
		    bool b = false;
		    loadedHost.UnloadMod(b);
		}
    }
}
