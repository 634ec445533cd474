/*
 * Turns a backend configuration JSON document into flat fields. These are the backend kind, the
 * environment, the email and account or project identifiers, plus extension identifiers for three
 * of the backends. Input can be a string, a Json.NET JObject or a WelmeTor.Json JsonObject. The
 * string path parses to a JObject and reuses that overload, while the JsonObject overload repeats
 * the same steps with its own API. Both read top-level keys first, then a section keyed by the
 * Backend value itself, then an Extensions object inside that section. A failure in either phase
 * is rethrown as a new Exception whose message embeds the original exception's text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using WelmeTor.Json;

namespace WelmeTor.Integration.Unity
{
	public class BackendData
	{
		#region Enum
		/// <summary>
		/// None is what GetBackend returns for any unrecognised name.
		/// </summary>
		public enum BackendType
		{
			None,
			WelmeTor,
			BIM360,
			BIMTrack,
			Fulcrum
		}

		/// <summary>
		/// Only Development and Production are ever produced by GetEnvironment.
		/// </summary>
		public enum EnvironmentType
		{
			Development,
			Production,
			Staging,
			Local
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Matches case-insensitively through ToLower, so "BIM360" and "bim360" both give BIM360;
		/// any other text, including an empty string, gives None, and a null argument throws from
		/// ToLower.
		/// </summary>
		public static BackendType GetBackend(string backend)
		{
			switch (backend.ToLower())
			{
				case "bim360":
					return BackendType.BIM360;
				case "welmetor":
					return BackendType.WelmeTor;
				case "bimtrack":
					return BackendType.BIMTrack;
				case "fulcrum":
					return BackendType.Fulcrum;
				default:
					return BackendType.None;
			}
		}

		/// <summary>
		/// Compares case-insensitively; a null argument throws from ToLower.
		/// </summary>
		public static EnvironmentType GetEnvironment(string env)
		{
			if (env.ToLower() == "development")
			{
				return EnvironmentType.Development;
			}
			else // if isn't development, make it to production anyway
			{
				return EnvironmentType.Production;
			}
		}

		public BackendData() { }
		/// <summary>
		/// Parses immediately, so construction throws whenever ReadFromJson would.
		/// </summary>
		public BackendData(string jsonStr)
		{
			ReadFromJson(jsonStr);
		}
		public BackendData(JObject json)
		{
			ReadFromJson(json);
		}

		/// <summary>
		/// Malformed text makes the deserializer throw before any field is set.
		/// </summary>
		public void ReadFromJson(string json)
		{
			var jsonObj = JsonConvert.DeserializeObject<JObject>(json);
			ReadFromJson(jsonObj);
		}
		/// <summary>
		/// Fields are only overwritten when their key is present, so calling this again on the same
		/// instance keeps earlier values for keys the new input lacks.
		/// </summary>
		public void ReadFromJson(JObject json)
		{
			// Get Backend
			JToken backend;
			// A missing key, a null token, or a token whose text is empty all count as no backend.
			if (!json.TryGetValue("Backend", out backend) || string.IsNullOrEmpty(backend?.ToString()))
			{
				throw new Exception("[BackendData][ReadFromJson] Unable to get backend");
			}
			// If the section named after the backend is absent this stays null, and for BIM360,
			// BIMTrack or Fulcrum the extension step below then throws and surfaces as the
			// extensions-data error.
			JObject backendSpecObj = null;

			// Get Backend Specific Data
			try
			{
				// The raw, case-preserved text is kept because it is also the key of the
				// backend-specific section: Backend "BIM360" reads the object under "BIM360", not
				// "bim360".
				string backendStr = backend.ToString();
				Backend = GetBackend(backendStr);

				JToken env;
				// Without an Env key, Env keeps its current value, which is Production for a new
				// instance.
				if (json.TryGetValue("Env", out env))
				{
					Env = GetEnvironment(env.ToString());
				}

				JToken email;
				if (json.TryGetValue("Email", out email))
				{
					Email = email.ToString();
				}

				JToken backendSpec;
				if (json.TryGetValue(backendStr, out backendSpec))
				{
					// ToObject<JObject> throws if the section is not an object, which the catch
					// below reports as a default-data error.
					backendSpecObj = backendSpec.ToObject<JObject>();

					JToken accountName;
					if (backendSpecObj.TryGetValue("AccountName", out accountName))
					{
						AccountName = accountName.ToString();
					}

					JToken orgName;
					if (backendSpecObj.TryGetValue("OrganizationName", out orgName))
					{
						OrganizationName = orgName.ToString();
					}

					JToken projecID;
					if (backendSpecObj.TryGetValue("ProjectID", out projecID))
					{
						ProjectID = projecID.ToString();
					}

					JToken projectName;
					if (backendSpecObj.TryGetValue("ProjectName", out projectName))
					{
						ProjectName = projectName.ToString();
					}
				}
			}
			catch (Exception e)
			{
				// Formatting e into the message keeps its type, text and stack trace as text; it
				// is not attached as InnerException.
				throw new Exception(string.Format("[BackendData][ReadFromJson] Unable to get default data. {0}", e));
			}

			// Get Extension Data
			if (Backend == BackendType.BIM360 || Backend == BackendType.BIMTrack || Backend == BackendType.Fulcrum)
			{
				try
				{
					JToken itemId;
					if (backendSpecObj.TryGetValue("ItemID", out itemId))
					{
						BackendItemID = itemId.ToString();
					}

					// The Fulcrum- and BIM360-prefixed fields are read for any of the three
					// backends; the prefixes do not limit which backend can supply them.
					JToken correspondenceId;
					if (backendSpecObj.TryGetValue("CorrespondenceID", out correspondenceId))
					{
						FulcrumCorrespondenceID = correspondenceId.ToString();
					}

					JToken parentId;
					if (backendSpecObj.TryGetValue("ParentID", out parentId))
					{
						FulcrumParentID = parentId.ToString();
					}

					JToken rootParentId;
					if (backendSpecObj.TryGetValue("RootParentID", out rootParentId))
					{
						FulcrumRootParentID = rootParentId.ToString();
					}

					JToken extensions;
					if (backendSpecObj.TryGetValue("Extensions", out extensions))
					{
						// The whole Extensions object is kept so callers can read keys that are
						// not mapped to fields.
						Extensions = backendSpecObj["Extensions"].ToObject<JObject>();

						JToken containerId;
						if (Extensions.TryGetValue("ContainerID", out containerId))
						{
							BIM360ContainerID = containerId.ToString();
						}

						JToken itemFolderId;
						if (Extensions.TryGetValue("ItemFolderID", out itemFolderId))
						{
							BIM360ItemFolderID = itemFolderId.ToString();
						}

						JToken screenshotFolderId;
						if (Extensions.TryGetValue("ScreenshotFolderID", out screenshotFolderId))
						{
							BIM360ScreenshotFolderID = screenshotFolderId.ToString();
						}

						if (Backend == BackendType.Fulcrum)
						{
							// Round-trips Extensions through JSON text into FulcrumData; ignoring
							// nulls leaves a member at its default when the JSON value is null,
							// and keys with no matching member, such as ContainerID, are skipped
							// by Json.NET's default handling.
							FulcrumData = JsonConvert.DeserializeObject<FulcrumData>(JsonConvert.SerializeObject(Extensions), new JsonSerializerSettings
							{ NullValueHandling = NullValueHandling.Ignore });
						}
					}
				}
				catch (Exception e)
				{
					throw new Exception(string.Format("[BackendData][ReadFromJson][{0}] Unable to get extensions data. {1}", Backend, e));
				}
			}
		}
		/// <summary>
		/// Same steps as the JObject overload using the WelmeTor.Json API, with two differences:
		/// the backend section must also be non-null, and for the three extension backends a
		/// missing or null Extensions entry throws instead of being skipped.
		/// </summary>
		public void ReadFromJson(JsonObject json)
		{
			if (!json.ContainsKey("Backend"))
			{
				throw new Exception("[BackendData][ReadFromJson] Unable to get backend");
			}
			JsonObject backendSpecObj = null;

			// Get Backend Specific Data
			try
			{
				string backend = json["Backend"].AsStringValue;
				Backend = GetBackend(backend);

				if (json.ContainsKey("Env"))
				{
					Env = GetEnvironment(json["Env"].AsStringValue);
				}

				if (json.ContainsKey("Email"))
				{
					Email = json["Email"].AsStringValue;
				}

				if (json.ContainsKey(backend) && json[backend] != null)
				{
					backendSpecObj = json[backend].AsObject;

					if (backendSpecObj.ContainsKey("AccountName"))
					{
						AccountName = backendSpecObj["AccountName"].AsStringValue;
					}
					if (backendSpecObj.ContainsKey("OrganizationName"))
					{
						OrganizationName = backendSpecObj["OrganizationName"].AsStringValue;
					}
					if (backendSpecObj.ContainsKey("ProjectID"))
					{
						ProjectID = backendSpecObj["ProjectID"].AsStringValue;
					}
					if (backendSpecObj.ContainsKey("ProjectName"))
					{
						ProjectName = backendSpecObj["ProjectName"].AsStringValue;
					}
				}
			}
			catch (Exception e)
			{
				throw new Exception(string.Format("[BackendData][ReadFromJson] Unable to get default data. {0}", e));
			}

			// Get Extension Data
			if (Backend == BackendType.BIM360 || Backend == BackendType.BIMTrack || Backend == BackendType.Fulcrum)
			{
				try
				{
					if (backendSpecObj.ContainsKey("ItemID"))
					{
						BackendItemID = backendSpecObj["ItemID"].AsStringValue;
					}

					if (backendSpecObj.ContainsKey("CorrespondenceID"))
					{
						FulcrumCorrespondenceID = backendSpecObj["CorrespondenceID"].AsStringValue;
					}

					if (backendSpecObj.ContainsKey("ParentID"))
					{
						FulcrumParentID = backendSpecObj["ParentID"].AsStringValue;
					}

					if (backendSpecObj.ContainsKey("RootParentID"))
					{
						FulcrumRootParentID = backendSpecObj["RootParentID"].AsStringValue;
					}

					if (!backendSpecObj.ContainsKey("Extensions") || backendSpecObj["Extensions"] == null)
					{
						throw new Exception("[BackendData][ReadFromJson] Unable to get Extensions");
					}

					var extensionsObj = backendSpecObj["Extensions"].AsObject;
					if (extensionsObj != null)
					{
						// Converted to a Json.NET JObject through its serialized text, so
						// Extensions and FulcrumData end up the same as on the JObject path.
						Extensions = JObject.Parse(extensionsObj.Serialize());

						if (extensionsObj.ContainsKey("ContainerID"))
						{
							BIM360ContainerID = extensionsObj["ContainerID"].AsStringValue;
						}

						if (extensionsObj.ContainsKey("ItemFolderID"))
						{
							BIM360ItemFolderID = extensionsObj["ItemFolderID"].AsStringValue;
						}

						if (extensionsObj.ContainsKey("ScreenshotFolderID"))
						{
							BIM360ScreenshotFolderID = extensionsObj["ScreenshotFolderID"].AsStringValue;
						}

						if (Backend == BackendType.Fulcrum)
						{
							FulcrumData = JsonConvert.DeserializeObject<FulcrumData>(JsonConvert.SerializeObject(Extensions), new JsonSerializerSettings
							{ NullValueHandling = NullValueHandling.Ignore });
						}
					}
				}
				catch (Exception e)
				{
					throw new Exception(string.Format("[BackendData][ReadFromJson][{0}] Unable to get extensions data. {1}", Backend, e));
				}
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Each of these stays null on a new instance unless its key was present in the input.
		/// </summary>
		public string AccountName;
		public string ProjectID;
		public string Email;
		public string OrganizationName;
		public string ProjectName;
		public string BIM360ContainerID;
		public string BIM360ItemFolderID;
		public string BIM360ScreenshotFolderID;
		public string FulcrumCorrespondenceID;
		public string FulcrumParentID;
		public string FulcrumRootParentID;
		public string BackendItemID;

		public JObject Extensions;
		public FulcrumData FulcrumData;

		public BackendType Backend;
		/// <summary>
		/// Defaults to Production, matching GetEnvironment's fallback for any non-development
		/// value.
		/// </summary>
		public EnvironmentType Env = EnvironmentType.Production;
		#endregion
	}

	/// <summary> Fulcrum Extension Data </summary>
	public class FulcrumData
	{
		public string Url;
		public string Name;
		public string DisplayName;
		public int FileSize;
		public string Checksum;
		public string Revision;
		public int FileRefHistoryId;
		public string FileRefId;

		/// <summary>
		/// Filled from a StashParams object inside the Fulcrum extensions, matched by Json.NET's
		/// case-insensitive member-name binding.
		/// </summary>
		public Params StashParams;
		public Stash StashData;
		public class Params
		{
			public string AppUrl;
			public string RemoteServiceUrl;
			public string OrganizationUnitId;
			public string TenantId;
			public string StashId;
		}
		public class Stash
		{
			public string IssueId;
			public string Title;
			public string Description;
			public string ParentID;
			public string RootParentID;
		}
	}
}
