/*
 * Immutable description of how one LOD of an instance type is drawn, with its culling ranges and
 * its shadow, layer and color settings all set once in the constructor.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace BrisaFen.Rendering {
  public struct InstanceData {
    public readonly Mesh Mesh;
    public readonly Material[] Materials;
    public readonly float FarCullDistance;
    public readonly Vector2 CullDistance;
    public readonly int LodIndex;
    public readonly ShadowCastingMode ShadowCasting;
    public readonly bool ReceiveShadow;
    public readonly Bounds Bounds;
    public readonly ColorType Color;
    public readonly bool RequiresCPUColors;
    public readonly int Layer;
    public readonly bool IsLastLod;
    public readonly bool LightProbes;

    /// <summary>
    /// Valid only with a mesh and a non-null, non-empty material array; a null mesh or zero
    /// materials makes it invalid.
    /// </summary>
    public bool IsValid { get { return Mesh != null && Materials != null && Materials.Length != 0; } }
    public enum ColorType { None, Color, Tint, HSV, GPU_HSL, GPU_Tint }

    /// <summary>
    /// The parameter order differs from the field order: lodCullDistance fills CullDistance and
    /// farCullDistance fills FarCullDistance, so positional callers must keep the two distances
    /// apart.
    /// </summary>
    public InstanceData(Mesh mesh, Material[] materials, Bounds bounds, Vector2 lodCullDistance, float farCullDistance, int lodIndex, ShadowCastingMode shadowCasting, bool receiveShadows, ColorType color, bool requiresCPUColors, int layer, bool isLastLod, bool lightProbes) {
      Mesh = mesh;
      Materials = materials;
      Bounds = bounds;
      FarCullDistance = farCullDistance;
      CullDistance = lodCullDistance;
      LodIndex = lodIndex;
      ShadowCasting = shadowCasting;
      ReceiveShadow = receiveShadows;
      Color = color;
      Layer = layer;
      IsLastLod = isLastLod;
      LightProbes = lightProbes;
      RequiresCPUColors = requiresCPUColors;
    }
  }
}
