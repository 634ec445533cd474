/*
 * Builds a place record from one XmlElementWrapper. The constructor reads identifiers, rank,
 * coordinates, type, importance and an optional bounding box from the element's attributes, then
 * creates an empty Details dictionary. Every Add* method copies the children of a given element
 * into that dictionary as key/value pairs. They differ only in how they enumerate the children,
 * which test skips a child, which name becomes the key, and whether the value comes from
 * ReadSelfValue or ReadSelfText. Callers pick the variant that fits their input, and may call
 * several in turn, since each one only adds to the same Details.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlaceResult
{
    /// <summary>
    /// Keeps the element passed to the constructor, so callers can read more from it later.
    /// </summary>
    public XmlElementWrapper Source;
    public Int64 PlaceId;
    public string OsmType;
    public Int64 OsmId;
    public int PlaceRank;
    /// <summary>
    /// Stays the default Rect, all zeros, when the boundingbox attribute is missing or empty.
    /// </summary>
    public Rect Bounds;

    public double Latitude;
    public double Longitude;
    /// <summary>
    /// Holds x = longitude and y = latitude narrowed to float, so it is coarser than the two double
    /// fields above.
    /// </summary>
    public Vector2 Location;

    public string DisplayName;
    public string PlaceType;
    public double Importance;
    /// <summary>
    /// Created empty by the constructor and filled only by the Add* methods. Keys must be unique
    /// across all calls.
    /// </summary>
    public Dictionary<string, string> Details;

    /// <summary>
    /// Walks GetChildrenIterator, skips children whose IsNotAttached is true, and stores each
    /// remaining child under GetName() with its ReadSelfValue() as the value.
    /// </summary>
    public void AddVisibleNamedTexts(XmlElementWrapper element)
    {
        IEnumerator children = element.GetChildrenIterator();
        // The try/finally disposes the enumerator only if it also implements IDisposable; plain
        // IEnumerator does not require this, hence the as-cast and the null-conditional call.
        try
        {
            while (children.MoveNext())
            {
                // The explicit cast throws InvalidCastException if the enumerator yields anything
                // that is not an XmlElementWrapper.
                XmlElementWrapper child = (XmlElementWrapper)children.Current;
                if (child.IsNotAttached)
                {
                    continue;
                }

                // Dictionary.Add throws ArgumentException on a key that already exists. Two kept
                // children with the same name, or a second call over the same element, therefore
                // end the loop with an exception, and entries added before it stay in Details.
                Details.Add(child.GetName(), child.ReadSelfValue());
            }
        }
        finally
        {
            (children as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Uses GetChildEnumerator and skips children where IsIncomplete() is true. The key is
    /// GetName() and the value is ReadSelfText().
    /// </summary>
    public void AddNonEmptyNamedContents(XmlElementWrapper element)
    {
        IEnumerator children = element.GetChildEnumerator();
        try
        {
            while (children.MoveNext())
            {
                XmlElementWrapper child = (XmlElementWrapper)children.Current;
                if (child.IsIncomplete())
                {
                    continue;
                }

                Details.Add(child.GetName(), child.ReadSelfText());
            }
        }
        finally
        {
            (children as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Uses GetChildrenIterator and drops children for which HasDocumentNoElement() is true. The
    /// key is the ElementName property and the value is ReadSelfText().
    /// </summary>
    public void AddUnskippedKeyedContents(XmlElementWrapper element)
    {
        IEnumerator children = element.GetChildrenIterator();
        try
        {
            while (children.MoveNext())
            {
                XmlElementWrapper child = (XmlElementWrapper)children.Current;
                if (child.HasDocumentNoElement())
                {
                    continue;
                }

                Details.Add(child.ElementName, child.ReadSelfText());
            }
        }
        finally
        {
            (children as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Iterates the element itself with foreach, which disposes a disposable enumerator on its own,
    /// so no try/finally is needed. It skips IsIncomplete() children and maps GetTagName() to
    /// ReadSelfText().
    /// </summary>
    public void AddLabeledContentsDirect(XmlElementWrapper element)
    {
        foreach (XmlElementWrapper child in element)
        {
            if (child.IsIncomplete())
            {
                continue;
            }

            Details.Add(child.GetTagName(), child.ReadSelfText());
        }
    }

    /// <summary>
    /// Uses GetChildrenIterator and skips IsIncomplete() children. The key is GetTagName() and the
    /// value is ReadSelfValue().
    /// </summary>
    public void AddNonEmptyLabeledTexts(XmlElementWrapper element)
    {
        IEnumerator children = element.GetChildrenIterator();
        try
        {
            while (children.MoveNext())
            {
                XmlElementWrapper child = (XmlElementWrapper)children.Current;
                if (child.IsIncomplete())
                {
                    continue;
                }

                Details.Add(child.GetTagName(), child.ReadSelfValue());
            }
        }
        finally
        {
            (children as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Uses GetChildNodeEnumerator and skips IsIncomplete() children. The key is GetNodeName() and
    /// the value is ReadSelfValue().
    /// </summary>
    public void AddNonEmptyIdTexts(XmlElementWrapper element)
    {
        IEnumerator children = element.GetChildNodeEnumerator();
        try
        {
            while (children.MoveNext())
            {
                XmlElementWrapper child = (XmlElementWrapper)children.Current;
                if (child.IsIncomplete())
                {
                    continue;
                }

                Details.Add(child.GetNodeName(), child.ReadSelfValue());
            }
        }
        finally
        {
            (children as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Uses GetChildrenIterator and skips children where HasDocumentWithoutElement() is true. The
    /// key is GetTagName() and the value is ReadSelfValue().
    /// </summary>
    public void AddBlankLabeledTexts(XmlElementWrapper element)
    {
        IEnumerator children = element.GetChildrenIterator();
        try
        {
            while (children.MoveNext())
            {
                XmlElementWrapper child = (XmlElementWrapper)children.Current;
                if (child.HasDocumentWithoutElement())
                {
                    continue;
                }

                Details.Add(child.GetTagName(), child.ReadSelfValue());
            }
        }
        finally
        {
            (children as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Takes the same steps as AddBlankLabeledTexts, but enumerates through GetChildEnumerator
    /// instead of GetChildrenIterator.
    /// </summary>
    public void AddBlankLabeledTextsFromList(XmlElementWrapper element)
    {
        IEnumerator children = element.GetChildEnumerator();
        try
        {
            while (children.MoveNext())
            {
                XmlElementWrapper child = (XmlElementWrapper)children.Current;
                if (child.HasDocumentWithoutElement())
                {
                    continue;
                }

                Details.Add(child.GetTagName(), child.ReadSelfValue());
            }
        }
        finally
        {
            (children as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Uses foreach over the element and skips IsIncomplete() children. The key is GetTagName() and
    /// the value is ReadSelfValue().
    /// </summary>
    public void AddNonEmptyLabeledTextsDirect(XmlElementWrapper element)
    {
        foreach (XmlElementWrapper child in element)
        {
            if (child.IsIncomplete())
            {
                continue;
            }

            Details.Add(child.GetTagName(), child.ReadSelfValue());
        }
    }

    /// <summary>
    /// Uses GetChildNodeEnumerator and skips children where HasDocumentWithoutElement() is true.
    /// The key is GetTagName() and the value is ReadSelfValue().
    /// </summary>
    public void AddBlankLabeledTextsDeep(XmlElementWrapper element)
    {
        IEnumerator children = element.GetChildNodeEnumerator();
        try
        {
            while (children.MoveNext())
            {
                XmlElementWrapper child = (XmlElementWrapper)children.Current;
                if (child.HasDocumentWithoutElement())
                {
                    continue;
                }

                Details.Add(child.GetTagName(), child.ReadSelfValue());
            }
        }
        finally
        {
            (children as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Fills every scalar field from attributes of source. Details is created last, so it is empty
    /// after construction until an Add* method runs.
    /// </summary>
    public PlaceResult(XmlElementWrapper source, bool useElementValueAsName)
    {
        this.Source = source;

        PlaceId = source.GetAttribute<Int64>("place_id");
        OsmType = source.GetAttribute("osm_type");
        OsmId = source.GetAttribute<Int64>("osm_id");
        PlaceRank = source.GetAttribute<int>("place_rank");

        Latitude = source.GetAttribute<double>("lat");
        Longitude = source.GetAttribute<double>("lon");

        // Vector2 takes longitude as x and latitude as y; for example, lat 51.5 and lon -0.12 give
        // (-0.12, 51.5). Float keeps about seven significant digits.
        Location = new Vector2((float)Longitude, (float)Latitude);

        // When useElementValueAsName is true, the element's own value becomes DisplayName and the
        // display_name attribute is not read.
        DisplayName = useElementValueAsName ? source.ReadSelfValue() : source.GetAttribute("display_name");
        PlaceType = source.GetAttribute("type");
        Importance = source.GetAttribute<double>("importance");

        // A null or empty boundingbox skips the whole block, leaving Bounds at its default.
        string boundingBox = source.GetAttribute("boundingbox");
        if (!string.IsNullOrEmpty(boundingBox))
        {
            // Expects at least four comma-separated numbers in the order south, north, west, east;
            // extra parts are ignored. Fewer than four parts throw IndexOutOfRangeException, and
            // non-numeric text makes double.Parse throw FormatException.
            string[] parts = boundingBox.Split(',');
            double south = double.Parse(parts[0], MapGeometry.InvariantNumberFormat);
            double north = double.Parse(parts[1], MapGeometry.InvariantNumberFormat);
            double west = double.Parse(parts[2], MapGeometry.InvariantNumberFormat);
            double east = double.Parse(parts[3], MapGeometry.InvariantNumberFormat);

            // Builds the Rect as x = west, y = south, width = east - west and height = north -
            // south. For example, "10,12,20,23.5" gives Rect(20, 10, 3.5, 2).
            Bounds = new Rect((float)west, (float)south, (float)(east - west), (float)(north - south));
        }

        Details = new Dictionary<string, string>();
    }

    /// <summary>
    /// Uses GetChildrenIterator and skips IsIncomplete() children. The key is the ElementName
    /// property and the value is ReadSelfValue().
    /// </summary>
    public void AddNonEmptyKeyedTexts(XmlElementWrapper element)
    {
        IEnumerator children = element.GetChildrenIterator();
        try
        {
            while (children.MoveNext())
            {
                XmlElementWrapper child = (XmlElementWrapper)children.Current;
                if (child.IsIncomplete())
                {
                    continue;
                }

                Details.Add(child.ElementName, child.ReadSelfValue());
            }
        }
        finally
        {
            (children as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Takes the same steps as AddNonEmptyIdTexts: GetChildNodeEnumerator, an IsIncomplete() skip,
    /// a GetNodeName() key and a ReadSelfValue() value.
    /// </summary>
    public void AddNonEmptyIdTextsDeep(XmlElementWrapper element)
    {
        IEnumerator children = element.GetChildNodeEnumerator();
        try
        {
            while (children.MoveNext())
            {
                XmlElementWrapper child = (XmlElementWrapper)children.Current;
                if (child.IsIncomplete())
                {
                    continue;
                }

                Details.Add(child.GetNodeName(), child.ReadSelfValue());
            }
        }
        finally
        {
            (children as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Uses GetChildNodeEnumerator and skips children where HasDocumentWithoutElement() is true.
    /// The key is GetNodeName() and the value is ReadSelfValue().
    /// </summary>
    public void AddBlankIdTexts(XmlElementWrapper element)
    {
        IEnumerator children = element.GetChildNodeEnumerator();
        try
        {
            while (children.MoveNext())
            {
                XmlElementWrapper child = (XmlElementWrapper)children.Current;
                if (child.HasDocumentWithoutElement())
                {
                    continue;
                }

                Details.Add(child.GetNodeName(), child.ReadSelfValue());
            }
        }
        finally
        {
            (children as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Uses GetChildEnumerator and skips IsNotAttached children. The key is ElementName and the
    /// value is ReadSelfText().
    /// </summary>
    public void AddVisibleKeyedContents(XmlElementWrapper element)
    {
        IEnumerator children = element.GetChildEnumerator();
        try
        {
            while (children.MoveNext())
            {
                XmlElementWrapper child = (XmlElementWrapper)children.Current;
                if (child.IsNotAttached)
                {
                    continue;
                }

                Details.Add(child.ElementName, child.ReadSelfText());
            }
        }
        finally
        {
            (children as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Uses foreach over the element and skips IsNotAttached children. The key is ElementName and
    /// the value is ReadSelfValue().
    /// </summary>
    public void AddVisibleKeyedTextsDirect(XmlElementWrapper element)
    {
        foreach (XmlElementWrapper child in element)
        {
            if (child.IsNotAttached)
            {
                continue;
            }

            Details.Add(child.ElementName, child.ReadSelfValue());
        }
    }

    /// <summary>
    /// Uses GetChildNodeEnumerator and skips IsNotAttached children. The key is GetName() and the
    /// value is ReadSelfValue().
    /// </summary>
    public void AddVisibleNamedTextsDeep(XmlElementWrapper element)
    {
        IEnumerator children = element.GetChildNodeEnumerator();
        try
        {
            while (children.MoveNext())
            {
                XmlElementWrapper child = (XmlElementWrapper)children.Current;
                if (child.IsNotAttached)
                {
                    continue;
                }

                Details.Add(child.GetName(), child.ReadSelfValue());
            }
        }
        finally
        {
            (children as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Uses GetChildrenIterator and skips IsNotAttached children. The key is GetTagName() and the
    /// value is ReadSelfText().
    /// </summary>
    public void AddVisibleLabeledContents(XmlElementWrapper element)
    {
        IEnumerator children = element.GetChildrenIterator();
        try
        {
            while (children.MoveNext())
            {
                XmlElementWrapper child = (XmlElementWrapper)children.Current;
                if (child.IsNotAttached)
                {
                    continue;
                }

                Details.Add(child.GetTagName(), child.ReadSelfText());
            }
        }
        finally
        {
            (children as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Uses GetChildEnumerator and skips IsNotAttached children. The key is GetTagName() and the
    /// value is ReadSelfText().
    /// </summary>
    public void AddVisibleLabeledContentsDeep(XmlElementWrapper element)
    {
        IEnumerator children = element.GetChildEnumerator();
        try
        {
            while (children.MoveNext())
            {
                XmlElementWrapper child = (XmlElementWrapper)children.Current;
                if (child.IsNotAttached)
                {
                    continue;
                }

                Details.Add(child.GetTagName(), child.ReadSelfText());
            }
        }
        finally
        {
            (children as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Uses foreach over the element and skips children where HasDocumentNoElement() is true. The
    /// key is ElementName and the value is ReadSelfText().
    /// </summary>
    public void AddUnskippedKeyedContentsDirect(XmlElementWrapper element)
    {
        foreach (XmlElementWrapper child in element)
        {
            if (child.HasDocumentNoElement())
            {
                continue;
            }

            Details.Add(child.ElementName, child.ReadSelfText());
        }
    }

    /// <summary>
    /// Uses GetChildEnumerator and skips IsIncomplete() children. The key is GetName() and the
    /// value is ReadSelfValue().
    /// </summary>
    public void AddNonEmptyNamedTexts(XmlElementWrapper element)
    {
        IEnumerator children = element.GetChildEnumerator();
        try
        {
            while (children.MoveNext())
            {
                XmlElementWrapper child = (XmlElementWrapper)children.Current;
                if (child.IsIncomplete())
                {
                    continue;
                }

                Details.Add(child.GetName(), child.ReadSelfValue());
            }
        }
        finally
        {
            (children as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Uses foreach over the element and skips children where HasDocumentWithoutElement() is true.
    /// The key is GetNodeName() and the value is ReadSelfValue().
    /// </summary>
    public void AddBlankIdTextsDirect(XmlElementWrapper element)
    {
        foreach (XmlElementWrapper child in element)
        {
            if (child.HasDocumentWithoutElement())
            {
                continue;
            }

            Details.Add(child.GetNodeName(), child.ReadSelfValue());
        }
    }
}
