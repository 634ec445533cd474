/*
 * Turns a GPX waypoint into XML through an element wrapper. Latitude and longitude become
 * attributes, and each optional field becomes a child element only when it has a value, in a fixed
 * order that ends with any extension content. The DGPS station id property keeps its stored value
 * within 0 to 1023.
 */
#pragma warning disable 0108
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;


	public partial class GpxData {
		public partial class Waypoint {
			/// <summary>
			/// Writes this waypoint's attributes and child elements.
			/// </summary>
			///
			/// <param name="writer">Open (and valid) writer.</param>
			public void WriteWaypointElement(XmlElementWrapper writer) {
				writer.SetAttribute("lat", Latitude);
				writer.SetAttribute("lon", Longitude);

				// Nullable numbers are written only when they have a value, and strings only when
				// they are neither null nor empty.
				if (Elevation != null) {
					writer.AddDoubleChild("ele", Elevation.Value);
				}
				if (Time != null) {
					// The time is converted to UTC and written in the sortable "s" pattern, with
					// "Z" appended to mark UTC. Fractional seconds are dropped.
					writer.AddTextChild("time", Time.Value.ToUniversalTime().ToString("s") + "Z");
				}
				if (MagneticVariation != null) {
					writer.AddDoubleChild("magvar", MagneticVariation.Value);
				}
				if (GeoidHeight != null) {
					writer.AddDoubleChild("geoidheight", GeoidHeight.Value);
				}
				if (!string.IsNullOrEmpty(Name)) {
					writer.AddTextChild("name", Name);
				}
				if (!string.IsNullOrEmpty(Comment)) {
					writer.AddTextChild("cmt", Comment);
				}
				if (!string.IsNullOrEmpty(Description)) {
					writer.AddTextChild("desc", Description);
				}
				if (!string.IsNullOrEmpty(Source)) {
					writer.AddTextChild("src", Source);
				}
				if (Links != null) {
					foreach (GpxLink link in Links) {
						// Each link gets its own new empty "link" child, which the link then
						// fills.
						link.WriteHrefLink(writer.AddEmptyChild("link"));
					}
				}
				if (!string.IsNullOrEmpty(Symbol)) {
					writer.AddTextChild("sym", Symbol);
				}
				if (!string.IsNullOrEmpty(PointType)) {
					writer.AddTextChild("type", PointType);
				}
				if (!string.IsNullOrEmpty(Fix)) {
					writer.AddTextChild("fix", Fix);
				}
				if (SatelliteCount != null) {
					writer.AddFloatChild("sat", SatelliteCount.Value);
				}
				if (Hdop != null) {
					writer.AddDoubleChild("hdop", Hdop.Value);
				}
				if (Vdop != null) {
					writer.AddDoubleChild("vdop", Vdop.Value);
				}
				if (Pdop != null) {
					writer.AddDoubleChild("pdop", Pdop.Value);
				}
				if (AgeOfDgpsData != null) {
					writer.AddDoubleChild("ageofdgpsdata", AgeOfDgpsData.Value);
				}
				if (DgpsStationId != null) {
					// The setter keeps the stored value within 0 to 1023, so the cast to int
					// changes no value.
					writer.AddIntChild("dgpsid", (int) DgpsStationId.Value);
				}
				if (Extensions != null) {
					// Extension content is deep-copied in after all the standard children.
					writer.AppendWrapperDeep(Extensions);
				}
			}

			public short? DgpsStationId {
				get {
					return dgpsId;
				}
				// Out-of-range values are clamped rather than rejected: 2000 is stored as 1023 and
				// -5 as 0. Null clears the value.
				set {
					if (value != null) {
						if (value.Value < 0) {
							dgpsId = 0;
							return;
						}
						if (value.Value > 1023) {
							dgpsId = 1023;
							return;
						}
						dgpsId = value;
					}
					else {
						dgpsId = null;
					}
				}
			}
		} // class Waypoint

	} // class GpxData
#pragma warning restore 0108
