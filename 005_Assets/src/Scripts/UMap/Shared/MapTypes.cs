/// <summary>
/// Small enums for map building; ObstacleKind uses powers of two so kinds combine bitwise.
/// </summary>
public enum ObstacleKind { cliff=1, fence=2, gate=4, hedge=8, land=16, steps=32, tower=64 }
/// <summary>
/// Each of these two-member enums defaults to its first member when unset.
/// </summary>
public enum RoofShape { dome, flat }
public enum TerrainLayerKind { satellite, terrain, relief }
public enum PivotAnchor { center, border }
public enum BillboardStyle { flat, billboard }
public enum PrototypeSourceKind { Material, Model }
public enum DimensionMode { twoD, threeD }
public enum SavableRenderMode { meshes, overlay }
