/*
 * Opens a fixed web address in the system browser when OpenURL is called.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
    public class PanelContent_About : PanelContentBase
    {
        public void OpenURL() => Application.OpenURL("https://studio.example");
	}
}
