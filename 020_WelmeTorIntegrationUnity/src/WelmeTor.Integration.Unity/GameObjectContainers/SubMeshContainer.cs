/*
 * Holds vertex data and one triangle index array per submesh, and lazily builds two Unity meshes:
 * one with a submesh per array, and one with all the arrays merged into a single submesh. Each
 * mesh is cached on first call, so later edits to the arrays do not reach a mesh that has already
 * been built.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WelmeTor.Integration.Unity
{
	public class SubMeshContainer
	{
		public Vector3[] Vertices;
		public Vector3[] Normals;
		public Vector2[] UVs; //For now.
		public Color[] Colors;

		public List<int> MaterialIds = new List<int>();
		public List<int[]> Trangles = new List<int[]>();

		/// <summary>
		/// Colors stays null unless it is assigned, and then the meshes get no vertex colours.
		/// </summary>
		public SubMeshContainer(int verticesCount)
		{
			Vertices = new Vector3[verticesCount];
			Normals = new Vector3[verticesCount];
			UVs = new Vector2[verticesCount];
		}

		private Mesh _mesh;
		private Mesh _wholeMesh;

		public Mesh GetMesh()
		{
			if (_mesh != null)
			{
				return _mesh;
			}

			var mesh = new Mesh
			{
				subMeshCount = Trangles.Count,
				vertices = Vertices,
				normals = Normals,
				uv = UVs
			};

			if (Colors != null)
			{
				mesh.colors = Colors;
			}

			for (int i = 0; i < Trangles.Count; i++)
			{
				mesh.SetTriangles(Trangles[i], i, false);
			}

			_mesh = mesh;

			return _mesh;
		}

		public Mesh GetMeshAsWholeMesh()
		{
			if (_wholeMesh != null)
			{
				return _wholeMesh;
			}

			var mesh = new Mesh
			{
				subMeshCount = 1,
				vertices = Vertices,
				normals = Normals,
				uv = UVs
			};

			if (Colors != null)
			{
				mesh.colors = Colors;
			}

			var indices = new List<int>();

			foreach (var triangle in Trangles)
			{
				// For example, arrays of 3 and 6 indices become one submesh of 9 indices.
				indices.AddRange(triangle);
			}

			mesh.SetTriangles(indices, 0, false);

			_wholeMesh = mesh;

			return _wholeMesh;
		}
	}
}
