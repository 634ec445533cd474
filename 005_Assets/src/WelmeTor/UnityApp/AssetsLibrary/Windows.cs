/*
 * Positions and rotates a window model's child parts from a thickness and an angle; an inspector
 * context-menu command copies the slider values into both setters.
 */
namespace WelmeTor.UnityApp.AssetsLibrary
{
	using UnityEngine;

	public class Windows : MonoBehaviour
	{
		[SerializeField] private Transform m_front = null;
		[SerializeField] private Transform m_middle = null;
		[SerializeField] private Transform m_back = null;
		[SerializeField] private Transform m_right = null;
		[SerializeField] private Transform m_left = null;

		private float m_angleOfWindow;
		private float m_thickness = 0.12f;

		[Range(0.1f, 0.8f)] public float debug_thickness = 0.12f;
		[Range(0f, 75f)] public float debug_Angles;

		public float AngleOfWindow
		{
			get
			{
				return m_angleOfWindow;
			}

			set
			{
				m_angleOfWindow = value;
				m_right.localEulerAngles = new Vector3(0, m_angleOfWindow, 0);
				// Mirrored: the left part turns by the negative of the same angle.
				m_left.localEulerAngles = new Vector3(0, -m_angleOfWindow, 0);
			}
		}

		public float Thickness
		{
			get
			{
				return m_thickness;
			}
			set
			{
				m_thickness = value;

				// Scale is relative to a base thickness of 0.12, so a thickness of 0.24 gives a Z
				// scale of 2.
				m_middle.localScale = new Vector3(1, 1, m_thickness / 0.12f);
				// Front and back sit at plus and minus half the thickness, e.g. ±0.12 for 0.24.
				m_front.transform.localPosition = new Vector3(0, 0, m_thickness / 2f);
				m_back.transform.localPosition = new Vector3(0, 0, -m_thickness / 2f);
			}
		}

		[ContextMenu("Apply Settings")]
		public void SetThickness()
		{
			Thickness = debug_thickness;
			AngleOfWindow = debug_Angles;
		}
	}
}
