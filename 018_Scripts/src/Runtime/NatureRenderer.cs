/*
 * Replaces the Unity terrain's own detail drawing with a per-camera detail renderer built over a
 * cell grid of the terrain's data. Enabling the component creates the grid, an optional cell
 * streamer and a camera collection, then hooks Render into Camera.onPreCull. Each culling camera
 * then passes support, range and change checks before its lazily created DetailRenderer draws.
 * Terrain edits arrive through OnTerrainChanged or the Refresh methods, which turn RefreshFlags
 * into targeted TerrainData refreshes and cell rebuilds, either at once or batched through a
 * countdown that Render advances. Update streams cells in Play Mode and Render does so in Edit
 * Mode, while a static list tracks enabled instances and static floating-origin values are shared
 * with wind and runtime resources.
 */
using System.IO;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;

using UnityEngine;
using UnityEngine.Rendering;

using System.Diagnostics.CodeAnalysis;

using BrisaFen.Nature;
using BrisaFen.Threading;
using BrisaFen.Memory;
using BrisaFen.Rendering.Nature.Profiling;
using BrisaFen.Rendering.Nature.Streaming;
using BrisaFen.ShaderX;


namespace BrisaFen.Rendering.Nature
{

    /// <summary>
    /// Runs in Edit Mode as well, which is why the lifecycle methods and Render branch on
    /// Application.isPlaying; only one instance may sit on a GameObject.
    /// </summary>
    [ExecuteInEditMode, DisallowMultipleComponent]
    public class NatureRenderer: MonoBehaviour 
    {

        /// <summary>
        /// Holds instances that passed the terrain data check in OnEnable until OnDisable; OnEnable
        /// reads its count so that only the first renderer preloads data in Play Mode.
        /// </summary>
        private static readonly List< NatureRenderer> _renderers = new List< NatureRenderer>();

        /// <summary>
        /// Bit flags, so callers combine parts with | and Refresh tests each with HasFlag. Refresh
        /// may widen a set on its own, adding Renderers when prototypes changed or jumping to All
        /// when the terrain data asks for a rebuild.
        /// </summary>
        [FlagsAttribute]
        public enum RefreshFlags
        {
            None = 0,
            Materials = 1,
            Prototypes = 2,
            DetailLayers = 4,
            Renderers = 8,
            HeightMap = 16,
            Alphamaps = 32,
            Bounds = 64,
            Settings = 128,
            /// <summary>
            /// Union of every part. Refresh(flags, bounds) treats exactly All as a full rebuild of
            /// every cell, instead of a rebuild of modified rectangles only.
            /// </summary>
            All = 0 | Materials | Prototypes | DetailLayers | Renderers | HeightMap | Alphamaps | Bounds | Settings

        }


        // RENDERING -------------------------------------------------------
        [SerializeField] private bool                   _draw               = true;
        [Tooltip("The maximum number of processors to use for rendering. Is multiplied by the total number of processors on the device."), SerializeField, Range( 0.0f, 1.0f)]
        private float                                   _renderProcessorLimit = 0.75f;


        /// <summary>
        /// True from the end of Initialize until Dispose; most public methods return early or throw
        /// while it is false.
        /// </summary>
        public bool IsInitialized
        {
            get => _isInitialized;
        }

        public bool Draw
        {
            get => _draw;
            set => _draw = value;
        }

        /// <summary>
        /// Enumerates the per-camera renderers straight from the dictionary, without copying them.
        /// </summary>
        public IEnumerable< DetailRenderer> DetailRenderers
        {
            get => _renderersPerCamera.Values.AsEnumerable();
        }

        /// <summary>
        /// Set by SetupScriptableRenderPipeline to the RenderPipelineManager type found by
        /// reflection, or null when no loaded assembly defines it.
        /// </summary>
        protected System.Type RenderPipelineManager { get; private set; }

        // UTILITY ---------------------------------------------------------

        private System.Type FindType(string fullname)
        {
            // Asks every loaded assembly for the type without throwing on a miss. The first match
            // wins, and any exception during the scan yields null, the same as a type that is not
            // loaded.
            try
            {
                // Search already loaded assemblies.
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    var type = assembly.GetType(fullname, false);
                    if (type != null) return type;
                }
            }
            catch
            {
                return null;
            }

            return null;
        }

        private void SetupScriptableRenderPipeline()
        {
            RenderPipelineManager = FindType("UnityEngine.Rendering.RenderPipelineManager");
        }

        /// <summary>
        /// Read-only as a sequence, but it is the same static list that OnEnable and OnDisable
        /// edit.
        /// </summary>
        public static IEnumerable< NatureRenderer> Renderers => _renderers;
        
        /// <summary>
        /// Raised by CameraIsSupported for a camera that has passed the built-in checks; a handler
        /// sets IsSupported to false to keep this renderer off that camera.
        /// </summary>
        public static event EventHandler< CameraSupportedEventArgs> CameraSupported;
        /// <summary>
        /// Enabled fires from OnEnable only after a successful Initialize; Disabled fires on every
        /// OnDisable, even when initialization never happened.
        /// </summary>
        internal static event Action< NatureRenderer> NatureRendererEnabled, NatureRendererDisabled;

        public event EventHandler< NatureRenderer> DrawGizmos;

        /// <summary>
        /// Raised around each DetailRenderer.Render call in Render through SafeInvoke, so a
        /// throwing handler is logged and drawing continues.
        /// </summary>
        public event EventHandler< DetailRenderer> PreRender, PostRender;

        /// <summary>
        /// Raised once per camera when GetDetailRenderer creates its renderer, after Start and
        /// before the first PrepareNextFrame.
        /// </summary>
        public event EventHandler< DetailRenderer> RendererCreated;

        /// <summary>
        /// Raised at the end of Initialize, when IsInitialized is already true; handler exceptions
        /// are logged and not rethrown.
        /// </summary>
        public event EventHandler< NatureRenderer> Initialized;
        
        // SETTINGS --------------------------------------------------------

        public float DetailDistance
        {
            get => _detailDistance;
            set => _detailDistance = value;
        }

        
        // For editor only
        public Camera PriorityCamera { get; set; }
        /// <summary>
        /// GetStreamSettings prefers these cameras for the streaming reference position,
        /// EditorReferenceCamera first and PriorityCamera second. Render also hands
        /// EditorReferenceCamera to the renderer of the camera named SceneCamera.
        /// </summary>
        public Camera EditorReferenceCamera { get; set; }

        [Tooltip("The shadow casting mode for grass textures."), SerializeField]
        private UnityEngine.Rendering.ShadowCastingMode _grassTextureShadowCasting = ShadowCastingMode.TwoSided;

        public UnityEngine.Rendering.ShadowCastingMode GrassShadowCastingMode
        {
            get => _grassTextureShadowCasting;
            set => _grassTextureShadowCasting = value;
        }

        [ Tooltip( "The material to use for grass textures. The main texture of the material is replaced with the detail's texture. A default grass material is used when no material is set."), SerializeField]
        private Material _billboardGrassMaterial;

        /// <summary>
        /// Passed as MaterialOverride in GetDetailSettings, so a change reaches details only after
        /// a refresh that rebuilds the mesh generator, meaning Materials, Prototypes, DetailLayers
        /// or HeightMap.
        /// </summary>
        public Material DefaultGrassMaterial 
        {
            get => _billboardGrassMaterial;
            set => _billboardGrassMaterial = value;
        }

        [Obsolete( "Use DefaultGrassMaterial instead.")]
        public Material BillboardGrassMaterial
        {
            get=> DefaultGrassMaterial;
            set => DefaultGrassMaterial = value;
        }

        /// <summary>
        /// Normal mode for generated grass meshes, passed on through GetDetailSettings.
        /// </summary>
        [SerializeField] private TerrainDetail.MeshNormalMode _grassMeshNormalMode = TerrainDetail.MeshNormalMode.Up;

        /// <summary>
        /// Per-camera renderers keyed by Camera.GetInstanceID. GetDetailRenderer creates entries
        /// lazily, and DisposeRenderer, DisposeUnusedCameras and DisposeRenderers remove them.
        /// </summary>
        [NonSerialized] private Dictionary< int, DetailRenderer> _renderersPerCamera = new Dictionary< int, DetailRenderer>();
        /// <summary>
        /// Only looks up an existing renderer. Returns null for a null camera or for a camera that
        /// Render has not served yet, and never creates one.
        /// </summary>
        public DetailRenderer this[ Camera camera]
        {
            get 
            {
                if (_renderersPerCamera == null || camera == null) return null;

                DetailRenderer renderer;
                if (!_renderersPerCamera.TryGetValue( camera.GetInstanceID(), out renderer)) return null;

                return renderer;
            }
        }

        [SerializeField] private bool _splitShadows = true;
        
        /// <summary>
        /// Null until Initialize builds the grid, and null again after Dispose.
        /// </summary>
        public TerrainData TerrainData
        {
            get
            {
                return _grid?.TerrainData;
            }
        }

        public Grid Grid
        {
            get
            {
                return _grid;
            }
        }

        /// <summary>
        /// x and y are the near and far distances that ApplyRenderSettings copies into the render
        /// settings on each Render.
        /// </summary>
        public Vector2 ReduceDensityDistance
        {
            get => _reduceDensity; 
            set => _reduceDensity = value;
        }

        public float ReduceDensityAmount 
        {
            get => _reduceDensityAmount;
            set => _reduceDensityAmount = value;
        }

        [ SerializeField] private float _ditherScale = 10.0f;

        /// <summary>
        /// Requests compute-based instancing. ProceduralInstancingEnabledAndSupported also requires
        /// device compute support and a non-WebGL editor target.
        /// </summary>
        [SerializeField] private bool _proceduralInstancing = true;
        /// <summary>
        /// Grid cell size handed to the Grid constructor in Initialize. It is not serialized, so it
        /// always starts at 32.
        /// </summary>
        [NonSerialized] private float _cellSize = 32.0f;

        /// <summary>
        /// Default countdown length used by OnTerrainChanged and RebuildBuffersDelayed for batched
        /// refreshes.
        /// </summary>
        [NonSerialized][HideInInspector] private int _delayedRefreshInterval = 4;
        /// <summary>
        /// Countdown to the next batched Refresh, where -1 means idle. Render decrements it, and
        /// the refresh fires only when it reaches exactly zero.
        /// </summary>
        [NonSerialized][HideInInspector] private int _delayedRefreshCounter = -1;
        /// <summary>
        /// Union of all flags requested since the last batched refresh; cleared after that refresh
        /// runs.
        /// </summary>
        [NonSerialized][HideInInspector] private RefreshFlags _delayedRefreshFlags = RefreshFlags.None;

        [SerializeField] private bool _drawCells = false;

        /// <summary>
        /// Copied into the render settings as ShadowDistance on each Render.
        /// </summary>
        [Range( 0.0f, 250.0f)]
        [SerializeField] private float               _shadowDistance = 40.0f;
        public float ShadowDistance
        {
            get => _shadowDistance;
            set => _shadowDistance = value;
        }

        /// <summary>
        /// Decides between OptimizeTextures and RestoreTextures whenever a refresh includes
        /// Prototypes.
        /// </summary>
        [Tooltip("Should Nature Renderer automatically optimize graphics settings for best rendering quality?"), SerializeField] 
        private bool                    _boostRenderingQuality = true;

        [Tooltip("When enabled, Nature Renderer overrides the render queue for detail objects and sets it to Geometry Last (2500)."), SerializeField]
        private bool                    _overrideRenderQueue = true;

        [SerializeField] private bool                    _specularHighlights = true;

        [SerializeField] private bool                    _translucency = true;

        /// <summary>
        /// When false, CameraIsSupported rejects cameras of type Reflection.
        /// </summary>
        [Tooltip( "Should terrain details be rendered for reflection probes?"), SerializeField]
        private bool                    _renderReflectionProbes = false;

        /// <summary>
        /// Checked only in OnTerrainChanged and only in Play Mode. Edit Mode always reacts, and
        /// explicit Refresh calls are never blocked by it.
        /// </summary>
        [Tooltip( "Should Nature Renderer automatically refresh the terrain data if the terrain was modified at runtime? If disabled, use Refresh() from a custom script to refresh the terrain data."), SerializeField]
        private bool                    _autoRefreshTerrainAtRuntime = true;

        
        // STREAMING -------------------------------------------------------

        [ Tooltip( "Should terrain details be streamed in? If enabled, only terrain details within range are loaded. If disabled, all terrain details for the entire terrain are loaded at once."),  SerializeField]
        private bool                                    _stream = true;

        [ Tooltip( "Prioritize streaming-in detail objects that are in view, even if they are further away than detail objects behind the camera?"),   SerializeField]
        private bool                                    _streamPrioritizeView = true;
        public bool StreamPrioritizeView
        {
            get => _streamPrioritizeView;
            set => _streamPrioritizeView = value;
        }

        [ Tooltip( "The maximum number of processors to use for streaming. Is multiplied by the total number of processors on the device."), Range( 0.0f, 1.0f),  SerializeField]
        private float                                   _streamProcessorLimit = 0.25f;
        /// <summary>
        /// The setter clamps to 0..1, while the serialized field is limited only by the inspector
        /// Range. GetStreamSettings passes it as ProcessorLimit only while streaming is enabled,
        /// and 1.0 otherwise.
        /// </summary>
        public float StreamProcessorLimit
        {
            get => _streamProcessorLimit;
            set => _streamProcessorLimit = Mathf.Clamp01( value);
        }

        /// <summary>
        /// An offset, not an absolute distance: GetStreamSettings adds DetailDistance, so the
        /// defaults give 150 + 50 = 200.
        /// </summary>
        [ Tooltip( "The distance at which to start streaming cells. This distance is added to the Detail Render Distance."), Range( 0.0f, 300.0f), SerializeField]
        private float                                   _streamInDistance = 50;
        public float StreamInDistance
        {
            get=>_streamInDistance;
            set=>_streamInDistance = value;
        }

        /// <summary>
        /// Also added to DetailDistance, and first raised to at least the stream-in value. The
        /// defaults give 150 + max(50, 100) = 250, while a value of 20 with stream-in 50 would give
        /// 150 + 50 = 200.
        /// </summary>
        [ Tooltip( "The distance at which to discard streamed cells. This distance is added to the Detail Render Distance."), Range( 0.0f, 600.0f),  SerializeField]
        private float                                   _streamOutDistance = 100;
        public float StreamOutDistance
        {
            get=>_streamOutDistance;
            set=>_streamOutDistance = value;
        }

        /// <summary>
        /// DisableUnityRenderer also fills this from the Unity terrain's detailObjectDistance, and
        /// RestoreUnityRenderer writes it back to the terrain.
        /// </summary>
        [ Tooltip( "The maximum distance at which to render terrain details. Cull distance of individual terrain details is set in the LOD Group of the detail object."), SerializeField, Range( 25.0f, 250.0f)]
        private float                                   _detailDistance = 150.0f;

        [ Tooltip( "The distances at which to reduce the detail density."),  SerializeField] 
        private Vector2                                 _reduceDensity = new Vector2( 30.0f, 100.0f);

        /// <summary>
        /// ApplyRenderSettings scales this by 0.95, so the range 0..1 reaches the renderer as
        /// 0..0.95; for example the default 0.5 becomes 0.475.
        /// </summary>
        [Range(0.0f, 1.0f), SerializeField]
        private float                                   _reduceDensityAmount = 0.5f;

        /// <summary>
        /// Shared with the Grid. Render calls its Update once per call, before the range check.
        /// </summary>
        [NonSerialized] private TerrainDataStreamer             _terrainDataStreamer = new TerrainDataStreamer();
        /// <summary>
        /// One instance shared by every DetailRenderer. ApplyRenderSettings overwrites its fields
        /// on each Render, before the camera's renderer is fetched.
        /// </summary>
        [NonSerialized] private RenderSettings                  _renderSettings = new RenderSettings();

        internal CellStreamer Streamer
        {
            get=> _streamer;
        }

        /// <summary>
        /// Scratch list for DisposeUnusedCameras, kept as a field so each call does not allocate a
        /// new list.
        /// </summary>
        [NonSerialized] private List< int> _temporaryCameraList = new List< int>();

        // TRANSLATION ORIGIN ----------------------------------------------

        internal static double FloatingOriginX = 0;
        /// <summary>
        /// Shared by all instances; SetFloatingOrigin writes both axes together.
        /// </summary>
        internal static double FloatingOriginZ = 0;

        public bool FloatingOrigin
        {
            get;
            set;
        }

        /// <summary>
        /// Stores the origin and forwards it to the global wind and the runtime resources when
        /// those exist. It does not move any terrain or rebuild any cells.
        /// </summary>
        public static void SetFloatingOrigin(double x, double z)
        {
            FloatingOriginX = x;
            FloatingOriginZ = z;
            if (GlobalWind.Instance != null) GlobalWind.Instance.SetFloatingOrigin(x, z);
            if (RuntimeEntryPoint.EntryPoint != null) RuntimeEntryPoint.EntryPoint.Resources?.SetFloatingOrigin(x, z);
        }

        List< IInstanceRenderer> _instanceRenderers = new List< IInstanceRenderer>();

        public bool OverrideRenderQueue 
        {
            get => _overrideRenderQueue;
            set => _overrideRenderQueue = value;
        }

        internal bool DrawCells
        {
            get => _drawCells;
        }


        /// <summary>
        /// Rebuilds rendering data for the entire terrain.
        /// </summary>
        [Obsolete( "Use Refresh( RefreshFlags.Materials ) instead.")]
        public void FlushMaterials()
        {
            // Rebuild the cells.
            Refresh( RefreshFlags.Materials);
        }

        /// <summary>
        /// Rebuilds rendering data for the entire terrain after a short delay. All delayed refresh calls within 4 frames are processed as a whole.
        /// </summary>
        [Obsolete( "Use RefreshDelayed( RefreshFlags.All ) instead.")]
        public void RebuildBuffersDelayed()
        {
            // Keeps the old API working by batching a full refresh over the default four-pass
            // countdown.
            RefreshDelayed( RefreshFlags.All, _delayedRefreshInterval);
        }

        /// <summary>
        /// Rebuilds rendering data for the entire terrain, including terrain heightmaps.
        /// </summary>
        [Obsolete( "Use Refresh( RefreshFlags.All ) instead.")]
        public void RebuildBuffers( TerrainChangedFlags flags)
        {
            // The flags argument is ignored and every part is refreshed.
            Refresh( RefreshFlags.All);
        }

        [Obsolete( "Use 'GetPendingBuildTaskCount()'")]
        public float GetVisibleCellBuildProgress()
        {
            // Returns 1 only when streaming is off; with streaming on, which is always the case in
            // Edit Mode, it returns 0.
            if (!GetStreamingEnabled())
                return 1.0f;

            return 0;
        }

        public int GetPendingBuildTaskCount()
        {
            // Reads the grid builder's pending task count; the grid exists only while the
            // component is initialized.
            return this.Grid.Builder.PendingTaskCount;
        }


        /// <summary>
        /// Called from Nature Runtime after the terrain was changed. Rebuilds rendering data for the entire terrain or parts of it depending on the change flags.
        /// </summary>
        public void OnTerrainChanged( TerrainChangedFlags flags)
        {
            // Ignored before initialization, and also in Play Mode when auto refresh is off.
            if (!_isInitialized) return;

            if (Application.isPlaying && !_autoRefreshTerrainAtRuntime) return;

			// The branches are exclusive and checked in this order, so a change carrying several
			// flags takes only the first match. For example, Heightmap combined with other flags
			// refreshes only the heightmap, and does so at once.
			if (flags.HasFlag(TerrainChangedFlags.RemoveDirtyDetailsImmediately))
            {
				// Queues a detail-layer refresh on the batched countdown instead of refreshing
				// now.
				RefreshDelayed ( RefreshFlags.DetailLayers, _delayedRefreshInterval);
            }
            else if (flags.HasFlag( TerrainChangedFlags.Heightmap))
            {
                // The only immediate refresh in this method: it rebuilds just the modified
                // heightmap area around each camera.
                Refresh( RefreshFlags.HeightMap);
            }
            else if (flags.HasFlag( TerrainChangedFlags.DelayedHeightmapUpdate))
            {
                RefreshDelayed( RefreshFlags.HeightMap, _delayedRefreshInterval);
            }
            else if (flags != TerrainChangedFlags.TreeInstances)
            {
                // Any other change, except exactly TreeInstances on its own, schedules a full
                // batched refresh.
                RefreshDelayed( RefreshFlags.All, _delayedRefreshInterval);
            }
            else
            {
                if (flags.HasFlag( TerrainChangedFlags.Holes))
                {
                    RefreshDelayed( RefreshFlags.DetailLayers, _delayedRefreshInterval);
                }
                else if (flags.HasFlag( TerrainChangedFlags.DelayedHolesUpdate))
                {
                    RefreshDelayed( RefreshFlags.DetailLayers, _delayedRefreshInterval);
                }

				
			}
        }

        /// <summary>
        /// Rebuilds rendering data for the entire terrain after a delay of *frameDelay* frames. All delayed refresh calls within *frameDelay* frames are processed as a whole.
        /// </summary>
        public void RefreshDelayed( RefreshFlags flags, int frameDelay)
        {
            // Starts the countdown only when none is running, so later calls join the pending
            // batch without postponing it. With interval 4, a call made two Render passes after
            // the first still fires two passes later, carrying the flags of both calls.
            if (!(_delayedRefreshCounter > 0)) _delayedRefreshCounter = frameDelay;
            _delayedRefreshFlags |= flags;
        }

        /// <summary>
        /// Rebuilds rendering data for the entire terrain.
        /// </summary>
        public void Refresh( RefreshFlags flags)
        {
            // Splits a whole-terrain request into one bounded refresh per camera renderer, or into
            // a single whole-terrain refresh when no camera renderer exists yet.
            if (!_isInitialized) return;

            // Use whole terrain for refresh bounds.
            TerrainRect refreshBounds = new TerrainRect( 0, 0, TerrainData.Size.x, TerrainData.Size.z);

            // Dispose of cameras that no longer exist.
            DisposeUnusedCameras();
 
            // Get refresh bounds from cameras.
            if (_renderersPerCamera.Count > 0)
            {
                // Each camera gets a square centered on its position relative to the terrain,
                // twice the stream-out distance wide. With the defaults that is 2 × 250 = 500
                // units, from camera x − 250 to x + 250.
                foreach (var renderer in DetailRenderers)
                {
                    var streamSettings = GetStreamSettings();

                    // Compute refresh bounds using out distance.
                    Vector3 camPosition = renderer.Camera.transform.position - this.TerrainData.Position;
                    // Vector3.one converts to the Vector2 (1,1), so the square has equal width and
                    // depth.
                    Vector2 refreshExtents = Vector3.one * (streamSettings.StreamOutDistance) * 2;
                    refreshBounds = new TerrainRect( camPosition.x - refreshExtents.x * 0.5f, camPosition.z - refreshExtents.y * 0.5f, refreshExtents.x, refreshExtents.y);

                    // Edit Mode narrowing for detail-only edits: the square moves forward along
                    // the camera's view by StreamOutDistance/2 − 100 and is StreamOutDistance +
                    // 132 wide. With stream-out 250 the center moves 25 units ahead and the square
                    // is 382 wide instead of 500.
                    if (Application.isEditor && !Application.isPlaying)
                    {
                        // In Edit Mode reduce refresh bounds to make it faster.
                        if( flags.HasFlag( RefreshFlags.DetailLayers) &&
                            !flags.HasFlag( RefreshFlags.HeightMap) &&
                            !flags.HasFlag( RefreshFlags.Alphamaps))
                        {
                            float extendToDistance = 100;
                            float offset = 32;

                            // Only the x and z of the forward direction shape the rectangle, so a
                            // camera looking down shifts it by the horizontal part of its view
                            // only.
                            Vector3 camPositionOffset = renderer.Camera.transform.TransformDirection(Vector3.forward);
                            Vector3 subCamPosition = camPosition + camPositionOffset * (streamSettings.StreamOutDistance * 0.5f - extendToDistance);

                            refreshExtents = UnityEngine.Vector2.one * (streamSettings.StreamOutDistance + extendToDistance + offset);

                            refreshBounds = new TerrainRect( subCamPosition.x - refreshExtents.x * 0.5f, subCamPosition.z - refreshExtents.y * 0.5f, refreshExtents.x, refreshExtents.y);
                        }
                    }

                    refreshBounds.Clamp( this.TerrainData);
                    // Refresh(flags, bounds) receives a copy of the flags, so its own widening to
                    // All does not change what the following cameras get.
                    Refresh( flags, refreshBounds);

                    // These five parts are applied on the first camera only. Only DetailLayers,
                    // HeightMap and Alphamaps repeat for the remaining cameras, and the loop stops
                    // early once nothing is left.
                    flags &= ~ RefreshFlags.Bounds;
                    flags &= ~ RefreshFlags.Materials;
                    flags &= ~ RefreshFlags.Prototypes;
                    flags &= ~ RefreshFlags.Renderers;
                    flags &= ~ RefreshFlags.Settings;

                    if (flags == RefreshFlags.None) break;
                }
            }
            else Refresh( flags, refreshBounds);
        }
        
        /// <summary>
        /// Rebuilds rendering data for the cells contained in the provided bounds.
        /// </summary>
        public void Refresh( RefreshFlags flags, TerrainRect bounds)
        {
            // Applies flags in a fixed order: terrain bounds and settings first, then the
            // prototype and alphamap scans that can widen the flags, then cell rebuilds, then the
            // renderer refresh and texture swaps. Because of this order, widened flags still reach
            // the later stages in the same call.
            if (!_isInitialized) return;

            // Apply refresh flags to TerrainData.
            if (flags.HasFlag( RefreshFlags.Bounds))
                this.TerrainData.Refresh( TerrainData.RefreshFlags.Bounds, bounds);
            if (flags.HasFlag( RefreshFlags.Settings))
                this.TerrainData.Refresh( TerrainData.RefreshFlags.Settings, bounds);

            // Scan prototypes for changes if refreshing materials.
            if (flags.HasFlag( RefreshFlags.Materials) || flags.HasFlag( RefreshFlags.Prototypes))
            {
                // Materials and Prototypes alike trigger the prototype scan and a mesh generator
                // rebuild from the current detail settings.
                this.TerrainData.Refresh( TerrainData.RefreshFlags.Prototypes, bounds);
                this.TerrainData.RefreshMeshGenerator( GetDetailSettings());

                // Check if TerrainData reports that prototypes have changed.
                if (this.TerrainData.PrototypesChanged) flags |= RefreshFlags.Renderers;

                // Check if TerrainData reports that it requires a rebuild.
                if (this.TerrainData.RequiresRebuild) flags = RefreshFlags.All;
            }


            // Scan alphamaps for changes.
            if ((flags & RefreshFlags.Alphamaps) != 0)
            {
                // An alphamap change that requires a rebuild also escalates to All, replacing any
                // narrower flags.
                this.TerrainData.Refresh( TerrainData.RefreshFlags.Alphamaps, bounds);
                if (this.TerrainData.RequiresRebuild) flags = RefreshFlags.All;           
            }

            // Rebuild mesh if rebuilding this cell.
            if (flags.HasFlag( RefreshFlags.DetailLayers) ||
                flags.HasFlag( RefreshFlags.HeightMap))
            {
                Camera mainCamera = (PriorityCamera != null) ? PriorityCamera : Camera.main;

                this.TerrainData.Streamer.Update();

                // Build cell queue using the main camera.
                _grid.Builder.PrioritizeView = StreamPrioritizeView;

                if (flags.HasFlag( RefreshFlags.DetailLayers))
                {
                    // Gets rid of old instance buffers.  
                    this.TerrainData.Refresh( TerrainData.RefreshFlags.Detailmap, bounds);
                }
                    
                if (flags.HasFlag( RefreshFlags.HeightMap))
                {
                    // Get rid of cached heightmap data in terrain data. Reload on next access.
                    this.TerrainData.Refresh( TerrainData.RefreshFlags.Heightmap, bounds);
                }
                    
                // The mesh generator is rebuilt again after the detail and heightmap data
                // refreshes above.
                this.TerrainData.RefreshMeshGenerator( GetDetailSettings());

                // Exactly All rebuilds everything. With streaming the streamer is cleared; without
                // it, the grid builds every cell directly and receives the null streamer.
                if (flags == RefreshFlags.All)
                {
                    if (_streamer != null)
                        _streamer.Clear();
                    else _grid.BuildAll( this.TerrainData, _streamer, GetStreamSettings(), GetBuildSettings());
                }
                else
                {
                    if (flags.HasFlag( RefreshFlags.DetailLayers))
                    {
                        ProfilerSampleScope.Begin( "Get Modified Detailmap Rect");
                        // Narrows the request to the detailmap area marked as modified inside the
                        // bounds, using adjacent rounding. A zero-width result means nothing
                        // changed there, and nothing is rebuilt.
                        DetailmapRect detailmapBounds = this.TerrainData.Modifications.GetModifiedDetailmapRect( new DetailmapRect( bounds, this.TerrainData, DetailmapRect.RoundingMethod.Adjacent));
                        if (detailmapBounds.Width > 0)
                        {
                            // Same split as the full rebuild, but limited to the modified
                            // rectangle converted back to terrain units.
                            if (_streamer != null)
                                _streamer.Clear( detailmapBounds.ToTerrainRect( this.TerrainData));
                            else _grid.Build( detailmapBounds.ToTerrainRect( this.TerrainData), this.TerrainData, _streamer, GetStreamSettings(), GetBuildSettings());
                        }
                        ProfilerSampleScope.End();
                    }

                    if (flags.HasFlag( RefreshFlags.HeightMap))
                    {
                        ProfilerSampleScope.Begin( "Get Modified Heightmap Rect");
                        // Heightmap edits follow the same path, using the modified heightmap
                        // rectangle.
                        HeightmapRect heightmapBounds = this.TerrainData.Modifications.GetModifiedHeightmapRect( new HeightmapRect( bounds, this.TerrainData, HeightmapRect.RoundingMethod.Adjacent));
                        if (heightmapBounds.Width > 0)
                        {
                            if (_streamer != null)
                                _streamer.Clear( heightmapBounds.ToTerrainRect( this.TerrainData));
                            else _grid.Build( heightmapBounds.ToTerrainRect( this.TerrainData), this.TerrainData, _streamer, GetStreamSettings(), GetBuildSettings());
                        }
                        ProfilerSampleScope.End();
                    }
                }
            }

            // Rebuild renderers if rebuilding effects.
            if (flags.HasFlag( RefreshFlags.Renderers))
            {
                // Refreshes every existing camera renderer, not only those inside the bounds.
                foreach( var rend in DetailRenderers)
                    rend.Refresh();
            }

            // Swap textures in detail mesh materials in case opaque cutout has changed.
            if (flags.HasFlag( RefreshFlags.Prototypes))
            {
                // Runs after any escalation above, so a rebuild widened to All also re-applies or
                // restores the prototype textures.
                if (_boostRenderingQuality)
                    OptimizeTextures();
                else RestoreTextures();
            }
        }

        /// <summary>
        /// Disposes the renderer and reinitializes it.
        /// </summary>
        public void Restart()
        {
            // OnDisable disposes only in Play Mode, so the explicit Dispose makes Edit Mode
            // restarts rebuild as well. OnEnable then re-reads the terrain data and creates a
            // fresh grid, streamer, camera collection and onPreCull hook.
            OnDisable();
            Dispose();
            OnEnable();
        }


        /// <summary>
        /// Adds the camera to the renderer.
        /// </summary>
        public bool AddCamera( Camera camera)
        {
            // Unlike RemoveCamera, invalid input throws here; the return value is the collection's
            // Add result.
            if (camera == null) throw new System.ArgumentNullException( "camera");
            if (!_isInitialized) throw new System.Exception( "Nature Renderer is not initialized");

            return _cameraCollection.Add( camera);
        }

        /// <summary>
        /// Removes the camera from the renderer and disposes any cached data tied to it.
        /// </summary>
        public bool RemoveCamera( Camera camera)
        {
            // Returns true if the camera was in the collection or had a renderer, and removes
            // both. If that camera keeps culling, the next Render adds it again and builds a new
            // renderer.
            if (!_isInitialized) return false;
            if (camera == null) return false;

            bool result = false;
            if (_cameraCollection.Remove( camera)) result = true;
            if (DisposeRenderer( camera)) result = true;

            return result;
        }

        /// <summary>
        /// Preloads terrain details used by the cells overlapping with the specified terrain region. If no regions are passed in, preloads detail maps for all cells.
        /// </summary>
        public void PreloadTerrainData( TerrainRect[] rects = null)
        {
            // Throws instead of returning when uninitialized. Walks every grid cell using the
            // array's own bounds and skips cells that overlap none of the given rects.
            if (!_isInitialized) throw new System.InvalidOperationException( "Nature Renderer is not initialized");

            var cells = Grid.Cells;
            var maxX = cells.GetUpperBound(0);
            var maxZ = cells.GetUpperBound(1);
            for (var i = cells.GetLowerBound(0); i <= maxX; i++)
            {
                for (var j = cells.GetLowerBound(1); j <= maxZ; j++)
                {
                    var cell = cells[i, j];
                    var cellBounds = cell.LocalBounds;
                    if (rects != null)
                    {
                        bool overlaps = false;
                        foreach (TerrainRect rect in rects)
                        {
                            if (rect.Overlaps( cellBounds))
                            {
                                overlaps = true;
                                break;
                            }
                        }

                        if (!overlaps)
                        {
                            continue;
                        }
                    }

                    TerrainRect htBounds;
                    DetailmapRect dmBounds;
                    HeightmapRect hmBounds;
                    // Derives from the cell's local bounds the terrain, detailmap and heightmap
                    // rectangles used for the requests below.
                    BuildTask.GetTerrainDataRects( this.TerrainData, cellBounds, out htBounds, out dmBounds, out hmBounds);

                    // The cell's hash code identifies these requests to the terrain data. Each
                    // cell queues one heightmap request plus one detailmap request per detail
                    // prototype.
                    int token = cell.GetHashCode();

                    this.TerrainData.RequestHeightmap( token, hmBounds);

                    for (int k = 0; k < this.TerrainData.DetailPrototypes.Length; k++)
                    {
                        this.TerrainData.RequestDetailmap(k, token, dmBounds);
                    }
                }
            }

            // Make sure the streamer receives all prior requests.
            this.TerrainData.Streamer.Update();
        }

        /// <summary>
        /// Called by Prototypes refreshes while rendering-quality boost is on, and skipped when
        /// there is no terrain data. This component's instance ID is passed to each prototype.
        /// </summary>
        void OptimizeTextures()
        {
            if (TerrainData != null)
            {
                foreach( var proto in TerrainData.DetailPrototypes)
                    proto.OptimizeTextures( this.GetInstanceID());
            }
        }

        /// <summary>
        /// Counterpart used by refreshes with the boost off, and by disable, destroy and dispose.
        /// </summary>
        void RestoreTextures()
        {
            if (TerrainData != null)
            {
                foreach (var proto in TerrainData.DetailPrototypes)
                    proto.RestoreTextures( this.GetInstanceID());
            }
        }

        /// <summary>
        /// Does nothing when streaming is off. Otherwise it copies the current settings into the
        /// streamer before each pass, so inspector changes take effect on the next call.
        /// </summary>
        public void Stream()
        {
            var streamSettings = GetStreamSettings();

            if (!streamSettings.Stream) return;

            _streamer.Settings = streamSettings;
            _streamer.BuildSettings = GetBuildSettings();
            _streamer.Stream();
        }

        /// <summary>
        /// The first camera tagged MainCamera that Render sees; only its field of view drives
        /// LodCullDistance.FieldOfView.
        /// </summary>
        [NonSerialized] private Camera _mainCamera;

        /// <summary>
        /// Renders terrain details to the specified camera. A single specified camera can belong to multiple Nature Renderers without competing with them.
        /// </summary>
        public void Render( Camera camera)
        {
            // Runs from Camera.onPreCull, so everything below repeats for each camera in each
            // frame. Every early return skips drawing for that call, and most of them also skip
            // the delayed refresh countdown further down.
            if (!_isInitialized) return;
            if (!Draw) return;

            // In Edit Mode destroyed cameras are purged here as well as in LateUpdate.
            if (Application.isEditor && !Application.isPlaying)
                DisposeUnusedCameras();

            if (!isActiveAndEnabled) return;
            // A rejected camera is also dropped from the collection that GetStreamSettings reads
            // its fallback reference camera from.
            if (!CameraIsSupported( camera))
            {
                _cameraCollection.Remove( camera);
                return;
            }

            // Called on every pass, so a Unity terrain detail distance set after initialization is
            // copied into DetailDistance and zeroed again.
            DisableUnityRenderer();
            _cameraCollection.Add( camera);

            ProfilerSampleScope.Begin( "Stream Terrain Data");
            _terrainDataStreamer.Update();
            ProfilerSampleScope.End();


            // Outside stream-out range the camera loses its renderer. When that leaves no
            // renderers at all, the grid and streamer are cleared; comparing against numRenderers
            // makes this happen only on that transition, not on every later call.
            if (!IsTerrainInRange( camera))
            {
                // Dispose of renderer of this camera is too far from terrain.
                int numRenderers = _renderersPerCamera.Count;
                DisposeRenderer( camera);
                if (_renderersPerCamera.Count == 0 && numRenderers > 0)
                {
                    _grid.Clear();
                    _streamer?.Clear();
                }

                return;
            }
 

            // Check if terrain has changed with a slower method for when we can't rely on TerrainData.OnChanged().
            if (!Application.isPlaying)
            {
                // Edit Mode checks settings on every camera pass. A change that demands a rebuild
                // restarts the component and skips drawing for this call.
                Refresh( RefreshFlags.Settings);
                if (this.TerrainData.RequiresRebuild)
                {
                    Restart();
                    return;
                }
            }

            // Check if terrain size has changed.
            if (_terrainDataSource.Size != _cachedTerrainSize)
            {
                // Compared with the size captured in Initialize; any change restarts the
                // component, which captures the size again.
                Restart();
                return;
            }

            // Check if terrain has moved when we can't rely on OnTerrainMoved().
            if (transform.position != TerrainData.Position)
            {
                ProfilerSampleScope.Begin( "Move");
                OnTerrainMoved();
                ProfilerSampleScope.End();
            }

            // Get renderer for this camera.
            ProfilerSampleScope.Begin( "Prepare Render");
        
            // If the main camera's field of view changes, for example from 60 to 40, the shared
            // LOD value is updated and prototypes are refreshed once. Other cameras never change
            // it.
            if (camera.CompareTag( "MainCamera"))
            {
                if (_mainCamera == null) _mainCamera = camera;
                if (_mainCamera == camera)
                {
                    if (_mainCamera.fieldOfView != LodCullDistance.FieldOfView)
                    {
                        LodCullDistance.FieldOfView = _mainCamera.fieldOfView;
                        Refresh( RefreshFlags.Prototypes);
                    }
                }
            }

            // Settings go into the shared RenderSettings before the renderer is fetched or
            // created, so the first PrepareNextFrame of a new renderer already sees them.
            ApplyRenderSettings();

            var detailRenderer = GetDetailRenderer( camera);

            // The renderer's compute shader mode is fixed when it is created. If the setting or
            // device support differs now, the component restarts instead of switching in place.
            if (detailRenderer.RendererFactory.EnableComputeShaders != ProceduralInstancingEnabledAndSupported())
            {
                Restart();
                return;
            }

            detailRenderer.RendererFactory.Update();

            // Also refresh terrain detail data if in Edit Mode.
            if (!Application.isPlaying)
            {
                ProfilerSampleScope.Begin( "Refresh Terrain Details");
                Refresh( RefreshFlags.Prototypes | RefreshFlags.Alphamaps);
                ProfilerSampleScope.End();
            }

            // Handle delayed refreshes.
            _delayedRefreshCounter--;
            // Counts down once per Render call that gets this far, across all cameras. With two
            // cameras and interval 4, a batched refresh runs after two frames. While idle the
            // counter keeps falling below zero, and RefreshDelayed restarts it.
            if (_delayedRefreshCounter == 0)
            {
                Refresh( _delayedRefreshFlags);
                _delayedRefreshFlags = RefreshFlags.None;
            }

            ProfilerSampleScope.Begin( "Stream Terrain Details");
            // In Play Mode Update streams instead.
            if (Application.isEditor && !Application.isPlaying)
                if (GetStreamingEnabled())
                    Stream();
            ProfilerSampleScope.End();

            ProfilerSampleScope.End(); // Prepare Render

            // Replace camera with editor camera in Scene view.
            detailRenderer.ReferenceCamera = detailRenderer.CameraName == "SceneCamera" ? 
                EditorReferenceCamera : null;

            SafeInvoke( PreRender, detailRenderer);

            ProfilerSampleScope.Begin( "Render Terrain Details");
            bool renderPerformed = detailRenderer.Render( !detailRenderer.VisibleCellsChanged);
            ProfilerSampleScope.End();

            SafeInvoke( PostRender, detailRenderer);

            // The next frame is prepared only when the renderer reports that drawing happened.
            if (renderPerformed)
                detailRenderer.PrepareNextFrame( _renderSettings);
        }

        /// <summary>
        /// Shared by all instances, so hardware info is logged at most once even when several
        /// renderers enable.
        /// </summary>
        static bool _printedDebugInfo = false;

        private void PrintDebugInfo()
        {
            // Set before the editor check, so an editor session never retries.
            _printedDebugInfo = true;

            if (!UnityEngine.Application.isEditor)
            {
                // The compute buffer input limit is read by reflection and is logged as Unknown
                // where SystemInfo has no such property.
                var propertyInfo = typeof(SystemInfo).GetProperty( "maxComputeBufferInputsCompute", BindingFlags.Static|BindingFlags.NonPublic|BindingFlags.Public);
            
                StringBuilder builder = new StringBuilder();
                builder.AppendLine( "Starting Nature Renderer...");
                builder.AppendLine();
                builder.AppendLine( "Hardware Info");
                builder.AppendLine( "---");
                builder.AppendLine( "Graphics Device Name: " + SystemInfo.graphicsDeviceName);
                builder.AppendLine( "Graphics Device Type: " + SystemInfo.graphicsDeviceType);
                builder.AppendLine( "Graphics Device Vendor: " + SystemInfo.graphicsDeviceVendor);
                builder.AppendLine( "Graphics Device Vendor ID: " + SystemInfo.graphicsDeviceVendorID);
                builder.AppendLine( "Graphics Device Version: " + SystemInfo.graphicsDeviceVersion);
                builder.AppendLine( "Graphics Memory: " + SystemInfo.graphicsMemorySize);
                builder.AppendLine( "Graphics MultiThreaded: " + SystemInfo.graphicsMultiThreaded);
                builder.AppendLine( "Graphics Shader Level: " + SystemInfo.graphicsShaderLevel);
                builder.AppendLine( "Max Compute Buffer Inputs: " + (propertyInfo != null ? ((int)propertyInfo.GetValue(null)).ToString() : "Unknown"));
                builder.AppendLine( "Processor Count: " + SystemInfo.processorCount);
                builder.AppendLine( "Supports Compute Shaders: " + SystemInfo.supportsComputeShaders);
                builder.AppendLine( "Supports Instancing: " + SystemInfo.supportsInstancing);
                builder.AppendLine( "Memory: " + SystemInfo.systemMemorySize);
                Debug.Log( builder.ToString());
            }
        }

        /// <summary>
        /// Order matters here: terrain data is validated first, registration happens before
        /// Initialize, and Render is hooked only after initialization succeeds.
        /// </summary>
        void OnEnable()
        {
            if (!_printedDebugInfo) PrintDebugInfo();

            if (!HasValidTerrainData()) return;

            if (!_renderers.Contains( this))
                _renderers.Add( this);

            Initialize();
            if (!_isInitialized) return;

            NatureRendererEnabled?.Invoke(this);

            // Removing before adding keeps a single onPreCull subscription across repeated
            // enables.
            Camera.onPreCull -= Render;
            Camera.onPreCull += Render;

            // Only the first enabled renderer in Play Mode preloads, and it does so for every cell
            // of its terrain.
            if (Application.isPlaying && _renderers.Count == 1)
                PreloadTerrainData();

			// Without streaming, all cells are built once here; with streaming, cells arrive
			// through Stream.
			if (!GetStreamingEnabled()) 
			{ 
				_grid.BuildAll(this.TerrainData, _streamer, GetStreamSettings(), GetBuildSettings());
            }
        }

        /// <summary>
        /// Retries OnEnable if initialization did not complete there.
        /// </summary>
        void Start()
        {
            // Late initialize.
            if (!_isInitialized) OnEnable();
        }

        void OnDisable()
        {
            // The disabled event fires and registration is undone even when the component never
            // initialized.
            NatureRendererDisabled?.Invoke(this);

            _renderers.Remove( this);
            Camera.onPreCull -= Render;

            if (!_isInitialized) return;

            // Textures and the Unity terrain's detail distance are restored in both modes. Only
            // Play Mode also disposes, so in Edit Mode the component stays initialized and the
            // next OnEnable reuses its grid and renderers.
            RestoreTextures();

            RestoreUnityRenderer();

            // When exiting play mode.
            if (Application.isPlaying)
                Dispose();
        }        
        
        /// <summary>
        /// Restores and disposes unconditionally; Dispose returns early on its own when the
        /// component is not initialized.
        /// </summary>
        void OnDestroy()
        {
            RestoreTextures();

            RestoreUnityRenderer();
            Dispose();
        }


        /// Private Data --------
        [NonSerialized] private ITerrainDataProvider _terrainDataProvider;
        /// <summary>
        /// Terrain data from the provider; set in Initialize and cleared in Dispose.
        /// </summary>
        [NonSerialized] private ITerrainData _terrainDataSource;
        /// <summary>
        /// Cameras seen by Render. Its first entry is the fallback streaming reference.
        /// </summary>
        [NonSerialized] private CameraCollection _cameraCollection;
        /// <summary>
        /// Null when streaming was off at initialization; Refresh and OnEnable then build grid
        /// cells directly.
        /// </summary>
        [NonSerialized] private CellStreamer _streamer;
        [NonSerialized] private Grid _grid;
        [NonSerialized] private bool _isInitialized;
        [NonSerialized][HideInInspector] private bool _isRendered;
        [NonSerialized] private RefreshFlags _refreshFlags;

        /// <summary>
        /// Leaves the component uninitialized when no terrain data is available, so Start and
        /// Update keep retrying through OnEnable.
        /// </summary>
        void Initialize()
        {
            if (_isInitialized) return;

            MemoryPool.Shared.Touch();
            RandomCache.Initialize();

            _terrainDataSource = GetTerrainData();

            if (_terrainDataSource == null)
            {
                return;
            }

            SetupScriptableRenderPipeline();

            DisableUnityRenderer();
            // Thread support is decided once here, and again for each new DetailRenderer.
            _grid = new Grid( _terrainDataSource, _terrainDataStreamer, _cellSize, GetBuildSettings(), ThreadsSupported(), GetDetailSettings());

            _cameraCollection = new CameraCollection();
            // The streamer exists only if streaming was on at this moment, and Edit Mode always
            // creates one.
            if (GetStreamingEnabled()) _streamer = new CellStreamer( _grid, _grid.TerrainData, _cameraCollection);

            _cachedTerrainSize = _grid.TerrainData.Size;

            _isInitialized = true;
            try
            {
                Initialized?.Invoke( this, this);
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.LogException( ex);
            }
        }

        /// <summary>
        /// Clears the initialized flag first, so a repeated call, or any code run during teardown,
        /// sees an uninitialized component. Renderers are disposed before the grid they were built
        /// with.
        /// </summary>
        internal void Dispose()
        {
            if (!_isInitialized) return;
            _isInitialized = false;

            RestoreTextures();
            DisposeRenderers();

            if (_streamer != null) _streamer.Dispose();
            _grid.Dispose();

            _streamer = null;
            _grid = null;

            // The provider is kept, so a later Initialize reuses it through GetTerrainData.
            _terrainDataSource = null;
            _unityTerrain = null;
        }

        /// <summary>
        /// Collects keys first and removes them afterwards, because a Dictionary cannot change
        /// while it is being enumerated. A destroyed Camera compares equal to null in Unity, which
        /// is how cameras that are gone are found.
        /// </summary>
        private void DisposeUnusedCameras()
        {
            // Dispose of cameras that no longer exist.
            _temporaryCameraList.Clear();
            foreach (var kvp in _renderersPerCamera)
                if (kvp.Value?.Camera == null)
                    _temporaryCameraList.Add( kvp.Key);
            foreach (int cameraKey in _temporaryCameraList)
            {
                if (_renderersPerCamera[cameraKey] != null)
                    _renderersPerCamera[cameraKey].Dispose();
                
                _renderersPerCamera.Remove( cameraKey);
            }
            _temporaryCameraList.Clear();
        }

        /// <summary>
        /// Disposes every renderer and empties the map; cameras stay in the camera collection.
        /// </summary>
        private void DisposeRenderers()
        {
            foreach( var kvp in _renderersPerCamera)
            {
                if (kvp.Value != null)
                    kvp.Value.Dispose();
            }

            _renderersPerCamera.Clear();
        }

        void OnDrawGizmos()
        {
            if (!isActiveAndEnabled) return;
            if (!_isInitialized) return;

            // Gizmo drawing is left entirely to DrawGizmos subscribers.
            DrawGizmos?.Invoke(this, this);
        }

        /// <summary>
        /// Keeps retrying initialization each frame while uninitialized. Play Mode streams here,
        /// and Edit Mode streams from Render.
        /// </summary>
        void Update()
        {
            // Late initialize.
            if (!_isInitialized) OnEnable();

            if (!_isInitialized) return;

            if (Application.isPlaying)
                if (GetStreamingEnabled())
                    Stream();

            DispatchComputeShaders();
        }

        void LateUpdate()
        {
            if (!_isInitialized) return;

            // Purges renderers of destroyed cameras once per frame.
            DisposeUnusedCameras();

            DispatchComputeShaders();
        }

        void OnTerrainMoved()
        {
            Vector3 orgPos = this.TerrainData.Position;
            // The offset is measured from TerrainData.Position as it stands before the bounds
            // refresh below. For a terrain moved from (0,0,0) to (100,0,50), the grid and every
            // renderer shift by (100,0,50).
            Vector3 offset = transform.position - orgPos;

            bool rebuild = false;

            // A full rebuild is chosen in the editor when not playing, or when more than one
            // camera renderer exists; otherwise the grid and renderers are only shifted.
            if (Application.isEditor)
                if (!Application.isPlaying || _renderersPerCamera.Count > 1)
                    rebuild = true;

            this.TerrainData.Refresh( TerrainData.RefreshFlags.Bounds, default( TerrainRect));
            this.TerrainData.DontRebuild(); // Grid will rebuild anyway.

            ProfilerSampleScope.Begin( "Move Grid");
            this.Grid.Move( offset, rebuild);
            ProfilerSampleScope.End();

            ProfilerSampleScope.Begin( "Move Renderers");
            foreach( var renderer in DetailRenderers)
                renderer.Move( offset);
            if (rebuild)
                Refresh( RefreshFlags.Renderers);
            ProfilerSampleScope.End();
        }

        void DispatchComputeShaders()
        {
        }



        /// Private Data -------
        [NonSerialized] private TerrainData _terrainData;
        [NonSerialized] private Vector3 _cachedTerrainSize;

        /// <summary>
        /// Uses the terrain's local bounds offset by the source position and compares squared
        /// distances, which avoids a square root. With stream-out 250, a camera up to 250 units
        /// from the box, 62,500 squared, counts as in range; inside the box the distance is zero.
        /// </summary>
        bool IsTerrainInRange( Camera camera)
        {
            Bounds bounds = new Bounds( TerrainData.LocalBounds.center + _terrainDataSource.Position, TerrainData.LocalBounds.size);
            var streamSettings = GetStreamSettings();
            float distSqrd = bounds.SqrDistance( camera.transform.position);
            if (distSqrd <= streamSettings.StreamOutDistance * streamSettings.StreamOutDistance)
                return true;

            return false;
        }

        /// <summary>
        /// Threads are turned off for the WebGL player, and in the editor while playing when the
        /// active build target read by reflection is WebGL.
        /// </summary>
        bool ThreadsSupported()
        {
            if (Application.isEditor && Application.isPlaying)
            {
                var activeBuildTarget = FindType( "UnityEditor.EditorUserBuildSettings")?.GetProperty( "activeBuildTarget", BindingFlags.Static|BindingFlags.Public)?.GetValue( null);
                if (activeBuildTarget != null && (int)activeBuildTarget == 20 /* BuildTarget.WebGL */) return false;
            }

            if (Application.platform == RuntimePlatform.WebGLPlayer) return false;

            return true;
        }

        static PropertyInfo _activeBuildTargetProperty;
        static int? _activeBuildTargetPropertyValue;
        /// <summary>
        /// The build target property and its value are cached in statics on first use, so later
        /// calls do not see a changed build target.
        /// </summary>
        bool ProceduralInstancingEnabledAndSupported()
        {
            if (Application.isEditor)
            {
                if (_activeBuildTargetProperty == null)
                    _activeBuildTargetProperty = FindType( "UnityEditor.EditorUserBuildSettings")?.GetProperty( "activeBuildTarget", BindingFlags.Static|BindingFlags.Public);
                
                if (_activeBuildTargetProperty != null)
                {
                    if (_activeBuildTargetPropertyValue == null)
                        _activeBuildTargetPropertyValue = (int?)_activeBuildTargetProperty.GetValue( null);
                    
                    if (_activeBuildTargetPropertyValue.HasValue && _activeBuildTargetPropertyValue.Value == 20 /* BuildTarget.WebGL */)
                    {
                        return false;
                    }
                }
            }

            // Outside the editor WebGL case, this needs both the component setting and device
            // compute shader support.
            return _proceduralInstancing && SystemInfo.supportsComputeShaders;
        }

        /// <summary>
        /// Copies inspector values into the shared RenderSettings. Compression range and base come
        /// from the terrain's size and position, so a moved terrain is reflected on the next
        /// Render.
        /// </summary>
        void ApplyRenderSettings()
        {
            _renderSettings.DensityDistance = new Vector2( _reduceDensity.x, _reduceDensity.y);
            _renderSettings.ReduceDensityAmount = _reduceDensityAmount * 0.95f;
            
            _renderSettings.DetailRenderingDistance = DetailDistance;

            _renderSettings.CompressionRange = _terrainDataSource.Size;            
            _renderSettings.CompressionBase = _terrainDataSource.Position;

            _renderSettings.SplitShadows = _splitShadows;
            _renderSettings.ShadowDistance = _shadowDistance;
        }


        [NonSerialized] private Terrain _unityTerrain;


        /// <summary>
        /// Caches the Terrain component and the provider. A provider component on the same object
        /// takes precedence, a Terrain alone is wrapped in a TerrainDataProvider, and the result is
        /// null when neither exists.
        /// </summary>
        private ITerrainData GetTerrainData()
        {
            _unityTerrain = GetComponent<Terrain>();
            if (_terrainDataProvider == null)
                _terrainDataProvider = GetComponent<ITerrainDataProvider>();

            if (_terrainDataProvider == null)
            {
                if (_unityTerrain == null)
                    return null;

                _terrainDataProvider = new TerrainDataProvider( _unityTerrain);
            }
            
            return _terrainDataProvider.TerrainData;
        }

        /// <summary>
        /// Takes the Unity terrain's detail distance as DetailDistance when it is positive, then
        /// sets it to 0; on later calls the 0 is ignored and DetailDistance keeps its value. For
        /// example, a distance of 80 becomes DetailDistance 80 until RestoreUnityRenderer writes 80
        /// back to the terrain.
        /// </summary>
        void DisableUnityRenderer()
        {
            if (_unityTerrain != null)
            {
                if (_unityTerrain.detailObjectDistance > 0)
                    DetailDistance = _unityTerrain.detailObjectDistance;
                _unityTerrain.detailObjectDistance = 0;
            }
        }

        void RestoreUnityRenderer()
        {
            if (_unityTerrain != null)
                _unityTerrain.detailObjectDistance = DetailDistance;
        }


        /// <summary>
        /// Returns true whenever the camera had an entry, even a null one.
        /// </summary>
        bool DisposeRenderer( Camera camera)
        {
            DetailRenderer renderer;
            if (_renderersPerCamera.TryGetValue( camera.GetInstanceID(), out renderer))
            {
                renderer?.Dispose();
                _renderersPerCamera.Remove( camera.GetInstanceID());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates a camera's renderer once and stores it under the camera's instance ID. The
        /// compute mode is fixed at creation, and RendererCreated runs before the first frame
        /// preparation.
        /// </summary>
        DetailRenderer GetDetailRenderer( Camera camera)
        {
            DetailRenderer renderer;
            if (!_renderersPerCamera.TryGetValue( camera.GetInstanceID(), out renderer))
            {
                renderer = new DetailRenderer( camera, _grid, _renderSettings, ThreadsSupported());
                renderer.RendererFactory.EnableComputeShaders = ProceduralInstancingEnabledAndSupported();
                renderer.Start(1);
                SafeInvoke( RendererCreated, renderer);
                renderer.PrepareNextFrame( _renderSettings);
                _renderersPerCamera[camera.GetInstanceID()] = renderer;
            }
            return renderer;
        }
        
        /// <summary>
        /// -1 is the all-layers mask, so only restricted masks are tested against the terrain's
        /// layer bit. A camera bound to a scene, meaning a nonzero handle, that differs from the
        /// Unity terrain's scene is treated as culled too.
        /// </summary>
        bool IsTerrainLayerCulled( Camera camera)
        {
            if (camera.cullingMask != -1)
            {
                var terrainLayer = _terrainDataSource.Layer;
                if ((camera.cullingMask & (1 << terrainLayer)) == 0) return true;
            }

            if (camera.scene.handle != 0 && _unityTerrain != null && camera.scene.handle != _unityTerrain.gameObject.scene.handle)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false when terrain data is missing or the mask includes all layers. Any detail
        /// mesh with a MeshLayer property on a layer the camera sees ends the search with false,
        /// and meshes without that property are skipped.
        /// </summary>
        bool AllTerrainDetailLayersCulled( Camera camera)
        {
            if (TerrainData == null || TerrainData.DetailPrototypes == null) return false;
            if (camera.cullingMask == -1) return false;

            foreach( var proto in TerrainData.DetailPrototypes)
            {
                foreach( var lod in proto.Lods)
                {
                    foreach( var mesh in lod.Meshes)
                    {
                        var meshLayer = mesh.GetProperty<MeshLayer>();
                        if (meshLayer != null)
                        {
                            var layerCulled = ( camera.cullingMask & (1 << meshLayer.Layer)) == 0;
                            if (!layerCulled) return false;
                        }
                    }
                }
            }

            return true;
        }

        bool IsPreviewCamera( Camera camera)
        {
            return ( camera.cameraType == CameraType.Preview);
        }

        /// <summary>
        /// Handler exceptions are logged, so a failing subscriber cannot stop Render.
        /// </summary>
        void SafeInvoke( EventHandler< DetailRenderer> action, DetailRenderer renderer)
        {
            try
            {
                if (action == null) return;
                action( this, renderer);
            }
            catch (Exception ex)
            {
                Debug.LogException( ex);
            }
        }

        /// <summary>
        /// Built fresh on each call from current compute support and terrain size.
        /// </summary>
        BuildSettings GetBuildSettings()
        {
            return new BuildSettings( ProceduralInstancingEnabledAndSupported(), _terrainDataSource.Size);
        }

        internal StreamSettings GetStreamSettings()
        {
            // The reference position uses the x and z of the first available camera:
            // EditorReferenceCamera, then PriorityCamera, then the first collected camera, and the
            // origin when there is none.
            var mainCamera = _cameraCollection.Count > 0 ? _cameraCollection[0].Camera : null;

            return new StreamSettings()
            {
                Stream = GetStreamingEnabled(),
                ReferencePosition = EditorReferenceCamera != null ? new Vector2( EditorReferenceCamera.transform.position.x, EditorReferenceCamera.transform.position.z) :
                    PriorityCamera != null ? new Vector2( PriorityCamera.transform.position.x, PriorityCamera.transform.position.z) :
                    mainCamera != null ? new Vector2( mainCamera.transform.position.x, mainCamera.transform.position.z) :
                    Vector2.zero,
                StreamInDistance = DetailDistance + _streamInDistance,
                StreamOutDistance = DetailDistance + Mathf.Max(_streamInDistance, _streamOutDistance), // Stream-out distance should always be higher or equal to stream-in.
                ProcessorLimit = GetStreamingEnabled() ? _streamProcessorLimit : 1.0f,
                PrioritizeView = StreamPrioritizeView
            };
        }

        /// <summary>
        /// Edit Mode always streams; _stream takes effect only in Play Mode.
        /// </summary>
        bool GetStreamingEnabled()
        {
            return _stream || !Application.isPlaying;
        }

        /// <summary>
        /// Read when the grid is created and each time the mesh generator is refreshed.
        /// </summary>
        internal TerrainDetail.Settings GetDetailSettings()
        {
            return new TerrainDetail.Settings
            {
                MaterialOverride = _billboardGrassMaterial,
                MeshNormals = _grassMeshNormalMode,
                ShadowCasting = _grassTextureShadowCasting,
                OverrideRenderQueue = _overrideRenderQueue,
                SpecularHighlights = _specularHighlights,
                Translucency = _translucency
            };
        }

        /// <summary>
        /// Runs the checks in order and stops at the first rejection, so CameraSupported
        /// subscribers are asked only for cameras that pass all the others. A throwing subscriber
        /// is logged, and the camera then counts as supported.
        /// </summary>
        bool CameraIsSupported( Camera camera)
        {
            if (!Application.isPlaying)
                if (IsPreviewCamera( camera)) // In editor we do not need preview cameras.
                    return false;

            if (IsTerrainLayerCulled( camera)) //Camera layer is culled based on where the terrain resides.
                return false;

            if (camera.cameraType == CameraType.Reflection && !_renderReflectionProbes) //Reflection probes are excluded.
                return false;

            if (AllTerrainDetailLayersCulled( camera)) 
                return false; //Camera layer is culled for all detail layers, effectively disabling rendering.

            try
            {
                if (CameraSupported != null)
                {
                    CameraSupportedEventArgs args = new CameraSupportedEventArgs( camera);
                    CameraSupported?.Invoke( this, args);
                    if (!args.IsSupported) return false;
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogException( ex);
            }

            return true;
        }

        /// <summary>
        /// Called before any initialization. All three resolutions must be positive and the size
        /// nonzero; otherwise OnEnable stops before registering.
        /// </summary>
        bool HasValidTerrainData()
        {
            var terrainData = GetTerrainData();
            if (terrainData == null) return false;

            if (!( terrainData.DetailResolution > 0))
                // Detail resolution is required to create detail textures.
                return false;

            if (!( terrainData.AlphamapResolution > 0))
                // Alphamap resolution is required for cutouts.
                return false;

            if (!( terrainData.HeightmapResolution > 0))
                // Heightmap resolution is required for cutouts.
                return false;

            if (terrainData.Size == Vector3.zero)
                // Terrain size is required.
                return false;

            return true;
        }

    }
}
