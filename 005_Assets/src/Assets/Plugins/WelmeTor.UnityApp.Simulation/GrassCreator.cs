/*
 * Toggles the assigned manager object on and off each time the B key is released.
 */
namespace WelmeTor.UnityApp.Simulation
{
	using UnityEngine;

	public class GrassCreator : MonoBehaviour
	{
		public GameObject manager;

		private void Update()
		{
 if(Input.GetKeyUp(KeyCode.B)) manager.SetActive(!this.manager.activeSelf);

		}

		private void Start()
		{
 
		}
	}
}
