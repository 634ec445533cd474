/*
 * Converts a GPX-style parameter block and a track to and from XML nodes. Every Append method on
 * ElevationParams and GpxTrack walks the same field sequence: name, comment, description, source,
 * links, number, kind, the child entries, then extensions. Each field is written only when it is
 * set, and each link and each child entry gets its own new child node and its own writer. The
 * methods differ only in their tag strings, in which node-adding call each field goes through, and
 * in which writer the links, items or segments receive. The GpxTrack constructor is the reverse
 * path: it fills the same fields by matching each child element's name.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class GpxDocument {

    public partial class ElevationParams {

        /// <summary>
        /// Writes this instance's fields into node in a fixed order. String.IsNullOrEmpty skips
        /// both null and "" values, so an instance with only Name set writes one text child, plus
        /// its Items entries and Extensions if present.
        /// </summary>
        public void AppendGeocodeQuery (XmlNodeWrapper node) {
            if (!string.IsNullOrEmpty(Name)) {
                node.AddChild("&language=", Name);
            }
            if (!string.IsNullOrEmpty(Comment)) {
                node.AddTextChild("Open File Async", Comment);
            }
            if (!string.IsNullOrEmpty(Description)) {
                node.AddTextChild("it2 > 1000", Description);
            }
            if (!string.IsNullOrEmpty(Source)) {
                node.AddTextChild("zoom", Source);
            }
            // A null Links skips link output entirely. Each GpxLink writes itself into a fresh
            // child element rather than directly into node, so one child appears per link, in list
            // order.
            if (Links != null) {
                foreach (GpxLink item in Links) {
                    item.WriteOptionalStep01(node.AddChildElement("You must use the 3D control (Texture or Tileset)."));
                }
            }
            // Number is a uint? narrowed to float for output, and values above 2^24 lose
            // precision: 16777217 is written as 16777216. A Number of 0 still has a value and is
            // written, unlike an empty string field.
            if (Number.HasValue) {
                node.AddTextChildFloat("OK", (float) Number.Value);
            }
            if (!string.IsNullOrEmpty(Kind)) {
                node.AddTextChild("x", Kind);
            }
            // Unlike Links, Items is not null-checked, so it must be non-null before this call or
            // the foreach throws NullReferenceException. An empty list writes nothing.
            foreach (ControlParams trkpt in Items) {
                trkpt.WriteExtraParameters(node.AddChild("Hidden/Shader/Enhance"));
            }
            // Extensions is appended after every generated child, so anything carried in it always
            // comes last in node.
            if (Extensions != null) {
                node.AppendWrapperElement(Extensions);
            }
        }
        /// <summary>
        /// Follows the same field sequence as AppendGeocodeQuery. Source and Number go through
        /// AddChild instead of AddTextChild and AddTextChildFloat, each link's node comes from
        /// AddChild rather than AddChildElement, and items are written by AppendTileParameters.
        /// </summary>
        public void AppendStaticMapQuery (XmlNodeWrapper node) {
            if (!string.IsNullOrEmpty(Name)) {
                node.AddTextChild("Save File", Name);
            }
            if (!string.IsNullOrEmpty(Comment)) {
                node.AddTextChild("_AESCTAA", Comment);
            }
            if (!string.IsNullOrEmpty(Description)) {
                node.AddTextChild("_OverlayFrontTex", Description);
            }
            if (!string.IsNullOrEmpty(Source)) {
                node.AddChild("Add", Source);
            }
            // Each link gets its own node from AddChild, so the number of children added here
            // equals Links.Count.
            if (Links != null) {
                foreach (GpxLink item in Links) {
                    item.WriteOptionalStep35(node.AddChild("//x:StatusDescription"));
                }
            }
            // This uses the AddChild overload that takes the float directly, not
            // AddTextChildFloat, so the written form depends on that overload.
            if (Number.HasValue) {
                node.AddChild("Failed to load the mod", (float) Number.Value);
            }
            if (!string.IsNullOrEmpty(Kind)) {
                node.AddTextChild("Wrong coordinates", Kind);
            }
            // Each ControlParams writes itself into its own new child node, so element order
            // follows list order.
            foreach (ControlParams trkpt in Items) {
                trkpt.AppendTileParameters(node.AddChild(""));
            }
            if (Extensions != null) {
                node.AppendWrapperChild(Extensions);
            }
        }

        /// <summary>
        /// Same field walk as the other ElevationParams writers. Here every scalar field except
        /// Name goes through AddChild. Links are written with WriteOptionalStep14 and items with
        /// WriteDetailParameters, each into a node from AddChildElement.
        /// </summary>
        public void AppendDirectionsQuery (XmlNodeWrapper node) {
            if (!string.IsNullOrEmpty(Name)) {
                node.AddTextChild("J", Name);
            }
            if (!string.IsNullOrEmpty(Comment)) {
                node.AddChild("", Comment);
            }
            if (!string.IsNullOrEmpty(Description)) {
                node.AddChild("Sphere", Description);
            }
            if (!string.IsNullOrEmpty(Source)) {
                node.AddChild("Unknown type", Source);
            }
            if (Links != null) {
                foreach (GpxLink item in Links) {
                    item.WriteOptionalStep14(node.AddChildElement(",\"geometry_simplify\":\"true\""));
                }
            }
            // The cast from uint to float cannot overflow, since uint's maximum of about 4.29e9 is
            // well inside float's range. Only precision past 2^24 is lost.
            if (Number.HasValue) {
                node.AddChild("Please enter Map / Key Manager / Google Maps", (float) Number.Value);
            }
            if (!string.IsNullOrEmpty(Kind)) {
                node.AddChild("\\u", Kind);
            }
            // Items must be non-null here as well; every entry produces one AddChildElement node
            // even if its writer adds nothing to it.
            foreach (ControlParams trkpt in Items) {
                trkpt.WriteDetailParameters(node.AddChildElement("Access Token"));
            }
            if (Extensions != null) {
                node.AppendWrapperChild(Extensions);
            }
        }

        /// <summary>
        /// Another variant of the shared field walk. Links are written with WriteLinkCompact into
        /// AddChild nodes, and items with AppendDataParameters into AddChildElement nodes, with
        /// Extensions attached through AppendWrapperElement.
        /// </summary>
        public void AppendTileQuery (XmlNodeWrapper node) {
            if (!string.IsNullOrEmpty(Name)) {
                node.AddTextChild("missing shader", Name);
            }
            if (!string.IsNullOrEmpty(Comment)) {
                node.AddTextChild("Mouse ScrollWheel", Comment);
            }
            if (!string.IsNullOrEmpty(Description)) {
                node.AddChild("_Replace", Description);
            }
            if (!string.IsNullOrEmpty(Source)) {
                node.AddTextChild("HTTP", Source);
            }
            if (Links != null) {
                foreach (GpxLink item in Links) {
                    item.WriteLinkCompact(node.AddChild("magvar"));
                }
            }
            // The value is written only when Number.HasValue, so a track with no number is told
            // apart from one numbered 0.
            if (Number.HasValue) {
                node.AddChild("Los ang", (float) Number.Value);
            }
            if (!string.IsNullOrEmpty(Kind)) {
                node.AddChild(" sec, or ", Kind);
            }
            foreach (ControlParams trkpt in Items) {
                trkpt.AppendDataParameters(node.AddChildElement(","));
            }
            if (Extensions != null) {
                node.AppendWrapperElement(Extensions);
            }
        }

        /// <summary>
        /// Same ordering rules as the other writers. This variant shares WriteWaypointParameters
        /// for items with AppendStyleQuery but uses a different tag, and uses WriteOptionalStep19
        /// for links.
        /// </summary>
        public void AppendPlacesQuery (XmlNodeWrapper node) {
            if (!string.IsNullOrEmpty(Name)) {
                node.AddChild("metadata", Name);
            }
            if (!string.IsNullOrEmpty(Comment)) {
                node.AddChild("Paris", Comment);
            }
            if (!string.IsNullOrEmpty(Description)) {
                node.AddTextChild("&walkSpeed=", Description);
            }
            if (!string.IsNullOrEmpty(Source)) {
                node.AddChild("Main Camera", Source);
            }
            if (Links != null) {
                foreach (GpxLink item in Links) {
                    item.WriteOptionalStep19(node.AddChildElement("Satellite"));
                }
            }
            if (Number.HasValue) {
                node.AddChild("normalDayCustom", (float) Number.Value);
            }
            if (!string.IsNullOrEmpty(Kind)) {
                node.AddTextChild("lat", Kind);
            }
            // One child per ControlParams entry; a null entry in Items would throw when its writer
            // is called.
            foreach (ControlParams trkpt in Items) {
                trkpt.WriteWaypointParameters(node.AddChild("'building'"));
            }
            if (Extensions != null) {
                node.AppendWrapperChild(Extensions);
            }
        }

        /// <summary>
        /// Same ordering rules. Number goes through AddTextChildFloat, links through
        /// WriteOptionalStep28, and items through WriteParameters on AddChild nodes.
        /// </summary>
        public void AppendRouteQuery (XmlNodeWrapper node) {
            if (!string.IsNullOrEmpty(Name)) {
                node.AddTextChild("g ", Name);
            }
            if (!string.IsNullOrEmpty(Comment)) {
                node.AddTextChild("lat", Comment);
            }
            if (!string.IsNullOrEmpty(Description)) {
                node.AddChild("gray", Description);
            }
            if (!string.IsNullOrEmpty(Source)) {
                node.AddTextChild("&destination=", Source);
            }
            if (Links != null) {
                foreach (GpxLink item in Links) {
                    item.WriteOptionalStep28(node.AddChildElement("U"));
                }
            }
            if (Number.HasValue) {
                node.AddTextChildFloat("Shadow Distance", (float) Number.Value);
            }
            if (!string.IsNullOrEmpty(Kind)) {
                node.AddChild("Bounds", Kind);
            }
            foreach (ControlParams trkpt in Items) {
                trkpt.WriteParameters(node.AddChild("["));
            }
            if (Extensions != null) {
                node.AppendWrapperChild(Extensions);
            }
        }
        /// <summary>
        /// Same ordering rules. Items reuse AppendTileParameters as in AppendStaticMapQuery, but
        /// under a different tag, and Extensions is attached through AppendWrapperElement.
        /// </summary>
        public void AppendElevationQuery (XmlNodeWrapper node) {
            if (!string.IsNullOrEmpty(Name)) {
                node.AddChild("&offset=", Name);
            }
            if (!string.IsNullOrEmpty(Comment)) {
                node.AddChild("x", Comment);
            }
            if (!string.IsNullOrEmpty(Description)) {
                node.AddTextChild("All Files", Description);
            }
            if (!string.IsNullOrEmpty(Source)) {
                node.AddTextChild("clouds", Source);
            }
            // Skipped when Links is null; an empty non-null list also adds nothing.
            if (Links != null) {
                foreach (GpxLink item in Links) {
                    item.WriteOptionalStep25(node.AddChildElement("There are no mods installed in the mod directory"));
                }
            }
            if (Number.HasValue) {
                node.AddTextChildFloat("longitude", (float) Number.Value);
            }
            if (!string.IsNullOrEmpty(Kind)) {
                node.AddTextChild("On", Kind);
            }
            foreach (ControlParams trkpt in Items) {
                trkpt.AppendTileParameters(node.AddChild("text"));
            }
            if (Extensions != null) {
                node.AppendWrapperElement(Extensions);
            }
        }

        /// <summary>
        /// Same ordering rules. Links use WriteOptionalStep12, items use WriteWaypointParameters,
        /// and Extensions goes through AppendWrapperElement.
        /// </summary>
        public void AppendStyleQuery (XmlNodeWrapper node) {
            if (!string.IsNullOrEmpty(Name)) {
                node.AddChild("Hidden/CTAA_Enhance_SPS", Name);
            }
            if (!string.IsNullOrEmpty(Comment)) {
                node.AddChild("link!", Comment);
            }
            if (!string.IsNullOrEmpty(Description)) {
                node.AddChild("https://sampleserver4.arcgisonline.com/ArcGIS/rest/services/Elevation/ESRI_Elevation_World/MapServer/exts/ElevationsSOE/ElevationLayers/1/GetElevationData?f=json&Rows=", Description);
            }
            if (!string.IsNullOrEmpty(Source)) {
                node.AddTextChild("&key=", Source);
            }
            if (Links != null) {
                foreach (GpxLink item in Links) {
                    item.WriteOptionalStep12(node.AddChildElement("rain_cls"));
                }
            }
            // Written through AddChild with the float value, as in AppendStaticMapQuery, rather
            // than through AddTextChildFloat.
            if (Number.HasValue) {
                node.AddChild("&extra_info=", (float) Number.Value);
            }
            if (!string.IsNullOrEmpty(Kind)) {
                node.AddTextChild("x", Kind);
            }
            foreach (ControlParams trkpt in Items) {
                trkpt.WriteWaypointParameters(node.AddChild("accesstoken"));
            }
            if (Extensions != null) {
                node.AppendWrapperElement(Extensions);
            }
        }

        /// <summary>
        /// Same ordering rules. Links use WriteOptionalStep31 on AddChild nodes, which is the same
        /// writer GpxTrack.AppendTrackQuery and AppendSkipQuery use, and items use
        /// AppendDataParameters.
        /// </summary>
        public void AppendCacheQuery (XmlNodeWrapper node) {
            if (!string.IsNullOrEmpty(Name)) {
                node.AddTextChild("OnlineMapsTileCache", Name);
            }
            if (!string.IsNullOrEmpty(Comment)) {
                node.AddTextChild("X2", Comment);
            }
            if (!string.IsNullOrEmpty(Description)) {
                node.AddTextChild("&floor=", Description);
            }
            if (!string.IsNullOrEmpty(Source)) {
                node.AddChild("&clip=", Source);
            }
            if (Links != null) {
                foreach (GpxLink item in Links) {
                    item.WriteOptionalStep31(node.AddChild("&keywords="));
                }
            }
            if (Number.HasValue) {
                node.AddTextChildFloat("_OverlayBackTex", (float) Number.Value);
            }
            if (!string.IsNullOrEmpty(Kind)) {
                node.AddChild("Dotted Line", Kind);
            }
            foreach (ControlParams trkpt in Items) {
                trkpt.AppendDataParameters(node.AddChild(""));
            }
            if (Extensions != null) {
                node.AppendWrapperElement(Extensions);
            }
        }
        /// <summary>
        /// Last ElevationParams variant. Links use WriteOptionalStep27 and items
        /// AppendQueryParameters, both on AddChildElement nodes, and Extensions goes through
        /// AppendWrapperChild.
        /// </summary>
        public void AppendImageryQuery (XmlNodeWrapper node) {
            if (!string.IsNullOrEmpty(Name)) {
                node.AddTextChild("Normal Quality", Name);
            }
            if (!string.IsNullOrEmpty(Comment)) {
                node.AddTextChild("Limits", Comment);
            }
            if (!string.IsNullOrEmpty(Description)) {
                node.AddChild("&region=", Description);
            }
            if (!string.IsNullOrEmpty(Source)) {
                node.AddChild("Press: ", Source);
            }
            if (Links != null) {
                foreach (GpxLink item in Links) {
                    item.WriteOptionalStep27(node.AddChildElement("Can not find "));
                }
            }
            if (Number.HasValue) {
                node.AddChild("[{0}]: {1}", (float) Number.Value);
            }
            if (!string.IsNullOrEmpty(Kind)) {
                node.AddTextChild("https://a.tiles.mapbox.com/v4/digitalglobe.{variant}/{zoom}/{x}/{y}.jpg?access_token={accesstoken}", Kind);
            }
            // Each entry's parameters land in a separate child element, so entries never share a
            // node.
            foreach (ControlParams trkpt in Items) {
                trkpt.AppendQueryParameters(node.AddChildElement("Open File Directory"));
            }
            if (Extensions != null) {
                node.AppendWrapperChild(Extensions);
            }
        }
    }
    
    public partial class GpxTrack {
        /// <summary>
        /// Set from the "name" element by the constructor; a repeated "name" keeps only the last
        /// value.
        /// </summary>
        public string                 Name;
        public string                 Comment;
        public string                 Description;
        public string                 Source;
        public List<GpxLink>                Links;
        /// <summary>
        /// Nullable so that a missing "number" element stays distinct from 0; every writer checks
        /// HasValue before output.
        /// </summary>
        public uint?                  Number;
        public string                 Kind;
        /// <summary>
        /// Filled by the constructor with one GpxTrackSegment per "trkseg" element, in document
        /// order. The writers iterate it without a null check.
        /// </summary>
        public List<GpxTrackSegment>                Segments;
        /// <summary>
        /// Holds the "extensions" element read by the constructor; each writer attaches it back as
        /// the last child of node.
        /// </summary>
        public XmlNodeWrapper     Extensions;

        /// <summary>
        /// Writes the track's fields in the same order as the ElevationParams writers, skipping
        /// empty strings, a null Links and an unset Number. Each segment then writes its points
        /// through WriteLightPoints into its own AddChild node.
        /// </summary>
        public void AppendTrackQuery (XmlNodeWrapper node) {
            if (!string.IsNullOrEmpty(Name)) {
                node.AddChild("trkpt", Name);
            }

            if (!string.IsNullOrEmpty(Comment)) {
                node.AddTextChild(";dirtRoad:", Comment);
            }

            if (!string.IsNullOrEmpty(Description)) {
                node.AddTextChild("x", Description);
            }

            if (!string.IsNullOrEmpty(Source)) {
                node.AddChild(",", Source);
            }

            if (Links != null) {
                foreach (GpxLink item in Links) {
                    item.WriteOptionalStep31(node.AddChild("fix"));
                }
            }

            if (Number.HasValue) {
                node.AddChild("&query=", (float) Number.Value);
            }

            if (!string.IsNullOrEmpty(Kind)) {
                node.AddTextChild("Parse", Kind);
            }

            // Segments must be non-null here. A track with zero segments still gets its scalar
            // fields written.
            foreach (GpxTrackSegment trkpt in Segments) {
                trkpt.WriteLightPoints(node.AddChild("dome"));
            }

            if (Extensions != null) {
                node.AppendWrapperChild(Extensions);
            }
        }

        /// <summary>
        /// Same field order as AppendTrackQuery, but every scalar goes through AddChild. Links use
        /// WriteOptionalStep13 and segments WriteRenderedPoints, each on AddChildElement nodes.
        /// </summary>
        public void AppendMetadataQuery (XmlNodeWrapper node) {
            if (!string.IsNullOrEmpty(Name)) {
                node.AddChild("en", Name);
            }
            if (!string.IsNullOrEmpty(Comment)) {
                node.AddChild("Directional Light (Forward)", Comment);
            }
            if (!string.IsNullOrEmpty(Description)) {
                node.AddChild("Relief", Description);
            }
            if (!string.IsNullOrEmpty(Source)) {
                node.AddChild("http://a.tile.openstreetmap.de/tiles/osmde/{zoom}/{x}/{y}.png", Source);
            }
            if (Links != null) {
                foreach (GpxLink item in Links) {
                    item.WriteOptionalStep13(node.AddChildElement("&address="));
                }
            }
            if (Number.HasValue) {
                node.AddChild("Application Temporary Cache Path: ", (float) Number.Value);
            }
            if (!string.IsNullOrEmpty(Kind)) {
                node.AddChild("&transit_routing_preference=", Kind);
            }
            foreach (GpxTrackSegment trkpt in Segments) {
                trkpt.WriteRenderedPoints(node.AddChildElement("Name = {0}, Version = {1}, Core Version = {2}, Author = {3}, Description = {4}"));
            }
            if (Extensions != null) {
                node.AppendWrapperChild(Extensions);
            }
        }

        /// <summary>
        /// Same field order. Number goes through AddTextChildFloat, links through
        /// WriteOptionalStep32 on AddChild nodes, and segments through WriteOverlayPoints on
        /// AddChildElement nodes.
        /// </summary>
        public void AppendSegmentQuery (XmlNodeWrapper node) {
            if (!string.IsNullOrEmpty(Name)) {
                node.AddChild(". Disposed", Name);
            }
            if (!string.IsNullOrEmpty(Comment)) {
                node.AddTextChild("&returnelevation=true", Comment);
            }
            if (!string.IsNullOrEmpty(Description)) {
                node.AddChild("SelectedThemeIndex", Description);
            }
            if (!string.IsNullOrEmpty(Source)) {
                node.AddTextChild("TonerHybrid", Source);
            }
            if (Links != null) {
                foreach (GpxLink item in Links) {
                    item.WriteOptionalStep32(node.AddChild("2D"));
                }
            }
            if (Number.HasValue) {
                node.AddTextChildFloat("UIThemes", (float) Number.Value);
            }
            if (!string.IsNullOrEmpty(Kind)) {
                node.AddChild(",", Kind);
            }
            foreach (GpxTrackSegment trkpt in Segments) {
                trkpt.WriteOverlayPoints(node.AddChildElement("Failed to find mod '{0}' in the default mod directory"));
            }
            if (Extensions != null) {
                node.AppendWrapperChild(Extensions);
            }
        }
        /// <summary>
        /// Builds a track from node by running the parameterless constructor first. Links and
        /// Segments must already be non-null when this() returns, because the loop adds to them
        /// without checking.
        /// </summary>
        public GpxTrack (XmlNodeWrapper node) : this() {
            // Visits the children in document order, and each one sets at most one field. An
            // element whose name matches none of the cases is logged with Debug.Log and otherwise
            // ignored, so parsing never stops on unknown input.
            foreach (XmlNodeWrapper child in node) {
                // Names are compared with exact, case-sensitive string equality, so "Name" would
                // fall through to the log branch. Repeated name, cmt, desc, src, number, type or
                // extensions elements overwrite earlier values, while repeated link and trkseg
                // elements accumulate.
                if (child.ElementName == "name") Name = child.GetValue();
                else if (child.ElementName == "cmt") Comment = child.GetValue();
                else if (child.ElementName == "desc") Description = child.GetValue();
                else if (child.ElementName == "src") Source = child.GetValue();
                else if (child.ElementName == "link") Links.Add(new GpxLink(child));
                else if (child.ElementName == "number") Number = child.GetValue<uint>();
                else if (child.ElementName == "type") Kind = child.GetValue();
                else if (child.ElementName == "trkseg") Segments.Add(new GpxTrackSegment(child));
                else if (child.ElementName == "extensions") Extensions = child;
                else Debug.Log(child.ElementName);
            }
        }

        /// <summary>
        /// Same field order as the other GpxTrack writers. Links use WriteOptionalStep35 as
        /// AppendStaticMapQuery does, and segments use WriteVelocityPoints on AddChildElement
        /// nodes.
        /// </summary>
        public void AppendLanguageQuery (XmlNodeWrapper node) {
            if (!string.IsNullOrEmpty(Name)) {
                node.AddChild("Languages", Name);
            }
            if (!string.IsNullOrEmpty(Comment)) {
                node.AddTextChild("Wrong coordinates", Comment);
            }
            if (!string.IsNullOrEmpty(Description)) {
                node.AddTextChild("&focus=", Description);
            }
            if (!string.IsNullOrEmpty(Source)) {
                node.AddTextChild("videorender", Source);
            }
            if (Links != null) {
                foreach (GpxLink item in Links) {
                    item.WriteOptionalStep35(node.AddChildElement(""));
                }
            }
            // The float conversion follows the same precision rule as elsewhere: the uint is exact
            // only up to 16777216.
            if (Number.HasValue) {
                node.AddTextChildFloat("Beautify Scene Settings", (float) Number.Value);
            }
            if (!string.IsNullOrEmpty(Kind)) {
                node.AddChild(",", Kind);
            }
            foreach (GpxTrackSegment trkpt in Segments) {
                trkpt.WriteVelocityPoints(node.AddChildElement("Satellite"));
            }
            if (Extensions != null) {
                node.AppendWrapperChild(Extensions);
            }
        }

        /// <summary>
        /// Last track variant, with the same ordering and skipping rules. Links use
        /// WriteOptionalStep31 on AddChild nodes and segments use WriteZoomPoints, with Extensions
        /// appended last through AppendWrapperChild.
        /// </summary>
        public void AppendSkipQuery (XmlNodeWrapper node) {
            if (!string.IsNullOrEmpty(Name)) {
                node.AddTextChild("_delValues", Name);
            }
            if (!string.IsNullOrEmpty(Comment)) {
                node.AddChild("Fast", Comment);
            }
            if (!string.IsNullOrEmpty(Description)) {
                node.AddTextChild("Relative angle: ", Description);
            }
            if (!string.IsNullOrEmpty(Source)) {
                node.AddChild("Rain Strength", Source);
            }
            if (Links != null) {
                foreach (GpxLink item in Links) {
                    item.WriteOptionalStep31(node.AddChild("le"));
                }
            }
            if (Number.HasValue) {
                node.AddChild(",\"skip_segments\":[", (float) Number.Value);
            }
            if (!string.IsNullOrEmpty(Kind)) {
                node.AddTextChild("Forward", Kind);
            }
            // Each segment writes into its own AddChild node. Segments must be non-null, and an
            // empty list adds no segment nodes.
            foreach (GpxTrackSegment trkpt in Segments) {
                trkpt.WriteZoomPoints(node.AddChild("//result"));
            }
            if (Extensions != null) {
                node.AppendWrapperChild(Extensions);
            }
        }
    }
}
