/*
 * Base component that makes each subclass supply its own generate-or-update step.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.AssetsLibrary
{
	public abstract class MachineComponent:MonoBehaviour
	{
		public abstract void GenerateOrUpdate();
	}
}
