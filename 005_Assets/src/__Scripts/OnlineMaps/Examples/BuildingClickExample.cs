/*
 * A MonoBehaviour that logs press, release and click events on map buildings. In Start it
 * subscribes to the creation event of the OnlineMapsBuildings singleton, and each building created
 * afterwards gets three log handlers on its OnPress, OnRelease and OnClick events. The other
 * Register methods follow the same two-step pattern: they subscribe an Attach method to building
 * creation, and that method hooks one logger onto each of the three building events. Every logger
 * writes a fixed prefix followed directly by the building's id, with no separator.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    /// <summary>
    /// Puts the component under this path in Unity's Add Component menu, so it can be attached to a
    /// scene object without a script reference.
    /// </summary>
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/BuildingClickExample")]
    public class BuildingClickExample : MonoBehaviour
    {
        /// <summary>
        /// Like every logger here, this takes the building the event came from and appends its id
        /// to the text. For example, an id of 42 gives "Download error42".
        /// </summary>
        private void LogDownloadError(OnlineMapsBuildingBase building) {
            Debug.Log((object) ("Download error" + building.id));
        }

        private void LogElevations(OnlineMapsBuildingBase building) {
            Debug.Log((object) ("Elevations>" + building.id));
        }

        /// <summary>
        /// Each time the building manager raises OnBuildingCreated, AttachLinkHandlers runs for the
        /// new building. Because the subscription uses +=, calling this method twice registers the
        /// handler twice.
        /// </summary>
        private void RegisterLinkHandlers() {
            OnlineMapsBuildings.instance.OnBuildingCreated += AttachLinkHandlers;
        }

        private void LogTopo(OnlineMapsBuildingBase building) {
            Debug.Log((object) ("USGSTopo" + building.id));
        }

        private void RegisterOverlayHandlers() {
            OnlineMapsBuildings.instance.OnBuildingCreated += AttachOverlayHandlers;
        }

        private void LogNumber(OnlineMapsBuildingBase building) {
            Debug.Log((object) ("number" + building.id));
        }

        /// <summary>
        /// Each building event gets its own logger here, so a single tap on a building can produce
        /// up to three separate log lines, one for each of the three events.
        /// </summary>
        private void AttachLinkHandlers(OnlineMapsBuildingBase building) {
            building.OnPress += LogComma;

            building.OnRelease += LogLink;

            building.OnClick += LogPattern;
        }

        private void RegisterElevationHandlers() {
            OnlineMapsBuildings.instance.OnBuildingCreated += AttachElevationHandlers;
        }

        /// <summary>
        /// This is the click logger that Start's wiring uses, and two of the alternative Attach
        /// methods use it as well.
        /// </summary>
        private void OnBuildingClick(OnlineMapsBuildingBase building) {
            Debug.Log((object) ("click: " + building.id));
        }

        private void LogLink(OnlineMapsBuildingBase building) {
            Debug.Log((object) ("link" + building.id));
        }

        /// <summary>
        /// Both RegisterGeoidHandlers and RegisterGeoidHandlersAgain subscribe this method. If both
        /// are called, delegate += adds it twice, so every new building gets each of these three
        /// handlers twice and logs every event twice.
        /// </summary>
        private void AttachGeoidHandlers(OnlineMapsBuildingBase building) {
            building.OnPress += LogGeoidHeight;

            building.OnRelease += LogIdAlt;

            building.OnClick += LogDash;
        }

        private void OnBuildingPress(OnlineMapsBuildingBase building) {
            Debug.Log((object) ("Press: " + building.id));
        }

        private void LogLoadName(OnlineMapsBuildingBase building) {
            Debug.Log((object) ("umod.example.loadname" + building.id));
        }

        private void AttachOkHandlers(OnlineMapsBuildingBase building) {
            building.OnPress += LogOk;

            building.OnRelease += LogLongitude;

            building.OnClick += LogCommaSecond;
        }

        private void LogUnknownType(OnlineMapsBuildingBase building) {
            Debug.Log((object) ("Unknown type" + building.id));
        }

        private void LogInstructionFormat(OnlineMapsBuildingBase building) {
            Debug.Log((object) ("&instructionFormat=" + building.id));
        }

        private void AttachOverlayHandlers(OnlineMapsBuildingBase building) {
            building.OnPress += LogOverlayTexture;

            building.OnRelease += LogTopo;

            building.OnClick += LogText;
        }

        private void LogComma(OnlineMapsBuildingBase building) {
            Debug.Log((object) ("," + building.id));
        }

        private void LogPattern(OnlineMapsBuildingBase building) {
            // The doubled backslash is a C# string escape, so the logged prefix contains a single
            // backslash before the id.
            Debug.Log((object) ("{\\w+}" + building.id));
        }

        /// <summary>
        /// This mixes loggers from two other sets: the same press logger as AttachGeoidHandlers,
        /// the release logger from Start's wiring and the click logger from AttachLinkHandlers. No
        /// Register method in this class subscribes this method.
        /// </summary>
        private void AttachPatternHandlers(OnlineMapsBuildingBase building) {
            building.OnPress += LogGeoidHeight;

            building.OnRelease += OnBuildingRelease;

            building.OnClick += LogPattern;
        }

        private void LogCommaAlt(OnlineMapsBuildingBase building) {
            Debug.Log((object) ("," + building.id));
        }

        /// <summary>
        /// Unity calls Start once before the component's first frame. OnlineMapsBuildings.instance
        /// must already be set by then, or dereferencing it throws a NullReferenceException.
        /// </summary>
        private void Start() {
            OnlineMapsBuildings.instance.OnBuildingCreated += OnBuildingCreated;
        }

        private void AttachNumberHandlers(OnlineMapsBuildingBase building) {
            building.OnPress += LogNumber;

            building.OnRelease += LogGeometry;

            building.OnClick += LogCommaSecond;
        }

        private void RegisterUnknownTypeHandlers() {
            OnlineMapsBuildings.instance.OnBuildingCreated += AttachUnknownTypeHandlers;
        }

        /// <summary>
        /// On a new building this attaches three loggers: the elevation message on press, the angle
        /// message on release and the plain click logger on click.
        /// </summary>
        private void AttachElevationHandlers(OnlineMapsBuildingBase building) {
            building.OnPress += LogElevations;

            building.OnRelease += LogAngle;

            building.OnClick += OnBuildingClick;
        }

        private void AttachCatalogHandlers(OnlineMapsBuildingBase building) {
            building.OnPress += LogCatalogLoaded;

            building.OnRelease += LogIdAlt;

            building.OnClick += LogCommaSecond;
        }

        private void LogCommaSecond(OnlineMapsBuildingBase building) {
            Debug.Log((object) ("," + building.id));
        }

        /// <summary>
        /// This is the handler Start registers. It attaches the Press, Release and click loggers to
        /// the building passed in. The handlers belong to that building's events, so each building
        /// logs only its own interactions.
        /// </summary>
        private void OnBuildingCreated(OnlineMapsBuildingBase building) {
            building.OnPress += OnBuildingPress;

            building.OnRelease += OnBuildingRelease;

            building.OnClick += OnBuildingClick;
        }

        /// <summary>
        /// Unlike most of the loggers here, this one puts a colon and a space before the id, so the
        /// output looks like "Release: 42".
        /// </summary>
        private void OnBuildingRelease(OnlineMapsBuildingBase building) {
            Debug.Log((object) ("Release: " + building.id));
        }

        private void LogOverlayTexture(OnlineMapsBuildingBase building) {
            Debug.Log((object) ("_OverlayBackTex" + building.id));
        }

        private void LogLongitude(OnlineMapsBuildingBase building) {
            Debug.Log((object) ("lng" + building.id));
        }

        private void LogAngle(OnlineMapsBuildingBase building) {
            Debug.Log((object) ("Angle" + building.id));
        }

        /// <summary>
        /// This is the only method that uses LogId on release, so a release on a building wired
        /// this way logs the bare id with no prefix.
        /// </summary>
        private void AttachCatalogIdHandlers(OnlineMapsBuildingBase building) {
            building.OnPress += LogCatalogLoaded;

            building.OnRelease += LogId;

            building.OnClick += OnBuildingClick;
        }

        private void LogGeoidHeight(OnlineMapsBuildingBase building) {
            Debug.Log((object) ("geoidheight" + building.id));
        }

        private void LogStatus(OnlineMapsBuildingBase building) {
            Debug.Log((object) ("//status" + building.id));
        }

        private void RegisterNumberHandlers() {
            OnlineMapsBuildings.instance.OnBuildingCreated += AttachNumberHandlers;
        }

        private void LogGeometry(OnlineMapsBuildingBase building) {
            Debug.Log((object) ("&geometry=" + building.id));
        }

        private void LogStatusAlt(OnlineMapsBuildingBase building) {
            Debug.Log((object) ("//status" + building.id));
        }

        /// <summary>
        /// With this registration, every building created afterwards logs the catalog message on
        /// press.
        /// </summary>
        private void RegisterCatalogHandlers() {
            OnlineMapsBuildings.instance.OnBuildingCreated += AttachCatalogHandlers;
        }

        private void LogWaypointLimit(OnlineMapsBuildingBase building) {
            // The message is fixed text with the building id appended directly to it. It does not
            // depend on any waypoint count in this code.
            Debug.Log((object) ("The maximum number of waypoints is 8." + building.id));
        }

        private void AttachUnknownTypeHandlers(OnlineMapsBuildingBase building) {
            building.OnPress += LogOverlayTexture;

            building.OnRelease += LogUnknownType;

            building.OnClick += LogDash;
        }

        private void LogDash(OnlineMapsBuildingBase building) {
            // The prefix is a single dash character, so the output is that character immediately
            // followed by the id.
            Debug.Log((object) ("–" + building.id));
        }

        private void RegisterGeoidHandlers() {
            OnlineMapsBuildings.instance.OnBuildingCreated += AttachGeoidHandlers;
        }

        private void AttachLongitudeHandlers(OnlineMapsBuildingBase building) {
            building.OnPress += LogOverlayTexture;

            building.OnRelease += LogLongitude;

            building.OnClick += LogPattern;
        }

        private void RegisterGeoidHandlersAgain() {
            OnlineMapsBuildings.instance.OnBuildingCreated += AttachGeoidHandlers;
        }

        private void LogCatalogLoaded(OnlineMapsBuildingBase building) {
            // The Unity console renders the color tags as rich text, so the message shows in that
            // color. The id comes after the closing tag and is not colored.
            Debug.Log((object) ("<color=#ff8400>[AssetsManager] Load AssetCatalogManager Completed </color>" + building.id));
        }

        private void LogText(OnlineMapsBuildingBase building) {
            Debug.Log((object) ("text" + building.id));
        }

        private void RegisterAngleHandlers() {
            OnlineMapsBuildings.instance.OnBuildingCreated += AttachAngleHandlers;
        }

        private void LogId(OnlineMapsBuildingBase building) {
            // Concatenating with an empty string turns the id into text, so the log line holds
            // just the id. LogIdAlt at the end of the class does the same.
            Debug.Log((object) ("" + building.id));
        }

        /// <summary>
        /// The press logger here is the same one AttachCatalogHandlers and AttachCatalogIdHandlers
        /// use; only the release and click loggers differ.
        /// </summary>
        private void AttachAngleHandlers(OnlineMapsBuildingBase building) {
            building.OnPress += LogCatalogLoaded;

            building.OnRelease += LogAngle;

            building.OnClick += LogPattern;
        }

        private void RegisterLongitudeHandlers() {
            OnlineMapsBuildings.instance.OnBuildingCreated += AttachLongitudeHandlers;
        }

        private void LogIdAlt(OnlineMapsBuildingBase building) {
            Debug.Log((object) ("" + building.id));
        }

        /// <summary>
        /// This logs "OK" followed by the id. It is the press handler only in AttachOkHandlers, and
        /// no Register method in this class subscribes that method.
        /// </summary>
        private void LogOk(OnlineMapsBuildingBase building) {
            Debug.Log((object) ("OK" + building.id));
        }
    }
}
