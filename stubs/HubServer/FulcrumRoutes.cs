// Stand-in for the Fulcrum portal's routes (TokenAuth, services/app, BCF 2.1) that the Fulcrum client calls: one tenant,
// one organization unit, one project, a BCF topic form, a stash (the portal's "open in WelmeTor" link) and the topics
// created through the client, with their attachments, viewpoints (and their snapshots) and comments, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelmeTor.HubServer
{
    public partial class HubServer
    {
        public const int FulcrumTenantId = 3, FulcrumOrganizationUnitId = 5, FulcrumFormId = 7;
        public const string FulcrumProvider = "OpenIdConnect", FulcrumStashToken = "stash-harbour";

        readonly List<JObject> _topics = new List<JObject>();
        int _stashUses = 5;

        static readonly string[] TopicStatuses = { "Open", "In Progress", "Closed" };
        static readonly string[] TopicTypes = { "Clash", "Design" };

        static Reply Abp(JToken result, int status = 200) => Reply.Json(new JObject { ["result"] = result, ["success"] = status < 400, ["unAuthorizedRequest"] = status == 401 }, status);

        Reply RouteFulcrum(Request r)
        {
            Match m;
            if (r.Method == "GET" && r.Path == "/api/TokenAuth/GetExternalAuthenticationProviders")
                return Abp(new JArray(new JObject
                {
                    ["name"] = FulcrumProvider, ["clientId"] = "welmetor-app",
                    ["additionalParams"] = new JObject { ["DisplayName"] = "Company sign-in", ["Authority"] = BaseURL + "/idp", ["LoginUrl"] = BaseURL + "/idp/authorize", ["LogoutUrl"] = BaseURL + "/idp/logout" }
                }));
            if (r.Method == "POST" && r.Path == "/api/TokenAuth/ExternalAuthenticate")
            {
                var body = r.Json;
                var sub = JwtSubject((string)body["providerAccessCode"]);
                if ((string)body["authProvider"] != FulcrumProvider || sub == null || sub != (string)body["providerKey"] || r.Raw.Headers["Abp-TenantId"] != FulcrumTenantId.ToString())
                    return Abp(null, 401);
                var tokens = JObject.Parse(Encoding.UTF8.GetString(IssueTokens(AddRefreshId()).Body));
                return Abp(new JObject { ["accessToken"] = tokens["Token"], ["refreshToken"] = tokens["RefreshToken"], ["expireInSeconds"] = (int)TokenLifetime.TotalSeconds, ["returnUrl"] = body["returnUrl"] });
            }
            if (r.Method == "POST" && r.Path == "/api/TokenAuth/RefreshToken")
            {
                var refreshed = RefreshTokens((string)r.Json["refreshToken"]);
                return refreshed.Status == 200 ? Abp(new JObject { ["accessToken"] = JObject.Parse(Encoding.UTF8.GetString(refreshed.Body))["Token"] }) : Abp(null, 401);
            }
            if (r.Method == "GET" && r.Path == "/api/services/app/Session/GetCurrentLoginInformations")
            {
                var signedIn = IsSignedIn(r);
                return Abp(new JObject
                {
                    ["user"] = signedIn ? new JObject { ["id"] = 1, ["name"] = _credential, ["surname"] = "", ["userName"] = _credential, ["emailAddress"] = _credential } : null,
                    ["tenant"] = new JObject { ["id"] = FulcrumTenantId, ["tenancyName"] = "portal", ["name"] = "Portal" },
                    ["userOrganizationUnits"] = signedIn ? new JArray(new JObject { ["id"] = FulcrumOrganizationUnitId, ["internalName"] = "harbour", ["displayName"] = "Harbour Works", ["isMember"] = true }) : new JArray(),
                });
            }
            if (!IsSignedIn(r)) return Abp(null, 401);

            if (r.Method == "GET" && r.Path == "/api/services/app/Stash/Get")
            {
                if (!r.Query.TryGetValue("Token", out var token) || token != FulcrumStashToken || _stashUses <= 0) return Abp(null, 404);
                _stashUses--;
                var files = new JArray(new JObject
                {
                    ["displayName"] = "Box", ["fileRefId"] = "file-ref-1", ["fileRefHistoryId"] = 11, ["name"] = "box.welmetor", ["url"] = BaseURL + "/files/models/box.welmetor",
                });
                return Abp(new JObject { ["token"] = token, ["payload"] = files.ToString(Formatting.None), ["remainingUses"] = _stashUses, ["expiresOn"] = DateTime.UtcNow.AddDays(1) });
            }
            if (r.Method == "GET" && r.Path == "/api/services/app/IssueDefinitions/GetAll")
            {
                var matches = r.Query.TryGetValue("OrganizationUnitId", out var ou) && ou == FulcrumOrganizationUnitId.ToString();
                var items = matches ? new JArray(new JObject { ["issueDefinition"] = new JObject { ["id"] = FulcrumFormId, ["title"] = "BCF Topic", ["intent"] = "BCFTopic", ["organizationUnitId"] = FulcrumOrganizationUnitId } }) : new JArray();
                return Abp(new JObject { ["totalCount"] = items.Count, ["items"] = items });
            }
            if (r.Method == "GET" && r.Path == "/api/services/app/FormBuilder/GetForEdit")
                return r.Query.TryGetValue("Id", out var id) && id == FulcrumFormId.ToString()
                    ? Abp(new JObject { ["title"] = "BCF Topic", ["formFields"] = FormFields().ToString(Formatting.None) })
                    : Abp(null, 404);
            if (r.Method == "GET" && r.Path == "/bcf/2.1/projects")
                return Abp(new JArray(new JObject { ["id"] = "12", ["name"] = "Harbour" }));
            if (r.Method == "GET" && Regex.IsMatch(r.Path, "^/bcf/2.1/projects/12/extensions$"))
                return Abp(new JObject
                {
                    ["topic_type"] = new JArray(TopicTypes), ["topic_status"] = new JArray(TopicStatuses),
                    ["user_id_type_extension"] = new JArray(new JObject { ["id"] = 1, ["name"] = _credential, ["surname"] = "", ["emailAddress"] = _credential, ["isActive"] = true }),
                });
            if (r.Method == "GET" && (m = Regex.Match(r.Path, "^/bcf/2.1/projects/12/issues/getwithviewpoints/([0-9]+)$")).Success)
            {
                var attachments = new HashSet<string>((r.Raw.QueryString.GetValues("attachments") ?? new string[0]).SelectMany(v => v.Split(',')));
                var topics = _topics.Where(t => (string)t["rootParentId"] == m.Groups[1].Value && t["attachments"].Any(a => attachments.Contains((string)a["fileRefId"])));
                if (r.Query.TryGetValue("$topic_status", out var status)) topics = topics.Where(t => (string)t["topic_status"] == status);
                if (r.Query.TryGetValue("$skip", out var skip)) topics = topics.Skip(int.Parse(skip));
                if (r.Query.TryGetValue("$top", out var top) && int.Parse(top) > 0) topics = topics.Take(int.Parse(top));
                return Abp(new JArray(topics.Select(t => t.DeepClone())));
            }
            if (r.Method == "GET" && (m = Regex.Match(r.Path, "^/bcf/2.1/projects/12/topics/([^/]+)/viewpoints/([^/]+)/snapshot$")).Success)
            {
                var snapshot = _topics.Where(t => (string)t["guid"] == m.Groups[1].Value).SelectMany(t => t["elementsEx"]).FirstOrDefault(v => (string)v["guid"] == m.Groups[2].Value)?["snapshot"];
                if (snapshot == null || snapshot.Type != JTokenType.Object) return Abp(null, 404);
                return new Reply { Body = Convert.FromBase64String((string)snapshot["snapshot_data"]), ContentType = "image/" + (string)snapshot["snapshot_type"] };
            }
            if (r.Method == "POST" && r.Path == "/api/services/app/Issues/CreateOrEdit") return CreateOrEditTopic((JObject)r.Json);
            if (r.Method == "POST" && r.Path == "/api/services/app/IssueAttachments/Create")
            {
                var topic = _topics.FirstOrDefault(t => (int)t["id"] == (int)r.Json["issueId"]);
                if (topic == null) return Abp(null, 404);
                var ids = new JArray();
                foreach (var history in r.Json["fileRefHistoryId"])
                {
                    var attachmentId = _nextId++;
                    ((JArray)topic["attachments"]).Add(new JObject { ["id"] = attachmentId, ["issueId"] = topic["id"], ["fileRefHistoryId"] = history, ["fileRefId"] = r.Json["fileRefId"] });
                    ids.Add(attachmentId);
                }
                return Abp(ids);
            }
            if (r.Method == "POST" && (m = Regex.Match(r.Path, "^/bcf/2.1/projects/12/topics/([^/]+)/(viewpoints|comments)$")).Success)
            {
                var topic = _topics.FirstOrDefault(t => (string)t["guid"] == m.Groups[1].Value);
                if (topic == null) return Abp(null, 404);
                var body = (JObject)r.Json;
                if (m.Groups[2].Value == "viewpoints")
                {
                    body["guid"] = Guid.NewGuid().ToString();
                    body["creationTime"] = DateTime.UtcNow;
                    body["comments"] = new JArray();
                    ((JArray)topic["elementsEx"]).Add(body);
                    return Abp(body);
                }
                var viewpoint = topic["elementsEx"].FirstOrDefault(v => (string)v["guid"] == (string)body["viewpoint_guid"]);
                if (viewpoint == null) return Abp(null, 404);
                var comment = new JObject { ["id"] = Guid.NewGuid().ToString(), ["message"] = body["comment"], ["raisedTime"] = DateTime.UtcNow, ["bimViewpointId"] = viewpoint["guid"], ["issueGuid"] = topic["guid"], ["issueId"] = topic["id"] };
                ((JArray)viewpoint["comments"]).Add(comment);
                return Abp(new JObject { ["guid"] = comment["id"], ["comment"] = body["comment"], ["viewpoint_guid"] = viewpoint["guid"], ["topic_guid"] = topic["guid"], ["author"] = _credential });
            }
            return null;
        }

        string AddRefreshId()
        {
            var jti = Guid.NewGuid().ToString("N");
            _refreshTokenIds.Add(jti);
            return jti;
        }

        // The identity provider's id token: its payload's subject (the signature is the provider's and is not checked here).
        static string JwtSubject(string jwt)
        {
            try
            {
                var payload = jwt.Split('.')[1].Replace('-', '+').Replace('_', '/');
                payload += new string('=', (4 - payload.Length % 4) % 4);
                return (string)JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)))["sub"];
            }
            catch { return null; }
        }

        // The BCF topic form: a workflow (Topic Status), a Type dropdown, a Comment Code dropdown, a title and a description.
        static JArray FormFields()
        {
            Func<string, int, JObject> option = (label, i) => new JObject { ["id"] = "opt-" + label.Replace(" ", ""), ["key"] = label, ["label"] = label, ["text"] = label, ["value"] = label.ToLowerInvariant(), ["color"] = "#3366FF", ["weight"] = i.ToString() };
            var statuses = new JArray(TopicStatuses.Select(option));
            return new JArray(
                new JObject
                {
                    ["id"] = "wf-1", ["element"] = "Workflow", ["label"] = "Topic Status", ["defaultValue"] = "start", ["options"] = statuses,
                    ["properties"] = new JObject { ["transitionRules"] = new JObject { ["transitions"] = new JObject { ["start"] = statuses.DeepClone() } } },
                },
                new JObject { ["id"] = "dd-type", ["element"] = "DynamicDropdown", ["text"] = "Type", ["label"] = "Type", ["options"] = new JArray(TopicTypes.Select(option)) },
                new JObject { ["id"] = "dd-code", ["element"] = "DynamicDropdown", ["text"] = "Comment Code", ["label"] = "Comment Code", ["options"] = new JArray() },
                new JObject { ["id"] = "ti-title", ["element"] = "TextInput", ["label"] = "Title" },
                new JObject { ["id"] = "ti-desc", ["element"] = "TextInput", ["label"] = "Description (Optional)" });
        }

        // A topic from the form's answers: the workflow field's option is its status, topic_type its type.
        Reply CreateOrEditTopic(JObject payload)
        {
            if ((int?)payload["issueDefinitionId"] != FulcrumFormId) return Abp(null, 400);
            var data = JObject.Parse((string)payload["extensionData"]);
            var status = (string)data["wf-1"]?["valueData"]?[0]?["label"];
            var type = (string)data["topic_type"]?[0]?["label"];
            if (!TopicStatuses.Contains(status) || !TopicTypes.Contains(type)) return Abp(null, 400);

            var topic = payload["id"]?.Type == JTokenType.Integer ? _topics.FirstOrDefault(t => (int)t["id"] == (int)payload["id"]) : null;
            if (topic == null)
            {
                if (payload["id"]?.Type == JTokenType.Integer) return Abp(null, 404);
                topic = new JObject
                {
                    ["id"] = _nextId++, ["guid"] = Guid.NewGuid().ToString(), ["index"] = _topics.Count + 1,
                    ["creation_date"] = DateTime.UtcNow, ["creation_author"] = _credential, ["organizationUnitId"] = payload["organizationUnitId"],
                    ["parentId"] = payload["parentId"], ["rootParentId"] = ((int)payload["rootParentId"]).ToString(),
                    ["attachments"] = new JArray(), ["elementsEx"] = new JArray(),
                };
                _topics.Add(topic);
            }
            topic["title"] = data["Title"];
            topic["description"] = data["Description"];
            topic["topic_status"] = status;
            topic["topic_type"] = type;
            topic["modified_date"] = DateTime.UtcNow;
            topic["answerDataEx"] = new JObject { ["extensionData"] = payload["extensionData"] };
            return Abp(new JObject { ["id"] = topic["id"], ["issueGuid"] = topic["guid"], ["title"] = topic["title"], ["issueDefinitionId"] = FulcrumFormId, ["rootParentId"] = payload["rootParentId"] });
        }
    }
}
