/*
 * Loads issue statuses, issue types and project users from the hub backend into parallel static
 * lists, then answers color and display-name lookups against those lists. SetUp fetches statuses,
 * then types, then users, one after another. Each step replaces its lists only when the response
 * has no error and is non-empty. On every path except the skipped user fetch, it invokes a loaded
 * event and sets a flag on StatusInputController, TagInputController or AssignInputController, so
 * waiting UI can go on. Lookups find a name or ID with IndexOf and read the color, name or prefix
 * at that same index.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WelmeTor.Common.Hub;
using WelmeTor.UnityApp.UI;
using Newtonsoft.Json.Linq;
using HubIssueType = WelmeTor.Common.Hub.IssueType;

namespace WelmeTor.UnityApp
{
    public static class HubColorManager
    {
        private static bool typeOnce;
        private static bool statusOnce;
        private static bool userOnce;

        /// <summary>
        /// Status display names. Entries are index-aligned with STATUS_COLOR and STATUS_ID. These
        /// seeded four entries stay in use until SetUpStatusColor receives a non-empty reply.
        /// </summary>
        public static List<string> STATUS_LIST = new List<string>() {
                "Open",
                "Answered",
                "Closed",
                "In-Progress"
        };
        public static List<Color> STATUS_COLOR = new List<Color>() {
                new Color(0.9686275f, 0.6235294f, 0.1215686f),     // Open
                new Color(0.07058824f, 0.5372549f, 0.654902f),      // Answered
                new Color(0.75f, 0.75f, 0.75f),     // Closed
                new Color(0.9921569f, 0.7960784f, 0.4313726f),     // In-Progress
        };
        /// <summary>
        /// Seeded with the same strings as STATUS_LIST, so before loading, a lookup by either name
        /// or ID resolves to the same color.
        /// </summary>
        public static List<string> STATUS_ID = new List<string>() {
                "Open",
                "Answered",
                "Closed",
                "In-Progress"
        };
        /// <summary>
        /// ASSIGN_ID holds "First Last" display names, not IDs, and is index-aligned with
        /// ASSIGN_EMAIL. SetUpUsers is the only method here that fills these lists.
        /// </summary>
        public static List<string> ASSIGN_ID = new List<string>();
        public static List<string> ASSIGN_EMAIL = new List<string>();
        public static List<ProjectUser> USERList = new List<ProjectUser>();

        /// <summary>
        /// Fixed type colors indexed by the integer value of the IssueType enum, read only when the
        /// backend ID is HubStrings.NONE. The seven entries allow indices 0 through 6.
        /// </summary>
        public static readonly List<Color> COLOR_CODE = new List<Color>() {
                new Color(0.75f, 0.75f, 0.75f),                 // None
                new Color(0.88235295f, 0.4392157f, 0.33333334f),  // PR
                new Color(0.8392157f, 0.1882353f, 0.19215687f),   // DFI
                new Color(0.9098039f, 0.2627451f, 0.5764706f),    // DEV
                new Color(0.03529412f, 0.5176471f, 0.8901961f),   // PE
                new Color(0.99215686f, 0.79607844f, 0.43137255f), // UF
                new Color(0f, 0.80784315f, 0.7882353f),           // QA
        };
        /// <summary>
        /// TYPE_LIST, TYPE_COLOR, TYPE_ID and TYPE_PREFIX are index-aligned and each start with one
        /// default entry until SetUpTypeColor replaces all four together.
        /// </summary>
        public static List<string> TYPE_LIST = new List<string>() { "None" };
        public static List<Color> TYPE_COLOR = new List<Color>() { new Color(0.75f, 0.75f, 0.75f) }; // Default

        public static List<string> TYPE_ID = new List<string>() { "none" };
        public static List<string> TYPE_PREFIX = new List<string>() { "none" };
        /// <summary>
        /// Status IDs whose status is marked default-active, rebuilt together with the status
        /// lists.
        /// </summary>
        public static List<string> FILTER_LIST = new List<string>() { "Open" };

        /// <summary>
        /// Because this is async void, callers cannot await it. Completion shows up only through
        /// the loaded events and flags.
        /// </summary>
        public static async void SetUp()
        {
            await SetUpColors();
            // Users are requested after both color fetches finish, so project users load last.
            await SetUpUsers();
        }

        private static async Task SetUpColors()
        {
            await SetUpStatusColor();
            await SetUpTypeColor();
        }

        private static async Task SetUpStatusColor()
        {
            var res = await HubGlobal.AppHubClient.GetIssueStatuses(HubGlobal.OrganizationID, HubGlobal.ProjectID);
            if (!string.IsNullOrEmpty(res.ErrorMessage))
            {
                Debug.LogWarning($"[HubClient] GetIssueStatuses Failed. StatusCode: {res.StatusCode}. Error: {res.ErrorMessage}");
                // The failure is flagged and the loaded event still fires, so status UI is not
                // left waiting. The status lists keep their previous contents.
                HttpClientHub.Instance.RXFailedToConnect.Value = true;
                ColorLoadedCallStatus();
                return;
            }

            // Sorting by OrderIndex makes list positions, and so dropdown order, follow the
            // backend's ordering.
            List<IssueStatus> types = res.Results.OrderBy((IssueStatus status) => status.OrderIndex).ToList<IssueStatus>();
            // An empty reply is handled like a failure, which stops the lists below from being
            // cleared to nothing.
            if (types.Count == 0)
            {
                Debug.LogWarning($"[HubColorManager][SetUpUsers] IssueStatus count is 0.");
                HttpClientHub.Instance.RXFailedToConnect.Value = true;
                ColorLoadedCallStatus();
                return;
            }

            // All four lists are cleared and refilled in one loop so their indices stay aligned.
            STATUS_LIST.Clear();
            STATUS_COLOR.Clear();
            STATUS_ID.Clear();
            FILTER_LIST.Clear();

            foreach (IssueStatus type in types)
            {
                STATUS_LIST.Add(type.Name);
                // A color code that cannot be parsed becomes white rather than stopping the load.
                STATUS_COLOR.Add(ConvertHexToRGBA(type.ColorCode));
                STATUS_ID.Add(type.ID);
                if (type.IsDefaultActive)
                {
                    FILTER_LIST.Add(type.ID);
                }
            }

            Debug.Log($"[HubColorManager][SetUpStatusColor] STATUS_LIST Length = {STATUS_LIST.Count}");
            Debug.Log($"[HubColorManager][SetUpStatusColor] STATUS_COLOR Length = {STATUS_COLOR.Count}");
            Debug.Log($"[HubColorManager][SetUpStatusColor] STATUS_ID Length = {STATUS_ID.Count}");
            Debug.Log($"[HubColorManager][SetUpStatusColor] FILTER_LIST Length = {FILTER_LIST.Count}");
            // Set here and again inside ColorLoadedCallStatus, so on success the flag is already
            // true when the event fires.
            StatusInputController.ColorLoadedStatus = true;
            ColorLoadedCallStatus();
        }

        /// <summary>
        /// Sets up hub values by pulling from the backend.
        /// </summary>
        private static async Task SetUpTypeColor()
        {
            var res = await HubGlobal.AppHubClient.GetIssueTypes(HubGlobal.OrganizationID, HubGlobal.ProjectID);
            if (!string.IsNullOrEmpty(res.ErrorMessage))
            {
                Debug.LogWarning($"[HubClient] GetIssueTypes Failed. StatusCode: {res.StatusCode}. Error: {res.ErrorMessage}");
                HttpClientHub.Instance.RXFailedToConnect.Value = true;
                ColorLoadedCall();
                return;
            }

            // Keeps only allowed types, drops the two types named here, and orders the rest by
            // OrderIndex.
            List<WelmeTor.Common.Hub.IssueType> types = res.Results.Where(type => type.IsAllowed).Where(type => type.Name != "Work List" && type.Name != "Warranty").OrderBy(type => type.OrderIndex).ToList<WelmeTor.Common.Hub.IssueType>();

            if (types.Count == 0)
            {
                Debug.LogWarning($"[HubColorManager][SetUpUsers] IssueType count is 0.");
                HttpClientHub.Instance.RXFailedToConnect.Value = true;
                ColorLoadedCall();
                return;
            }

            TYPE_ID.Clear();
            TYPE_LIST.Clear();
            TYPE_PREFIX.Clear();
            TYPE_COLOR.Clear();

            foreach (WelmeTor.Common.Hub.IssueType type in types)
            {
                TYPE_ID.Add(type.ID);
                TYPE_LIST.Add(type.Name);
                TYPE_COLOR.Add(ConvertHexToRGBA(type.ColorCode));


                // The prefix comes from the "TypeName" key of the Extensions object. When the key
                // is missing, an empty string is added so TYPE_PREFIX stays aligned with the other
                // type lists.
                JObject extensions = type.Extensions as JObject;
                JToken typeNameToken;
                if (extensions != null && extensions.TryGetValue("TypeName", out typeNameToken))
                {
                    TYPE_PREFIX.Add(typeNameToken.ToString());
                }
                else
                {
                    TYPE_PREFIX.Add("");
                }
            }

            Debug.Log($"[HubColorManager][SetUpTypeColor] TYPE_ID Length = {TYPE_ID.Count}");
            Debug.Log($"[HubColorManager][SetUpTypeColor] TYPE_LIST Length = {TYPE_LIST.Count}");
            Debug.Log($"[HubColorManager][SetUpTypeColor] TYPE_PREFIX Length = {TYPE_PREFIX.Count}");
            Debug.Log($"[HubColorManager][SetUpTypeColor] TYPE_COLOR Length = {TYPE_COLOR.Count}");
            TagInputController.ColorLoadedType = true;
            ColorLoadedCall();
        }

        private static async Task SetUpUsers()
        {
            // Users will not exist for cloud backends 
            if (HubGlobal.BackendID == HubGlobal.BackendType.None || HubGlobal.BackendID == HubGlobal.BackendType.WelmeTor)
            {
                return;
            }

            var res = await HubGlobal.AppHubClient.GetProjectUsers(HubGlobal.OrganizationID, HubGlobal.ProjectID);
            if (!string.IsNullOrEmpty(res.ErrorMessage))
            {
                Debug.LogWarning($"[HubClient] GetProjectUsers Failed. StatusCode: {res.StatusCode}. Error: {res.ErrorMessage}");
                HttpClientHub.Instance.RXFailedToConnect.Value = true;
                UserLoadedCallAssign();
                return;
            }

            List<ProjectUser> users = res.Results;
            // USERList is assigned before the null check, so it can end up null or empty while
            // ASSIGN_ID and ASSIGN_EMAIL keep earlier values.
            USERList = users;
            if (users == null || users.Count == 0)
            {
                // No users is logged but not flagged as a connection failure.
                Debug.LogWarning($"[HubColorManager][SetUpUsers] User count is 0.");
                UserLoadedCallAssign();
                return;
            }

            ASSIGN_ID.Clear();
            ASSIGN_EMAIL.Clear();
            foreach (ProjectUser user in users)
            {
                ASSIGN_ID.Add(user.FirstName + " " + user.LastName);
                ASSIGN_EMAIL.Add(user.Email);
            }

            Debug.Log($"[HubColorManager][SetUpUsers] ASSIGN_ID Length = {ASSIGN_ID.Count}");
            Debug.Log($"[HubColorManager][SetUpUsers] ASSIGN_EMAIL Length = {ASSIGN_EMAIL.Count}");
            AssignInputController.AssigneeLoadStatus = true;
            UserLoadedCallAssign();
        }

        private static void ColorLoadedCallStatus()
        {
            // The event fires before the flag is set. On the failure paths, a handler that reads
            // ColorLoadedStatus sees its earlier value.
            StatusInputController.OnColorLoadedStatus?.Invoke();
            StatusInputController.ColorLoadedStatus = true;
        }

        private static void ColorLoadedCall()
        {
            TagInputController.OnColorLoadedType?.Invoke();
            TagInputController.ColorLoadedType = true;
        }

        private static void UserLoadedCallAssign()
        {
            AssignInputController.OnAssigneeLoadedStatus?.Invoke();
            AssignInputController.AssigneeLoadStatus = true;
        }

        private static Color ConvertHexToRGBA(string hex)
        {
            // Adds a leading '#' when missing, so "FF8800" is parsed as "#FF8800". A string that
            // fails to parse yields white.
            return ColorUtility.TryParseHtmlString(hex.Contains("#") ? hex : $"#{hex}", out Color color) ? color : Color.white;
        }

        /// <summary>
        /// Tries the value as a status name first, then as a status ID, and returns white when
        /// neither matches. For example, "Closed" before loading matches name index 2 and returns
        /// the gray entry.
        /// </summary>
        public static Color GetColorStatus(string typ)
        {
            Color color = Color.white;
            if (!STATUS_LIST.Contains(typ))
            {
                if (!STATUS_ID.Contains(typ))
                {
                    return Color.white;
                }
                color = STATUS_COLOR[STATUS_ID.IndexOf(typ)];
            }
            else
            {
                color = STATUS_COLOR[STATUS_LIST.IndexOf(typ)];
            }
            return color;
        }

        public static Color GetColorType(string typ)
        {
            Color color = Color.white;
            // Without a backend, the string is parsed as an IssueType enum name. A failed parse
            // leaves the default value. Any value outside 0 to COLOR_CODE.Count - 1 falls back to
            // the None color.
            if (HttpClientHub.Instance.BackEndID == HubStrings.NONE)
            {
                IssueType type;
                Enum.TryParse(typ, out type);
                if (type < (IssueType)COLOR_CODE.Count && type >= 0)
                {
                    color = COLOR_CODE[(int)type];
                }
                else
                {
                    color = COLOR_CODE[(int)IssueType.None];
                }
            }
            else if (!TYPE_LIST.Contains(typ))
            {
                if (!TYPE_ID.Contains(typ))
                {
                    return Color.white;
                }
                color = TYPE_COLOR[TYPE_ID.IndexOf(typ)];
            }
            else
            {
                color = TYPE_COLOR[TYPE_LIST.IndexOf(typ)];
            }

            return color;
        }

        /// <summary>
        /// Maps a status ID to its display name. An unknown ID, or a backend of NONE, returns the
        /// input unchanged.
        /// </summary>
        public static string GetStringStatus(string id)
        {
            string str = id;
            if (!(HttpClientHub.Instance.BackEndID == HubStrings.NONE))
            {
                if (!STATUS_ID.Contains(id))
                {
                    return str;
                }
                str = STATUS_LIST[STATUS_ID.IndexOf(id)];
            }
            return str;
        }

        /// <summary>
        /// Maps a type ID to its display name, following the same pass-through rules as
        /// GetStringStatus.
        /// </summary>
        public static string GetStringType(string id)
        {
            string str = id;
            if (!(HttpClientHub.Instance.BackEndID == HubStrings.NONE))
            {
                if (!TYPE_ID.Contains(id))
                {
                    return str;
                }
                str = TYPE_LIST[TYPE_ID.IndexOf(id)];
            }
            return str;
        }

        /// <summary>
        /// Returns "Prefix &gt; Name" unless the prefix is empty or equal to the name, in which
        /// case only the name is returned. For example, prefix "QA" with name "Punch" gives "QA
        /// &gt; Punch".
        /// </summary>
        public static string GetStringTypeWPrefix(string id)
        {
            string str = id;
            if (!(HttpClientHub.Instance.BackEndID == HubStrings.NONE))
            {
                if (!TYPE_ID.Contains(id))
                {
                    return str;
                }
                if (TYPE_PREFIX[TYPE_ID.IndexOf(id)] == TYPE_LIST[TYPE_ID.IndexOf(id)] || TYPE_PREFIX[TYPE_ID.IndexOf(id)] == "")
                {
                    str = TYPE_LIST[TYPE_ID.IndexOf(id)];
                }
                else
                {
                    str = TYPE_PREFIX[TYPE_ID.IndexOf(id)] + " > " + TYPE_LIST[TYPE_ID.IndexOf(id)];
                }
            }
            return str;
        }
        /// <summary>
        /// Returns null without a backend. Otherwise it returns the prefixed display name of every
        /// type that shares the given type's prefix, the given type included.
        /// </summary>
        public static List<string> GetListOfSubTypeWithPrefix(string id)
        {
            if (HttpClientHub.Instance.BackEndID == HubStrings.NONE)
            {
                return null;
            }
            List<string> types = new List<string>();
            foreach(string i in GetListOfTypeID(id))
            {
                types.Add(GetStringTypeWPrefix(i));
            }
            return types;
        }

        /// <summary>
        /// The id must be present in TYPE_ID. Otherwise IndexOf returns -1 and the indexer throws.
        /// Types with an empty prefix all match one another, so an unprefixed id returns every
        /// unprefixed type.
        /// </summary>
        public static List<string> GetListOfTypeID(string id)
        {
            if (HttpClientHub.Instance.BackEndID == HubStrings.NONE)
            {
                return null;
            }

            List<string> types = new List<string>();
            string prefix = TYPE_PREFIX[TYPE_ID.IndexOf(id)];
            for(int i = 0; i < TYPE_PREFIX.Count; i++)
            {
                if(TYPE_PREFIX[i] == prefix)
                {
                    types.Add(TYPE_ID[i]);
                }
            }

            return types;
        }

        /// <summary>
        /// Same grouping as GetListOfTypeID, but it returns plain display names instead of IDs and
        /// carries the same precondition on id.
        /// </summary>
        public static List<string> GetListOfSubType(string id)
        {
            if (HttpClientHub.Instance.BackEndID == HubStrings.NONE)
            {
                return null;
            }
            List<string> subTypes = new List<string>();
            string prefix = TYPE_PREFIX[TYPE_ID.IndexOf(id)];
            for (int i = 0; i < TYPE_PREFIX.Count; i++)
            {
                if (TYPE_PREFIX[i] == prefix)
                {
                    subTypes.Add(TYPE_LIST[i]);
                }
            }
            return subTypes;
        }
    }
}
