/*
 * Holds GPX metadata fields and a link constructor as nested parts of GpxData, as plain data with
 * no shared logic.
 */
using System;
using System.Collections.Generic;

public partial class GpxData
{
    public partial class GpxLink
    {
        /// <summary>
        /// Stores the given href unchanged, with no check for null or format.
        /// </summary>
        public GpxLink(string href)
        {
            this.Href = href;
        }
    }

    public partial class GpxMetadata
    {
        public string Name;

        public string Code;

        public GpxData.Author Author;

        public GpxData.GpxCopyright Copyright;

        public List<GpxData.GpxLink> Credentials;

        /// <summary>
        /// Nullable, so an unset time stays null instead of defaulting to DateTime.MinValue.
        /// </summary>
        public DateTime? Time;

        public string Bounds;

        public GpxData.BoundingBox Bounds2;

        public XmlElementWrapper Extensions;
    }
}
