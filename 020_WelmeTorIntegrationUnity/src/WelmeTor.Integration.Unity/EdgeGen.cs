using UnityEngine;
using System.Collections.Generic;

namespace WelmeTor.Integration.Unity
{
	/// <summary>
	/// Builds line submeshes that draw a mesh's outline edges, and snaps points to those edges.
	/// </summary>
	public static class EdgeGen
	{
		/// <summary>
		/// Two vertex indices into a shared vertex array. The array reference lets comparers look
		/// up positions.
		/// </summary>
		private struct Edge
		{
			public Vector3[] Vertices;
			public int X;
			public int Y;
			public Edge(Vector3[] vertices, int x, int y)
			{
				Vertices = vertices;
				X = x;
				Y = y;
			}
		}
		/// <summary>
		/// Compares edges by vertex index, ignoring direction. The hash X + Y is symmetric, so
		/// (a,b) and (b,a) land in the same bucket.
		/// </summary>
		private class EdgeIndexComparer : IEqualityComparer<Edge>
		{
			public int GetHashCode(Edge e)
			{
				return e.X + e.Y;
			}
			public bool Equals(Edge x, Edge y)
			{
				return (x.X == y.X && x.Y == y.Y) || (x.X == y.Y && x.Y == y.X);
			}
		}
		/// <summary>
		/// Compares edges by vertex position, ignoring direction. Edges whose vertices were split
		/// by index but sit at the same spots count as one.
		/// </summary>
		private class EdgePointComparer : IEqualityComparer<Edge>
		{
			public int GetHashCode(Edge e)
			{
				return e.Vertices[e.X].GetHashCode() + e.Vertices[e.Y].GetHashCode();
			}
			public bool Equals(Edge x, Edge y)
			{
				return (x.Vertices[x.X] == y.Vertices[y.X] && x.Vertices[x.Y] == y.Vertices[y.Y]) || (x.Vertices[x.X] == y.Vertices[y.Y] && x.Vertices[x.Y] == y.Vertices[y.X]);
			}
		}

		/// <summary>
		/// Whether the line submeshes currently hold their edges. When false, newly registered
		/// meshes get an empty line submesh.
		/// </summary>
		public static bool EdgeOn
		{
			get;
			private set;
		}
		/// <summary>
		/// Full edge index list per registered filter. SetEdge uses it to refill line submeshes
		/// after they were emptied.
		/// </summary>
		private static System.Collections.Generic.Dictionary<MeshFilter, int[]> edgeIndices;
		private static SnapMeshCache _snapMeshCache;
		
		public static Material MainLineMaterial;
		public static Material SelectionLineMaterial;

		static EdgeGen()
		{
			MainLineMaterial = new Material(Shader.Find("Unlit/Color"));
			MainLineMaterial.color = Color.black;

			SelectionLineMaterial = new Material(Shader.Find("Unlit/Color"));
			SelectionLineMaterial.color = Color.blue;

			EdgeGen.edgeIndices = new System.Collections.Generic.Dictionary<MeshFilter, int[]>();
		}

		public static void RegisterMeshFilter(MeshFilter filter)
		{
			if(filter==null)
			{
				return;
			}

			// A filter already registered is left alone, so repeated calls never add a second line
			// submesh.
			if(edgeIndices.ContainsKey(filter))
			{
				return;
			}

			var mesh = filter.sharedMesh;

			if(mesh==null)
			{
				return;
			}

			var meshRenderer = filter.GetComponent<MeshRenderer>();

			if (meshRenderer == null)
			{
				return;
			}

			//Ideally we would just store these as baked values but Unity makes it difficult.
			//Also, the topology of the material index is locked when meshes re loaded at runtime via AssetBundles
			//This way we don't need per project assetbundles
			if (filter.sharedMesh.GetTopology(filter.sharedMesh.subMeshCount - 1) != MeshTopology.Lines)
			{
				int[] indices = filter.sharedMesh.vertices.ComputeEdges(filter.sharedMesh.triangles);

				//Then apply the index buffer as a submesh for us to render them later
				filter.sharedMesh.subMeshCount++;
				// An empty index list keeps the submesh in place, so SetEdge(true) can fill it
				// later.
				filter.sharedMesh.SetIndices(EdgeOn ? indices : new int[]{}, MeshTopology.Lines, filter.sharedMesh.subMeshCount - 1);

				edgeIndices[filter] = indices;
			}
			
			//Don't forget to add out new material to the meshRenderer!
			var mats = meshRenderer.sharedMaterials;

			// One material per submesh. The line material is appended only when the renderer is
			// one short, so a second pass never stacks materials.
			if(mats.Length < filter.sharedMesh.subMeshCount)
			{
				List<Material> newMats = new List<Material>();
				newMats.AddRange(mats);
				newMats.Add(MainLineMaterial);
				meshRenderer.sharedMaterials = newMats.ToArray();
			}
		}

		/// <summary>
		/// The outline edges of a triangle mesh (pairs of vertex indices): edges that only one triangle has, one per
		/// position.
		/// </summary>
		public static int[] ComputeEdges(this Vector3[] simpleVertices, int[] simpleTriangles)
		{

			//Find unique edges
			Dictionary<Edge, int> edgeCount = new Dictionary<Edge, int>(new EdgeIndexComparer());

			for (int i = 0; i < simpleTriangles.Length; i += 3)
			{
				AddEdge(edgeCount, simpleVertices, simpleTriangles[i], simpleTriangles[i + 1]);
				AddEdge(edgeCount, simpleVertices, simpleTriangles[i + 1], simpleTriangles[i + 2]);
				AddEdge(edgeCount, simpleVertices, simpleTriangles[i + 2], simpleTriangles[i]);
			}

			//Make sure we only render lines when only one or less vertices occupy this spot
			Dictionary<Edge, bool> dictionary = new Dictionary<Edge, bool>(new EdgePointComparer()); 
			List<int> edgeList = new List<int>();
			foreach (KeyValuePair<Edge, int> kp in edgeCount)
			{
				if (kp.Value == 1)
				{
					// A boundary edge with the same positions as one already kept is skipped.
					if (dictionary.ContainsKey(kp.Key))
					{
						continue;
					}

					edgeList.Add(kp.Key.X);
					edgeList.Add(kp.Key.Y);

					dictionary[kp.Key] = true;
				}
			}

			return edgeList.ToArray();
		}

		/// <summary>
		/// Unlike RegisterMeshFilter, this always fills the edges, uses SelectionLineMaterial and
		/// is not recorded in edgeIndices. SetEdge therefore never changes it.
		/// </summary>
		public static void GenerateEdgeOnMesh(MeshFilter filter, Color color)
		{
			var mesh = filter.sharedMesh;

			if (mesh == null)
			{
				return;
			}

			var meshRenderer = filter.GetComponent<MeshRenderer>();

			if (meshRenderer == null)
			{
				return;
			}

			//Ideally we would just store these as baked values but Unity makes it difficult.
			//Also, the topology of the material index is locked when meshes re loaded at runtime via AssetBundles
			//This way we don't need per project assetbundles
			if (mesh.GetTopology(mesh.subMeshCount - 1) != MeshTopology.Lines)
			{
				var simpleTriangles = mesh.triangles;
				var simpleVertices = mesh.vertices;

				//Find unique edges
				Dictionary<Edge, int> edgeCount = new Dictionary<Edge, int>(new EdgeIndexComparer());

				for (int i = 0; i < simpleTriangles.Length; i += 3)
				{
					AddEdge(edgeCount, simpleVertices, simpleTriangles[i], simpleTriangles[i + 1]);
					AddEdge(edgeCount, simpleVertices, simpleTriangles[i + 1], simpleTriangles[i + 2]);
					AddEdge(edgeCount, simpleVertices, simpleTriangles[i + 2], simpleTriangles[i]);
				}

				//Make sure we only render lines when only one or less vertices occupy this spot
				Dictionary<Edge, bool> dictionary = new Dictionary<Edge, bool>(new EdgePointComparer()); 
				List<int> edgeList = new List<int>();
				foreach (KeyValuePair<Edge, int> kp in edgeCount)
				{
					if (kp.Value == 1)
					{
						if (dictionary.ContainsKey(kp.Key))
						{
							continue;
						}

						edgeList.Add(kp.Key.X);
						edgeList.Add(kp.Key.Y);

						dictionary[kp.Key] = true;
					}
				}

				int[] indices = edgeList.ToArray();

				//Then apply the index buffer as a submesh for us to render them later
				mesh.subMeshCount++;
				mesh.SetIndices(indices, MeshTopology.Lines, mesh.subMeshCount - 1);
			}

			//Don't forget to add out new material to the meshRenderer!
			var mats = meshRenderer.sharedMaterials;

			if(mats.Length < mesh.subMeshCount)
			{
				List<Material> newMats = new List<Material>();
				newMats.AddRange(mats);
				newMats.Add(SelectionLineMaterial);
				meshRenderer.sharedMaterials = newMats.ToArray();
			}
		}

		public static void UnregisterMeshFilter(MeshFilter filter)
		{
			if(filter==null)
			{
				return;
			}

			if (!edgeIndices.ContainsKey(filter))
			{
				return;
			}

			var mesh = filter.sharedMesh;

			if(mesh==null)
			{
				return;
			}

			var meshRenderer = filter.GetComponent<MeshRenderer>();

			if(meshRenderer==null)
			{
				return;
			}

			//Revert our added submesh and its indices
			mesh.subMeshCount--;

			//Revert our render materials
			var mats = meshRenderer.sharedMaterials;

			List<Material> newMats = new List<Material>();
			newMats.AddRange(mats);
			newMats.RemoveAt(mats.Length - 1);
			meshRenderer.sharedMaterials = newMats.ToArray();

			edgeIndices.Remove(filter);
		}

		/// <summary>
		/// Add a given edge to the edge count
		/// </summary>
		private static void AddEdge(Dictionary<Edge, int> edgeCount, Vector3[] vertices, int x, int y)
		{
			Edge edge = new Edge(vertices, x, y);
			// New edges start at 0 and are then incremented, so the stored value is the number of
			// triangles sharing the edge.
			if (!edgeCount.ContainsKey(edge)) { edgeCount[edge] = 0; }
			edgeCount[edge]++;
		}

		public static void SetEdge(bool on)
		{
			if (on)
			{
				foreach (var edge in edgeIndices)
				{
					edge.Key.sharedMesh.SetIndices(edge.Value, MeshTopology.Lines, edge.Key.sharedMesh.subMeshCount - 1);
				}
				EdgeOn = true;
				return;
			}

			foreach (var edge in edgeIndices)
			{
				// Edges are emptied rather than the submesh removed, so the submesh and material
				// counts stay aligned.
				edge.Key.sharedMesh.SetIndices(new int[]{}, MeshTopology.Lines, edge.Key.sharedMesh.subMeshCount - 1);
			}
			EdgeOn = false;
		}

		public static bool SnapToEdge(Mesh mesh, Transform transform, Vector3 hitPoint, float threshold, out Vector3 snapPoint, out Vector3 corner)
		{
			snapPoint = Vector3.zero;
			corner = snapPoint;

			if(mesh==null)
			{
				return false;
			}

			if(transform==null)
			{
				return false;
			}

			// _snapMeshCache is a mutable struct field, so UpdateCache changes the static cache in
			// place.
			_snapMeshCache.UpdateCache(mesh);

			return _snapMeshCache.Snap(transform, hitPoint, threshold, out snapPoint, out corner);
		}

		private struct SnapMeshCache
		{
			public Mesh Mesh;
			public int[] Edges;
			public Vector3[] Vertices;

			public SnapMeshCache(Mesh mesh)
			{
				Mesh = null;
				Edges = null;
				Vertices = null;

				UpdateCache(mesh);
			}

			public void UpdateCache(Mesh mesh)
			{
				if (mesh == null)
				{
					return;
				}

				// The cache is rebuilt only when a different Mesh instance is passed. Edits to the
				// same mesh are not re-read.
				if (Mesh == mesh)
				{
					return;
				}

				Mesh = mesh;
				Vertices = mesh.vertices;

				if (mesh.GetTopology(mesh.subMeshCount - 1) != MeshTopology.Lines)
				{
					var simpleTriangles = mesh.triangles;

					//Find unique edges
					Dictionary<Edge, int> edgeCount = new Dictionary<Edge, int>(new EdgeIndexComparer());

					for (int i = 0; i < simpleTriangles.Length; i += 3)
					{
						AddEdge(edgeCount, Vertices, simpleTriangles[i], simpleTriangles[i + 1]);
						AddEdge(edgeCount, Vertices, simpleTriangles[i + 1], simpleTriangles[i + 2]);
						AddEdge(edgeCount, Vertices, simpleTriangles[i + 2], simpleTriangles[i]);
					}

					//Make sure we only render lines when only one or less vertices occupy this spot
					Dictionary<Edge, bool> dictionary = new Dictionary<Edge, bool>(new EdgePointComparer());
					List<int> edgeList = new List<int>();
					foreach (KeyValuePair<Edge, int> kp in edgeCount)
					{
						if (kp.Value == 1)
						{
							if (dictionary.ContainsKey(kp.Key))
							{
								continue;
							}

							edgeList.Add(kp.Key.X);
							edgeList.Add(kp.Key.Y);

							dictionary[kp.Key] = true;
						}
					}

					Edges = edgeList.ToArray();
				}
				else
				{
					// The line submesh is empty while edges are switched off. In that case the
					// stored list of a filter sharing this mesh is used instead.
					Edges = mesh.GetIndices(mesh.subMeshCount-1);

					if (Edges.Length == 0)
					{
						foreach (var entry in edgeIndices)
						{
							if (entry.Key != null && entry.Key.sharedMesh == mesh)
							{
								Edges = entry.Value;
								break;
							}
						}
					}
				}
			}

			/// <summary>
			/// hitPoint and threshold are in world space. Vertices are transformed per edge.
			/// </summary>
			public bool Snap(Transform transform, Vector3 hitPoint, float threshold, out Vector3 snapPoint, out Vector3 cornerSnap)
			{
				snapPoint = Vector3.zero;
				cornerSnap = snapPoint;

				if(Edges==null)
				{
					return false;
				}

				if(Vertices==null)
				{
					return false;
				}

				float distance = float.MaxValue;

				for (int i = 0; i < Edges.Length; i += 2)
				{
					Vector3 cornerA, cornerB, projectPoint;
					float cornerDistance, cornerDistanceAtoB, cornerDistanceBtoA;

					//Make into worldspace:
					cornerA = transform.TransformPoint(Vertices[Edges[i]]);
					cornerB = transform.TransformPoint(Vertices[Edges[i + 1]]);

					// Projects onto the infinite line through A and B. The checks below keep only
					// projections that lie within the segment.
					projectPoint = (Vector3.Project(hitPoint - cornerA, cornerB - cornerA)) + cornerA;
					cornerDistance = (cornerB - cornerA).magnitude;

					float previousDistance = Vector3.Distance(hitPoint, projectPoint);

					//Get smallest valid edge distance to nearest point on edge
					if (previousDistance < distance)
					{
						cornerDistanceAtoB = (projectPoint-cornerA).magnitude;
						// For A=(0,0,0), B=(2,0,0) and a hit at (3,1,0), the projection is
						// (3,0,0). It is 3 from A, more than the length 2, so it is rejected.
						if(cornerDistanceAtoB <= cornerDistance)
						{
							cornerDistanceBtoA = (projectPoint-cornerB).magnitude;
							if(cornerDistanceBtoA <= cornerDistance)
							{
								distance = previousDistance;
								snapPoint = projectPoint; //Our new valid snap point
								cornerSnap = Vector3.Distance(projectPoint, cornerA) < Vector3.Distance(projectPoint, cornerB) ? cornerA : cornerB; //Our new closest corner
							}
						}
					}
				}

				// If no projection falls within a segment, distance stays MaxValue and this
				// returns false, with zero outputs.
				return distance < threshold;
			}
		}
	}
}
