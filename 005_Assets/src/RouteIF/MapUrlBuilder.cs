/*
 * Declares the option sets nested in MapUrlBuilder. Four are [Flags] enums whose members are
 * distinct single bits, so any mix of them is one int built with |; IdKind is a plain two-value
 * choice. Members of the first three carry a two-letter LabelAttribute each, while AreaBounds
 * members carry none.
 */
using System;

public partial class MapUrlBuilder : LoadOperation
{
	/// <summary>
	/// Bits run from 1 up to startAngle at 2^27, so every combination fits in an int; for example,
	/// position | shape gives 3. No member is 0, so default(BaseTileKind) matches no name.
	/// </summary>
	[Flags]
	public enum BaseTileKind
	{
		[LabelAttribute("po")]
		position = 1,
		[LabelAttribute("sh")]
		shape = 2,
		[LabelAttribute("tt")]
		travelTime = 4,
		[LabelAttribute("le")]
		length = 8,
		[LabelAttribute("ti")]
		time = 16,
		[LabelAttribute("li")]
		link = 32,
		[LabelAttribute("pt")]
		publicTransportLine = 64,
		[LabelAttribute("pl")]
		platform = 128,
		[LabelAttribute("rn")]
		roadName = 256,
		[LabelAttribute("nr")]
		nextRoadName = 512,
		[LabelAttribute("ru")]
		roadNumber = 1024,
		[LabelAttribute("nu")]
		nextRoadNumber = 2048,
		[LabelAttribute("sp")]
		signPost = 4096,
		[LabelAttribute("no")]
		notes = 8192,
		[LabelAttribute("ac")]
		action = 16384,
		[LabelAttribute("di")]
		direction = 32768,
		[LabelAttribute("fe")]
		freewayExit = 65536,
		[LabelAttribute("fj")]
		freewayJunction = 131072,
		[LabelAttribute("ux")]
		indices = 262144,
		[LabelAttribute("bt")]
		baseTime = 524288,
		[LabelAttribute("tm")]
		trafficTime = 1048576,
		[LabelAttribute("wt")]
		waitTime = 2097152,
		[LabelAttribute("bb")]
		boundingBox = 4194304,
		[LabelAttribute("rs")]
		roadShield = 8388608,
		[LabelAttribute("sq")]
		shapeQuality = 16777216,
		[LabelAttribute("nm")]
		nextManeuver = 33554432,
		[LabelAttribute("tx")]
		publicTransportTickets = 67108864,
		[LabelAttribute("sa")]
		startAngle = 134217728
	}

	/// <summary>
	/// Some labels here reuse codes from BaseTileKind, such as "li" and "tt", but on different bit
	/// values (links is 4 where link is 32), so a label alone does not identify one enum.
	/// </summary>
	[Flags]
	public enum BlendMode
	{
		[LabelAttribute("wp")]
		waypoint = 1,
		[LabelAttribute("mn")]
		maneuvers = 2,
		[LabelAttribute("li")]
		links = 4,
		[LabelAttribute("le")]
		length = 8,
		[LabelAttribute("tt")]
		travelTime = 16,
		[LabelAttribute("sh")]
		shape = 32,
		[LabelAttribute("ix")]
		indices = 64,
		[LabelAttribute("bb")]
		boundingBox = 128,
		[LabelAttribute("bt")]
		baseTime = 256,
		[LabelAttribute("tm")]
		trafficTime = 512,
		[LabelAttribute("sm")]
		summary = 1024
	}

	/// <summary>
	/// Eleven bits from 1 to 1024; with all of them set the value is 2047.
	/// </summary>
	[Flags]
	public enum AttributeKind
	{
		[LabelAttribute("fr")]
		foreground = 1,
		[LabelAttribute("bg")]
		background = 2,
		[LabelAttribute("ls")]
		lineStyle = 4,
		[LabelAttribute("cs")]
		companyShortName = 8,
		[LabelAttribute("cl")]
		companyLogo = 16,
		[LabelAttribute("fl")]
		flags = 32,
		[LabelAttribute("tn")]
		typeName = 64,
		[LabelAttribute("li")]
		lineId = 128,
		[LabelAttribute("ci")]
		companyId = 256,
		[LabelAttribute("si")]
		systemId = 512,
		[LabelAttribute("st")]
		stops = 1024
	}

	/// <summary>
	/// Not a flags set: text is 0 and html is 1, so an unset field reads as text.
	/// </summary>
	public enum IdKind
	{
		text,
		html
	}

	/// <summary>
	/// Sixteen bits from 1 through 32768; with all of them set the value is 65535.
	/// </summary>
	[Flags]
	public enum AreaBounds
	{
		busPublic = 1,
		busTouristic = 2,
		busIntercity = 4,
		busExpress = 8,
		railMetro = 16,
		railMetroRegional = 32,
		railLight = 64,
		railRegional = 128,
		trainRegional = 256,
		trainIntercity = 512,
		trainHighSpeed = 1024,
		monoRail = 2048,
		aerial = 4096,
		inclined = 8192,
		water = 16384,
		privateService = 32768
	}
}
