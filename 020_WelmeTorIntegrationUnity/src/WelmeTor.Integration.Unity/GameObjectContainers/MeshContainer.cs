using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WelmeTor.Integration.Unity
{
	public class MeshContainer
	{
		public List<SubMeshContainer> MeshContainers = new List<SubMeshContainer>();

		/// <summary>
		/// Select is lazy: meshes are built on enumeration, and each SubMeshContainer returns its
		/// cached Mesh after the first build.
		/// </summary>
		public IEnumerable<Mesh> GetMeshes()
		{
			return MeshContainers.Select(t => t.GetMesh());
		}

		public IEnumerable<List<int>> GetMaterials()
		{
			return MeshContainers.Select(t => t.MaterialIds);
		}

		/// <summary>
		/// This treats the mesh subsets as one whole mesh instead of separate meshes merged into one.
		/// This doubles the memory necessary for the mesh.
		/// In addition, this has the side effect of putting the mesh in the mesh cache at runtime so it doesn't get cleared.
		/// </summary>
		public IEnumerable<Mesh> GetMeshAsWholeMeshes()
		{
			return MeshContainers.Select(t => t.GetMeshAsWholeMesh());
		}
	}
}
