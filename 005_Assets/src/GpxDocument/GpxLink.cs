/*
 * Holds a link taken from an XML element: the href attribute plus optional "text" and "type" child
 * values. The node constructor reads these, and WriteOptionalStep28 writes the same attribute and
 * child names back. Child values are written only when they are non-empty.
 */
using UnityEngine;

public partial class GpxDocument
{
    public partial class GpxLink
    {
        public string Href;
        public string MimeType;
        public string TertiaryValue;

        public GpxLink(XmlNodeWrapper node)
        {
            Href = node.GetAttribute("href");
            foreach (XmlNodeWrapper xElement in node)
            {
                // If a child name repeats, the later value overwrites the earlier one; an unknown
                // child name is logged to the Unity console and then skipped.
                switch (xElement.ElementName)
                {
                    case "text":
                        // The "text" child is stored in MimeType, and the "type" child is stored
                        // in TertiaryValue.
                        MimeType = xElement.GetValue();
                        break;

                    case "type":
                        TertiaryValue = xElement.GetValue();
                        break;

                    default:
                        Debug.Log(xElement.ElementName);
                        break;
                }
            }
        }

        public void WriteOptionalStep28(XmlNodeWrapper node)
        {
            node.SetAttribute("href", Href);
            // An empty "text" or "type" value is not written, so after a read and a write that
            // child is gone.
            if (!string.IsNullOrEmpty(MimeType))
            {
                node.AddChild("text", MimeType);
            }
            if (!string.IsNullOrEmpty(TertiaryValue))
            {
                node.AddChild("type", TertiaryValue);
            }
        }

        /// <summary>
        /// MimeType and TertiaryValue stay null here, so the writer emits only href.
        /// </summary>
        public GpxLink(string href)
        {
            this.Href = href;
        }
    }
}
