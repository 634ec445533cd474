/*
 * Holds the JSON data types for a project hub's folders, items and derivative manifests, a wrapper
 * around System.Net.Http, and several enums. Extension reads its backend as a lowercase string and
 * maps it to the Backend enum. Folder and Item copy their header fields from
 * Extension.CurrentFolderData. The HTTP wrapper resolves relative URLs against BaseURL, and its
 * handler adds default headers only to requests under that URL. Response<T> turns a reply into
 * typed results or an error message. DerivativeManifest walks the derivative tree recursively,
 * filling in missing names and IDs from each parent as it goes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Object = System.Object;

namespace WelmeTor.Common.Hub.BIM360 {
[Newtonsoft.Json.JsonObject]
public class Extension {
	[Newtonsoft.Json.JsonIgnore]
	public Backend BackendType;
	/// <summary>
	/// Serialized as the lowercase enum name, so BIM360 becomes "bim360" and then maps back through
	/// GetBackend to BIM360. "welmetor" and "none" round-trip the same way.
	/// </summary>
	[Newtonsoft.Json.JsonProperty]
	protected string Backend {
		get => this.BackendType.ToString().ToLowerInvariant();
		set => this.BackendType = Extension.GetBackend(value);
	}
	public string ContainerID;
	public Folder CurrentFolderData;
	public List<Folder> Folders;
	public List<Item> Items;
	public string ScreenshotFolderID;
	/// <summary>
	/// The match is case-sensitive: "BIM360" or "WelmeTor" map to None, as do null and any unknown
	/// string.
	/// </summary>
	public static Backend GetBackend(string backendString) {
		switch (backendString) {
			case "bim360": return Hub.Backend.BIM360;
			case "welmetor": return Hub.Backend.WelmeTor;
			default: return Hub.Backend.None;
		}
	}
}
}
namespace WelmeTor.Common.Hub.BIM360 {
public class BIM360Project : Project {
	public Extension Extensions;
}
}
namespace WelmeTor.Common.Hub.BIM360 {
[Newtonsoft.Json.JsonObject]
public class BIM360Object {
	[Newtonsoft.Json.JsonIgnore]
	public ContentType ContentType = ContentType.None;

	public string ID;
	public string Name;
	public string ParentID;

	/// <summary>
	/// The getter yields the enum name, such as "Folders". The setter recognises only the lowercase
	/// "folders" and "items" and maps every other string to None.
	/// </summary>
	public string Type {
		get => this.ContentType.ToString();
		set => this.ContentType = BIM360Object.GetContentType(value);
	}

	/// <summary>
	/// Returns null unless ContentType is Folders and the runtime object really is a Folder,
	/// because the `as` cast yields null for a plain BIM360Object or an Item.
	/// </summary>
	public Folder AsFolder() => ContentType != ContentType.Folders ? null : this as Folder;

	public Item AsItem() => ContentType != ContentType.Items ? null : this as Item;

	public static ContentType GetContentType(string contentString) {
		switch (contentString) {
			case "folders": return ContentType.Folders;
			case "items": return ContentType.Items;
			default: return ContentType.None;
		}
	}

	/// <summary>
	/// Null objects sort before non-null ones. Names are compared ordinally, so uppercase sorts
	/// before lowercase: "Zeta" comes before "alpha", and a null Name sorts first.
	/// </summary>
	public class CompareName : Comparer<BIM360Object> {
		public override Int32 Compare(BIM360Object x, BIM360Object y) {
			if (x == null) {
				if (y == null)
					return 0;
				else
					return -1;
			} else if (y == null) {
				return 1;
			} else {
				return String.Compare(x.Name, y.Name, StringComparison.Ordinal);
			}
		}
	}
}
}
namespace WelmeTor.Common.Hub.BIM360 {
public class Folder : BIM360Object {
	public List<Folder> Folders = new List<Folder>();
	public List<Item> Items = new List<Item>();

	public Folder() { }

	/// <summary>
	/// Leaves the folder empty when there is no CurrentFolderData. The header fields are copied
	/// before the lists, so if extensions.Folders is null, AddRange throws into the catch with ID
	/// and Name already set and no items added.
	/// </summary>
	public Folder(Extension extensions) {
		if (extensions?.CurrentFolderData == null)
			return;

		try {
			this.ID = extensions.CurrentFolderData.ID;
			this.Name = extensions.CurrentFolderData.Name;
			this.ParentID = extensions.CurrentFolderData.ParentID;
			this.ContentType = extensions.CurrentFolderData.ContentType;

			this.Folders.AddRange(extensions.Folders);
			this.Items.AddRange(extensions.Items);
		} catch {
			// ignored
		}
	}
}
}
namespace WelmeTor.Common.Hub.BIM360 {
public class Item : BIM360Object {
	public string DerivativeID;
	public string DerivativeLink;
	public string StorageID;
	public string StorageLink;
	public string ThumbnailID;
	public string ThumbnailLink;
	public string VersionID;
	public string ViewableID;
	public string ViewableName;

	public Item() {
	}

	/// <summary>
	/// Takes its ID, Name, ParentID and ContentType from the extension's CurrentFolderData, exactly
	/// as Folder does. It adds no child lists.
	/// </summary>
	public Item(Extension extensions) {
		if (extensions?.CurrentFolderData == null)
			return;

		try {
			this.ID = extensions.CurrentFolderData.ID;
			this.Name = extensions.CurrentFolderData.Name;
			this.ParentID = extensions.CurrentFolderData.ParentID;
			this.ContentType = extensions.CurrentFolderData.ContentType;
		} catch {
			// ignored
		}
	}
}
}
namespace WelmeTor.Common.IMF {
public enum BlendModePortable {
	Opaque,
	Cutout,
	Fade,
	Transparent,
	CutoutWithAlpha,
	FadeOpaque,
}
}
namespace WelmeTor.Common.HTTP {
public class HttpClient {
	private readonly System.Net.Http.HttpClient _httpClient;
	private readonly HttpClientHandler _httpHandler;

	public readonly string BaseURL;

	/// <summary>
	/// Uses this file's header-injecting handler and sets a ten-minute timeout. A proxy is switched
	/// on only when one is passed.
	/// </summary>
	public HttpClient(string baseURL, System.Net.WebProxy proxy = null) {
		this.BaseURL = baseURL;

		this._httpHandler = new HttpClientHandler(baseURL);
		if (proxy != null) {
			this._httpHandler.Proxy = proxy;
			this._httpHandler.UseProxy = true;
		}

		this._httpClient = new System.Net.Http.HttpClient(this._httpHandler) {
			Timeout = TimeSpan.FromMinutes(10)
		};
	}

	/// <summary>
	/// With an external handler, _httpHandler stays null and the client keeps its default timeout,
	/// so DefaultRequestHeaders falls back to the inner client's headers.
	/// </summary>
	public HttpClient(string baseURL, System.Net.Http.HttpMessageHandler handler) {
		this.BaseURL = baseURL;

		this._httpClient = new System.Net.Http.HttpClient(handler);
	}

	/// <summary>
	/// With the own handler, these headers are added only to requests whose URI starts with
	/// BaseURL. With an external handler, the inner client's headers go on every request.
	/// </summary>
	public System.Net.Http.Headers.HttpRequestHeaders DefaultRequestHeaders =>
		this._httpHandler != null ? this._httpHandler.DefaultRequestHeaders : this._httpClient.DefaultRequestHeaders;

	public virtual async UniTask<System.Net.Http.HttpResponseMessage> Get(string url) {
		return await this._httpClient.GetAsync(this.GetAbsURL(url));
	}

	/// <summary>
	/// The body is serialized with Newtonsoft's default settings and sent as UTF-8
	/// application/json.
	/// </summary>
	public virtual async UniTask<System.Net.Http.HttpResponseMessage> Post(string url, Object body) {
		var raw = JsonConvert.SerializeObject(body);
		return await this._httpClient.PostAsync(this.GetAbsURL(url),
			new System.Net.Http.StringContent(raw, Encoding.UTF8, "application/json"));
	}

	public virtual async UniTask<System.Net.Http.HttpResponseMessage> Patch(string url, Object body) {
		var raw = JsonConvert.SerializeObject(body);
		// There is no PatchAsync shortcut in use here, so the request is built by hand with a
		// PATCH method and a JSON body.
		var content = new System.Net.Http.HttpRequestMessage(new System.Net.Http.HttpMethod("PATCH"),
				this.GetAbsURL(url)) { Content = new System.Net.Http.StringContent(raw, Encoding.UTF8, "application/json") };
		return await this._httpClient.SendAsync(content);
	}

	public virtual async UniTask<System.Net.Http.HttpResponseMessage> Delete(string url) {
		return await this._httpClient.DeleteAsync(this.GetAbsURL(url));
	}

	public virtual async UniTask<System.Net.Http.HttpResponseMessage> Send(System.Net.Http.HttpRequestMessage req) {
		return await this._httpClient.SendAsync(req);
	}

	/// <summary>
	/// Headers such as Content-Type belong to the content and must go in contentHeaders, because
	/// HttpRequestHeaders.Add throws for content header names. The using block disposes the request
	/// only after the response has been awaited.
	/// </summary>
	public virtual async UniTask<System.Net.Http.HttpResponseMessage> Send(System.Net.Http.HttpMethod method, string url, byte[] rawData,
			Dictionary<string, string> requestHeaders = null, Dictionary<string, string> contentHeaders = null) {
		using (var requestMessage = new System.Net.Http.HttpRequestMessage(method, this.GetAbsURL(url))) {
			requestMessage.Content = new System.Net.Http.ByteArrayContent(rawData);
			if (requestHeaders != null) {
				foreach (var header in requestHeaders) {
					requestMessage.Headers.Add(header.Key, header.Value);
				}
			}

			if (contentHeaders != null) {
				foreach (var header in contentHeaders) {
					requestMessage.Content.Headers.Add(header.Key, header.Value);
				}
			}

			return await this._httpClient.SendAsync(requestMessage);
		}
	}

	protected virtual string GetAbsURL(string url) {
		if (url.StartsWith("http://") || url.StartsWith("https://"))
			return url;

		return this.BaseURL + url;
	}

	/// <summary>
	/// A multi-valued query builder. Add appends to the key's list, so adding "a" twice keeps both
	/// values.
	/// </summary>
	public class Query {
		private readonly Dictionary<string, List<string>> _params = new Dictionary<string, List<string>>();

		/// <summary>
		/// Returns a copy of the keys, so the dictionary can be changed while the list is iterated.
		/// </summary>
		public List<string> Keys => this._params.Keys.ToList();

		/// <summary>
		/// The getter throws KeyNotFoundException for a missing key. Use Get for a safe read.
		/// </summary>
		public List<string> this[string key] {
			get => this._params[key];
			set => this._params[key] = value;
		}

		public bool Contains(string key) {
			return this._params.ContainsKey(key);
		}

		public void Add(string key, string value) {
			if (!this._params.ContainsKey(key)) {
				this._params[key] = new List<string>();
			}

			this._params[key].Add(value);
		}

		public bool Remove(string key) {
			if (!this._params.ContainsKey(key)) {
				return false;
			}

			return this._params.Remove(key);
		}

		/// <summary>
		/// For a missing key, the new empty list is not stored, so adding to it does not change the
		/// query.
		/// </summary>
		public List<string> Get(string key) {
			if (this._params.ContainsKey(key)) {
				return this._params[key];
			}

			return new List<string>();
		}

		/// <summary>
		/// Escapes keys and values and joins the pairs with "&amp;" in dictionary order, with no
		/// leading "?". For example, {"a": ["1", "x y"]} gives "a=1&amp;a=x%20y".
		/// </summary>
		public string ToQueryString() {
			List<string> parts = this._params.SelectMany(param => param.Value, (param, arg) => Uri.EscapeDataString(param.Key) + "=" + Uri.EscapeDataString(arg)).ToList();
			return string.Join("&", parts);
		}
	}

	public class Response<T> {
		public readonly string ErrorMessage;
		public readonly System.Net.Http.HttpResponseMessage RawResponse;
		public readonly T Results;

		public readonly System.Net.HttpStatusCode StatusCode;

		/// <summary>
		/// A null response is recorded as BadRequest. On success, the content is deserialized as T
		/// and ErrorMessage stays null. If deserialization fails, Results is default and the
		/// message plus the content is logged.
		/// </summary>
		public Response(System.Net.Http.HttpResponseMessage rawResponse, string content) {
			this.StatusCode = rawResponse != null ? rawResponse.StatusCode : System.Net.HttpStatusCode.BadRequest;
			this.RawResponse = rawResponse;

			if (rawResponse?.IsSuccessStatusCode == true) {
				try {
					this.Results = JsonConvert.DeserializeObject<T>(content);
				} catch (Exception e) {
					this.Results = default(T);
					ErrorMessage = e.Message + " \n " + content;
					Logger.LogError(this.ErrorMessage);
				}
				return;
			}

			// On failure the message comes from the JSON "Error" field when present, and otherwise
			// from the whole content. Content that is not a JSON object, such as an array, is
			// caught and logged.
			this.Results = default(T);
			// get message from error
			try {
				var o = JsonConvert.DeserializeObject<JObject>(content);
				if (o?["Error"] != null) {
					this.ErrorMessage = o["Error"].ToString();
				} else {
					this.ErrorMessage = content;
				}
			} catch (Exception e) {
				this.ErrorMessage = e.Message + " \n " + content;
				Logger.LogError($"[Response][Error] {this.ErrorMessage}");
			}
		}
	}

	/// <summary>
	/// HttpRequestHeaders has no public constructor, so DefaultRequestHeaders is borrowed from a
	/// throwaway request message.
	/// </summary>
	public class HttpClientHandler : System.Net.Http.HttpClientHandler {
		public string BaseURL;
		public System.Net.Http.Headers.HttpRequestHeaders DefaultRequestHeaders = (new System.Net.Http.HttpRequestMessage()).Headers;

		public HttpClientHandler() {
		}

		public HttpClientHandler(string baseURL) {
			this.BaseURL = baseURL;
		}

		protected override Task<System.Net.Http.HttpResponseMessage> SendAsync(System.Net.Http.HttpRequestMessage request,
				CancellationToken cancellationToken) {
			// Injects headers only for URIs under BaseURL, and never overwrites a header the
			// request already carries.
			if (request.RequestUri.AbsoluteUri.StartsWith(this.BaseURL)) {
				foreach (var pair in this.DefaultRequestHeaders) {
					if (!request.Headers.Contains(pair.Key)) {
						request.Headers.Add(pair.Key, pair.Value);
					}
				}
			}

			return base.SendAsync(request, cancellationToken);
		}
	}
}
}
namespace WelmeTor.Common.Hub.BIM360 {
public class CustomAttributeDefinitions {
	public string ID;
	public string ContainerID;
	public string Title;
	public string Description;
	public string DataType;
	public List<string> PermittedActions;
	public List<string> PermittedAttributes;
	public JObject Metadata;
}
}
namespace WelmeTor.Common.Hub.BIM360 {
public class RootCause {
	public string ID;
	public string Type;
	[JsonProperty("category_id")] public string CategoryID;
	public string Category;
	public RootCauseAttributes Attributes;

	public class RootCauseAttributes {
		public string Key;
		public string Title;
	}
}
}
namespace WelmeTor.Common.Hub.BIM360 {
public class DerivativeManifest {
	public Derivative[] Derivatives;
	public string HasThumbnail;
	public string Progress;
	public string Region;
	public string Status;
	public string Type;
	public string Urn;
	public string Version;

	/// <summary>
	/// Adds the node itself when both type and role match, then recurses. Each child with the "2d"
	/// role is skipped along with its subtree. Children are changed in place: an empty Name,
	/// ViewableID or Guid is inherited from the parent, and Name falls back to "None" when the
	/// parent has none either. Because the parent's values are filled in before the recursion, a
	/// value such as ViewableID "v1" reaches every descendant that lacks one.
	/// </summary>
	public List<DerivativeChild> FindChildren(DerivativeChild parent, string type, string role) {
		var list = new List<DerivativeChild>();
		if (parent.Type == type &&
				parent.Role == role) {
			list.Add(parent);
		}

		if (parent.Children == null) {
			return list;
		}

		var viewableID = parent.ViewableID;
		var guid = parent.Guid;
		foreach (var child in parent.Children) {
			if (child.Role == "2d") {
				continue;
			}

			if (string.IsNullOrEmpty(child.Name)) {
				child.Name = parent.Name;
			}

			if (string.IsNullOrEmpty(child.Name)) {
				child.Name = "None";
			}

			if (string.IsNullOrEmpty(child.ViewableID)) {
				child.ViewableID = viewableID;
			}

			if (string.IsNullOrEmpty(child.Guid)) {
				child.Guid = guid;
			}

			var childResult = this.FindChildren(child, type, role);
			list.AddRange(childResult);
		}

		return list;
	}

	/// <summary>
	/// Starts from each top-level derivative's children and skips null derivatives, empty child
	/// arrays and "2d" children. These first-level children receive no inherited names.
	/// </summary>
	public List<DerivativeChild> FindChildren(string type, string role) {
		var list = new List<DerivativeChild>();
		if (this.Derivatives == null)
			return list;

		foreach (var derivative in this.Derivatives) {
			var derivativeChildren = derivative?.Children;
			if (derivativeChildren == null)
				continue;

			for (var i = 0; i < derivativeChildren.Length; i++) {
				var child = derivativeChildren[i];
				if (child.Role == "2d")
					continue;

				var temp = this.FindChildren(child, type, role);
				list.AddRange(temp);
			}
		}

		return list;
	}

	/// <summary>
	/// Each finder walks the whole tree again, so repeated calls repeat the in-place fills and the
	/// traversal.
	/// </summary>
	public List<DerivativeChild> FindSvfNodes() => this.FindChildren("resource", "graphics");

	/// <summary>
	/// Returns the first match in depth-first order, or null if there is none.
	/// </summary>
	public DerivativeChild FindPropertyDatabase() => this.FindChildren("resource", "Autodesk.CloudPlatform.PropertyDatabase").FirstOrDefault();

	public List<DerivativeChild> FindViews() => this.FindChildren("view", "3d");

	public DerivativeChild FindView() => this.FindChildren("view", "3d").FirstOrDefault();
}
}
namespace WelmeTor.Common.Hub.BIM360 {
public class Derivative {
	public DerivativeChild[] Children;
	public string HasThumbnail;
	public string Name;
	public string OutputType;
	public string Progress;
	public string Status;
}
}
namespace WelmeTor.Common.Hub.BIM360 {
public class DerivativeChild {
	public DerivativeChild[] Children;
	public double[] Camera;
	public string Guid;
	public string HasThumbnail;
	public string Mime;
	public string Name;
	public string PhaseNames;
	public string Progress;
	public string Role;
	public string Status;
	public string Type;
	public string Urn;
	public string ViewableID;
}
}
namespace WelmeTor.Common.Hub.BIM360.SvfInternal {
/// <summary>
/// Material groups are keyed by name, and each group maps its own keys to SvfMaterial definitions.
/// </summary>
public class SvfMaterials {
	public Dictionary<string, SvfMaterialGroup> Materials;
}

public class SvfMaterialGroup {
	public Dictionary<string, SvfMaterial> Materials;
	public string[] UserAssets;
}
}
namespace WelmeTor.Common.Hub.BIM360.SvfInternal {
/// <summary>
/// Each dictionary is keyed by property name and holds one kind of value.
/// </summary>
public class SvfMaterialProperties {
	public Dictionary<string, bool> Booleans;
	public Dictionary<string, PropertiesColorValues> Colors;
	public Dictionary<string, int> Integers;
	public Dictionary<string, PropertiesScalarValues> Scalars;
	public Dictionary<string, PropertiesStringValues> Strings;
	public Dictionary<string, PropertiesStringValues> URIs;

	public class PropertiesStringValues {
		public string[] Values;
	}

	public class PropertiesScalarValues {
		public string Units;
		public float[] Values;
	}

	public class PropertiesColorValues {
		public string[] Connections;
		public IMF.Color[] Values;
	}
}
}
namespace WelmeTor.Common.Hub.BIM360.SvfInternal {
public class SvfMaterial {
	public string[] Categories;
	public string Definition;
	public string[] Keywords;
	public SvfMaterialProperties Properties;
	public string ProteinType;
	public string Tag;
	public Dictionary<string, MaterialTexture> Textures;
	public bool Transparent;

	public class MaterialTexture {
		public string[] Connections;
	}
}
}
namespace WelmeTor.Common.IMF {
public enum CullMode {
	Off,
	Front,
	Back,
}
}
namespace WelmeTor.Common.IMF {
public enum GeometryKind {
	Mesh,
	Lines,
	Points,
	Empty
}
}
namespace WelmeTor {
public enum BimDataType {
	None,
	Collection,
	Element,
	Family,
	GraphicOverride,
	GridLine,
	Level,
	Meta,
	Project,
	Property,
	RPC,
	Viewport,
}
/// <summary>
/// The explicit numbers keep each value fixed even if the members are reordered.
/// </summary>
public enum SourceType {
	Generic = 0,
	Revit = 1,
	SketchUp = 2,
	ArchiCAD = 3,
	Navisworks = 4,
	Rhino = 5,
	Obj = 6,
	FBX = 7,
	Standard = 8
}
}
namespace WelmeTor.Common {
public interface ILogger {
	void Log(String val);
	void LogError(String val);
	void LogWarning(String val);
}
}
namespace SQLite {
public enum CreateTableResult {
	Created,
	Migrated,
}
public enum NotifyTableChangedAction {
	Insert,
	Update,
	Delete
}
/// <summary>
/// The Protection values are not single bits: ProtectionCompleteUntilFirstUserAuthentication
/// (0x00300000) equals ProtectionComplete | ProtectionCompleteUnlessOpen, so bit tests on these
/// values overlap.
/// </summary>
[Flags]
public enum SQLiteOpenFlags {
	ReadOnly = 1, ReadWrite = 2, Create = 4, NoMutex = 0x8000, FullMutex = 0x10000, SharedCache = 0x20000, PrivateCache = 0x40000,
	ProtectionComplete = 0x00100000, ProtectionCompleteUnlessOpen = 0x00200000, ProtectionCompleteUntilFirstUserAuthentication = 0x00300000, ProtectionNone = 0x00400000
}
[Flags]
public enum CreateFlags {
	None = 0,
	ImplicitPK = 1,
	ImplicitIndex = 1 << 1,
	/// <summary>
	/// The shift binds tighter than the "|", so this is 1 | 2 = 3, which is ImplicitPK plus
	/// ImplicitIndex.
	/// </summary>
	AllImplicit = 1 | 1 << 1,
	AutoIncPK = 1 << 2,
	FullTextSearch3 = 1 << 8,
	FullTextSearch4 = 1 << 9
}
}
namespace WelmeTor.Common.Hub {
/// <summary>
/// The lowercase names of these members are the strings that Extension writes and reads.
/// </summary>
public enum Backend {
	None,
	WelmeTor,
	BIM360,
}
}
namespace WelmeTor.Common.Hub.BIM360 {
/// <summary>
/// GetContentType never produces Others. Only None, Folders and Items come from strings.
/// </summary>
public enum ContentType {
	None,
	Folders,
	Items,
	Others,
}
}
