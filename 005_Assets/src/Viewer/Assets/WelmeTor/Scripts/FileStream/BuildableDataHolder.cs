/*
 * Pairs one triangle mesh with the BIM element behind each of its instances.
 */
using System.Collections.Generic;
using WelmeTor.BIM;

namespace WelmeTor.FileStream {
    public struct BuildableDataHolder {
        public TriangleMesh Mesh;
        public Dictionary<TriangleMeshInstance, Element> InstanceMap;
    }
}
