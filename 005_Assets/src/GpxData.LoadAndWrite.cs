/*
 * Converts GPX data between an XML element tree and this object. ToGpxElement builds a "gpx" root
 * with version and creator attributes, then appends metadata, waypoints ("wpt"), routes ("rte"),
 * tracks ("trk") and extensions in that order, handing each child element to the entry's own
 * writer. LoadGpx parses text and sorts each top-level child by element name into the matching
 * list or field. The private constructor creates the three lists, so loading can add to them
 * directly.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public partial class GpxData {
	/// <summary>
	/// Holds the gpx "version" attribute: ToGpxElement writes it out and LoadGpx reads it back.
	/// </summary>
	public string Background = "1.1";
	public string Creator = "OnlineMaps";
	/// <summary>
	/// Chains to the private constructor so the entry lists exist before the two attributes are
	/// set.
	/// </summary>
	public GpxData(string creator, string background = "1.1") : this() {
		this.Creator = creator;
		this.Background = background;
	}
	/// <summary>
	/// A null header, list or extensions element is skipped entirely rather than written as an
	/// empty child.
	/// </summary>
	public XmlElementWrapper ToGpxElement() {
		XmlElementWrapper element = new XmlElementWrapper("gpx");
		element.SetAttribute("version", this.Background);
		element.SetAttribute("creator", this.Creator);
		if (this.Header != null) {
			this.Header.WriteMetadata2(element.AddEmptyChild("metadata"));
		}
		if (this.ColorEntries != null) {
			IEnumerator enumerator = this.ColorEntries.GetEnumerator();
			try {
				while (enumerator.MoveNext()) {
					GpxData.Waypoint waypoint = (GpxData.Waypoint)enumerator.Current;
					waypoint.WriteWaypointElement(element.AddEmptyChild("wpt"));
				}
			} finally {
				IDisposable disposable = enumerator as IDisposable;
				if (disposable != null) {
					disposable.Dispose();
				}
			}
		}
		if (this.ItemEntries != null) {
			IEnumerator enumerator2 = this.ItemEntries.GetEnumerator();
			try {
				while (enumerator2.MoveNext()) {
					GpxData.GpxRoute route = (GpxData.GpxRoute)enumerator2.Current;
					route.WriteAllFields(element.AddEmptyChild("rte"));
				}
			} finally {
				IDisposable disposable2 = enumerator2 as IDisposable;
				if (disposable2 != null) {
					disposable2.Dispose();
				}
			}
		}
		if (this.LabelEntries != null) {
			IEnumerator enumerator3 = this.LabelEntries.GetEnumerator();
			try {
				while (enumerator3.MoveNext()) {
					GpxData.GpxTrack track = (GpxData.GpxTrack)enumerator3.Current;
					track.WriteElement(element.AddEmptyChild("trk"));
				}
			} finally {
				IDisposable disposable3 = enumerator3 as IDisposable;
				if (disposable3 != null) {
					disposable3.Dispose();
				}
			}
		}
		if (this.Extensions != null) {
			// The stored extensions subtree goes in after the tracks, so it is always the root's
			// last child when present.
			element.AppendWrapperDeep(this.Extensions);
		}
		return element;
	}
	/// <summary>
	/// Does not throw on bad input. Any exception is logged and the partly filled result is
	/// returned. For example, if the third "trk" throws, the waypoints and the first two tracks
	/// before it remain.
	/// </summary>
	public static GpxData LoadGpx(string content) {
		GpxData result = new GpxData();
		try {
			XmlElementWrapper element = XmlElementWrapper.ParseXmlLogged(content);
			result.Background = element.GetAttribute("version");
			result.Creator = element.GetAttribute("creator");
			IEnumerator enumerator = element.GetEnumerator();
			try {
				while (enumerator.MoveNext()) {
					XmlElementWrapper child = (XmlElementWrapper)enumerator.Current;
					if (child.ElementName == "wpt") {
						result.ColorEntries.Add(new GpxData.Waypoint(child));
					} else {
						if (child.ElementName == "rte") {
							result.ItemEntries.Add(new GpxData.GpxRoute(child));
						} else {
							if (child.ElementName == "trk") {
								result.LabelEntries.Add(new GpxData.GpxTrack(child));
							} else {
								// A later "metadata" or "extensions" child replaces an earlier
								// one, while repeated "wpt", "rte" and "trk" children all
								// accumulate.
								if (child.ElementName == "metadata") {
									result.Header = new GpxData.GpxMetadata(child);
								} else {
									if (child.ElementName == "extensions") {
										result.Extensions = child;
									} else {
										// Unrecognised child elements are logged by name and
										// otherwise ignored.
										UnityEngine.Debug.Log(child.ElementName);
									}
								}
							}
						}
					}
				}
			} finally {
				IDisposable disposable = enumerator as IDisposable;
				if (disposable != null) {
					disposable.Dispose();
				}
			}
		} catch (Exception e) {
			UnityEngine.Debug.Log(e.Message + "\n" + e.StackTrace);
		}
		return result;
	}
	public partial class GpxCopyright {
		public string Author;
		public int? Year;
		public string License;
		/// <summary>
		/// Year stays null when there is no "year" child, which tells a missing year apart from
		/// zero. Unknown children are only logged.
		/// </summary>
		public GpxCopyright(XmlElementWrapper node) {
			this.Author = node.GetAttribute("author");
			IEnumerator enumerator = node.GetEnumerator();
			try {
				while (enumerator.MoveNext()) {
					XmlElementWrapper child = (XmlElementWrapper)enumerator.Current;
					if (child.ElementName == "year") {
						this.Year = new int?(child.ReadSelfValue<int>());
					} else {
						if (child.ElementName == "license") {
							this.License = child.ReadSelfValue();
						} else {
							UnityEngine.Debug.Log(child.ElementName);
						}
					}
				}
			} finally {
				IDisposable disposable = enumerator as IDisposable;
				if (disposable != null) {
					disposable.Dispose();
				}
			}
		}
	}
	/// <summary>
	/// Header and Extensions are left null here, so ToGpxElement omits them until they are
	/// assigned.
	/// </summary>
	private GpxData() {
		this.ColorEntries = new List<GpxData.Waypoint>();
		this.ItemEntries = new List<GpxData.GpxRoute>();
		this.LabelEntries = new List<GpxData.GpxTrack>();
	}
}
