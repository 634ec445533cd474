// Stand-in for Navisworks model items (Autodesk.Navisworks.Api.ModelItem and its collections): the selection tree
// with layers, composites and geometry items; geometry items hold COM fragments.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Navisworks.Api.Interop.ComApi;

namespace Autodesk.Navisworks.Api
{
    public class ModelItem
    {
        private readonly List<ModelItem> children = new List<ModelItem>();

        public ModelItem(string displayName, string classDisplayName = "")
        {
            DisplayName = displayName;
            ClassDisplayName = classDisplayName;
            Instances = new ModelItemCollection { this };
        }

        public string DisplayName { get; }
        public string ClassDisplayName { get; }
        public bool IsHidden { get; set; }
        public bool IsLayer { get; set; }
        public bool IsComposite { get; set; }
        public bool IsInsert { get; set; }
        public Guid InstanceGuid { get; set; }
        public Model Model { get; internal set; }
        public ModelItem Parent { get; private set; }
        public IEnumerable<ModelItem> Children => children;
        public PropertyCategoryCollection PropertyCategories { get; } = new PropertyCategoryCollection();

        /// <summary>The items that share this item's geometry, this one included.</summary>
        public ModelItemCollection Instances { get; private set; }

        /// <summary>The COM fragments that draw this item.</summary>
        public List<InwOaFragment3> Fragments { get; } = new List<InwOaFragment3>();

        public bool HasGeometry => Fragments.Count > 0;

        public IEnumerable<ModelItem> DescendantsAndSelf => new[] { this }.Concat(children.SelectMany(c => c.DescendantsAndSelf));

        public ModelItem AddChild(ModelItem child)
        {
            child.Parent = this;
            children.Add(child);
            return child;
        }

        /// <summary>Makes this item an instance of the other item's geometry.</summary>
        public void ShareGeometryWith(ModelItem other)
        {
            Instances = other.Instances;
            Instances.Add(this);
        }

        public BoundingBox3D BoundingBox() => BoundingBox3D.Around(Fragments.SelectMany(f => f.WorldPoints()));

        /// <summary>The categories the user's property filter shows: all of them here.</summary>
        public PropertyCategoryCollection GetUserFilteredPropertyCategories() => PropertyCategories;
    }

    public class ModelItemCollection : IEnumerable<ModelItem>
    {
        private readonly List<ModelItem> items = new List<ModelItem>();

        public int Count => items.Count;
        public bool IsEmpty => items.Count == 0;
        public void Add(ModelItem item) => items.Add(item);
        public bool Contains(ModelItem item) => items.Contains(item);
        public IEnumerator<ModelItem> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
