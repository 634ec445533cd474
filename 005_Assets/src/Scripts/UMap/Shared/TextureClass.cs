/// <summary>
/// Byte-backed enums for brush tools, billboards, prototypes and material properties, plus a
/// provider of savable menu commands.
/// </summary>
public enum BrushToolKind : byte { Pointer, Brush, fill }
public enum BillboardMode : byte { Default, FaceCamera, Random }
public enum PrototypeKind : byte { Object, Tree, Detail }
/// <summary>
/// Implementers supply the MenuCommand array shown for savable items.
/// </summary>
public interface ISavableProvider { MenuCommand[] GetSavableItems(); }
/// <summary>
/// Sequential values from AlbedoAmount=0 to AllMapUVScale=23 fit within the byte range.
/// </summary>
public enum MaterialProperty : byte
{
    AlbedoAmount = 0, AlbedoColor, AlbedoMap, AlbedoUVScale,
    Normal, NormalMap, NormalUVScale,
    Smoothness, SmoothnessMap, SmoothnessUVScale,
    Metallic, MetallicMap, MetallicMapUVScale,
    Occlusion, OcclusionMap, OcclusionMapUVScale,
    AlphaMap, AlphaMapUVScale, Cutoff,
    Emission, EmissionColor, EmissionMap, EmissionMapUVScale,
    AllMapUVScale,
}
