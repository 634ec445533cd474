/*
 * One-byte codes for each change a batch can make to mesh instances, materials or BIM data.
 */
namespace WelmeTor.FileStream {
    public enum BatchAction : byte {
        AddTriangleMeshInstance = 0,
        UpdateTriangleMeshInstance = 1,
        DeleteTriangleMeshInstance = 2,
        UpdateMaterial = 3,
        AddBimData = 4,
        UpdateBimData = 5,
        DeleteBimData = 6,
    }
}
