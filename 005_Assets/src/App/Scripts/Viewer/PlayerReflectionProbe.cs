using UnityEngine;

namespace WelmeTor.Viewer
{
	/// <summary>
	/// Re-renders the probe only on frames where this object has moved since the last check.
	/// </summary>
	public class PlayerReflectionProbe : MonoBehaviour
	{
		private Vector3 lastPosition;

		private ReflectionProbe reflectionProbe;

		// Start is called before the first frame update
		void Start()
		{
			lastPosition = transform.position;
			reflectionProbe = GetComponent<ReflectionProbe>();
		}

		// Update is called once per frame
		void Update()
		{
			if (transform.position == lastPosition) return;
			lastPosition = transform.position;
			reflectionProbe.RenderProbe();
		}
	}
}
