/*
 * Holds the geometry payloads a scene returns and the node hierarchy over the model. Geometry
 * subtypes share a vertex list and a kind tag, and only the mesh kind converts to MeshGeometry.
 * Nodes link to parents and children. SceneTree walks the tree once at construction to build
 * lookups by node id and by database id and to reset Parent links, which path queries depend on.
 * Texture carries a name, a file name and a type, and all of its public fields are serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace WelmeTor.Common.IMF
{
    /// <summary>
    /// Object representing geometry (or several pieces of geometry) that can be loaded rendered and shared over network
    /// </summary>
    public abstract class Geometry
    {
        public readonly GeometryKind    Kind;
        public readonly List<Vec3>      Vertices = new List<Vec3>();

        protected Geometry(GeometryKind kind)
        {
            this.Kind = kind;
        }

        /// <summary>
        /// Mesh kind returns this object, and Lines and Points kinds give null. LineGeometry
        /// overrides this to return null, and a Lines-kind object that is not a LineGeometry fails
        /// the cast.
        /// </summary>
        public virtual MeshGeometry AsMeshGeometry()
        {
            switch (Kind)
            {
                case GeometryKind.Mesh:
                    return this as MeshGeometry;
                case GeometryKind.Lines:
                    return (this as LineGeometry)?.AsMeshGeometry();
                default:
                    return null;
            }
        }
    }

    public class MeshGeometry : Geometry
    {
        public readonly List<int>           Indices  = new List<int>();
        public readonly List<Vec3>          Normals  = new List<Vec3>();
        public readonly List<Vec2>          UVs      = new List<Vec2>();

        public MeshGeometry() : base(GeometryKind.Mesh)
        {
        }
    }

    public class LineGeometry : Geometry
    {
        public          float        Width;
        public readonly List<Color>  Colors   = new List<Color>();
        public readonly List<int>    Indices  = new List<int>();

        public LineGeometry() : base(GeometryKind.Lines)
        {
        }

        public override MeshGeometry AsMeshGeometry()
        {
            return null;
        }
    }

    public class PointGeometry : Geometry
    {
        public float Size;
        public readonly List<Color> Colors = new List<Color>();

        public PointGeometry() : base(GeometryKind.Points)
        {
        }
    }

    public class Node
    {
        /// <summary>
        /// Left out of JSON so serialization runs only downward through Children; SceneTree resets
        /// this link on every child it reaches.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Node Parent;
        public int NodeId;

        public int    DBId;
        public bool   Visible;
        public bool   Selected;
        public string DisplayName;
        public int    Depth;
        public List<Node> Children = new List<Node>();

        /// <summary>
        /// Depth is one more than the parent's, or 0 for a root. A non-null parent also gets this
        /// node appended to its Children, so constructing a child with its parent registers it.
        /// </summary>
        public Node(Node parent, int id, string name = "unnamed", int dbId = -1, bool visible = true,
            bool selected = false)
        {
            Parent = parent;
            NodeId = id;

            DBId        = dbId;
            Visible     = visible;
            Selected    = selected;
            DisplayName = name;

            Depth = (parent?.Depth ?? -1) + 1;

            if (parent is null)
            {
                return;
            }

            parent.Children.Add(this);
        }

        /// <summary>
        /// Depth-first, pre-order walk with an explicit stack instead of recursion. Children are
        /// pushed in order and popped in reverse, so a root with children A, B is visited as root,
        /// B, A. action runs before skipCheck, so a node for which skipCheck returns true is still
        /// visited, but its descendants are not.
        /// </summary>
        public void IterateWithChildren(Action<Node> action, Func<Node, bool> skipCheck = null)
        {
            var stack = new Stack<Node>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                var currentNode = stack.Pop();
                action?.Invoke(currentNode);

                if(skipCheck != null && skipCheck(currentNode))
                    continue;
                
                if (currentNode.Children?.Count > 0)
                {
                    foreach (var child in currentNode.Children)
                    {
                        stack.Push(child);
                    }
                }
            }
        }
    }

    public class SceneTree
    {
        public Node             Root { get; }

        [Newtonsoft.Json.JsonIgnore]
        public readonly Dictionary<int, Node>         NodeDictionary  = new Dictionary<int, Node>();
        [Newtonsoft.Json.JsonIgnore]
        public readonly Dictionary<int, List<int>>    DBIdToNodeId    = new Dictionary<int, List<int>>();

        /// <summary>
        /// Indexes every node reachable from root. A repeated NodeId is logged, the node popped
        /// later replaces the earlier one in NodeDictionary, and both still go into their DBId
        /// lists. Nodes that kept the default DBId of -1 all share the -1 entry.
        /// </summary>
        public SceneTree(Node root)
        {
            Root = root;

            var stack = new Stack<Node>();

            stack.Push(root);
            while (stack.Count > 0)
            {
                var currentNode = stack.Pop();
                if (NodeDictionary.ContainsKey(currentNode.NodeId))
                {
                    Logger.LogWarning($"[Scene Tree] {currentNode.NodeId} is duplicated");
                }
                NodeDictionary[currentNode.NodeId] = currentNode;

                if (!DBIdToNodeId.TryGetValue(currentNode.DBId, out var nodes))
                {
                    nodes                       = new List<int>();
                    DBIdToNodeId[currentNode.DBId] = nodes;
                }
                nodes.Add(currentNode.NodeId);

                if (currentNode.Children == null)
                {
                    continue;
                }
                foreach (var child in currentNode.Children)
                {
                    // Points each child at the node that holds it, which makes Parent usable after
                    // JSON loading, where Parent is not stored.
                    child.Parent = currentNode;
                    stack.Push(child);
                }
            }
        }

        /// <summary>
        /// Walks Parent links upward from the node, then reverses the list so it starts at the top.
        /// Example: root 0 → 5 → 9 gives [0, 5, 9] for id 9. An unknown id is logged and gives an
        /// empty list, because currentNode stays null.
        /// </summary>
        public List<int> GetPathFromRootTo(int nodeID)
        {
            var chain = new List<int>();
            if (!NodeDictionary.TryGetValue(nodeID, out var currentNode))
            {
                Logger.LogWarning($"[Scene tree] Unabled to find node {nodeID}");
            }
            while (currentNode != null)
            {
                chain.Add(currentNode.NodeId);
                currentNode = currentNode.Parent;
            }

            chain.Reverse();

            return chain;
        }
    }

    /// <summary>
    /// OptOut writes every public field, with Type written as its enum name through
    /// StringEnumConverter.
    /// </summary>
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptOut)]
    public class Texture
    {
        public const string DefaultName = "<Unnamed>";
        
        public enum TextureType
        {
            Normal,
            Bump,
            Cutout,
            CutoutInv,
            ColorAlphaCombined,
        }
        
        public bool IsOriginal;
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public TextureType Type;
        
        public string GetTypeAsString()
        {
            // Only Bump, Cutout and CutoutInv have a tag; Normal and ColorAlphaCombined both give
            // an empty string.
            return Type switch
            {
                TextureType.Bump => "bump",
                TextureType.Cutout => "cutout",
                TextureType.CutoutInv => "cutoutInv",
                _ => "",
            };
        }

        public string TextureName = DefaultName;
        public string TextureFileName = "";
        public string CutOutColorInputName = "";

        public Texture()
        {
        }

        /// <summary>
        /// TextureFileName starts equal to textureName; set it afterwards if the file has a
        /// different name.
        /// </summary>
        public Texture(string textureName, bool isOriginal = true, TextureType type = TextureType.Normal, string cutOutColorInputName = "")
        {
            TextureName       = textureName;
            TextureFileName   = textureName;
            IsOriginal        = isOriginal;
            Type              = type;
            CutOutColorInputName = cutOutColorInputName;
        }
    }
}
