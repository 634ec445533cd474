using UnityEngine;

/// <summary>
/// ExecuteInEditMode makes OnEnable run in the editor as well as in play mode.
/// </summary>
[ExecuteInEditMode]
public class AddSecondaryUVSet : MonoBehaviour { 

	// Use this for initialization
	void OnEnable () {
	}
	
}
