/*
 * Reads and writes the author and route parts of GPX data through an XML element wrapper. Each
 * parsing constructor walks the node's child elements and assigns a field by element name. The
 * write methods go the other way and append one child for each field that is set. A child with an
 * unknown name is only logged, so its content is dropped on a later write.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class GpxData
{
    public partial class Author
    {
        public Author(XmlElementWrapper element)
        {
            // A repeated name, email or link child overwrites the earlier value, so the last one
            // in document order wins.
            foreach (XmlElementWrapper node in element)
            {
                if (node.ElementName == "name")
                {
                    Name = node.ReadSelfValue();
                }
                else if (node.ElementName == "email")
                {
                    Email = new DomainIdentity(node);
                }
                else if (node.ElementName == "link")
                {
                    Link = new GpxLink(node);
                }
                else
                {
                    UnityEngine.Debug.Log(node.ElementName);
                }
            }
        }

        /// <summary>
        /// Writes children in the order name, email, link. An empty name and a null email or link
        /// add nothing, so an Author built with the parameterless constructor adds no children.
        /// </summary>
        public void WriteNameEmailLink(XmlElementWrapper element)
        {
            if (!string.IsNullOrEmpty(Name))
            {
                element.AddTextChild("name", Name);
            }
            
            if (Email != null)
            {
                // The email is written into a fresh empty child that DomainIdentity fills, the
                // reverse of the parse.
                Email.WriteIdDomainPair(element.AddEmptyChild("email"));
            }
            
            if (Link != null)
            {
                Link.WriteHrefLink(element.AddEmptyChild("link"));
            }
        }

        public Author()
        {
        }
    }

    public partial class GpxRoute
    {
        public string Name;
        public string Comment;
        public string Description;
        public string Source;
        public List<GpxLink> Links;
        public uint? Level;
        public string Type;
        public List<Waypoint> Parameters;
        public XmlElementWrapper Extensions;

        /// <summary>
        /// Chaining to this() runs before the loop, and the Links.Add and Parameters.Add calls
        /// below need it to have left both lists non-null.
        /// </summary>
        public GpxRoute(XmlElementWrapper element) : this()
        {
            foreach (XmlElementWrapper node in element)
            {
                if (node.ElementName == "name")
                {
                    Name = node.ReadSelfValue();
                }
                else if (node.ElementName == "cmt")
                {
                    Comment = node.ReadSelfValue();
                }
                else if (node.ElementName == "desc")
                {
                    Description = node.ReadSelfValue();
                }
                else if (node.ElementName == "src")
                {
                    Source = node.ReadSelfValue();
                }
                else if (node.ElementName == "link")
                {
                    Links.Add(new GpxLink(node));
                }
                else if (node.ElementName == "number")
                {
                    // Level is nullable, so a route without a number child stays distinct from one
                    // numbered 0.
                    Level = node.ReadSelfValue<uint>();
                }
                else if (node.ElementName == "type")
                {
                    Type = node.ReadSelfValue();
                }
                else if (node.ElementName == "rtept")
                {
                    Parameters.Add(new Waypoint(node));
                }
                else if (node.ElementName == "extensions")
                {
                    // The extensions node is kept as a reference rather than parsed.
                    // WriteAllFields copies it back deeply, so its contents survive a round trip.
                    Extensions = node;
                }
                else
                {
                    UnityEngine.Debug.Log(node.ElementName);
                }
            }
        }

        /// <summary>
        /// Writes children in a fixed order: name, cmt, desc, src, links, number, type, extensions,
        /// and the route points last. Each optional field is skipped when it is null or empty.
        /// </summary>
        public void WriteAllFields(XmlElementWrapper element)
        {
            if (!string.IsNullOrEmpty(Name))
            {
                element.AddTextChild("name", Name);
            }

            if (!string.IsNullOrEmpty(Comment))
            {
                element.AddTextChild("cmt", Comment);
            }

            if (!string.IsNullOrEmpty(Description))
            {
                element.AddTextChild("desc", Description);
            }

            if (!string.IsNullOrEmpty(Source))
            {
                element.AddTextChild("src", Source);
            }

            if (Links != null)
            {
                foreach (var link in Links)
                {
                    link.WriteHrefLink(element.AddEmptyChild("link"));
                }
            }

            if (Level.HasValue)
            {
                element.AddFloatChild("number", Level.Value);
            }

            if (!string.IsNullOrEmpty(Type))
            {
                element.AddTextChild("type", Type);
            }

            if (Extensions != null)
            {
                element.AppendWrapperDeep(Extensions);
            }

            // Each route point gets its own empty rtept child, which Waypoint fills.
            foreach (var point in Parameters)
            {
                point.WriteWaypointElement(element.AddEmptyChild("rtept"));
            }
        }
    }
}
