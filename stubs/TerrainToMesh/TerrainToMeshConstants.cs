// Stand-in for Terrain To Mesh's constants: the shaders and material properties its exports use.
namespace AmazingAssets.TerrainToMesh
{
    public static class TerrainToMeshConstants
    {
        public const string shaderUnityDefault = "Standard";
        public const string shaderSplatmap = "Amazing Assets/Terrain To Mesh/Splatmap";
        public const string shaderGrass = "Amazing Assets/Terrain To Mesh/Grass";
        public const string materailPropTextureMainTex = "_MainTex";
        public const string materailPropTextureBumpMap = "_BumpMap";
        public const string materailPropTextureMetallicSmoothnessMap = "_MetallicGlossMap";
    }
}
