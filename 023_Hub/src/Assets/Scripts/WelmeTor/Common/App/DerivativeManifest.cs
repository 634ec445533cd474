/*
 * Models a model-derivative manifest and walks its tree of derivative children to find nodes by
 * type and role, such as SVF graphics resources, the property database and 3D views. Search is
 * depth-first and skips any child with role "2d" together with its subtree. It fills missing
 * names, viewable IDs and GUIDs on descendants from their parents in place, so each search changes
 * the manifest object itself.
 */
using System.Collections.Generic;
using System.Linq;

namespace WelmeTor.Common.Hub.BIM360
{
    public class DerivativeManifest
    {
        public Derivative[] Derivatives;

        public string HasThumbnail;

        public string Progress;

        public string Region;

        public string Status;

        public string Type;

        public string Urn;

        public string Version;

        /// <summary>
        /// Adds the parent first when it matches, then recurses into each non-2d child, so results
        /// come out in pre-order. Inherited values pass down level by level: if child A has Name
        /// "Model" and Guid g, and its child B has neither, B gets "Model" and g. A node with no
        /// name anywhere above it gets "None".
        /// </summary>
        public List<DerivativeChild> FindChildren(DerivativeChild parent, string type, string role)
        {
            var children = new List<DerivativeChild>();

            if(parent.Type == type && parent.Role == role) children.Add(parent);

            if (parent.Children == null)
                return children;

            var viewableID = parent.ViewableID;
            var guid = parent.Guid;

            foreach (var child in parent.Children)
                if (child.Role != "2d")
                {
                    if (string.IsNullOrEmpty(child.Name))
                        child.Name = parent.Name;
                    if (string.IsNullOrEmpty(child.Name))
                        child.Name = "None";

                    if (string.IsNullOrEmpty(child.ViewableID))
                        child.ViewableID = viewableID;

                    if (string.IsNullOrEmpty(child.Guid))
                        child.Guid = guid;

                    var found = FindChildren(child, type, role);
                    children.AddRange(found);
                }

            return children;
        }

        /// <summary>
        /// Top-level children of each derivative inherit nothing, since the derivative itself is
        /// never passed as a parent; null derivatives and derivatives without children are skipped.
        /// </summary>
        public List<DerivativeChild> FindChildren(string type, string role)
        {
            var children = new List<DerivativeChild>();

            if (Derivatives == null) return children;

            foreach (var derivative in Derivatives)
            {
                if (derivative?.Children == null) continue;

                foreach (var child in derivative.Children)
                    if (child.Role != "2d")
                    {
                        var found = FindChildren(child, type, role);
                        children.AddRange(found);
                    }
            }

            return children;
        }

        public List<DerivativeChild> FindSvfNodes()
        {
            return FindChildren("resource", "graphics");
        }

        /// <summary>
        /// Returns the first match in pre-order, or null when the manifest has none.
        /// </summary>
        public DerivativeChild FindPropertyDatabase()
        {
            return FindChildren("resource", "Autodesk.CloudPlatform.PropertyDatabase")
                .FirstOrDefault();
        }

        public List<DerivativeChild> FindViews()
        {
            return FindChildren("view", "3d");
        }

        public DerivativeChild FindView()
        {
            return FindChildren("view", "3d")
                .FirstOrDefault();
        }
    }

    public class Derivative
    {
        public DerivativeChild[] Children;
        public string HasThumbnail;
        public string Name;
        public string OutputType;
        public string Progress;
        public string Status;
    }

    public class DerivativeChild
    {
        public DerivativeChild[] Children;
        public double[] Camera;
        public string Guid;
        public string HasThumbnail;
        public string Mime;
        public string Name;
        public string PhaseNames;
        public string Progress;
        public string Role;

        public string Status;

        public string Type;

        public string Urn;

        public string ViewableID;
    }
}
