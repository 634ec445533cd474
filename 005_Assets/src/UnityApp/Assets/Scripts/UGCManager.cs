/*
 * Keeps user-generated content such as measurements, comments, photos, issues, freehand
 * annotations, placed prefabs and synchronized global settings as BaseProperties records keyed by
 * id, and builds or destroys scene objects as those records appear, change or become disabled.
 * Records arrive from the server update stream, the standalone store, or local CreateOrUpdate
 * calls; all of them end up in _db, and the add, replace and remove streams set up in
 * SetUpUGCManager react to those writes. Deletion is soft: a record is kept with disabled set, and
 * the remove stream destroys its object group. Local changes feed an undo history and a
 * two-line-per-record recovery log that RecoverUGCFromRecord can replay. Hub issues are held apart
 * in issueDictionary and are loaded a page at a time, with flags that keep refresh and paging from
 * overlapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UniRx;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using WelmeTor.Common.Hub;
using WelmeTor.Json;
using WelmeTor.FileStream;
using SQLiteConnection = WelmeTor.SQLite.SQLiteConnection;
using WelmeTor.UGC;
using WelmeTor.Viewer;
using WelmeTor.UnityApp.UI;
using WelmeTor.UnityApp.UI.Scenes.Viewer;
using Vector3 = UnityEngine.Vector3;
using Material = UnityEngine.Material;
using Issue = WelmeTor.UGC.Issue;
using Newtonsoft.Json.Serialization;
using SickDev.CommandSystem;


namespace WelmeTor.UnityApp
{
    /// <summary>
    /// This is the user generated content manager (UGCManager) in charge of items like
    /// measurement lines, comments, annotations, etc.
    /// 
    /// It uses ReactiveDictionary as its internal db, this allows it to alert observers when
    /// objects are created, modified, or removed.
    /// </summary>
    public class UGCManager : MonoBehaviour
    {
        #region Data
        public static bool UseUGCMananger = true;

        /// <summary>
        /// Assigned in Start, not Awake, so the subscription handlers and the static
        /// ReactiveStructJsonSyncBackend, which both go through it, depend on Start having run
        /// first.
        /// </summary>
        public static UGCManager Instance = null;

        /// <summary>
        /// While true, AddRecoveryRecord writes nothing. RecoverUGCFromRecord sets it before
        /// replaying and does not clear it, so logging stays off after a replay until
        /// TurnOffRecoveryMode runs.
        /// </summary>
        private static bool _recoveryMode = false;

        /// <summary>
        /// Together with GlobalData.Options.FolderName these give the log path
        /// &lt;FolderName&gt;/session/ugc_logs/current_log; TryGetRecoveryFile and
        /// AddRecoveryRecord build the same path from the same parts.
        /// </summary>
        private static readonly string _recoveryFolder = "ugc_logs";
        private static readonly string _recoveryFileName = "current_log";

        /// <summary>
        /// RulerPrefab is instantiated for each Measurement record and AnnotationFreehandPrefab for
        /// each AnnotationFreehand record.
        /// </summary>
        [Header("UGCPrefabs")]
        public GameObject RulerPrefab;
        public GameObject CommentPrefab;
        public GameObject AnnotationFreehandPrefab;
        /// <summary>
        /// Hover and Selected are handed to each UserGenerateContent that SubscribeAdd creates.
        /// </summary>
        public Material Hover;
        public Material Selected;

        /// <summary>
        /// Set by AfterProjectLoaded. Until then, neither synced records nor local changes are
        /// written to the recovery log, because both write paths check this flag first.
        /// </summary>
        public bool ProjectLoaded = false;

        /// <summary>
        /// Set to true at the end of LoadProjectFromHub on success and on failure; RefreshIssues
        /// clears it again before reloading.
        /// </summary>
        public static bool IssueHubLoaded = false;
        
        /// <summary>
        /// Next Index given to issues created from comments and photos. The Issue add subscription
        /// raises it to one above the highest index it sees, so with existing issues at Index 4 and
        /// 7 it ends at 8.
        /// </summary>
        public int IssueIndexCount = 1;

        /// <summary>
        /// Set to UTC now when SetUpUGCManager runs.
        /// </summary>
        public DateTime SessionStartTime;

        // actual UGC data store of typed data
        private ReactiveDictionary<string, BaseProperties> _db = new ReactiveDictionary<string, BaseProperties>();

        // meta data to manager UGC objects
        private Dictionary<string, GameObject> _ugcs = new Dictionary<string, GameObject>();

        /// <summary>
        /// Found by object name in Start; ForceUpdate is called on it after placed prefabs are
        /// added or moved, after Remove, and after an object group is destroyed.
        /// </summary>
        private WelmeTorRenderControl _renderController = null;

        /// <summary>
        /// Keys of the global ReactiveStructs whose Synchronize flag is set, collected in Start.
        /// Each gets add and change subscriptions in SetUpUGCManager and is switched to
        /// Synchronizing in AfterProjectLoaded.
        /// </summary>
        private List<string> _listOfGlobalStructs = null;

        /// <summary>
        /// Filled by BIMManager.TryGetAllUGCsDirect in LoadProjectStandAlone and then copied record
        /// by record into _db.
        /// </summary>
        private List<WelmeTor.Format.Resources.UGC> standAloneUGC = new List<Format.Resources.UGC>();

        /// <summary>
        /// Each local change that asks for an undo point pushes the record's previous state here.
        /// For a record that did not exist yet, the pushed state is the new record with disabled
        /// set, so undoing the creation hides it again.
        /// </summary>
        private Stack<BaseProperties> History = new Stack<BaseProperties>();
        /// <summary>
        /// Holds the states that Undo replaced, so Redo can apply them again; any new undoable
        /// change clears it.
        /// </summary>
        private Stack<BaseProperties> Future = new Stack<BaseProperties>();

        // number of issues requested per hub page
        public int issuePageSize = 30;

        // issue, list of gameobjects
        public Dictionary<string, List<GameObject>> IssueGODictionary = new Dictionary<string, List<GameObject>>();
        // issue, bool (is on top)
        public Dictionary<string, bool> IssueOnTopDictionary = new Dictionary<string, bool>();

        /// <summary>
        /// Hub issues by ID. GenerateIssueList only stores issues that have a viewport,
        /// GenerateSingleIssue stores any new ID, and RefreshIssues empties the dictionary. Being
        /// reactive, it notifies its observers of each add and remove.
        /// </summary>
        public ReactiveDictionary<string, HubIssue> issueDictionary = new ReactiveDictionary<string, HubIssue>();

        /// <summary>
        /// NextPageCompleted fires at the end of LoadIssueHubPage, on failure as well as on
        /// success.
        /// </summary>
        public delegate void OnEventReturn();
        /// <summary>
        /// RefreshPageCompleted fires in LoadProjectFromHub while isRefreshing is true, before the
        /// fetched page has been turned into issues.
        /// </summary>
        public static event OnEventReturn NextPageCompleted;
        public static event OnEventReturn RefreshPageCompleted;
        /// <summary>
        /// RefreshPageTriggered fires from RefreshIssues after the first-page reload has been
        /// started.
        /// </summary>
        public delegate void OnEventTriggered();
        public static event OnEventTriggered RefreshPageTriggered;

        /// <summary>
        /// Lets LoadUGCs call ReloadHub at most once after a failed hub connection; a later failure
        /// only clears isRefreshing.
        /// </summary>
        private bool retryOnce = false;

        // A stored issue's position in the scene: the optimizer's offset for older versions, less the scene's offset
        private static void ToScenePosition(Issue issue)
        {
            // Records whose version is below 0.10.23, or that have no version at all, were stored
            // without the optimizer offset, so the offset is added first. Subtracting SceneOffSet
            // then maps the point into scene space. Example: stored x 5, optimizer x 100, scene
            // offset x 40 gives 65.
            if (CheckRequireOffset(issue.props))
            {
                issue.x += GetOffset.x;
                issue.y += GetOffset.y;
                issue.z += GetOffset.z;
            }
            issue.x -= BIMManager.SceneOffSet.x;
            issue.y -= BIMManager.SceneOffSet.y;
            issue.z -= BIMManager.SceneOffSet.z;
        }

        /// <summary>
        /// Returns false only when props is non-null and has a "version" entry that VersionCheck
        /// rates at or above 0.10.23. A null dictionary, a missing version or an older version all
        /// return true. The entry is cast to string, so a non-string value throws.
        /// </summary>
        public static bool CheckRequireOffset(Dictionary<string, object> ugcData)
        {
            string offsetVersion = "0.10.23";
            if (ugcData != null &&
                ugcData.ContainsKey("version") &&
                VRCMathUtil.VersionCheck((string)ugcData["version"], offsetVersion) >= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Cached optimizer offset. It stays null until GetOffset has read a usable value, or has
        /// failed and stored zero.
        /// </summary>
        [SerializeField]
        private static Vector3? _offset = null;

        #endregion

        #region Logging
        /// <summary>
        /// Checks each level of the path in turn and logs whichever one is absent; on failure
        /// fileName stays empty. It is used to locate the file for replay and, in
        /// LoadProjectFromServer, to find out whether a log exists yet.
        /// </summary>
        private static bool TryGetRecoveryFile(out string fileName)
        {
            fileName = "";
            string sessionFolder = Path.Combine(GlobalData.Options.FolderName, "session");
            if (!Directory.Exists(sessionFolder))
            {
                Debug.LogError("[UGC Recovery] No session folder found");
                return false;
            }

            string recoveryFolder = Path.Combine(sessionFolder, _recoveryFolder);
            if (!Directory.Exists(recoveryFolder))
            {
                Debug.LogError("[UGC Recovery] No recovery folder found");
                return false;
            }

            string filePath = Path.Combine(recoveryFolder, _recoveryFileName);
            if (!File.Exists(filePath))
            {
                Debug.LogError("[UGC Recovery] No recovery file found");
                return false;
            }

            fileName = filePath;
            return true;
        }

        // "<Base props> \n <Parameters>"
        // "_id type disabled utc-date utc-time uid\n<params>
        private string[] ConvertToRecords(IEnumerable<BaseProperties> props)
        {
            var records = new List<string>();
            foreach (var p in props)
            {
                // Records whose type contains "setting", in any letter case, are left out of the
                // log.
                if (p.type.ToLower().Contains("setting")) continue;

                records.Add(string.Format("{0} {1} {2} {3} {4}",
                        p._id, p.type, p.disabled, DateTime.UtcNow.ToString("M/d/yyyy h:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture), p.uid));
                // A null parameters value is written as an empty line so that records stay two
                // lines long; the reader skips records whose parameters line is empty.
                records.Add(p.parameters == null ? "" : p.parameters);
            }

            return records.ToArray();
        }

        private void AddRecoveryRecord(BaseProperties prop)
        {
            // Wraps the single record so that both overloads share the same checks and file
            // handling.
            AddRecoveryRecord(new BaseProperties[] { prop });
        }

        /// <summary>
        /// Appends records to the recovery log, creating the session folder, the log folder and the
        /// file as needed. Nothing is written in recovery mode, in client mode or for a null array.
        /// Exceptions are logged and submitted to ExceptionsLogManager and not rethrown, so a
        /// logging failure never interrupts the UGC change that triggered it.
        /// </summary>
        private void AddRecoveryRecord(BaseProperties[] props)
        {
            // not write down log records in recovery mode
            if (_recoveryMode) return;
            if (GlobalData.Options.IsClient) return;  // don't record UGC changes if this is streamed
            if (props == null) return;
            try
            {
                string sessionFolder = Path.Combine(GlobalData.Options.FolderName, "session");
                if (!Directory.Exists(sessionFolder))
                {
                    Directory.CreateDirectory(sessionFolder);
                }

                string recoveryFolder = Path.Combine(sessionFolder, _recoveryFolder);
                if (!Directory.Exists(recoveryFolder))
                {
                    Directory.CreateDirectory(recoveryFolder);
                }

                string filePath = Path.Combine(recoveryFolder, _recoveryFileName);
                if (!File.Exists(filePath))
                {
                    // File.Create returns an open stream, and disposing it right away releases the
                    // handle before AppendAllLines opens the file.
                    File.Create(filePath).Dispose();
                }

                var records = ConvertToRecords(props);
                File.AppendAllLines(filePath, records);
            }
            catch (Exception e)
            {
                Debug.LogWarning("[UGC Recovery] Cant add record: " + e.Message + "\n" + e.StackTrace);
                ExceptionsLogManager.Instance.SubmitException(e.Message, e.StackTrace, LogType.Exception, 500);
            }
        }

        // public commands to control UGC recovery
        [Command]
        public static void TurnOnRecoveryMode()
        {
            _recoveryMode = true;
        }

        /// <summary>
        /// Switches logging back on, for example after RecoverUGCFromRecord has left recovery mode
        /// set.
        /// </summary>
        [Command]
        public static void TurnOffRecoveryMode()
        {
            _recoveryMode = false;
        }

        /// <summary>
        /// Replays the log by sending each record straight to the HTTP client; nothing is written
        /// into _db here. Lines are read in pairs, a header followed by parameters, in the layout
        /// ConvertToRecords produces.
        /// </summary>
        [Command]
        public static void RecoverUGCFromRecord()
        {
            if (HttpClient.Instance == null)
            {
                Debug.LogError("[UGC Recovery] Http client not found");
                return;
            }
            if (!TryGetRecoveryFile(out string filePath)) return;

            var ugcStrings = File.ReadAllLines(filePath);

            // do not record any ugc's created for recovery purpose
            _recoveryMode = true;
            const int RecordSize = 2;
            for (int i = 0; i < ugcStrings.Length; i += RecordSize)
            {
                BaseProperties props = new BaseProperties();

                var infoLine = ugcStrings[i];
                var ugcParams = ugcStrings[i + 1];
                // Pairs with an empty header or an empty parameters line are skipped, so records
                // logged with null parameters are not replayed.
                if (string.IsNullOrEmpty(infoLine) || string.IsNullOrEmpty(ugcParams)) continue;
                var infoRecords = infoLine.Split(' ');
                props._id = infoRecords[0];
                props.type = infoRecords[1];
                // A disabled token that does not parse as a bool is treated as false.
                if (bool.TryParse(infoRecords[2], out bool isDisabled))
                {
                    props.disabled = isDisabled;
                }
                else
                {
                    props.disabled = false;
                }

                // Reassembles the date, time and AM or PM tokens written by ConvertToRecords; if
                // parsing fails, the record is stamped with the current UTC time.
                if (DateTime.TryParse(infoRecords[3] + " " + infoRecords[4] + " " + infoRecords[5], out DateTime updateTime))
                {
                    props.updateTime = updateTime;
                }
                else
                {
                    props.updateTime = DateTime.UtcNow;
                }

                // Tokens from index 6 onward are rejoined with single spaces to rebuild the uid,
                // so the tokens "a" and "b" give "a b".
                List<string> uidStrings = new List<string>();
                for (int j = 6; j < infoRecords.Length; j++)
                {
                    if (j > 6)
                        uidStrings.Add(" ");
                    uidStrings.Add(infoRecords[j]);
                }
                props.uid = string.Concat(uidStrings);
                props.parameters = ugcParams;
                HttpClient.Instance.CreateOrUpdate(ref props, null, false);
            }
        }
        #endregion

        #region MonoBehaviour
        /// <summary>
        /// LoadUGCs removes itself from this handler when it finishes, so UGC loading runs once per
        /// model load.
        /// </summary>
        void Awake()
        {
            BIMManager.ModelLoadingFinishedHandler += LoadUGCs;
        }

        // Use this for initialization
        void Start()
        {
            // GameObject.Find returns null when no object has this name, in which case
            // GetComponent throws a NullReferenceException and the rest of Start does not run.
            _renderController = GameObject.Find("WelmeTorRenderControl").GetComponent<WelmeTorRenderControl>();
            _listOfGlobalStructs =
                (from x in ReactiveStruct.GetGlobalStructs()
                 where x.Value.Synchronize
                 select x.Key).ToList();
            // Changes to synchronized global structs are written back through
            // ReactiveStructJsonSyncBackend as UGC records named after the struct type, without
            // undo points.
            ReactiveStruct.JsonSyncBackend = ReactiveStructJsonSyncBackend;
            Instance = this;

            // DontDestroyOnLoad is only called in play mode, so the manager survives scene loads
            // there.
            if (Application.isPlaying) DontDestroyOnLoad(this);

            // With a hub backend, setup waits until the tag colors have loaded, subscribing to
            // their event if needed; without a hub it runs at once.
            if (HttpClientHub.Instance.BackEndID != HubStrings.NONE)
            {
                //using hub, async wait for bim either way call init
                if (TagInputController.KBVersionHub != null && TagInputController.ColorLoadedType)
                {
                    SetUpUGCManager();
                }
                else
                {
                    TagInputController.OnColorLoadedType += SetUpUGCManager;
                }
            }
            else
            {
                //will LoadProjectOffline, call init
                SetUpUGCManager();
            }

        }
        #endregion

        /// <summary>
        /// Resets the four layer states, then wires one add subscription per content type plus
        /// change, remove and global-struct subscriptions. GetAddStream replays records already in
        /// _db, so records stored before this runs still get their scene objects.
        /// </summary>
        public void SetUpUGCManager()
        {
            SessionStartTime = DateTime.UtcNow;
            //Set UGC states
            BIMManager.Instance.UGCStates[UILayersPage.UGCGroupingCategory.Comments.ToString()] = 0;
            BIMManager.Instance.UGCStates[UILayersPage.UGCGroupingCategory.Measurements.ToString()] = 0;
            BIMManager.Instance.UGCStates[UILayersPage.UGCGroupingCategory.Annotation.ToString()] = 0;
            BIMManager.Instance.UGCStates[UILayersPage.UGCGroupingCategory.PlacedObjects.ToString()] = 0;
            // subscribe: create game object
            SubscribeAdd<Measurement>(GetAddStream<Measurement>(), (ugc, value, gos) =>
            {
                // Coordinates from older records get the optimizer offset first. The display
                // strings show those values with three decimals, while the ruler itself is placed
                // with SceneOffSet subtracted.
                ugc.Type = UserGenerateContent.UGCType.MeasurementAtoB;
                var measData = value.Value;
                if (CheckRequireOffset(value.Value.props))
                {
                    measData.x1 += GetOffset.x;
                    measData.y1 += GetOffset.y;
                    measData.z1 += GetOffset.z;
                    measData.x2 += GetOffset.x;
                    measData.y2 += GetOffset.y;
                    measData.z2 += GetOffset.z;
                }
                ugc.DisplayData["StartPoint"] = new Vector3(measData.x1, measData.y1, measData.z1).ToString("F3");
                ugc.DisplayData["EndPoint"] = new Vector3(measData.x2, measData.y2, measData.z2).ToString("F3");

                var rulerGo = Instantiate(RulerPrefab, Vector3.zero, Quaternion.identity);
                // Make ruler points appear at correct position
                rulerGo.GetComponent<Ruler>().SetupRuler
                (
                    new Vector3(measData.x1, measData.y1, measData.z1) - BIMManager.SceneOffSet,
                    new Vector3(measData.x2, measData.y2, measData.z2) - BIMManager.SceneOffSet
                );
                rulerGo.GetComponent<Ruler>().AddSnapPoints();
                // The ruler is shown unless a local user exists and is in the welcome room.
                rulerGo.GetComponent<Ruler>().SetActive(User.LocalInstance == null || !User.LocalInstance.InWelcomeRoom);
                gos.Add(rulerGo);
            });

            #region Logging
            // A file named no_docs in the session folder acts as a marker. In standalone mode it
            // suppresses the comment, photo and issue subscriptions; outside standalone mode they
            // are always registered.
            string filepath = Path.Combine(GlobalData.Options.FolderName, "session");
            filepath = Path.Combine(filepath, "no_docs");
            // Do not create issues, comments, or photo from UGCs in Stand alone mode if there is no docs folder
            if (!GlobalData.Options.IsStandalone || (GlobalData.Options.IsStandalone && !File.Exists(filepath)))
            {
                // Outside hub mode, each comment is turned into an issue once. The comment is
                // saved back with Converted set before the issue is created, so later loads and
                // re-enables skip it. No scene object is made for the comment itself; the new
                // Issue record gets its pin through the Issue subscription.
                SubscribeAdd<Comment>(GetAddStream<Comment>(), (ugc, value, gos) =>
                {
                    if (HttpClientHub.Instance.BackEndID != HubStrings.NONE)
                    {
                        return;
                    }

                    bool originalAlreadyConverted = false;
                    if (value.Value.props.ContainsKey("Converted"))
                    {
                        if (value.Value.props["Converted"] is bool isConverted)
                        {
                            originalAlreadyConverted = isConverted;
                        }
                    }
                    if (originalAlreadyConverted) return;

                    Issue issue = UGCExtensions.ConvertCommentToIssue(value.Value);
                    value.Value.props["Converted"] = true;

                    // The issue takes its due and creation dates from the comment record's
                    // updateTime and its assignee and author from the record's uid.
                    issue.DueDate = value.Key.updateTime;
                    issue.CreationDate = value.Key.updateTime;
                    issue.AssignedTo = value.Key.uid;
                    issue.CreationAuthor = value.Key.uid;

                    Instance.CreateOrUpdate(value.Value, value.Key._id);

                    issue.Index = IssueIndexCount++;
                    var issueId = Instance.CreateOrUpdate<Issue>(issue);

                    // The issue's record is looked up after CreateOrUpdate has stored it in _db
                    // and is then written to the recovery log.
                    if (TryToGetUGCBaseProperties(issueId, out BaseProperties prop)) AddRecoveryRecord(prop);
                });


                // Same one-time conversion as for comments, but the photo goes through an
                // intermediate Comment that is never stored, and only the Issue gets a record.
                SubscribeAdd<Photo>(GetAddStream<Photo>(), (ugc, value, gos) =>
                {
                    if (HttpClientHub.Instance.BackEndID != HubStrings.NONE)
                    {
                        return;
                    }

                    bool originalAlreadyConverted = false;
                    if (value.Value.props.ContainsKey("Converted"))
                    {
                        if (value.Value.props["Converted"] is bool isConverted)
                        {
                            originalAlreadyConverted = isConverted;
                        }
                    }
                    if (originalAlreadyConverted) return;

                    Comment comment = UGCExtensions.ConvertPhotoToComment(value.Value);
                    Issue issue = UGCExtensions.ConvertCommentToIssue(comment);
                    value.Value.props["Converted"] = true;

                    issue.DueDate = value.Key.updateTime;
                    issue.CreationDate = value.Key.updateTime;
                    issue.AssignedTo = value.Key.uid;
                    issue.CreationAuthor = value.Key.uid;

                    Instance.CreateOrUpdate(value.Value, value.Key._id);

                    issue.Index = IssueIndexCount++;
                    Instance.CreateOrUpdate(issue);
                    // Issue creations done by UGCManager are not saved into the recovery log, because they would not be recovered anyway
                });

                // Outside hub mode, each issue gets its pins as its object group. Its Type is set
                // to Comment, so layer toggling and state tracking treat issues as comments.
                SubscribeAdd<Issue>(GetAddStream<Issue>(), (ugc, value, gos) =>
                {
                    if (HttpClientHub.Instance.BackEndID != HubStrings.NONE)
                    {
                        return;
                    }

                    // Keeps the counter one above the highest index seen. Example: a counter of 5
                    // and Index 5 give 6, while a counter of 9 and Index 3 leave it at 9.
                    IssueIndexCount = IssueIndexCount <= value.Value.Index ? value.Value.Index + 1 : IssueIndexCount;
                    // HACK: set screenshot to proper position

                    if (value.Value.x == null && value.Value.y == null && value.Value.z == null)
                    {
                        // An issue with no position at all falls back to its screenshot position
                        // before the scene offset is applied.
                        value.Value.x = value.Value.sx;
                        value.Value.y = value.Value.sy;
                        value.Value.z = value.Value.sz;
                    }

                    ugc.Type = UserGenerateContent.UGCType.Comment;
                    ToScenePosition(value.Value);
                    // The pin is keyed by the record id, which overwrites whatever ID the
                    // parameters carried.
                    value.Value.ID = value.Key._id;

                    gos.AddRange(UIIssuePin.CreateOrUpdatePinForIssue(value.Value.ConvertIssueToHubIssue()));
                });
            }


            #endregion

            //Synchronize Issues stuff
            GetChangesStream<Issue>().Subscribe((content) => {
                // Only issues that already have an object group in _ugcs are updated. The pins
                // returned here are not added to that group.
                if (HttpClientHub.Instance.BackEndID != HubStrings.NONE)
                {
                    return;
                }
                if (!_ugcs.ContainsKey(content.Key._id))
                {
                    return;
                }
                ToScenePosition(content.Value);
                // change issue id
                content.Value.ID = content.Key._id;
                // update issue pin
                UIIssuePin.CreateOrUpdatePinForIssue(content.Value.ConvertIssueToHubIssue());
            });

            // subscribe: create game object
            SubscribeAdd<AnnotationFreehand>(GetAddStream<AnnotationFreehand>(), (ugc, value, gos) =>
            {
                // CoordLists holds one flat list of x, y, z triples per stroke. Integer division
                // drops trailing values, so a list of 7 values yields 2 points.
                ugc.Type = UserGenerateContent.UGCType.AnnotationFreehand;
                GameObject freeHandGo = Instantiate(AnnotationFreehandPrefab, Vector3.zero, Quaternion.identity);

                List<List<float>> newCoordLists = new List<List<float>>();
                bool requireOffset = CheckRequireOffset(value.Value.props);
                foreach(var coords in value.Value.CoordLists)
                {
                    List<float> newCoord = new List<float>();
                    for (int i = 0; i < coords.Count / 3; i++)
                    {
                        newCoord.Add(coords[i * 3] + (requireOffset? GetOffset.x :0));
                        newCoord.Add(coords[i * 3 + 1] + (requireOffset ? GetOffset.y : 0));
                        newCoord.Add(coords[i * 3 + 2] + (requireOffset ? GetOffset.z : 0));
                    }
                    newCoordLists.Add(newCoord);
                }
                freeHandGo.GetComponent<FreeHandAnnotatorController>().InitLocal(newCoordLists);
                gos.Add(freeHandGo);
            });

            // The full prefab path is looked up in the prefab library, and the path without its
            // last segment is looked up in the object library, so "Construction/Scaffolding/Frame"
            // is looked up under "Construction/Scaffolding". If either lookup fails, no object is
            // created, but the render is still forced to update.
            SubscribeAdd<PlacedPrefab>(GetAddStream<PlacedPrefab>(), (ugc, value, gos) =>
            {
                ugc.Type = UserGenerateContent.UGCType.PlacedPrefab;
                var prefabData = value.Value;
                GameObject prefab = null;

                if (CreateAndPlaceLibrary.Instance.PrefabLibrary.TryGetValue(prefabData.Prefab, out prefab))
                {
                    List<string> path = prefabData.Prefab.Split('/').ToList();
                    path.RemoveAt(path.Count - 1);

                    string lookupString = string.Join("/", path.ToArray());
                    ObjectLibraryItem objectLibraryItem = null;


                    // Don't need error checking here since this is returned by the same function that returns the prefab
                    if (CreateAndPlaceLibrary.Instance.Library.TryGetValue(lookupString, out objectLibraryItem))
                    {

                        // If item we are placing down is scaffolding, update texturing based on saved data
                        int scaffoldCount = 0;
                        if (lookupString == "Construction/Scaffolding")
                        {
                            // The scaffold count is the number of tiled copies, so a 3 by 2 repeat
                            // gives 6.
                            scaffoldCount = prefabData.repeatX * prefabData.repeatY;
                        }

                        if (CheckRequireOffset(value.Value.props))
                        {
                            prefabData.x += GetOffset.x;
                            prefabData.y += GetOffset.y;
                            prefabData.z += GetOffset.z;
                        }


                        // The root is placed at the stored position minus SceneOffSet, rotated
                        // only about Y and scaled uniformly; the tiled copies inherit all three.
                        var lodGo = new GameObject("PlacedPrefab");

                        lodGo.transform.position = new Vector3(prefabData.x, prefabData.y, prefabData.z) - BIMManager.SceneOffSet;
                        lodGo.transform.rotation = Quaternion.Euler(0f, prefabData.rotY, 0f);
                        lodGo.transform.localScale = Vector3.one * prefabData.scale;

                        var prefabController = lodGo.AddComponent<PlacedPrefabController>();

                        var prefabInstances = new GameObject("PrefabInstances");
                        prefabInstances.transform.SetParent(lodGo.transform, false);
                        prefabInstances.transform.localRotation = Quaternion.identity;
                        prefabInstances.transform.localPosition = Vector3.zero;
                        prefabInstances.transform.localScale = Vector3.one;
                        
                        // If the prefab has no HoverAndSelectionStyle anywhere in its hierarchy, a
                        // second identical set of copies is built under its own child for hover
                        // and collision; otherwise null is passed to Init.
                        bool hasHover = prefab.GetComponentInChildren<UserGenerateContent.HoverAndSelectionStyle>(true) != null;
                        GameObject prefabInstancesForHover;
                        if (!hasHover)
                        {
                            prefabInstancesForHover = new GameObject("PrefabInstanceForHoverAndCollision");
                            prefabInstancesForHover.transform.SetParent(lodGo.transform, false);
                            prefabInstancesForHover.transform.localRotation = Quaternion.identity;
                            prefabInstancesForHover.transform.localPosition = Vector3.zero;
                            prefabInstancesForHover.transform.localScale = Vector3.one;
                        }
                        else
                            prefabInstancesForHover = null;

                        var xLength = objectLibraryItem.RepeatLength;
                        var yLength = objectLibraryItem.RepeatHeight;

                        // Copies are laid out in a grid at (-rx × RepeatLength, ry × RepeatHeight,
                        // 0) in local space. With a RepeatLength of 2 and a RepeatHeight of 1.5,
                        // rx 1 and ry 2 give (-2, 3, 0). A repeat count of zero creates no copies.
                        for (var rx = 0; rx < prefabData.repeatX; rx++)
                        {
                            for (var ry = 0; ry < prefabData.repeatY; ry++)
                            {
                                var subGo = Instantiate(prefab, Vector3.zero, Quaternion.identity);
                                // Instances of a prefab that was saved inactive are switched on.
                                if (!subGo.activeSelf)
                                {
                                    subGo.SetActive(true);
                                }
                                subGo.transform.SetParent(prefabInstances.transform, false);
                                subGo.transform.localRotation = Quaternion.identity;
                                subGo.transform.localPosition = new Vector3(-rx * xLength, ry * yLength, 0);
                                subGo.transform.localScale = Vector3.one;

                                if (!hasHover)
                                {
                                    var sub2Go = Instantiate(prefab, Vector3.zero, Quaternion.identity);

                                    if (!sub2Go.activeSelf) {
                                        sub2Go.SetActive(true);
                                    }
                                    sub2Go.transform.SetParent(prefabInstancesForHover.transform, false);
                                    sub2Go.transform.localRotation = Quaternion.identity;
                                    sub2Go.transform.localPosition = new Vector3(-rx * xLength, ry * yLength, 0);
                                    sub2Go.transform.localScale = Vector3.one;
                                }
                            }
                        }

                        prefabController.Init(prefabInstances, prefabInstancesForHover, scaffoldCount);

                        gos.Add(lodGo);
                    }
                }
                // Runs whether or not any object was created.
                _renderController.ForceUpdate();
            });
            
            
            // No recovery important needs for other UGC's. Strings are probably not used anymore

            GetChangesStream<PlacedPrefab>().Subscribe((content) =>
            {
                // Only position and Y rotation are applied from the new data; the current X and Z
                // rotation are kept, and scale and repeat counts are not re-applied. The first
                // object in the group is taken to be the root built by the add handler.
                if (!_ugcs.ContainsKey(content.Key._id))
                {
                    return;
                }
                var go = _ugcs[content.Key._id].GetComponent<UserGenerateContent>().GetObjects();
                if (go.Count() > 0) // Need to check if ugc go exists, somehow it isn't) 
                {
                    GameObject lodGo = go[0];
                    var prefab = content.Value;
                    lodGo.transform.position = new Vector3(prefab.x, prefab.y, prefab.z) - BIMManager.SceneOffSet;
                    lodGo.transform.rotation = Quaternion.Euler(lodGo.transform.eulerAngles.x, prefab.rotY, lodGo.transform.eulerAngles.z);
                }
                _renderController.ForceUpdate();
            });

            // No recovery for remove, all remove already logged


            // delete UGC when remove
            SubscribeRemove(GetRemoveStream());

            // subscribe to global
            foreach (var globalName in _listOfGlobalStructs)
            {
                // subscribe: load json
                GetAddStream(globalName).Subscribe((baseUGC) => {
                    // New and changed records whose type matches the struct name both copy their
                    // values into the struct.
                    UpdateGlobalReactiveStruct(globalName, baseUGC);
                });

                // subscribe: on change json
                GetChangesStream(globalName).Subscribe((baseUGC) => {
                    UpdateGlobalReactiveStruct(globalName, baseUGC);
                });

                // reset synchronizing flag
                ReactiveStruct.GetGlobalStruct(globalName).Synchronizing = false;
                // AfterProjectLoaded switches Synchronizing back on for these structs after
                // loading.
                ReactiveStruct.GetGlobalStruct(globalName).SynchronizeGuid = null;
            }
        }

        #region HubIssues
        /// <summary>
        /// Ignored while a refresh is running. If a page request is in flight, its result will be
        /// discarded and the page number reset. The color managers are reset and both color events
        /// are hooked to LoadProjectFromHub, so each event that fires will start a first-page load.
        /// </summary>
        public void ReloadHub()
        {
            if (isRefreshing)
            {
                return;
            }

            isRefreshing = true;
            if (loadingNextPage)
            {
                refreshWhileLoadingNextPage = true;
            }
            else
            {
                refreshWhileLoadingNextPage = false;
            }

            HubColorManager.SetUp();
            HttpClientHub.Instance.RXFailedToConnect.Value = false;
            StatusInputController.ColorLoadedStatus = false;
            StatusInputController.OnColorLoadedStatus += LoadProjectFromHub;
                        
            TagInputController.ColorLoadedType = false;
            TagInputController.OnColorLoadedType += LoadProjectFromHub;
        }

        /// <summary>
        /// Load all UGCs from Server or StandAlone_All_UGCs.txt
        /// Also sets local UID value
        /// </summary>
        public void LoadUGCs()
        {
            // Load depending on backend
            if (!GlobalData.Options.IsStandalone)
            {
                // A hub is configured, whether online or offline. After this branch,
                // LoadProjectFromServer at the end still runs for every non-standalone project,
                // whether or not a hub is assigned.
                if (HttpClientHub.Instance.BackEndID != HubStrings.NONE) // hub is assigned, works for both online and offline
                {
                    // KBVersionHub assigns during color manager
                    // only do load hub if kbversionhub is loaded
                    if (StatusInputController.ColorLoadedStatus && TagInputController.ColorLoadedType && !HttpClientHub.Instance.RXFailedToConnect.Value)
                    {
                        // Both color sets are loaded and the connection has not failed, so the
                        // first page is loaded now.
                        LoadProjectFromHub();
                    }
                    else if (!HttpClientHub.Instance.RXFailedToConnect.Value)
                    {
                        // No failure yet, so loading waits for whichever color event is still
                        // pending; each pending event calls LoadProjectFromHub when it fires.
                        if (!StatusInputController.ColorLoadedStatus)
                        {
                            StatusInputController.OnColorLoadedStatus += LoadProjectFromHub;
                        }
                        if (!TagInputController.ColorLoadedType)
                        {
                            TagInputController.OnColorLoadedType += LoadProjectFromHub;
                        }
                    }
                    else
                    {
                        // After a connection failure, one ReloadHub retry is allowed; after that,
                        // only the refresh flag is cleared so that later attempts are not blocked.
                        if (!retryOnce)
                        {
                            retryOnce = true;
                            ReloadHub();
                        }
                        else
                        {
                            isRefreshing = false;
                        }                        
                    }
                }
                LoadProjectFromServer();
            }
            else
            {
                LoadProjectStandAlone();
            } 

            //unsubscribe the BIMManager.OnMounted so it can only fire once
            BIMManager.ModelLoadingFinishedHandler -= LoadUGCs;
            
        }
        #endregion

        #region JustVRCut Offset
        /// <summary>
        /// Reads the OptimizeOffset row of the MetaTable in data.vrc as "x,y,z", so "1.5,0,-2"
        /// gives (1.5, 0, -2). A successful parse is cached, and an exception caches zero. If the
        /// row is missing or does not parse, the cache stays null and the file is read again on
        /// each access while zero is returned. A value with fewer than three parts throws inside
        /// the try and caches zero.
        /// </summary>
        public static Vector3 GetOffset
        {
            get
            {
                if (_offset == null)
                {
                    try
                    {
                        using (var conn = new SQLiteConnection(Path.Combine(GlobalData.Options.FolderName, "data.vrc"), true))
                        {
                            conn.Table<WelmeTor.Format.Resources.MetaTable>().ToList().ForEach(x =>
                            {
                                if (x.Key == "OptimizeOffset")
                                {
                                    string[] offsetParts = x.Value.Split(',');
                                    if (float.TryParse(offsetParts[0], out float x_offset) &&
                                        float.TryParse(offsetParts[1], out float y_offset) &&
                                        float.TryParse(offsetParts[2], out float z_offset))
                                    {
                                        _offset = new Vector3(x_offset, y_offset, z_offset);
                                    }
                                }
                            });
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("[UGCManager] Error. " + e);
                        _offset = Vector3.zero;
                    }
                }
                return _offset == null ? Vector3.zero : (Vector3)_offset;
            }
        }
        #endregion

        /// <summary>
        /// For each batch from the update stream: if no log file exists yet, the whole batch is
        /// first written to the log. The records are then applied oldest first by updateTime, and
        /// AfterProjectLoaded runs after every batch.
        /// </summary>
        public void LoadProjectFromServer()
        {
            HttpClient.Instance.Setup();
            HttpClient.Instance.UpdateStream().Subscribe((ugcs) =>
            {
                if (!TryGetRecoveryFile(out string filePath))
                {
                    AddRecoveryRecord(ugcs);
                }
                foreach (var ugc in ugcs.OrderBy(x => x.updateTime))
                {
                    CreateOrUpdateBasePropertiesFromSync(ugc);
                }
                AfterProjectLoaded();
            }
            );
        }

        /// <summary>
        /// Loads the first page of hub issues. Because the method is async void, callers cannot
        /// await it, and the color events that call it do not see its result. On failure, the
        /// connection is marked failed only if nothing has loaded yet, a dialog is shown on
        /// whichever controller exists, and the flags are cleared so that another attempt can
        /// start.
        /// </summary>
        public async void LoadProjectFromHub()
        {
            HttpClientHub.Instance.Setup();
            var result = await HubGlobal.AppHubClient.GetIssues(
                HubGlobal.OrganizationID,
                HubGlobal.ProjectID,
                offset: 0,
                limit: issuePageSize);

            if (!string.IsNullOrEmpty(result.ErrorMessage))
            {
                Debug.LogWarning($"[HubClient] GetIssues Failed. StatusCode: {result.StatusCode}. Error: {result.ErrorMessage}");

                if (!HttpClientHub.Instance.projectLoaded)
                {
                    HttpClientHub.Instance.RXFailedToConnect.Value = true;
                }
                if (DialogueController.KBInstance != null)
                {
                    DialogueController.KBInstance.CallDialogue("Refreshing " + HttpClientHub.Instance.BackEndID + " failed.", 5f);
                }
                else if (DialogueController.LocalVRInstance != null)
                {
                    DialogueController.LocalVRInstance.CallDialogue("Refreshing " + HttpClientHub.Instance.BackEndID + " failed.", 5f);
                }
                isRefreshing = false; //prevents partial loading from locking system; allows another load attempt

                // HACK: StartUp.cs startup also is waiting for HubIssues to finish loading
                IssueHubLoaded = true;

                return;
            }

            if (isRefreshing)
            {
                RefreshPageCompleted?.Invoke();
            }

            // The results are serialized back to JSON and then parsed as an IssueRequest.
            var resultJSON = HubGlobal.SerializeJSON(result.Results);
            var issueRequest = HttpClient.ConvertJSON<IssueRequest>(resultJSON);

            GenerateIssueList(issueRequest.Results);
            HttpClientHub.Instance.projectLoaded = true;
            // After the first page the counter is 1, so the next LoadNextpage request starts at
            // offset issuePageSize.
            issuePageNumber++;
            HttpClientHub.Instance.continueIfTrue = true;
            isRefreshing = false;
            IssueHubLoaded = true;
        }

        #region HubPagination
        public int issuePageNumber = 0;
        public bool loadingNextPage = false;
        public bool isRefreshing = false;
        /// <summary>
        /// Does nothing when there is no backend or while a page request is already in flight.
        /// </summary>
        public void LoadNextpage()
        {
             if (HubGlobal.BackendID == HubGlobal.BackendType.None)
             {
                  return;
             }
            if (!loadingNextPage)
            {
                loadingNextPage = true;
                LoadIssueHubPage(issuePageNumber, issuePageSize);
            }
        }

        /// <summary>
        /// Added to every page offset and reset to 0 by RefreshIssues. Example: page 2 with a limit
        /// of 30 and an extra offset of 0 skips 60 issues.
        /// </summary>
        private int newIssueOffset = 0;

        /// <summary>
        /// Fetches one page at pagenumber × limit + newIssueOffset. On error it raises
        /// NextPageCompleted and returns without changing the page number.
        /// </summary>
        private async void LoadIssueHubPage(int pagenumber = 0, int limit = 30)
        {
            HttpClientHub.Instance.Setup();
            var result = await HubGlobal.AppHubClient.GetIssues(
                HubGlobal.OrganizationID,
                HubGlobal.ProjectID,
                offset: pagenumber * limit + newIssueOffset,
                limit: limit);

            if (!string.IsNullOrEmpty(result.ErrorMessage))
            {
                Debug.LogWarning($"[HubClient] GetIssues Failed. StatusCode: {result.StatusCode}. Error: {result.ErrorMessage}");
                NextPageCompleted?.Invoke();
                return;
            }

            // A refresh that started during this request owns the reload, so this page is dropped
            // and paging restarts from 0.
            if (refreshWhileLoadingNextPage)
            {
                issuePageNumber = 0;
            }
            else
            {
                var resultJSON = HubGlobal.SerializeJSON(result.Results);
                var issueRequest = HttpClient.ConvertJSON<IssueRequest>(resultJSON);
                GenerateIssueList(issueRequest.Results);

                // The page number only advances when the page returned some issues, so an empty
                // page is asked for again next time.
                if (issueRequest.Count > 0)
                {
                    issuePageNumber++;
                }
            }
            refreshWhileLoadingNextPage = false;
            loadingNextPage = false;
            NextPageCompleted?.Invoke();
        }

        #endregion

        /// <summary>
        /// Pins are created only for IDs not yet in the dictionary and only when the issue has a
        /// viewport. The dictionary is then filled in descending Index order, so indices 3, 1, 2
        /// are inserted as 3, 2, 1. An ID that is already present gets its entry replaced but no
        /// new pins.
        /// </summary>
        private void GenerateIssueList(List<HubIssue> issues)
        {
            foreach (HubIssue issue in issues)
            {
                bool exist = issueDictionary.ContainsKey(issue.ID);
                if (!exist)
                {
                    if (issue.Viewports != null && issue.Viewports.Count > 0)
                    {
                        LoadIssueGameObjects(issue);
                    }
                    else
                    {
                        Debug.LogWarning($"[GenerateIssueList] Issue [{issue.ID}] does not have a viewport");
                    }
                }
            }

            List<HubIssue> sortedIssueList = issues.OrderBy(status => status.Index).ToList(); //Generate Ascending,
            for (int i = sortedIssueList.Count - 1; i >= 0; i--) //Add Descending
            {
                if (sortedIssueList[i].Viewports != null && sortedIssueList[i].Viewports.Count > 0)
                {
                    issueDictionary[sortedIssueList[i].ID] = sortedIssueList[i];
                }
            }
        }

        /// <summary>
        /// Marks the issue as on top even if it is already known; only a new ID is stored and gets
        /// pins.
        /// </summary>
        public void GenerateSingleIssue(HubIssue _issue)
        {
            IssueOnTopDictionary[_issue.ID] = true;
            if (issueDictionary.ContainsKey(_issue.ID))
                return;

            issueDictionary[_issue.ID] = _issue;
            LoadIssueGameObjects(_issue);
        }

        /// <summary>
        /// Unknown IDs are ignored. A known ID gets its entry replaced and its pins created or
        /// updated.
        /// </summary>
        public void EditSingleIssue(HubIssue _issue)
        {
            if (!issueDictionary.ContainsKey(_issue.ID))
                return;

            issueDictionary[_issue.ID] = _issue;
            UIIssuePin.CreateOrUpdatePinForIssue(_issue);

        }

        public void LoadIssueGameObjects(HubIssue issue)
        {
            // Any earlier pin list stored for the same ID is replaced by the new one.
            AddIssueObjectIntoList(issue.ID, LoadIssueTempGameObjects(issue));
        }

        public void AddIssueObjectIntoList(string guid, List<GameObject> objList)
        {
            IssueGODictionary[guid] = objList;
        }

        /// <summary>
        /// Returns no pins when no hub is configured. Issues that neither came from the backend
        /// platform nor are attached to an element, and any screenshot issue, are pinned at the
        /// first viewport's camera. TagPosition is changed in place, so each call shifts it by the
        /// scene offset again.
        /// </summary>
        public List<GameObject> LoadIssueTempGameObjects(HubIssue issue)
        {
            List<GameObject> temp = new List<GameObject>();

            if (HttpClientHub.Instance.BackEndID == HubStrings.NONE)
            {
                return temp;
            }

            bool isFromBackend = issue.Extensions != null && issue.Extensions.ContainsKey("CreatedInBackendPlatform") && issue.Extensions["CreatedInBackendPlatform"] != null && issue.Extensions["CreatedInBackendPlatform"].AsBoolValue;
            bool isComment = issue.UGC != null && issue.UGC.HighlightedElements != null && issue.UGC.HighlightedElements.Count > 0 && issue.UGC.HighlightedElements[0].IsAttachedToElement();
            bool isScreenshot = issue.Extensions != null && issue.Extensions.ContainsKey("IsScreenshot") && issue.Extensions["IsScreenshot"] != null && issue.Extensions["IsScreenshot"].AsBoolValue;

            UnityEngine.MonoBehaviour.print($"DEBUGGING BUG NO PIN = Issues {issue.Title}. [FromBackend:{isFromBackend}, IsComment:{isComment}, IsScreenshot:{isScreenshot}]");

            if ((!isFromBackend && !isComment) || isScreenshot)
            {
                issue.TagPosition = issue.Viewports[0].PerspectiveCamera.CamPosition; //hack for OSP ext issues (screenshot)
            }

            issue.TagPosition -= BIMManager.SceneOffSet; //Resync to Project Transformations

            return UIIssuePin.CreateOrUpdatePinForIssue(issue);
        }

        /// <summary>
        /// Copies each stored record into a BaseProperties, with disabled converted through
        /// Convert.ToBoolean, and applies it as if it came from sync. Exceptions are logged, and
        /// AfterProjectLoaded runs in every case.
        /// </summary>
        public void LoadProjectStandAlone()
        {
            try
            {
                if (BIMManager.TryGetAllUGCsDirect(out standAloneUGC))
                {
                    foreach (var ugc in standAloneUGC)
                    {
                        BaseProperties baseProperties = new BaseProperties();
                        baseProperties._id = ugc._id;
                        baseProperties.uid = ugc.uid;
                        baseProperties.type = ugc.type;
                        baseProperties.disabled = Convert.ToBoolean(ugc.disabled);
                        baseProperties.parameters = ugc.parameters;
                        baseProperties.updateTime = ugc.updateTime;

                        CreateOrUpdateBasePropertiesFromSync(baseProperties);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log("[UGCManager] Standalone UGC loading " + e);
            }
            AfterProjectLoaded();
        }

        #region IHttpClient

        /// <summary>
        /// Send Remove request to server
        /// </summary>
        /// <param name="guid"></param>
        public void Remove(string guid)
        {
            // Soft delete: the record is kept with disabled set and saved with an undo point,
            // which fires the remove stream and destroys the object group. Unknown IDs are
            // ignored.
            if (TryToGetUGCBaseProperties(guid, out BaseProperties data))
            {
                if (!data.disabled)
                {
                    data.disabled = true;
                    CreateOrUpdateBaseProperties(data, guid, true);
                    _renderController.ForceUpdate();
                }
                else
                {
                    Debug.Log("Remove() Already removed");
                }
            }
        }

        /// <summary>
        /// isRefreshing is held during the delete request, so refreshes and reloads are refused
        /// until it finishes. On success the issue leaves the dictionary and its pins are
        /// destroyed.
        /// </summary>
        public async void RemoveIssue(string guid)
        {
            isRefreshing = true;
            var result = await HubGlobal.AppHubClient.DeleteIssue(
                HubGlobal.OrganizationID,
                HubGlobal.ProjectID,
                guid);

            if (!string.IsNullOrEmpty(result.ErrorMessage))
            {
                Debug.LogWarning($"[HubClient] DeleteIssue Failed. StatusCode: {result.StatusCode}. Error: {result.ErrorMessage}");
                isRefreshing = false; //prevents partial loading from locking system; allows another load attempt
                return;
            }

            issueDictionary.Remove(guid);
            PopIssue(guid);
            isRefreshing = false;
        }

        /// <summary>
        /// Resets paging, destroys every pin, empties the dictionary and reloads the first page; it
        /// is ignored while a refresh is running. If a page request is in flight, that request's
        /// result will be dropped.
        /// </summary>
        public void RefreshIssues()
        {
            if (!isRefreshing)
            {
                IssueHubLoaded = false; //Resets 1st Launch Screen Timeout

                issuePageNumber = 0;
                newIssueOffset = 0;
                isRefreshing = true;
                if (loadingNextPage)
                {
                    refreshWhileLoadingNextPage = true;
                }
                else
                {
                    refreshWhileLoadingNextPage = false;
                }
                print("delete issue count " + issueDictionary.Count);
                
                // PopIssue only touches the pin and on-top dictionaries, so issueDictionary can
                // still be enumerated here.
                foreach (var pair in issueDictionary) PopIssue(pair.Key.ToString());
                
                //clean up unspawned issue dictionary
                foreach (string key in (from a in issueDictionary select a.Key).ToList())
                {
                    // The keys were copied into a list first, so removing entries does not change
                    // the collection being looped over.
                    if (issueDictionary.Keys.Contains(key))
                        issueDictionary.Remove(key);
                }

                LoadProjectFromHub(); //refreshes page and starting issue index
                RefreshPageTriggered?.Invoke();
            }
        }
        private bool refreshWhileLoadingNextPage = false;

        /// <summary>
        /// Destroys the issue's pins and drops its on-top flag; an unknown ID is a no-op.
        /// </summary>
        public void PopIssue(string guid)
        {
            if (IssueGODictionary.Keys.Contains(guid))
            {
                foreach (var go in IssueGODictionary[guid])
                {
                    Destroy(go);
                }
                IssueGODictionary.Remove(guid);
            }

            if (IssueOnTopDictionary.Keys.Contains(guid))
            {
                IssueOnTopDictionary.Remove(guid);
            }
        }
        #endregion

        #region Get Stream

        /// <summary>
        /// Get added data subscriber
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public IObservable<KeyValuePair<BaseProperties, T>> GetAddStream<T>()
        {
            // Records match when their type equals the simple name of T. The parameters JSON is
            // deserialized anew for each emission.
            return GetAddStream(typeof(T).Name).Select(b => new KeyValuePair<BaseProperties, T>(b, HttpClient.ConvertJSON<T>(b.parameters)));
        }

        /// <summary>
        /// Get ugc add subscriber
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        public IObservable<BaseProperties> GetAddStream(string typeName)
        {
            // Merges three sources into a ReplaySubject: records that go from disabled back to
            // enabled, newly added enabled records, and enabled records already present when this
            // is called. A record added while disabled emits nothing until it is re-enabled.
            // Because the subject replays, each subscriber receives everything emitted so far.
            var subject = new ReplaySubject<BaseProperties>();
            _db.ObserveReplace()
            .Where(v => v.OldValue.disabled && !v.NewValue.disabled) //Becomes visible again after being invisible
            .Where(b => b.NewValue.type == typeName)
            .Select(v => v.NewValue)
            .Subscribe(u => subject.OnNext(u), err => subject.OnError(err));
            _db.ObserveAdd()
            .Select(v => v.Value)
            .Where(b => b.type == typeName && !b.disabled) //Not Invisible
            .Subscribe(u => subject.OnNext(u), err => subject.OnError(err));
            foreach (var p in _db) if (p.Value.type == typeName && !p.Value.disabled) subject.OnNext(p.Value); //Existing data
            return subject;
        }

        /// <summary>
        /// Get ugc change subscriber
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        public IObservable<BaseProperties> GetChangesStream(string typeName)
        {
            // Emits each replacement of an enabled record of this type. This includes the
            // re-enable replacement, so a re-enabled record appears on both the add and the change
            // stream.
            return _db.ObserveReplace()
            .Where(b => b.NewValue.type == typeName)
            .Where(v => !v.NewValue.disabled)
            .Select(b => b.NewValue)
            ;
        }

        /// <summary>
        /// Get data change subscriber
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public IObservable<KeyValuePair<BaseProperties, T>> GetChangesStream<T>()
        {
            // Typed form of the change stream; the parameters JSON is deserialized for each
            // change.
            return GetChangesStream(typeof(T).Name).Select(b => new KeyValuePair<BaseProperties, T>(b, HttpClient.ConvertJSON<T>(b.parameters)));
        }

        /// <summary>
        /// Get ugc delete subscriber
        /// </summary>
        /// <returns></returns>
        public IObservable<BaseProperties> GetRemoveStream()
        {
            // Emits only enabled-to-disabled transitions, for any type.
            return _db.ObserveReplace().Where(v => !v.OldValue.disabled && v.NewValue.disabled)
            .Select(v => v.NewValue);
        }

        /// <summary>
        /// Get ugc delete subscriber
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public IObservable<KeyValuePair<BaseProperties, T>> GetRemoveStream<T>()
        {
            // Same transition, filtered to T and deserialized.
            return _db.ObserveReplace()
            .Where(v => !v.OldValue.disabled && v.NewValue.disabled)
            .Where(v => v.NewValue.type == typeof(T).Name)
            .Select(v => new KeyValuePair<BaseProperties, T>(v.NewValue, HttpClient.ConvertJSON<T>(v.NewValue.parameters)));
        }
        #endregion

        #region Utility

        /// <summary>
        /// Get UGC type from guid
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="guid"></param>
        /// <returns></returns>
        public T Get<T>(string guid) where T : class
        {
            // Returns null for an unknown or null ID; otherwise returns a freshly deserialized
            // object.
            if (TryToGetUGCBaseProperties(guid, out BaseProperties data))
            {
                return HttpClient.ConvertJSON<T>(data.parameters);
            }

            return null;
        }

        /// <summary>
        /// convert 'BaseProperties' include object' to 'BaseProperties' type
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool TryToGetUGCBaseProperties(string guid, out BaseProperties data)
        {
            // A null or unknown ID yields a new empty BaseProperties and false. CreateOrUpdate
            // fills in that default to build a new record.
            if (guid == null || !_db.ContainsKey(guid))
            {
                data = new BaseProperties();
                return false;
            }

            data = _db[guid];
            return true;
        }

        /// <summary>
        /// Get user generate content (UGC) component attached to UGC parent game object given guid
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="ugc"></param>
        /// <returns></returns>
        public bool TryGetUserGenerateContent(string guid, out UserGenerateContent ugc)
        {
            // Returns false with a warning when the ID has no object group, and returns false
            // silently when the group lacks the component.
            ugc = null;
            GameObject go;
            if (_ugcs.TryGetValue(guid, out go)) {
                ugc = go.GetComponent<UserGenerateContent>();
                return ugc != null;
            }
            Debug.LogWarning("[VRCUGC Manager] Unable to get user generate content from guid: " + guid);
            return false;
        }

        /// <summary>
        /// Get user generate content (UGC) component attached to UGC parent game object given a child/sibling game object
        /// </summary>
        /// <param name="go"></param>
        /// <param name="ugc"></param>
        /// <returns></returns>
        public bool TryGetUserGenerateContent(GameObject go, out UserGenerateContent ugc)
        {
            // Searches the object itself and then its parents.
            ugc = go.GetComponentInParent<UserGenerateContent>();
            if (ugc == null)
            {
                Debug.LogError("[VRCUGC Manager] Unable to get user generate content from gameobject", go);
                return false;
            }

            return true;
        }

        #endregion

        #region Actions

        /// <summary>
        /// Update or Create ugc <br/>
        /// If guid exist, it updates, unless it creates new UGC and set GUID, and returns current guid
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        /// <param name="guid"></param>
        /// <param name="createUndoPoint"></param>
        /// <param name="callback">optional callback on action is complete (currently only issues have callbacks)</param>
        /// <returns></returns>
        public string CreateOrUpdate<T>(T data, string guid = null, bool createUndoPoint = true, Action<string> callback = null)
        {
            // Uses the runtime type name of data, not T, so a derived object is stored under its
            // own type name.
            return CreateOrUpdate(data.GetType().Name, JsonConvert.SerializeObject(data), guid, createUndoPoint, callback);
        }

        ///<summary>
        /// Update or Create ugc <br/>
        /// If guid exist, it updates, unless it creates new UGC and set GUID, and returns current guid
        /// </summary>
        /// <param name="typeName"></param>
        /// <param name="parameters"></param>
        /// <param name="guid"></param>
        /// <param name="createUndoPoint"></param>
        /// <param name="callback">optional callback on action is complete (currently only issues have callbacks)</param>
        /// <returns></returns>
        public string CreateOrUpdate(string typeName, string parameters, string guid = null, bool createUndoPoint = true, Action<string> callback = null)
        {
            // A missing ID gets a new one: "ugc-id" followed by 32 hex digits. A given but unknown
            // ID is used as it is. If the type does not match the existing record, nothing is
            // saved and the same ID is returned.
            if (!TryToGetUGCBaseProperties(guid, out BaseProperties baseProperties))
            {
                baseProperties._id = string.IsNullOrEmpty(guid) ? "ugc-id" + Guid.NewGuid().ToString().Replace("-", "") : guid;
                baseProperties.type = typeName;
                Debug.Log("CreateOrUpdate created " + typeName + " " + baseProperties._id);
            }
            else if (baseProperties.type != typeName)
            {
                Debug.LogError("Type not matched");
                return guid;
            }

            baseProperties.parameters = parameters;
            CreateOrUpdateBaseProperties(baseProperties, baseProperties._id, createUndoPoint, callback);

            return baseProperties._id;
        }

        /// <summary>
        /// Applies the previous state without adding an undo point and keeps the current one for
        /// Redo. If the ID is gone from _db, an empty default record is kept instead.
        /// </summary>
        public void Undo()
        {
            if (History.Count == 0) return;
            var data = History.Pop();
            TryToGetUGCBaseProperties(data._id, out BaseProperties future);
            CreateOrUpdateBaseProperties(data, data._id, false);
            Future.Push(future);
        }

        /// <summary>
        /// Mirror of Undo: applies a state from Future and pushes the replaced one back onto
        /// History.
        /// </summary>
        public void Redo()
        {
            if (Future.Count == 0) return;
            var data = Future.Pop();
            TryToGetUGCBaseProperties(data._id, out BaseProperties history);
            CreateOrUpdateBaseProperties(data, data._id, false);
            History.Push(history);
        }

        /// <summary>
        /// A value of 0 shows every group of this type, 1 hides them, and any other value, such as
        /// the 2 passed by SubscribeAdd, leaves each as it is.
        /// </summary>
        public void SetAllUGCofThisType(UserGenerateContent.UGCType ugcType, int on)
        {
            foreach (var ugc in _ugcs)
            {
                if(ugc.Value.GetComponent<UserGenerateContent>().Type == ugcType)
                {
                    ugc.Value.SetActive(on == 0 ? true : (on == 1 ? false : ugc.Value.activeSelf));

                }
            }
        }

        #endregion



        #region Private Method
        /// <summary>
        /// Applies a remote record. For an existing entry, incoming changes to a disabled record
        /// are ignored unless the parameters are identical, exact echoes are ignored, and data
        /// older than the stored updateTime is ignored. Records by other users are logged once the
        /// project has loaded. Storing the record then drives the add, change or remove streams.
        /// </summary>
        private void CreateOrUpdateBasePropertiesFromSync(BaseProperties baseProperties)
        {
            bool entryExists = TryToGetUGCBaseProperties(baseProperties._id, out BaseProperties entry);
            if (entryExists)
            {
                if (entry.disabled && entry.parameters != baseProperties.parameters) return; // disregard updates to disabled ugcs unless they undisable it

                // check if this is just an echo of what we sent, no folow-up is requied
                if (baseProperties.uid == entry.uid && baseProperties.parameters == entry.parameters &&
                    baseProperties.disabled == entry.disabled && baseProperties.updateTime == entry.updateTime)
                {
                    Debug.Log("Skipping update (identical): " + baseProperties._id);
                    return;
                }

                if (baseProperties.updateTime < entry.updateTime)
                {
                    Debug.Log("Skipping update: recieved data older than current data: " + baseProperties.updateTime + " < " + entry.updateTime);
                    Debug.LogError("!!!!!!!!!!!!!!!!!!!!!!!!!!!!! Assert! Does this ever happen?");
                    return;
                }
            }

            if (ProjectLoaded && baseProperties.uid != HttpClient.Instance.UserId)
            {
                AddRecoveryRecord(baseProperties);
            }

            _db[baseProperties._id] = baseProperties;
            Debug.Log("create or update from remote: " + _db[baseProperties._id]);
        }

        /// <summary>
        /// Update ugc <br/>
        /// Private, on local change, call CreateOrUpdate()
        /// </summary>
        /// <param name="ugc"></param>
        /// <param name="createUndoPoint"></param>
        private string CreateOrUpdateBaseProperties(BaseProperties baseProperties, string guid,
            bool createUndoPoint, Action<string> callback = null)
        {
            // if this is the same as the existing element, just return and do nothing
            var tryIfEntryExist = TryToGetUGCBaseProperties(guid, out BaseProperties entry);
            // Nothing happens when neither parameters nor disabled change. A disabled record also
            // ignores new parameters, so the only change that passes for it is one that re-enables
            // it with the same parameters.
            if (tryIfEntryExist && baseProperties.parameters == entry.parameters && baseProperties.disabled == entry.disabled)
            {
                return guid;
            }

            if (tryIfEntryExist && entry.disabled && entry.parameters != baseProperties.parameters) return guid; // disregard updates to disabled ugcs unless they undisable it

            // The record is passed by ref, so the HTTP client may change it. Whatever it returns
            // is what gets logged, pushed as the undo state and stored under its _id.
            HttpClient.Instance.CreateOrUpdate(ref baseProperties, callback, true); //!! value may get update !!
            // Local changes are logged only after the project has loaded and outside recovery
            // mode.
            if (ProjectLoaded && !_recoveryMode)
            {
                AddRecoveryRecord(baseProperties);
            }

            if (createUndoPoint)
            {
                if (!tryIfEntryExist)
                {
                    // Entry non-existent (EntryBeforeUpdate) - set to "disable"
                    entry = baseProperties;
                    entry.disabled = true;
                }
                // Pushing the previous state and clearing Future means a new change discards any
                // redo states.
                History.Push(entry); 
                Future.Clear();
            }

            // Storing fires the add stream for a new enabled record, the replace-based streams for
            // an existing one, and the remove stream when disabled turns on.
            _db[baseProperties._id] = baseProperties;
            Debug.Log("Local create or update, put to server: " + _db[baseProperties._id]);

            return baseProperties._id;
        }

        /// <summary>
        /// Only keys listed in the struct's StartValues are copied, and keys missing from the JSON
        /// keep their current values. Json.NET parses floating-point numbers as double, which are
        /// narrowed to float; other values, such as integers parsed as long, pass through
        /// unchanged.
        /// </summary>
        private void UpdateGlobalReactiveStruct(string globalName, BaseProperties ugc)
        {
            Debug.Log("UpdateGlobalReactiveStruct " + globalName + " " + ugc._id);

            var rs = ReactiveStruct.GetGlobalStruct(globalName);
            rs.SynchronizeGuid = ugc._id;

            // update value while keeping references
            var dic = HttpClient.ConvertJSON<Dictionary<string, object>>(ugc.parameters);
            foreach (var start in rs.StartValues)
            {
                object valueObj = null;
                if (dic.TryGetValue(start.Key, out valueObj))
                {
                    if (valueObj is double)
                    {
                        valueObj = Convert.ToSingle((double)valueObj);
                    }
                    rs.GetDict().SetValue(start.Key, valueObj);
                }
            }
        }

        /// <summary>
        /// Called by ReactiveStruct with the struct's type, guid and JSON. It saves through the
        /// manager without an undo point.
        /// </summary>
        private static void ReactiveStructJsonSyncBackend(string SynchronizeType, string SynchronizeGuid, string jsonstr)
        {
            Instance.CreateOrUpdate(SynchronizeType, jsonstr, SynchronizeGuid, false);
        }

        /// <summary>
        /// From here on, sync and local changes are written to the recovery log, and each
        /// synchronized global struct is switched to Synchronizing.
        /// </summary>
        private void AfterProjectLoaded()
        {
            ProjectLoaded = true;
            foreach (var s in _listOfGlobalStructs)
            {
                var rs = ReactiveStruct.GetGlobalStruct(s);
                if (!rs.Synchronizing)
                {
                    rs.Synchronizing = true;
                }
            }
        }

        /// <summary>
        /// subscribe on new ugc arrival <br/>
        /// Reacting to incoming ugc is defined in 'await reactToChanges'
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="addStream"></param>
        /// <param name="reactToChanges"></param>
        private void SubscribeAdd<T>(IObservable<KeyValuePair<BaseProperties, T>> addStream,
            Action<UserGenerateContent, KeyValuePair<BaseProperties, T>, List<GameObject>> reactToChanges)
        {
            // For each emitted record, an empty parent object with a UserGenerateContent component
            // is created and the handler fills in its Type and child objects. The parent is then
            // placed under the scene transform, keeping world positions, and the children are
            // moved under it.
            addStream.Subscribe(content =>
            {
                var gos = new List<GameObject>();
                var ugc = new GameObject().AddComponent<UserGenerateContent>();
                // The parent is registered before the handler runs. A re-enabled ID replaces its
                // entry here after the remove subscription has already destroyed the old group.
                _ugcs[content.Key._id] = ugc.gameObject;
                ugc.HoverMat = Hover;
                ugc.SelectedMat = Selected;
                reactToChanges(ugc, content, gos);
                ugc.InitLocal(content.Key._id, gos.ToArray());
                ugc.transform.SetParent(BIMManager.Instance.GetSceneTransform(), true);
                foreach (var g in gos)
                {
                    g.transform.SetParent(ugc.transform, true);
                }

                // If this category is currently fully on, the new object leaves the layer in a
                // mixed state, which is recorded for the category that matches its Type.
                if (BIMManager.Instance.GetUGCStateFromType(ugc.Type) == (int)BIMManager.UGCSTATE.ON)
                {
                    UGCManager.Instance.SetAllUGCofThisType(ugc.Type, 2);
                    switch (ugc.Type)
                    {
                        case UserGenerateContent.UGCType.Comment:
                            BIMManager.Instance.UGCStates[UILayersPage.UGCGroupingCategory.Comments.ToString()] = (int)BIMManager.UGCSTATE.MIXED;
                            break;
                        case UserGenerateContent.UGCType.MeasurementThreeAxis:
                        case UserGenerateContent.UGCType.MeasurementAtoB:
                            BIMManager.Instance.UGCStates[UILayersPage.UGCGroupingCategory.Measurements.ToString()] = (int)BIMManager.UGCSTATE.MIXED;
                            break;
                        case UserGenerateContent.UGCType.AnnotationFreehand:
                        case UserGenerateContent.UGCType.AnnotationStencil:
                            BIMManager.Instance.UGCStates[UILayersPage.UGCGroupingCategory.Annotation.ToString()] = (int)BIMManager.UGCSTATE.MIXED;
                            break;
                        case UserGenerateContent.UGCType.PlacedPrefab:
                            BIMManager.Instance.UGCStates[UILayersPage.UGCGroupingCategory.PlacedObjects.ToString()] = (int)BIMManager.UGCSTATE.MIXED;
                            break;
                    }
                }

            });
        }

        /// <summary>
        /// subscribe on ugc deletion
        /// </summary>
        /// <param name="removeStream"></param>
        private void SubscribeRemove(IObservable<BaseProperties> removeStream)
        {
            // Destroys the group and forgets its ID so that a later re-enable can build a fresh
            // one. IDs without a group are ignored.
            removeStream.Subscribe(b =>
            {
                if (!_ugcs.ContainsKey(b._id))
                {
                    return;
                }
                Destroy(_ugcs[b._id]);
                _ugcs.Remove(b._id);
                _renderController.ForceUpdate();
            });
        }
        #endregion
    }
}
