// Stand-in for the Revit API (Autodesk.Revit.DB): the nodes a custom exporter hands to the export context. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class RenderNode
    {
        public string NodeName { get; internal set; } = "";
    }

    public class ViewNode : RenderNode
    {
        internal ViewNode(View3D view) { NodeName = view.Name; }
        public int LevelOfDetail { get; set; } = -1;
    }

    public class InstanceNode : RenderNode
    {
        private readonly ElementId _symbolId;
        private readonly Transform _transform;
        internal InstanceNode(FamilySymbol symbol, Transform transform) { _symbolId = symbol.Id; _transform = transform; NodeName = symbol.Name; }
        public ElementId GetSymbolId() => _symbolId;
        public Transform GetTransform() => _transform;
    }

    public class LinkNode : RenderNode
    {
        private readonly RevitLinkInstance _link;
        internal LinkNode(RevitLinkInstance link) { _link = link; NodeName = link.Name; }
        public Transform GetTransform() => _link.GetTotalTransform();
    }

    public class FaceNode : RenderNode
    {
    }

    public class LightNode : RenderNode
    {
        internal LightNode(FamilySymbol symbol) { NodeName = symbol.Name; }
    }

    public class DaylightPortalNode : RenderNode
    {
    }

    public class RPCNode : RenderNode
    {
        private readonly Visual.Asset _asset;
        private readonly Transform _transform;
        internal RPCNode(Visual.Asset asset, Transform transform) { _asset = asset; _transform = transform; }
        public Visual.Asset GetAsset() => _asset;
        public Transform GetTransform() => _transform;
    }

    public class MaterialNode : RenderNode
    {
        private readonly Visual.Asset _appearance;

        internal MaterialNode(ElementId materialId, Material material, Visual.Asset appearance)
        {
            MaterialId = materialId;
            _appearance = appearance;
            NodeName = material?.Name ?? "";
            Color = material?.Color ?? new Color(127, 127, 127);
            Transparency = (material?.Transparency ?? 0) / 100.0;
            Glossiness = material?.Shininess ?? 0;
            Smoothness = material?.Smoothness ?? 0;
        }

        public ElementId MaterialId { get; }
        public Color Color { get; }
        public double Transparency { get; }
        public int Glossiness { get; }
        public int Smoothness { get; }
        public bool HasOverriddenAppearance => false;
        public Visual.Asset GetAppearance() => _appearance;
        public Visual.Asset GetAppearanceOverride() => null;
    }
}
