/*
 * Builds text fragments for map and routing requests by appending fields to a StringBuilder that
 * the caller supplies. QueryStringSegment holds a point (FirstValue and Longitude, set by its
 * constructor) plus an optional stop kind, offsets, label, extra number and suffix. Each of its
 * Append methods writes these in one fixed order, and they differ only in the literal text placed
 * between the fields. ExtraOptions follows the same pattern for a fuel type and an optional
 * number. No method returns a value or clears the builder, so the caller decides what comes before
 * and after each fragment.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;
using System.IO;

#pragma warning disable 0219

public partial class MapUrlBuilder : LoadOperation {
	public partial class QueryStringSegment : MapUrlBuilder.FormattableBase {
		/// <summary>
		/// Writes the fields in the order every method of this class uses: a leading literal,
		/// StopKind, the offset pair with its optional third value, Label, FirstValue then
		/// Longitude, FourthOptional, and Suffix. Only FirstValue and Longitude are always written.
		/// Each other part is skipped when it is null or empty.
		/// </summary>
		public virtual void AppendTileUrl(System.Text.StringBuilder builder) {
			builder.Append("Unable to instantiate descriptor of type ");
			// StopKind is appended as its enum member name, such as passThrough.
			if (StopKind.HasValue) builder.Append(StopKind).Append("domain");
			// The offsets are written only as a pair. If either one is missing, ThirdOffset is
			// skipped too, even when it is set.
			if (FirstOffset.HasValue && SecondOffset.HasValue) {
				// The two offsets are appended directly and do not go through
				// MapGeometry.InvariantNumberFormat, unlike the double values around them.
				builder.Append(FirstOffset).Append("OnClick").Append(SecondOffset);
				if (ThirdOffset.HasValue) builder.Append("_CascadedPCFShadowMat").Append(ThirdOffset.Value.ToString(MapGeometry.InvariantNumberFormat));
			}
			if (!string.IsNullOrEmpty(Label)) builder.Append("Calc").Append(Label);
			// FirstValue is written before Longitude, which is the reverse of the constructor's
			// parameter order.
			builder.Append("/").Append(FirstValue.ToString(MapGeometry.InvariantNumberFormat)).Append("App Code").Append(Longitude.ToString(MapGeometry.InvariantNumberFormat));
			if (FourthOptional.HasValue) builder.Append("https://t{rnd0-7}.tianditu.gov.cn/DataServer?T=vec_w&x={x}&y={y}&l={z}&tk={apikey}").Append(FourthOptional.Value.ToString(MapGeometry.InvariantNumberFormat));
			if (!string.IsNullOrEmpty(Suffix)) builder.Append("tilecacheatlas.dat").Append(Suffix);
		}

		/// <summary>
		/// Uses the same field order and null checks as AppendTileUrl. Only the literal text
		/// between the fields differs.
		/// </summary>
		public virtual void AppendExportQuery(System.Text.StringBuilder builder) {
			builder.Append("Save File");
			if (StopKind.HasValue) builder.Append(StopKind).Append("}");
			if (FirstOffset.HasValue && SecondOffset.HasValue) {
				builder.Append(FirstOffset).Append("X2").Append(SecondOffset);
				if (ThirdOffset.HasValue) builder.Append("App Code").Append(ThirdOffset.Value.ToString(MapGeometry.InvariantNumberFormat));
			}
			if (!string.IsNullOrEmpty(Label)) builder.Append("blue").Append(Label);
			builder.Append("0").Append(FirstValue.ToString(MapGeometry.InvariantNumberFormat)).Append("WorldTopoMap").Append(Longitude.ToString(MapGeometry.InvariantNumberFormat));
			if (FourthOptional.HasValue) builder.Append("viewportsexport").Append(FourthOptional.Value.ToString(MapGeometry.InvariantNumberFormat));
			if (!string.IsNullOrEmpty(Suffix)) builder.Append("OK").Append(Suffix);
		}

		/// <summary>
		/// Has the same structure as AppendTileUrl. Only the separator literals change.
		/// </summary>
		public virtual void AppendAerialQuery(System.Text.StringBuilder builder) {
			builder.Append("World_Terrain_Base");
			if (StopKind.HasValue) builder.Append(StopKind).Append("nationalmap");
			if (FirstOffset.HasValue && SecondOffset.HasValue) {
				builder.Append(FirstOffset).Append(")").Append(SecondOffset);
				if (ThirdOffset.HasValue) builder.Append("aerial").Append(ThirdOffset.Value.ToString(MapGeometry.InvariantNumberFormat));
			}
			if (!string.IsNullOrEmpty(Label)) builder.Append("&location=").Append(Label);
			builder.Append("name").Append(FirstValue.ToString(MapGeometry.InvariantNumberFormat)).Append("x").Append(Longitude.ToString(MapGeometry.InvariantNumberFormat));
			if (FourthOptional.HasValue) builder.Append("' does not exist in the mod").Append(FourthOptional.Value.ToString(MapGeometry.InvariantNumberFormat));
			// An empty Suffix never reaches this point, because IsNullOrEmpty filters it out
			// first.
			if (!string.IsNullOrEmpty(Suffix)) builder.Append("").Append(Suffix);
		}

		/// <summary>
		/// Has the same field order and skip rules as the other Append methods of this class.
		/// </summary>
		public virtual void AppendDottedLineQuery(System.Text.StringBuilder builder) {
			builder.Append(",");
			if (StopKind.HasValue) builder.Append(StopKind).Append("black");
			if (FirstOffset.HasValue && SecondOffset.HasValue) {
				builder.Append(FirstOffset).Append("Dotted Line").Append(SecondOffset);
				if (ThirdOffset.HasValue) builder.Append("RTH_Hand").Append(ThirdOffset.Value.ToString(MapGeometry.InvariantNumberFormat));
			}
			if (!string.IsNullOrEmpty(Label)) builder.Append("cmt").Append(Label);
			builder.Append("Save File Async").Append(FirstValue.ToString(MapGeometry.InvariantNumberFormat)).Append("dark_nolabels").Append(Longitude.ToString(MapGeometry.InvariantNumberFormat));
			if (FourthOptional.HasValue) builder.Append("Relative angle: ").Append(FourthOptional.Value.ToString(MapGeometry.InvariantNumberFormat));
			if (!string.IsNullOrEmpty(Suffix)) builder.Append(",").Append(Suffix);
		}

		/// <summary>
		/// Has the same structure as AppendTileUrl, with its own leading literal and separators.
		/// </summary>
		public virtual void AppendPlaceQuery(System.Text.StringBuilder builder) {
			builder.Append("http://restapi.amap.com/v3/place/text?");
			if (StopKind.HasValue) builder.Append(StopKind).Append("control");
			if (FirstOffset.HasValue && SecondOffset.HasValue) {
				builder.Append(FirstOffset).Append("Hidden/Shader/Compose").Append(SecondOffset);
				if (ThirdOffset.HasValue) builder.Append("Player").Append(ThirdOffset.Value.ToString(MapGeometry.InvariantNumberFormat));
			}
			if (!string.IsNullOrEmpty(Label)) builder.Append(",\"attributes\":[").Append(Label);
			builder.Append("it > 1000").Append(FirstValue.ToString(MapGeometry.InvariantNumberFormat)).Append("_GPUIRender_").Append(Longitude.ToString(MapGeometry.InvariantNumberFormat));
			if (FourthOptional.HasValue) builder.Append("Host: SetRainStrength {0}").Append(FourthOptional.Value.ToString(MapGeometry.InvariantNumberFormat));
			if (!string.IsNullOrEmpty(Suffix)) builder.Append("pedestrian.day").Append(Suffix);
		}

		/// <summary>
		/// Sets only the two values that every Append method writes unconditionally. The optional
		/// members are not touched here, so callers set them directly on the instance before
		/// appending.
		/// </summary>
		public QueryStringSegment(double longitude, double firstValue) {
			this.Longitude = longitude;
			this.FirstValue = firstValue;
		}

		/// <summary>
		/// Follows the shared layout. The separator before Label is an empty string, so Label ends
		/// up directly after whatever was appended before it.
		/// </summary>
		public virtual void AppendAvoidCountries(System.Text.StringBuilder builder) {
			builder.Append("\"avoid_countries\":[");
			if (StopKind.HasValue) builder.Append(StopKind).Append(",\"instructions_format\":\"");
			if (FirstOffset.HasValue && SecondOffset.HasValue) {
				builder.Append(FirstOffset).Append("rtmask").Append(SecondOffset);
				if (ThirdOffset.HasValue) builder.Append("jpeg").Append(ThirdOffset.Value.ToString(MapGeometry.InvariantNumberFormat));
			}
			if (!string.IsNullOrEmpty(Label)) builder.Append("").Append(Label);
			builder.Append("//status").Append(FirstValue.ToString(MapGeometry.InvariantNumberFormat)).Append("&instructions=").Append(Longitude.ToString(MapGeometry.InvariantNumberFormat));
			if (FourthOptional.HasValue) builder.Append(",").Append(FourthOptional.Value.ToString(MapGeometry.InvariantNumberFormat));
			if (!string.IsNullOrEmpty(Suffix)) builder.Append("_DistortionBlurSrcBlend").Append(Suffix);
		}

		/// <summary>
		/// Implements the abstract FormattableBase method in the same layout. Example: with
		/// StopKind passThrough, offsets 1 and 2, no third offset, no Label, FirstValue 52.5,
		/// Longitude 13.4 and no other optional values, it appends
		/// "street!passThrough!1,2!52.5,13.4".
		/// </summary>
		public override void AppendRouteText(System.Text.StringBuilder builder) {
			builder.Append("street!");
			if (StopKind.HasValue) builder.Append(StopKind).Append("!");
			if (FirstOffset.HasValue && SecondOffset.HasValue) {
				builder.Append(FirstOffset).Append(",").Append(SecondOffset);
				// The third offset is added as one more comma-separated value after the pair, for
				// example "1,2,3".
				if (ThirdOffset.HasValue) builder.Append(",").Append(ThirdOffset.Value.ToString(MapGeometry.InvariantNumberFormat));
			}
			if (!string.IsNullOrEmpty(Label)) builder.Append(";").Append(Label);
			// The point is always written as "!FirstValue,Longitude", so a missing Label leaves no
			// empty separator in front of it.
			builder.Append("!").Append(FirstValue.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(Longitude.ToString(MapGeometry.InvariantNumberFormat));
			// FourthOptional continues the comma list after Longitude, for example "52.5,13.4,7".
			if (FourthOptional.HasValue) builder.Append(",").Append(FourthOptional.Value.ToString(MapGeometry.InvariantNumberFormat));
			if (!string.IsNullOrEmpty(Suffix)) builder.Append(";").Append(Suffix);
		}
	}

	/// <summary>
	/// Holds a fuel type and an optional number. Every Append method writes a literal followed by
	/// Fuel, then writes a second literal and the number only when OptionalId is set.
	/// </summary>
	public class ExtraOptions {
		/// <summary>
		/// Is written through MapGeometry.InvariantNumberFormat when present. When it is null, each
		/// method writes only the literal and Fuel.
		/// </summary>
		public double? OptionalId;
		public void AppendExtensions(System.Text.StringBuilder builder) {
			// Example: with the default Fuel and no OptionalId, this appends
			// "&extensions=gasoline".
			builder.Append("&extensions=").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("apikey").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendTracking(System.Text.StringBuilder builder) {
			builder.Append("_AEYCTAA").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("trk").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendChildren(System.Text.StringBuilder builder) {
			// Fuel is appended as the enum member name. This is not its numeric value.
			builder.Append("childs").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("}").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		/// <summary>
		/// Defaults to gasoline, so a new ExtraOptions writes "gasoline" until Fuel is changed.
		/// </summary>
		public FuelType Fuel = FuelType.gasoline;
		public enum FuelType {
			diesel,
			gasoline,
			electric
		}

		public void AppendBoundaryGid(System.Text.StringBuilder builder) {
			builder.Append("Mouse ScrollWheel").Append(Fuel);
			// Example: with OptionalId 5, the builder receives the fuel text followed by
			// "&boundary.gid=5".
			if (OptionalId.HasValue) builder.Append("&boundary.gid=").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendDat(System.Text.StringBuilder builder) {
			builder.Append(",").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("dat").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendVignetteMask(System.Text.StringBuilder builder) {
			builder.Append("deg+min").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("BEAUTIFY_VIGNETTING_MASK").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendSymbol(System.Text.StringBuilder builder) {
			builder.Append("sym").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("_useAlpha").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendPolyline(System.Text.StringBuilder builder) {
			builder.Append("encodedpolyline").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("Wind Strength").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendDegrees(System.Text.StringBuilder builder) {
			builder.Append("x").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("deg").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendHdrpItems(System.Text.StringBuilder builder) {
			builder.Append("Hidden/Shader/CTAAHDRP").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("items").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendBaseTile(System.Text.StringBuilder builder) {
			builder.Append("KJMLFDNGHLE").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("basetile").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendKeywords(System.Text.StringBuilder builder) {
			builder.Append(",").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("&keywords=").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendDrawingElement(System.Text.StringBuilder builder) {
			builder.Append("Relief").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("Drawing Element").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendSaveVideo(System.Text.StringBuilder builder) {
			builder.Append("Aim_{0}").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("Save Video").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendKeyQuery(System.Text.StringBuilder builder) {
			builder.Append("?key=").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("wturist-m").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendSignature(System.Text.StringBuilder builder) {
			builder.Append("Fast GI: <b>{0}</b>").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("&signature=").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendClick(System.Text.StringBuilder builder) {
			builder.Append("Realistic").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("click: ").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendMp4(System.Text.StringBuilder builder) {
			builder.Append(",").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("MP4").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendItems(System.Text.StringBuilder builder) {
			builder.Append("' does not exist in the mod").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("items").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendTime(System.Text.StringBuilder builder) {
			// An empty leading literal makes this method write the fuel name with nothing in front
			// of it.
			builder.Append("").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("time").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendLimits(System.Text.StringBuilder builder) {
			builder.Append("Parse").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("limits").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendWhat3Words(System.Text.StringBuilder builder) {
			builder.Append("roof").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("https://api.what3words.com/v2/").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendVehicleType(System.Text.StringBuilder builder) {
			// Example: with Fuel set to diesel and OptionalId 2, this appends
			// "&vehicletype=diesel,2".
			builder.Append("&vehicletype=").Append(Fuel);
			if (OptionalId.HasValue) builder.Append(",").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendYandex(System.Text.StringBuilder builder) {
			builder.Append("; ").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("yandex").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendMapId(System.Text.StringBuilder builder) {
			builder.Append("rx").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("Map ID").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendDistance(System.Text.StringBuilder builder) {
			builder.Append("defaultScale").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("Distance: ").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendU(System.Text.StringBuilder builder) {
			builder.Append(",").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("U").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendRun(System.Text.StringBuilder builder) {
			builder.Append("Move Speed Changed").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("Run").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendAlternatives(System.Text.StringBuilder builder) {
			// The optional number follows a slash, for example "&alternatives=electric/3" when
			// Fuel is electric and OptionalId is 3.
			builder.Append("&alternatives=").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("/").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendStandardMode(System.Text.StringBuilder builder) {
			builder.Append("CTAA Standard Mode Enabled").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("https://{s}.tile.openstreetmap.se/hydda/{variant}/{z}/{x}/{y}.png").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendV(System.Text.StringBuilder builder) {
			builder.Append("V").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("x").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendLinkName(System.Text.StringBuilder builder) {
			builder.Append("link").Append(Fuel);
			if (OptionalId.HasValue) builder.Append("name").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}

		public void AppendCurrentX(System.Text.StringBuilder builder) {
			builder.Append("_CurrV").Append(Fuel);
			// Has the same two-step pattern as every other ExtraOptions method: the fuel name
			// first, then the optional number.
			if (OptionalId.HasValue) builder.Append("X").Append(OptionalId.Value.ToString(MapGeometry.InvariantNumberFormat));
		}
	}

	public enum ControlType {
		truck,
		tractorTruck
	}

	/// <summary>
	/// Each member is a distinct power of two, so values can be combined with bitwise OR. For
	/// example, explosive | gas is 3.
	/// </summary>
	[FlagsAttribute]
	public enum CloudPreset {
		explosive = 1,
		gas = 2,
		flammable = 4,
		combustible = 8,
		organic = 16,
		poison = 32,
		radioActive = 64,
		corrosive = 128,
		poisonousInhalation = 256,
		harmfulToWater = 512,
		other = 1024,
		/// <summary>
		/// This is its own bit and not the union of the members above it, which together make 2047.
		/// </summary>
		allhazardousGoods = 2048
	}

	/// <summary>
	/// The members take the implicit values 0 to 5 in declaration order. The trailing comma adds no
	/// member.
	/// </summary>
	public enum MapStyle {
		overview,
		display,
		dragNDrop,
		navigation,
		linkPaging,
		turnByTurn,
	}

	/// <summary>
	/// This is a flags enum with 13 members taking bits 1 to 4096. Each member carries a two-letter
	/// LabelAttribute code, and the codes are distinct within this enum.
	/// </summary>
	[FlagsAttribute]
	public enum FeatureKind {
		/// <summary>
		/// The code is kept in LabelAttribute.ShortName and can be read from the enum field by
		/// reflection.
		/// </summary>
		[LabelAttribute("wp")]
		waypoints = 1,
		[LabelAttribute("sm")]
		summary = 2,
		[LabelAttribute("sc")]
		summaryByCountry = 4,
		[LabelAttribute("sh")]
		shape = 8,
		[LabelAttribute("bb")]
		boundingBox = 16,
		[LabelAttribute("lg")]
		legs = 32,
		[LabelAttribute("no")]
		notes = 64,
		[LabelAttribute("li")]
		lines = 128,
		[LabelAttribute("ri")]
		routeId = 256,
		[LabelAttribute("gr")]
		groups = 512,
		[LabelAttribute("tx")]
		tickets = 1024,
		[LabelAttribute("ic")]
		incidents = 2048,
		[LabelAttribute("la")]
		labels = 4096
	}

	/// <summary>
	/// Has 17 single-bit members from 1 to 65536, so a combined value needs more than 16 bits but
	/// still fits in an int. For example, length | maneuver is 8194.
	/// </summary>
	[FlagsAttribute]
	public enum AngleMode {
		/// <summary>
		/// The code "sh" is also used by FeatureKind.shape. The codes are distinct within each
		/// enum, but not across the two enums.
		/// </summary>
		[LabelAttribute("sh")]
		shape = 1,
		[LabelAttribute("le")]
		length = 2,
		[LabelAttribute("sl")]
		speedLimit = 4,
		[LabelAttribute("ds")]
		dynamicSpeedInfo = 8,
		[LabelAttribute("tr")]
		truckRestrictions = 16,
		[LabelAttribute("fl")]
		flags = 32,
		[LabelAttribute("rn")]
		roadNumber = 64,
		[LabelAttribute("ro")]
		roadName = 128,
		[LabelAttribute("tz")]
		timezone = 256,
		[LabelAttribute("nl")]
		nextLink = 512,
		[LabelAttribute("pt")]
		publicTransportLine = 1024,
		[LabelAttribute("rt")]
		remainTime = 2048,
		[LabelAttribute("rd")]
		remainDistance = 4096,
		[LabelAttribute("ma")]
		maneuver = 8192,
		[LabelAttribute("fc")]
		functionalClass = 16384,
		[LabelAttribute("ns")]
		nextStopName = 32768,
		[LabelAttribute("ix")]
		indices = 65536
	}

	public enum ImageFormat {
		imperial, metric
	}

	/// <summary>
	/// Attaches a short text code to an enum member. The code is set once in the constructor and
	/// cannot change afterwards.
	/// </summary>
	public class LabelAttribute : Attribute {
		public readonly string ShortName;

		public LabelAttribute(string ShortName) {
			this.ShortName = ShortName;
		}
	}

	/// <summary>
	/// This is the base of QueryStringSegment. It supplies the shared StopKind field and requires
	/// one route-text writer.
	/// </summary>
	public abstract class FormattableBase {
		public enum StopType {
			stopOver,
			passThrough
		}

		/// <summary>
		/// When null, every Append method of the derived segment leaves out both the stop kind and
		/// the literal that follows it.
		/// </summary>
		public StopType? StopKind;

		/// <summary>
		/// Implementations append to the given builder instead of returning a string, so several
		/// segments can be written into one builder in sequence.
		/// </summary>
		public abstract void AppendRouteText(System.Text.StringBuilder builder);
	}
}
