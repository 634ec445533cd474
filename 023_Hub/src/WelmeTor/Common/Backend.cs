/*
 * Parses the JSON that describes which issue backend a project is linked to into a BackendData
 * object. ReadFromJson reads the top-level Backend, Env and Email keys. It then reads account and
 * project names from a nested section whose key is the Backend string itself. For BIM360, BIMTrack
 * and Fulcrum it also reads item and parent ids and an Extensions object from that section, and
 * for Fulcrum it maps Extensions onto FulcrumData. GetBackend and GetEnvironment turn the raw
 * strings into enums, while BackendTable and the FulcrumData classes only hold values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace WelmeTor.Common.Hub.WelmeTor
{
    public class BackendTable
    {
        public string GUID { get; set; }
        public string BackendData { get; set; }
        public BackendTable() { }
    }

    public class BackendData
    {
        /// <summary>
        /// Each field keeps its null or enum default unless ReadFromJson finds the matching key, so
        /// absent keys leave these defaults in place.
        /// </summary>
        public string AccountName = null;
        public string ProjectID = null;
        public string Email = null;

        public string OrganizationName = null;
        public string ProjectName = null;

        public string BackendItemID = null;
        public string BIM360ContainerID = null;
        public string BIM360ItemFolderID = null;
        public string BIM360ScreenshotFolderID = null;

        public string FulcrumCorrespondenceID = null;
        public string FulcrumParentID = null;
        public string FulcrumRootParentID = null;

        /// <summary>
        /// Set only for BIM360, BIMTrack and Fulcrum backends; the container and folder ids in the
        /// BIM360 fields above are copied out of this object.
        /// </summary>
        public JObject Extensions = null;
        public FulcrumData FulcrumData = null;
        /// <summary>
        /// Without a successful read, Backend stays None and Env stays Production.
        /// </summary>
        public BackendType Backend = BackendType.None;
        public EnvironmentType Env = EnvironmentType.Production;

        public enum BackendType
        {
            None = 0,
            WelmeTor = 1,
            BIM360 = 2,
            BIMTrack = 3,
            Fulcrum = 4
        }

        public enum EnvironmentType
        {
            Development = 0,
            Production = 1,
        }

        public BackendData() { }

        /// <summary>
        /// Both parsing constructors throw the same wrapped exceptions as ReadFromJson.
        /// </summary>
        public BackendData(string jsonStr)
        {
            ReadFromJson(jsonStr);
        }

        public BackendData(JObject json)
        {
            ReadFromJson(json);
        }

        public void ReadFromJson(string json)
        {
            // Text that is not a JSON object fails here, before any field is set.
            var jsonObj = JsonConvert.DeserializeObject<JObject>(json);
            ReadFromJson(jsonObj);
        }

        public void ReadFromJson(JObject json)
        {
            // The Backend key is required and must not be empty. For example,
            // {"Backend":"Fulcrum","Fulcrum":{"ProjectID":"p1"}} selects Fulcrum and reads
            // ProjectID from the section named by the same string. The section lookup is
            // exact-case, so its key must match the Backend value as written, while GetBackend
            // ignores case.
            if (!json.TryGetValue("Backend", out var backendToken) || string.IsNullOrEmpty(backendToken.ToString())) throw new Exception($"[BackendData][ReadFromJson] Unable to get backend");
            JObject backendData = null;
            try
            {
                var backendStr = backendToken.ToString();
                Backend = GetBackend(backendStr);
                // Env and Email are optional; a missing Env leaves Production.
                if (json.TryGetValue("Env", out var envToken)) Env = GetEnvironment(envToken.ToString());
                if (json.TryGetValue("Email", out var emailToken)) Email = emailToken.ToString();
                if (json.TryGetValue(backendStr, out var backendDataToken))
                {
                    backendData = backendDataToken.ToObject<JObject>();

                    if (backendData.TryGetValue("AccountName", out var accountNameToken)) AccountName = accountNameToken.ToString();
                    if (backendData.TryGetValue("OrganizationName", out var organizationNameToken)) OrganizationName = organizationNameToken.ToString();
                    if (backendData.TryGetValue("ProjectID", out var projectIDToken)) ProjectID = projectIDToken.ToString();
                    if (backendData.TryGetValue("ProjectName", out var projectNameToken)) ProjectName = projectNameToken.ToString();
                }
            }
            catch (Exception exception)
            {
                // Any failure in the first stage, such as a backend section that is not an object,
                // is rethrown with the original exception text appended.
                throw new Exception($"[BackendData][ReadFromJson] Unable to get default data. {exception}");
            }

            // None and WelmeTor stop here, so their ItemID, parent ids and Extensions are never
            // read.
            if (Backend == BackendType.BIM360 || Backend == BackendType.BIMTrack || Backend == BackendType.Fulcrum)
            {
                try
                {
                    if (backendData.TryGetValue("ItemID", out var backendItemIDToken)) BackendItemID = backendItemIDToken.ToString();
                    if (backendData.TryGetValue("CorrespondenceID", out var fulcrumCorrespondenceIDToken)) FulcrumCorrespondenceID = fulcrumCorrespondenceIDToken.ToString();
                    if (backendData.TryGetValue("ParentID", out var fulcrumParentIDToken)) FulcrumParentID = fulcrumParentIDToken.ToString();
                    if (backendData.TryGetValue("RootParentID", out var fulcrumRootParentID)) FulcrumRootParentID = fulcrumRootParentID.ToString();
                    // ContainerID, ItemFolderID and ScreenshotFolderID are read from Extensions
                    // for all three backends, despite the BIM360 field names.
                    if (backendData.TryGetValue("Extensions", out var extensionsToken))
                    {
                        Extensions = backendData["Extensions"].ToObject<JObject>();

                        if (Extensions.TryGetValue("ContainerID", out var containerIDToken)) BIM360ContainerID = containerIDToken.ToString();
                        if (Extensions.TryGetValue("ItemFolderID", out var itemFolderIDToken)) BIM360ItemFolderID = itemFolderIDToken.ToString();
                        if (Extensions.TryGetValue("ScreenshotFolderID", out var screenshotFolderIDToken)) BIM360ScreenshotFolderID = screenshotFolderIDToken.ToString();

                        // The Fulcrum extensions are mapped by serializing the JObject and
                        // deserializing it as FulcrumData. Ignoring nulls keeps defaults such as
                        // FileSize 0 when the JSON holds null.
                        if (Backend == BackendType.Fulcrum) FulcrumData = JsonConvert.DeserializeObject<FulcrumData>(JsonConvert.SerializeObject(Extensions), new JsonSerializerSettings()
                        {
                            NullValueHandling = NullValueHandling.Ignore
                        });
                    }
                }
                catch (Exception exception)
                {
                    throw new Exception($"[BackendData][ReadFromJson][{Backend}] Unable to get extensions data. {exception}");
                }
            }
        }

        /// <summary>
        /// The match ignores case, so "BIM360" and "bim360" both give BIM360; any unknown string
        /// gives None instead of throwing.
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
        /// Only "development", in any casing, yields Development; every other value falls back to
        /// Production.
        /// </summary>
        public static EnvironmentType GetEnvironment(string env)
        {
            if (env.ToLower() == "development") return EnvironmentType.Development;
            return EnvironmentType.Production;
        }
    }

    /// <summary>
    /// Target of the Fulcrum Extensions mapping in ReadFromJson. Json.NET fills these fields by
    /// matching names case-insensitively and by default skips keys that match no field.
    /// </summary>
    public class FulcrumData
    {
        public string Url = null;

        public string Name = null;
        public string DisplayName = null;
        public int FileSize = 0;
        public string Checksum = null;
        public string Revision = null;
        public int FileRefHistoryId = 0;
        public string FileRefId = null;

        public Params StashParams = null;
        public Stash StashData = null;

        public FulcrumData() { }

        public class Params
        {
            public string AppUrl = null;
            public string RemoteServiceUrl = null;
            public string OrganizationUnitId = null;
            public string TenantId = null;
            public string StashId = null;
            public Params() { }
        }

        public class Stash
        {
            public string IssueId = null;
            public string Title = null;
            public string Description = null;
            public string ParentID = null;
            public string RootParentID = null;
            public Stash() { }
        }
    }
}
