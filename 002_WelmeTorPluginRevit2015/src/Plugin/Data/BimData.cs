/*
 * Models BIM records (elements, collections, families, levels, grid lines, viewports and others)
 * as BimData subclasses and moves them to and from BimDataTable rows stored through
 * WelmeTor.SQLite. A record built with the full constructor gets its Id from
 * Utils.GetBimDataHashedGuid over its type, project id and source id. ToTable writes Id, the type
 * name and ProjectId to columns and the rest as JSON in Data. BimDataTable.AsChild<T> deserializes
 * Data and then restores those three fields, which the JSON skips. Element refers to other records
 * by (type, Id) pairs, and Family and Property carry group/key/value data in Parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using WelmeTor.SQLite;

namespace WelmeTor.BIM
{
	/// <summary>
	/// Two-level string map from group name to key to value, written as one JSON object of objects
	/// by Serialize and read back by Deserialize.
	/// </summary>
	public class Parameters
	{
		/// <summary>
		/// Only the reference is readonly; groups and keys can still be added, changed or removed.
		/// </summary>
		public readonly Dictionary<string, Dictionary<string, string>> Values;

		public Parameters()
		{
			Values = new Dictionary<string, Dictionary<string, string>>();
		}

		/// <summary>
		/// Copies one level deep: each group gets a new inner dictionary, so adding keys to the
		/// copy leaves the source untouched. A null source gives an empty map.
		/// </summary>
		public Parameters(Parameters parameters)
		{
			Values = new Dictionary<string, Dictionary<string, string>>();
			if (parameters == null) return;
			foreach (KeyValuePair<string, Dictionary<string, string>> pair in parameters.Values)
			{
				Values[pair.Key] = new Dictionary<string, string>(pair.Value);
			}
		}

		/// <summary>
		/// Throws on malformed JSON; Deserialize wraps this call and falls back to an empty map.
		/// </summary>
		public Parameters(string values)
		{
			Values = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(values);
		}

		/// <summary>
		/// Keeps only top-level members whose value is an object. Within each of those it keeps
		/// only members for which IsValue holds, read with AsStringValue, and skips the rest. A
		/// null object gives an empty map.
		/// </summary>
		public Parameters(WelmeTor.Json.JsonObject json)
		{
			Values = new Dictionary<string, Dictionary<string, string>>();
			if (json == null) return;
			foreach (string key in json.Keys)
			{
				WelmeTor.Json.JsonValue value = json[key].AsValue;
				if (value.IsObject == false) continue;
				WelmeTor.Json.JsonObject jsonObj = value.AsObject;
				Values[key] = new Dictionary<string, string>();
				foreach (string subKey in jsonObj.Keys.Where(subKey => jsonObj[subKey].IsValue))
				{
					Values[key][subKey] = jsonObj[subKey].AsStringValue;
				}
			}
		}

		/// <summary>
		/// Creates the group on first use and overwrites any existing value under the same key. For
		/// example, adding ("Dims","W","1") and then ("Dims","W","2") leaves W = "2".
		/// </summary>
		public void AddParameter(string group, string key, string value)
		{
			if (Values.ContainsKey(group) == false)
			{
				Values[group] = new Dictionary<string, string>();
			}
			Values[group][key] = value;
		}

		/// <summary>
		/// Returns false with value set to null when either the group or the key is missing.
		/// </summary>
		public bool TryGetParameter(string group, string key, out string value)
		{
			value = null;
			if (Values.ContainsKey(group) == false || Values[group].ContainsKey(key) == false)
			{
				return false;
			}
			value = Values[group][key];
			return true;
		}

		/// <summary>
		/// Any exception while parsing is caught and an empty Parameters is returned, so a caller
		/// cannot tell bad data from an empty set.
		/// </summary>
		public static Parameters Deserialize(string data)
		{
			try { return new Parameters(data); }
			catch { }
			return new Parameters();
		}

		public string Serialize()
		{
			return JsonConvert.SerializeObject(Values);
		}
	}

	/// <summary>
	/// One stored row: Id is the primary key, Type holds the BimDataType name and Data holds the
	/// JSON body written by BimData.ToTable.
	/// </summary>
	internal class BimDataTable
	{
		[PrimaryKey]
		public Guid Id { get; set; }
		public string Type { get; set; }
		public Guid ProjectId { get; set; }
		public string Data { get; set; }

		/// <summary>
		/// Deserializes Data as the base BimData, so members of the concrete subtype are not read;
		/// only SourceId comes from the JSON. Id, Type and ProjectId are [JsonIgnore] and are
		/// copied from the columns afterwards.
		/// </summary>
		public BimData AsBimData()
		{
			BimData data = JsonConvert.DeserializeObject<BimData>(Data);
			data.Id = Id;
			data.Type = Utils.GetBimDataType(Type);
			data.ProjectId = ProjectId;
			return data;
		}

		/// <summary>
		/// Json.NET builds T through its parameterless constructor, and then the three column
		/// values overwrite Id, Type and ProjectId. T is not checked against the stored Type, so
		/// the caller must pick the class that matches it.
		/// </summary>
		public T AsChild<T>() where T : BimData
		{
			T bimData = JsonConvert.DeserializeObject<T>(Data);
			bimData.Id = Id;
			bimData.Type = Utils.GetBimDataType(Type);
			bimData.ProjectId = ProjectId;
			return bimData;
		}

		public Collection AsCollection() { return AsChild<Collection>(); }
		public Element AsElement() { return AsChild<Element>(); }
		public Family AsFamily() { return AsChild<Family>(); }
		public GraphicOverride AsGraphicOverride() { return AsChild<GraphicOverride>(); }
		public GridLine AsGridLine() { return AsChild<GridLine>(); }
		public Level AsLevel() { return AsChild<Level>(); }
		public Meta AsMeta() { return AsChild<Meta>(); }
		public Project AsProject() { return AsChild<Project>(); }
		public Property AsProperty() { return AsChild<Property>(); }
		public Viewport AsViewport() { return AsChild<Viewport>(); }
	}

	/// <summary>
	/// Base record. Id, Type and ProjectId are [JsonIgnore] and live in the table columns; SourceId
	/// is the only base field written to the JSON.
	/// </summary>
	[JsonObject]
	public class BimData
	{
		[JsonIgnore] public Guid Id;
		[JsonIgnore] public BimDataType Type;
		[JsonIgnore] public Guid ProjectId;
		[JsonProperty] public string SourceId;

		// The names the 005 viewer reads the BIM data under, and what it keeps beside them (not exported).
		[JsonIgnore] public Guid ID { get { return Id; } set { Id = value; } }
		[JsonIgnore] public Guid ProjectID { get { return ProjectId; } set { ProjectId = value; } }
		[JsonIgnore] public string SourceID { get { return SourceId; } set { SourceId = value; } }
		[JsonIgnore] public virtual string GivenName { get; set; }
		[JsonIgnore] public bool Hidden;
		[JsonIgnore] public string SyncKey;

		public BimData() { }
		/// <summary>
		/// Id is derived from the three arguments, so they are assigned first. Changing Type,
		/// ProjectId or SourceId later does not update Id.
		/// </summary>
		public BimData(BimDataType type, Guid projectId, string sourceId)
		{
			this.Type = type;
			this.ProjectId = projectId;
			this.SourceId = sourceId;
			this.Id = Utils.GetBimDataHashedGuid(Type, ProjectId, SourceId);
		}

		/// <summary>
		/// Serializes the runtime object, so the subclass members chosen for JSON are included.
		/// Type is stored by its enum name, which AsChild maps back through Utils.GetBimDataType.
		/// </summary>
		internal BimDataTable ToTable()
		{
			return new BimDataTable()
			{
				Id = Id,
				Type = Type.ToString(),
				ProjectId = ProjectId,
				Data = JsonConvert.SerializeObject(this, Formatting.Indented)
			};
		}

		/// <summary>
		/// Maps the class name of T to a BimDataType and returns null when the record's Type
		/// differs; for example, AsChild&lt;Level&gt; on an Element record gives null. The as cast
		/// also gives null when the object is not a T at run time, such as a plain BimData from
		/// AsBimData.
		/// </summary>
		public static T AsChild<T>(BimData bimData) where T : BimData
		{
			string type = typeof(T).Name;
			if (bimData.Type != Utils.GetBimDataType(type)) return null;
			return bimData as T;
		}

		/// <summary>
		/// The typed helpers below repeat AsChild&lt;T&gt;, with the enum value written out instead
		/// of derived from the class name.
		/// </summary>
		public static Collection AsCollection(BimData bimData)
		{
			if (bimData.Type != BimDataType.Collection) return null;
			return bimData as Collection;
		}

		public static Element AsElement(BimData bimData)
		{
			if (bimData.Type != BimDataType.Element) return null;
			return bimData as Element;
		}

		public static Family AsFamily(BimData bimData)
		{
			if (bimData.Type != BimDataType.Family) return null;
			return bimData as Family;
		}

		public static GraphicOverride AsGraphicOverride(BimData bimData)
		{
			if (bimData.Type != BimDataType.GraphicOverride) return null;
			return bimData as GraphicOverride;
		}

		public static GridLine AsGridLine(BimData bimData)
		{
			if (bimData.Type != BimDataType.GridLine) return null;
			return bimData as GridLine;
		}

		public static Level AsLevel(BimData bimData)
		{
			if (bimData.Type != BimDataType.Level) return null;
			return bimData as Level;
		}

		public static Meta AsMeta(BimData bimData)
		{
			if (bimData.Type != BimDataType.Meta) return null;
			return bimData as Meta;
		}

		public static Project AsProject(BimData bimData)
		{
			if (bimData.Type != BimDataType.Project) return null;
			return bimData as Project;
		}

		public static Property AsProperty(BimData bimData)
		{
			if (bimData.Type != BimDataType.Property) return null;
			return bimData as Property;
		}

		public static Viewport AsViewport(BimData bimData)
		{
			if (bimData.Type != BimDataType.Viewport) return null;
			return bimData as Viewport;
		}
	}

	/// <summary>
	/// Link to another record by Id and type. The type goes into JSON as its name through TypeName,
	/// whose setter parses it back.
	/// </summary>
	public struct BimDataWrapper
	{
		[JsonProperty] public Guid Id;
		[JsonIgnore] public BimDataType Type;
		[JsonProperty] public string TypeName
		{
			get { return Type.ToString(); }
			set { Type = Utils.GetBimDataType(value); }
		}
	}

	/// <summary>
	/// Opt-in: only Visibility, BimDataIds and the base SourceId reach the JSON.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class Element : BimData
	{
		[JsonProperty] public bool Visibility = false;
		/// <summary>
		/// Typed links to other records. AddId keeps at most one entry per (type, Id) pair.
		/// </summary>
		[JsonProperty] protected readonly List<BimDataWrapper> BimDataIds = new List<BimDataWrapper>();

		public Element() : base(BimDataType.Element, Guid.Empty, null) { }
		public Element(Guid projectId, string sourceId) : base(BimDataType.Element, projectId, sourceId) { }

		/// <summary>
		/// Ignores an empty Guid and BimDataType.None. When nothing matches, List.Find returns a
		/// default wrapper whose Id is empty. Because empty ids are never added, an empty Id from
		/// Find means the pair is new, so adding the same pair twice leaves one entry.
		/// </summary>
		public void AddId(BimDataType type, Guid guid)
		{
			if (guid == Guid.Empty || type == BimDataType.None) return;
			if (BimDataIds.Find(b => b.Type == type && b.Id == guid).Id == Guid.Empty)
			{
				BimDataIds.Add(new BimDataWrapper() { Id = guid, Type = type });
			}
		}

		public int BimDataCount { get { return BimDataIds.Count; } }

		/// <summary>
		/// Returns every linked id whose type maps from T's class name, in insertion order, or an
		/// empty list when there are none.
		/// </summary>
		protected List<Guid> GetIdsOf<T>() where T : BimData
		{
			string className = typeof(T).Name;
			return BimDataIds.Where(b => b.Type == Utils.GetBimDataType(className)).Select(b => b.Id).ToList();
		}

		/// <summary>
		/// Returns the first linked id of that type, or Guid.Empty when none is linked, because
		/// Find then returns the default wrapper.
		/// </summary>
		protected Guid GetIdOf<T>() where T : BimData
		{
			string className = typeof(T).Name;
			return BimDataIds.Find(b => b.Type == Utils.GetBimDataType(className)).Id;
		}

		public List<Guid> GraphicOverrideIds { get { return GetIdsOf<GraphicOverride>(); } }
		public List<Guid> CollectionIds { get { return GetIdsOf<Collection>(); } }
		public List<Guid> PropertyIds { get { return GetIdsOf<Property>(); } }

		public Guid FamilyId { get { return GetIdOf<Family>(); } }
		public Guid GridLineId { get { return GetIdOf<GridLine>(); } }
		public Guid LevelId { get { return GetIdOf<Level>(); } }
		/// <summary>
		/// PropertyId gives only the first Property link; PropertyIds gives all of them.
		/// </summary>
		public Guid PropertyId { get { return GetIdOf<Property>(); } }
		public Guid ViewportId { get { return GetIdOf<Viewport>(); } }

		/// <summary>
		/// These sets carry no [JsonProperty] on an opt-in class, so a ToTable and AsChild round
		/// trip loses them.
		/// </summary>
		public HashSet<Guid> GeometryInstances = new HashSet<Guid>();
		public HashSet<Guid> Collections = new HashSet<Guid>();
	}

	/// <summary>
	/// Default opt-out serialization: Name, Context, ElementIds, Visibility and GraphicOverrideId
	/// are stored along with SourceId.
	/// </summary>
	public class Collection : BimData
	{
		public string Name;
		public string Context;
		public List<Guid> ElementIds = new List<Guid>();
		public bool Visibility = true;
		public Guid GraphicOverrideId = Guid.Empty;
		/// <summary>
		/// Kept apart from ElementIds and not written to JSON; nothing here copies one into the
		/// other.
		/// </summary>
		[JsonIgnore] public HashSet<Guid> ElementIDs = new HashSet<Guid>();
		[JsonIgnore] public override string GivenName { get { return Name; } set { Name = value; } }

		public Collection() : base(BimDataType.Collection, Guid.Empty, null) { }
		public Collection(Guid projectId, string sourceId) : base(BimDataType.Collection, projectId, sourceId) { }
	}

	public class Family : BimData
	{
		/// <summary>
		/// Null after the parameterless constructor until JSON sets it. AddParameter and
		/// TryGetParameter need it to be present.
		/// </summary>
		public Parameters Parameters;

		public Family() : base(BimDataType.Family, Guid.Empty, null) { }
		/// <summary>
		/// Copies the passed Parameters rather than sharing it, so later edits on either side stay
		/// separate; a null argument gives an empty set.
		/// </summary>
		public Family(Guid projectId, string sourceId, Parameters parameters = null) : base(BimDataType.Family, projectId, sourceId)
		{
			this.Parameters = new Parameters(parameters);
		}

		public void AddParameter(string group, string key, string value)
		{
			this.Parameters.AddParameter(group, key, value);
		}

		public bool TryGetParameter(string group, string key, out string value)
		{
			return this.Parameters.TryGetParameter(group, key, out value);
		}
	}

	/// <summary>
	/// Opt-in: BimDataId, Visibility, the colour array and SourceId are stored. The accessor
	/// properties below are views over Floats and are not serialized on their own.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class GraphicOverride : BimData
	{
		[JsonProperty] public Guid BimDataId;
		[JsonProperty] public bool Visibility;
		/// <summary>
		/// Colour as R, G, B, A at indexes 0 to 3. Red/Green/Blue/Alpha and Tint_* are aliases of
		/// the same slots.
		/// </summary>
		[JsonProperty] protected readonly float[] Floats = new float[4];

		public GraphicOverride() : base(BimDataType.GraphicOverride, Guid.Empty, null) { }
		public GraphicOverride(Guid projectId, string sourceId) : base(BimDataType.GraphicOverride, projectId, sourceId) { }

		public float R { get { return Floats[0]; } set { Floats[0] = value; } }
		public float G { get { return Floats[1]; } set { Floats[1] = value; } }
		public float B { get { return Floats[2]; } set { Floats[2] = value; } }
		public float A { get { return Floats[3]; } set { Floats[3] = value; } }

		public float Red { get { return R; } set { R = value; } }
		public float Green { get { return G; } set { G = value; } }
		public float Blue { get { return B; } set { B = value; } }
		public float Alpha { get { return A; } set { A = value; } }

		/// <summary>
		/// Inverse of alpha: A = 0.25 reads as 0.75, and setting 0.2 stores A = 0.8.
		/// </summary>
		public float Transparency { get { return 1.0f - A; } set { A = 1.0f - value; } }
		public Guid CollectionID { get { return BimDataId; } set { BimDataId = value; } }
		public float Tint_r { get { return R; } set { R = value; } }
		public float Tint_g { get { return G; } set { G = value; } }
		public float Tint_b { get { return B; } set { B = value; } }
		public float Tint_a { get { return A; } set { A = value; } }

		/// <summary>
		/// Each read builds a new Color from the four slots. Assigning copies its r, g, b and a
		/// back; changing a value already read does not alter the override.
		/// </summary>
		public WelmeTor.FileStream.Color Color
		{
			get { return new WelmeTor.FileStream.Color(R, G, B, A); }
			set { R = value.r; G = value.g; B = value.b; A = value.a; }
		}
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class GridLine : BimData
	{
		[JsonProperty] public string Name;
		/// <summary>
		/// Two endpoints, each as x, y, z: A at indexes 0 to 2 and B at 3 to 5.
		/// </summary>
		[JsonProperty] protected readonly float[] Floats = new float[6];

		public GridLine() : base(BimDataType.GridLine, Guid.Empty, null) { }
		public GridLine(Guid projectId, string sourceId) : base(BimDataType.GridLine, projectId, sourceId) { }
		/// <summary>
		/// Not serialized on its own because the class is opt-in; the value is stored through Name.
		/// </summary>
		public override string GivenName { get { return Name; } set { Name = value; } }

		public float PointA_x { get { return Floats[0]; } set { Floats[0] = value; } }
		public float PointA_y { get { return Floats[1]; } set { Floats[1] = value; } }
		public float PointA_z { get { return Floats[2]; } set { Floats[2] = value; } }
		public float PointB_x { get { return Floats[3]; } set { Floats[3] = value; } }
		public float PointB_y { get { return Floats[4]; } set { Floats[4] = value; } }
		public float PointB_z { get { return Floats[5]; } set { Floats[5] = value; } }

		public WelmeTor.FileStream.Vector3 PointA
		{
			get { return new WelmeTor.FileStream.Vector3(PointA_x, PointA_y, PointA_z); }
			set { PointA_x = value.x; PointA_y = value.y; PointA_z = value.z; }
		}

		public WelmeTor.FileStream.Vector3 PointB
		{
			get { return new WelmeTor.FileStream.Vector3(PointB_x, PointB_y, PointB_z); }
			set { PointB_x = value.x; PointB_y = value.y; PointB_z = value.z; }
		}
	}

	/// <summary>
	/// Opt-out: Name, Elevation and ProjectElevation are stored, and GivenName is an alias of Name.
	/// </summary>
	public class Level : BimData
	{
		public string Name;
		public float Elevation;
		public float ProjectElevation;

		public Level() : base(BimDataType.Level, Guid.Empty, null) { }
		public Level(Guid projectId, string sourceId) : base(BimDataType.Level, projectId, sourceId) { }
		[JsonIgnore] public override string GivenName { get { return Name; } set { Name = value; } }
	}

	public class Meta : BimData
	{
		public string Key;
		public string Value;

		public Meta() : base(BimDataType.Meta, Guid.Empty, null) { }
		public Meta(Guid projectId, string sourceId) : base(BimDataType.Meta, projectId, sourceId) { }
		public Meta(Guid projectId, string sourceId, string key, string value) : base(BimDataType.Meta, projectId, sourceId)
		{
			Key = key;
			Value = value;
		}
	}

	/// <summary>
	/// Stores ProjectName, WelmeTorVersion, CreatedTime, SourceType, SourceVersion, Visibility and
	/// SourceId. Source, FileName, SourceSoftware, GivenName and the geographic values are
	/// [JsonIgnore].
	/// </summary>
	[JsonObject(MemberSerialization.OptOut)]
	public class Project : BimData
	{
		public string ProjectName;
		public string WelmeTorVersion;
		public string CreatedTime;
		/// <summary>
		/// Persisted only as its name through SourceType, whose setter maps the string back with
		/// Utils.GetSourceType.
		/// </summary>
		[JsonIgnore] public SourceType Source;
		/// <summary>
		/// The file name is the SourceId, so it also feeds the Id derivation in the base
		/// constructor.
		/// </summary>
		[JsonIgnore] public string FileName
		{
			get { return SourceId; }
			set { SourceId = value; }
		}
		public string SourceType
		{
			get { return Source.ToString(); }
			set { Source = Utils.GetSourceType(value); }
		}
		public string SourceVersion;

		public bool Visibility = true;

		public Project() : base(BimDataType.Project, Guid.Empty, null) { }
		[JsonIgnore] public override string GivenName { get { return ProjectName; } set { ProjectName = value; } }
		[JsonIgnore] public string SourceSoftware { get { return SourceType; } set { SourceType = value; } }
		/// <summary>
		/// Held in memory only; they start as null.
		/// </summary>
		[JsonIgnore] public double? Altitude, Latitude, Longitude, NSOffset, EWOffset, Elevation, TrueNorth;
		/// <summary>
		/// Uses the file name as both the source id and the initial ProjectName. It stamps the
		/// local time as yyyy/MM/dd HH:mm:ss and records the version of the executing assembly.
		/// </summary>
		public Project(Guid projectId, string fileName) : base(BimDataType.Project, projectId, fileName)
		{
			ProjectName = fileName;
			CreatedTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
			WelmeTorVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}
	}

	/// <summary>
	/// Same parameter handling as Family, plus Name and Category. Parameters stays null after the
	/// parameterless constructor until JSON fills it.
	/// </summary>
	public class Property : BimData
	{
		public string Name;
		public string Category;
		public Parameters Parameters;

		public Property() : base(BimDataType.Property, Guid.Empty, null) { }
		public Property(Guid projectId, string sourceId, Parameters parameters = null) : base(BimDataType.Property, projectId, sourceId)
		{
			this.Parameters = new Parameters(parameters);
		}

		public void AddParameter(string group, string key, string value)
		{
			this.Parameters.AddParameter(group, key, value);
		}

		public bool TryGetParameter(string group, string key, out string value)
		{
			return this.Parameters.TryGetParameter(group, key, out value);
		}
	}

	/// <summary>
	/// Opt-in: RPCType has no [JsonProperty] and is stored as its name through RPCTypeStr, which is
	/// parsed back with Utils.GetRPCType.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class RPC : BimData
	{
		public enum RPCTypes : int
		{
			None = 0,
			Tree = 1,
			Shrub = 2,
			Vehicle = 3,
			People = 4,
		}

		public RPCTypes RPCType;
		[JsonProperty] public string RPCTypeStr
		{
			get { return RPCType.ToString(); }
			set { RPCType = Utils.GetRPCType(value); }
		}
		/// <summary>
		/// Position x, y, z at indexes 0 to 2, Rotation at 3 and Scale at 4.
		/// </summary>
		[JsonProperty] protected readonly float[] Floats = new float[5];

		public RPC() : base(BimDataType.RPC, Guid.Empty, null) { }
		/// <summary>
		/// The modifier string serves as the source id, so it feeds the Id derivation.
		/// </summary>
		public RPC(Guid projectId, string modifier) : base(BimDataType.RPC, projectId, modifier) { }
		public RPC(Guid projectId, string modifier, RPCTypes rpcType) : base(BimDataType.RPC, projectId, modifier)
		{
			this.RPCType = rpcType;
		}

		public float Position_x { get { return Floats[0]; } set { Floats[0] = value; } }
		public float Position_y { get { return Floats[1]; } set { Floats[1] = value; } }
		public float Position_z { get { return Floats[2]; } set { Floats[2] = value; } }
		public float Rotation { get { return Floats[3]; } set { Floats[3] = value; } }
		public float Scale { get { return Floats[4]; } set { Floats[4] = value; } }

		public WelmeTor.FileStream.Vector3 Position
		{
			get { return new WelmeTor.FileStream.Vector3(Position_x, Position_y, Position_z); }
			set { Position_x = value.x; Position_y = value.y; Position_z = value.z; }
		}
	}

	/// <summary>
	/// Opt-in: Name, the camera array, the per-collection visibility map and SourceId are stored.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class Viewport : BimData
	{
		[JsonProperty] public string Name;
		/// <summary>
		/// Position at indexes 0 to 2, Up at 3 to 5 and Forward at 6 to 8. Pos_* are aliases of
		/// Position_*.
		/// </summary>
		[JsonProperty] protected readonly float[] Floats = new float[9];
		[JsonProperty] public Dictionary<Guid, bool> CollectionVisibility = new Dictionary<Guid, bool>();

		public Viewport() : base(BimDataType.Viewport, Guid.Empty, null) { }
		public Viewport(Guid projectId, string sourceId) : base(BimDataType.Viewport, projectId, sourceId) { }
		public override string GivenName { get { return Name; } set { Name = value; } }
		public float Pos_x { get { return Position_x; } set { Position_x = value; } }
		public float Pos_y { get { return Position_y; } set { Position_y = value; } }
		public float Pos_z { get { return Position_z; } set { Position_z = value; } }

		public void SetCollectionVisibility(Guid collectionId, bool visibility)
		{
			CollectionVisibility[collectionId] = visibility;
		}

		/// <summary>
		/// An id that was never set reads as false.
		/// </summary>
		public bool GetCollectionVisibility(Guid collectionId)
		{
			return CollectionVisibility.ContainsKey(collectionId) && CollectionVisibility[collectionId];
		}

		public float Position_x { get { return Floats[0]; } set { Floats[0] = value; } }
		public float Position_y { get { return Floats[1]; } set { Floats[1] = value; } }
		public float Position_z { get { return Floats[2]; } set { Floats[2] = value; } }
		public float Up_x { get { return Floats[3]; } set { Floats[3] = value; } }
		public float Up_y { get { return Floats[4]; } set { Floats[4] = value; } }
		public float Up_z { get { return Floats[5]; } set { Floats[5] = value; } }
		public float Forward_x { get { return Floats[6]; } set { Floats[6] = value; } }
		public float Forward_y { get { return Floats[7]; } set { Floats[7] = value; } }
		public float Forward_z { get { return Floats[8]; } set { Floats[8] = value; } }

		public WelmeTor.FileStream.Vector3 Position
		{
			get { return new WelmeTor.FileStream.Vector3(Position_x, Position_y, Position_z); }
			set { Position_x = value.x; Position_y = value.y; Position_z = value.z; }
		}

		public WelmeTor.FileStream.Vector3 Up
		{
			get { return new WelmeTor.FileStream.Vector3(Up_x, Up_y, Up_z); }
			set { Up_x = value.x; Up_y = value.y; Up_z = value.z; }
		}

		public WelmeTor.FileStream.Vector3 Forward
		{
			get { return new WelmeTor.FileStream.Vector3(Forward_x, Forward_y, Forward_z); }
			set { Forward_x = value.x; Forward_y = value.y; Forward_z = value.z; }
		}
	}
}
