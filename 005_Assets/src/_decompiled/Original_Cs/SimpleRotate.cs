using UnityEngine;

namespace UMod.Example
{
	public class SimpleRotate : MonoBehaviour
	{
		public enum AxisSelection
		{
			X,
			XY,
			XYZ,
			Y,
			YZ,
			Z
		}

		/// <summary>
		/// Each axis gets its own bit so that multi-axis selections can be combined with OR and
		/// tested independently.
		/// </summary>
		[System.Flags]
		private enum RotationMask
		{
			X = 1,
			Y = 2,
			Z = 4
		}

		public AxisSelection rotateAxis = AxisSelection.Y;

		public float rotateSpeed = 20f;

		/// <summary>
		/// Converts the inspector choice into a bit mask; an out-of-range enum value yields an
		/// empty mask, so no axis rotates.
		/// </summary>
		private RotationMask GetRotationMask()
		{
			switch (rotateAxis)
			{
			case AxisSelection.X:
				return RotationMask.X;
			case AxisSelection.XY:
				return RotationMask.X | RotationMask.Y;
			case AxisSelection.XYZ:
				return RotationMask.X | RotationMask.Y | RotationMask.Z;
			case AxisSelection.Y:
				return RotationMask.Y;
			case AxisSelection.YZ:
				return RotationMask.Y | RotationMask.Z;
			case AxisSelection.Z:
				return RotationMask.Z;
			default:
				return (RotationMask)0;
			}
		}

		public void Update()
		{
			// Scales the speed by frame time so that rotation is per second, e.g. 20 × 0.02 s =
			// 0.4 degrees this frame.
			float num = rotateSpeed * Time.deltaTime;
			RotationMask rotationMask = GetRotationMask();
			float x = (((rotationMask & RotationMask.X) != 0) ? num : 0f);
			float y = (((rotationMask & RotationMask.Y) != 0) ? num : 0f);
			float z = (((rotationMask & RotationMask.Z) != 0) ? num : 0f);
			// Rotates about world axes, not the object's own tilted axes.
			base.transform.Rotate(x, y, z, Space.World);
		}
	}
}
