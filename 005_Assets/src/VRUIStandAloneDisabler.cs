/*
 * Polls each frame until the app reports standalone mode, then once sets the global user height to
 * 1.75 and deactivates every listed object.
 */
using System.Collections.Generic;
using UnityEngine;

public class VRUIStandAloneDisabler : MonoBehaviour {

    public List<GameObject> thingsToDisable;
    /// <summary>
    /// Keeps the actions from repeating after the first time the standalone flag is true.
    /// </summary>
    bool disabledOnce = false;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {

        if (!disabledOnce && WelmeTor.UnityApp.GlobalData.Options.IsStandalone )
        {
            ReactiveStruct.SetGlobalValue("KBUI", "UserHeight", 1.75f);

            foreach (var xs in this.thingsToDisable)
            {
                xs.SetActive(false);
            }

            disabledOnce = true;
        }
    }
}
