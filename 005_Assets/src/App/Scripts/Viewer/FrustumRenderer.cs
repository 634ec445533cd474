/*
 * Reshapes a box-like mesh into TargetCam's view volume, from the near plane to half the far
 * plane, and can give that camera a render texture.
 */
using UnityEngine;

namespace WelmeTor.Viewer
{
	public class FrustumRenderer : MonoBehaviour
	{
		public Camera TargetCam;
		public MeshFilter FrustumMesh;


		/// <summary>
		/// Vertices are sorted into four corners by the sign of x and y, and those at the mesh's
		/// maximum z take the far corners. Bounds still come from the old mesh until the new
		/// vertices are assigned. Corners arrive as bottom-left, top-left, top-right, bottom-right.
		/// </summary>
		public void UpdateFrustum()
		{
			Mesh mesh = FrustumMesh.mesh;
			Vector3[] vertices = mesh.vertices;

			Vector3[] frustum1 = new Vector3[4];
			TargetCam.CalculateFrustumCorners(
				TargetCam.rect,
				TargetCam.nearClipPlane,
				Camera.MonoOrStereoscopicEye.Mono,
				frustum1
			);

			Vector3[] frustum2 = new Vector3[4];
			TargetCam.CalculateFrustumCorners(
				TargetCam.rect,
				TargetCam.farClipPlane / 2,
				Camera.MonoOrStereoscopicEye.Mono,
				frustum2
			);

			for (int i = 0; i < vertices.Length; i++)
			{
				var vert = vertices[i];
				if (vert.x > 0)
				{
					if (vert.y > 0)
					{
						if (vert.z == mesh.bounds.max.z)
						{
							vertices[i] = frustum2[2];
						}
						else
						{
							vertices[i] = frustum1[2];
						}
					}
					else
					{
						if (vert.z == mesh.bounds.max.z)
						{
							vertices[i] = frustum2[3];
						}
						else
						{
							vertices[i] = frustum1[3];
						}
					}
				}
				else
				{
					if (vert.y > 0)
					{
						if (vert.z == mesh.bounds.max.z)
						{
							vertices[i] = frustum2[1];
						}
						else
						{
							vertices[i] = frustum1[1];
						}
					}
					else
					{
						if (vert.z == mesh.bounds.max.z)
						{
							vertices[i] = frustum2[0];
						}
						else
						{
							vertices[i] = frustum1[0];

						}
					}
				}
			}
			mesh.vertices = vertices;

			mesh.RecalculateBounds();
			mesh.RecalculateNormals();
		}

		public RenderTexture SetRenderTexture()
		{
			if (TargetCam.targetTexture != null)
				return TargetCam.targetTexture;

			// An existing target texture is kept; otherwise an 800x450 texture is assigned.
			var rt = new RenderTexture(800, 450, 24, RenderTextureFormat.ARGB32);
			TargetCam.targetTexture = rt;
			return rt;
		}

	}
}
