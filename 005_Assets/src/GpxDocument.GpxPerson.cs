/*
 * Writes a person's name, email and link as child elements, skipping an empty name and a null
 * email or link.
 */
using UnityEngine;

public partial class GpxDocument : System.Object {
    public partial class GpxPerson : System.Object {
        public void WriteNameEmailLink(XmlNodeWrapper node) {
            if (!string.IsNullOrEmpty(Name)) {
                node.AddChild("name", Name);
            }
            if (Email != null) {
                Email.WriteObjectPairA(node.AddChild("email"));
            }
            if (Link != null) {
                Link.WriteOptionalStep28(node.AddChild("link"));
            }
        }
    }
}
