/*
 * Holds a saved camera view: position, up and forward directions, an optional bounding box,
 * clipping planes and per-layer and per-element visibility. The whole object is stored as JSON
 * inside a table row.
 */
using System;
using System.Collections.Generic;
using WelmeTor.Format.Resources.Geometry;
using Newtonsoft.Json;

namespace WelmeTor.Format.Resources
{
    public class Viewport
    {        
        public Guid Id;
        public string Name;
        public Guid ProjectId;

        public Vector3 WorldPosition;
        public Vector3 UpDirection;
        public Vector3 ForwardDirection;
        public Vector3 BoundingBoxMax;
        public Vector3 BoundingBoxMin;

        /// <summary>
        /// Keeps a null list in the JSON as an explicit null rather than omitting it.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Include)]
        public List<Plane> ClippingPlanes;
        public Dictionary<string, bool> LayerVisibility;
        public Boolean ElementVisibilityListRepresentsHiddenItems;
        public List<int> ElementVisibilityList; // list of element ids which are in visibility certain state overriding the visibility set for its layer

        public Viewport()
        {
            Name = "Untitled";
            Id = Guid.NewGuid();

            WorldPosition = new Vector3(0, 0, 0);
            UpDirection = new Vector3(0, 1, 0);
            ForwardDirection = new Vector3(1, 0, 0);

            // The bounding box stays null until a caller sets it.
            BoundingBoxMax = null;
            BoundingBoxMin = null;

            LayerVisibility = new Dictionary<string, bool>();
            ClippingPlanes = new List<Plane>();
            // By default the element id list names the hidden items.
            ElementVisibilityListRepresentsHiddenItems = true;
            ElementVisibilityList = new List<int>();
        }

        public void SetLayerVisibility(string name, bool visibility)
        {
            LayerVisibility[name] = visibility;
        }

        public bool GetLayerVisibility(string name)
        {
            // Layers that were never set count as hidden.
            return LayerVisibility.ContainsKey(name) && LayerVisibility[name];
        }

        public ViewportTable ToViewportTable()
        {
            return new ViewportTable
            {
                Id = Id == Guid.Empty ? Guid.NewGuid() : Id,
                ProjectId = ProjectId,
                Name = Name,
                Data = JsonConvert.SerializeObject(this)
            };
        }
    }
}
