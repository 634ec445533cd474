/*
 * Groups one export's meshes, mesh placements, BIM data, materials and texture paths in public
 * lists that start empty. The master project and manifest stay null until assigned.
 */
using System.Collections.Generic;
using WelmeTor.BIM;
using static WelmeTor.FileStream.Resources;

namespace WelmeTor.FileStream
{
    public class ResourceContainer
    {
        public List<TriangleMesh> Meshes;
        public List<TriangleMeshInstance> MeshInstances;
        public List<BimData> BimDatas;
        public List<Material> Materials;
        public List<string> TexturePaths;
        public BimData MasterProject;
        public Manifest Manifest;

        public ResourceContainer()
        {
            Meshes = new List<TriangleMesh>();
            MeshInstances = new List<TriangleMeshInstance>();
            BimDatas = new List<BimData>();
            Materials = new List<Material>();
            TexturePaths = new List<string>();
        }
    }
}
