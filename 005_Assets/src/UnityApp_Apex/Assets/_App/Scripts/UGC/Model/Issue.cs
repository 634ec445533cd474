/*
 * Holds one issue as public fields with no methods, so callers set and read each field directly.
 */
using System;
using System.Collections.Generic;
using WelmeTor.UnityApp;

namespace WelmeTor.UGC
{
    // An issue raised in the model, as a Comment with the hub issue's fields.
    public class Issue
    {
        public int Index;
        public string ID;
        public string Status;
        public string Title;
        public string CreationAuthor;
        public DateTime CreationDate;
        public string Type;
        public string AssignedTo;
        public DateTime DueDate;
        public string Location;
        public string Description;
        public string WelmeTorVersion;
        public string Screenshot;
        public int? ElementId;
        /// <summary>
        /// Nullable, so an unset coordinate stays distinct from a real zero.
        /// </summary>
        public float? x, y, z;
        public float? nx, ny, nz;
        /// <summary>
        /// These are not nullable, so they read as zero when unset.
        /// </summary>
        public float sx, sy, sz;
        /// <summary>
        /// Starts empty rather than null, so planes can be added at once.
        /// </summary>
        public List<ClippingPlane> ClippingPlanes = new List<ClippingPlane>();
        public Dictionary<string, object> props = new Dictionary<string, object>();
    }
}
