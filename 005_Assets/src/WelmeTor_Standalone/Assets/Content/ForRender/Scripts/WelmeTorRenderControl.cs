/*
 * Drives global rendering from a single active MonoBehaviour. Each frame, Update compares
 * inspector values against change trackers and refreshes only what changed: shader globals, light
 * and shadow setup, post-processing on registered cameras, and every registered material.
 * Materials enter through RegisterMaterialUsage, which keeps a reference-counted working copy plus
 * a snapshot of the source. HandleRenderMode uses that snapshot to revert each copy, and
 * ModifyMaterialForRenderMode then restyles it for the current RenderingMode.
 * SetGlobalShaderParameters sets sun, sky, ambient and shadow state, and UpdateGlobalFXExposure
 * turns exposure, mastering and GI-driven auto exposure into exposure globals. Further helpers
 * manage section cuts, a ref-counted real-time shadow scope, and a float texture of per-instance
 * data addressed by slot handles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WelmeTorRenderControl : MonoBehaviour {
    /// <summary>
    /// When true, section creation and disposal are logged and tracked by name in
    /// _realTimeShadowSectionDebug; when false that dictionary stays empty.
    /// </summary>
    static private bool DEBUG_RT_SHADOW = false;

    /// <summary>
    /// Scope token for real-time sun shadows: a static counter tracks live sections, so IsEnabled
    /// stays true while at least one section from StartRealTimeShadowSection is not yet disposed.
    /// </summary>
    private class RealTimeShadowSection : IDisposable {
        private static int RefCount = 0;
        public static bool IsEnabled() { return RefCount > 0; }
        /// <summary>
        /// Makes Dispose idempotent: a second Dispose on the same section skips the decrement, so
        /// one section can lower the shared count only once.
        /// </summary>
        private bool disposed = false;

        public RealTimeShadowSection() {
            RefCount++;
        }

        public void Dispose() {
            if (DEBUG_RT_SHADOW) {
                String name;
                _realTimeShadowSectionDebug.TryGetValue(this, out name);
                Debug.LogWarning("RealTimeShadowSection Dispose " + name);
                _realTimeShadowSectionDebug.Remove(this);
            }

            if (disposed) {
                return;
            }
            disposed = true;
            RefCount--;
        }
    }

    /// <summary>
    /// Maps each live section to its debug name; only filled when DEBUG_RT_SHADOW is true.
    /// </summary>
    private static Dictionary<RealTimeShadowSection, string> _realTimeShadowSectionDebug = new Dictionary<RealTimeShadowSection, string>();

    /// <summary>
    /// Returns a section meant for a using block. While any returned section is undisposed,
    /// SetGlobalShaderParameters treats real-time shadowing as requested: either Unity light
    /// shadows, or the custom light in per-enable refresh mode at 1024 resolution. Update notices a
    /// change of that state through HintUserNeedTemporaryFastShadowUpdateT and runs the full
    /// refresh.
    /// </summary>
    public System.IDisposable StartRealTimeShadowSection(String debugName) {
        // With debugging on, reusing a name still held by an undisposed section is reported before
        // the new section is added.
        if (DEBUG_RT_SHADOW && _realTimeShadowSectionDebug.ContainsValue(debugName)) {
            Debug.LogWarning("Error! not disposed " + debugName);
        }

        var section = new RealTimeShadowSection();

        if (DEBUG_RT_SHADOW) {
            var str = $"RealTimeShadowSection add {debugName} - cur: ";

            foreach (var item in _realTimeShadowSectionDebug)
                str += $"{item.Value}  ";

            Debug.LogWarning(str);
            _realTimeShadowSectionDebug.Add(section, debugName);
        }
        return section;
    }

    /// <summary>
    /// Selects the per-material restyling in ModifyMaterialForRenderMode and the light, shadow and
    /// exposure branches. A value with no case in a switch keeps the defaults set before it: Normal
    /// has none in SetGlobalShaderParameters, and the unused_ values have none in either switch.
    /// </summary>
    public enum RenderingMode {
        Normal, // 0
        SketchMode, // 1
        unused_WhiteMode, // 2
        XRay, // 3
        HighQuality, // 4
        NormalFast,

        unused_HighQualityWithoutGI,
        unused_XRayShadow,
        unused_XRay2,
    }
    /// <summary>
    /// Requested mode, set from outside; Update copies it into _CurrentRenderMode each frame, and a
    /// difference between the two counts as a forced update for that frame.
    /// </summary>
    public RenderingMode RenderMode;
    private RenderingMode _CurrentRenderMode = RenderingMode.Normal;

    /// <summary>
    /// Raw pitch given to SunRotation; for sun color, values above 90 are folded back as 180 minus
    /// the value, so 120 is treated like 60.
    /// </summary>
    [Range(-90f, 240f)] public float SunElevation;
    [Range(0f, 360f)] public float Compass;

    /// <summary>
    /// Gives display names for the four main modes; any other value falls back to the enum
    /// identifier, e.g. NormalFast yields "NormalFast".
    /// </summary>
    public string RenderModeAsText(RenderingMode r) { 
           if (r == RenderingMode.HighQuality) return "High Quality";
       if (r == RenderingMode.XRay) return "X-Ray";
       if (r == RenderingMode.SketchMode) return "Sketch";
       if (r == RenderingMode.Normal) return "Normal";

        return r.ToString();
    }

    /// <summary>
    /// Tri-state switch for GI and shadow options: the two Force values win over the render mode,
    /// while ByRenderingMode lets the current mode decide, as IsUsingGI and
    /// SetGlobalShaderParameters show.
    /// </summary>
    public enum OverrideBool {
        ForceFalse,
        ForceTrue,
        ByRenderingMode,
    }

    /// <summary>
    /// Singleton slot: set by the first enabled instance in OnEnable and cleared only by that
    /// instance in OnDisable; Update returns at once on any other instance.
    /// </summary>
    private static WelmeTorRenderControl Instance = null;
    
    /// <summary>
    /// Cameras queued by RegisterCamera; Update moves them into RegisteredCameras with their
    /// WelmeTorRenderRegisterCamera component and clears the queue. A camera must be queued only
    /// once while in use, because Dictionary.Add throws when the key is already present.
    /// </summary>
    [HideInInspector]
    public static List<GameObject> newlyRegisteredCameras = new List<GameObject>();
    public static Dictionary<GameObject, WelmeTorRenderRegisterCamera> RegisteredCameras = new Dictionary<GameObject, WelmeTorRenderRegisterCamera>();
    /// <summary>
    /// Library entry for one source material. material is the working copy handed to renderers;
    /// originalValues and originalShader hold the state HandleRenderMode restores before reapplying
    /// a mode; refCount counts outstanding in-use registrations.
    /// </summary>
    class MaterialItem {
        public Material material; // currently using this
        public Material originalValues; // to restore material.material with original properties
        public Shader originalShader;
        public int refCount;
        public string name;
    }
    /// <summary>
    /// Keyed by the source material passed to RegisterMaterialUsage, not by the working copy
    /// returned from it.
    /// </summary>
    private static Dictionary<Material, MaterialItem> _materialLibrary = new Dictionary<Material, MaterialItem>();
    private static Shader StandardMaskShader = null;

    private static Shader TweakerShader = null;
    private static Shader TweakerWaterShader = null;
    private static Texture NoiseTex = null;

    /// <summary>
    /// Limit on a color's summed distance from its own grayscale in X-Ray mode. Colors above it
    /// count as solid and are drawn in sketch style; colors at or below it become additive, see
    /// ModifyMaterialForRenderMode.
    /// </summary>
    [Range(0.0f, 2.0f)] public float XRaySolidThreshold = 0.3f;
    /// <summary>
    /// Each setting is paired with a tracker: Update passes the current value to the tracker's
    /// WasUpdated and reacts only when it returns true.
    /// </summary>
    RenderTools.CheckForUpdate<float> XRaySolidThresholdT;

    [Space(20)]
    [Range(0f, 1f)] public float SsrAmount = 1f;
    RenderTools.CheckForUpdate<float> SsrAmountT;
    [Range(0f, 1f)] public float SsrIncrease = 0f;
    RenderTools.CheckForUpdate<float> SsrIncreaseT;
    [Range(0f, 1f)] public float SsrRange = 0.25f;
    RenderTools.CheckForUpdate<float> SsrRangeT;
    [Range(0f, 1f)] public float SsrSamples = 0.25f;
    RenderTools.CheckForUpdate<float> SsrSamplesT;

    [Space(20)]
    [Range(0f, 1f)] public float GlassOverrideThreshold = 0.5f;
    RenderTools.CheckForUpdate<float> GlassOverrideThresholdT;

    [Range(0,2)] public float GlassAmount = 1f;
    [Range(0, 2)] public float GlassWearAndDust = 1f;
    [Range(0, 2)] public float GlassGlare = 1f;
    [Range(0, 2)] public float GlassReflection = 1f;
    [Range(0, 2)] public float GlassClarity = 1f;
    RenderTools.CheckForUpdate<float> GlassAmountT;
    RenderTools.CheckForUpdate<float> GlassWearAndDustT;
    RenderTools.CheckForUpdate<float> GlassGlareT;
    RenderTools.CheckForUpdate<float> GlassReflectionT;
    RenderTools.CheckForUpdate<float> GlassClarityT;


    [Space(20)]
    public bool RenderLines;
    public bool RenderLinesSketch = true;
    public bool RenderLinesXRay = true;
    RenderTools.CheckForUpdate<bool> RenderLinesT;

    [Space(20)]
    public bool UsePCSSShadow = false;
    [Range(0f, 1f)] public float ShadowSoftness;
    RenderTools.CheckForUpdate<bool> UsePCSSShadowT;
    RenderTools.CheckForUpdate<float> ShadowSoftnessT;

    [Range(0f, 1f)] public float ShadowSoftnessPCSS = 0.5f;
    RenderTools.CheckForUpdate<float> ShadowSoftnessPCSST;

    [Space(20)]
    public float XRayDepth = 14;
    RenderTools.CheckForUpdate<float> XRayDepthT = new RenderTools.CheckForUpdate<float>(true, -1f);

    [Space(20)]
    public bool UseUnityPostFX = true;
    RenderTools.CheckForUpdate<bool> UseUnityPostFXT;

    [Range(0f, 2f)] public float Bloom;
    RenderTools.CheckForUpdate<float> BloomT;
    [Range(0f, 2f)] public float Sharpness;
    RenderTools.CheckForUpdate<float> SharpnessT;

    [Space(20)]
    public bool QuickMastering = true;
    RenderTools.CheckForUpdate<bool> QuickMasteringT;
    [Range(-1f, 1f)] public float Brightness = 0f;
    RenderTools.CheckForUpdate<float> BrightnessT = new RenderTools.CheckForUpdate<float>(true, -1f);
    [Range(-1f, 1f)] public float Contrast = 0f;
    RenderTools.CheckForUpdate<float> ContrastT = new RenderTools.CheckForUpdate<float>(true, -1f);
    [Range(-1f, 1f)] public float Saturation = 0f;
    RenderTools.CheckForUpdate<float> SaturationT = new RenderTools.CheckForUpdate<float>(true, -1f);
    [Range(-1f, 1f)] public float ColorWarmth = 0f;
    RenderTools.CheckForUpdate<float> ColorWarmthT = new RenderTools.CheckForUpdate<float>(true, -1f);
    [Range(-1f, 1f)] public float Blacks = 0f;
    RenderTools.CheckForUpdate<float> BlacksT = new RenderTools.CheckForUpdate<float>(true, -1f);

    [Space(20)]
    [Range(0f, 1f)] public float AutoExposureAmount = 1f;
    /// <summary>
    /// Upper clamp for the auto-exposure multiplier; the lower clamp is 1, so auto exposure can
    /// only raise exposure.
    /// </summary>
    public float AutoExposureMax = 18f;
    /// <summary>
    /// _prevAutoExposureMul and _autoExposureMul are the two ends UpdateGlobalFXExposure blends
    /// between by GI render progress; _prevProgeress holds the last progress seen, and is -1
    /// outside High Quality.
    /// </summary>
    float _prevProgeress = -1;
    float _prevAutoExposureMul = 1f;
    float _autoExposureMul = 1f;
    [Range(0f, 1f)] public float Flatness = 0.15f;

    [Space(20)]
    public bool UseAmbientOcclusion = true;
    RenderTools.CheckForUpdate<bool> UseAmbientOcclusionT;
    [Range(0f, 3f)] public float AmbientOcclusionAmount = 1f;
    RenderTools.CheckForUpdate<float> AmbientOcclusionAmountT;

    public bool ForceAOForAllRenderingModes = false;
    RenderTools.CheckForUpdate<bool> ForceAOForAllRenderingModesT;

    [Space(20)]
    public float TargetFPS = 50f;
    /// <summary>
    /// Frame timing state for the adaptive probe budget in Update: a five-entry duration history, a
    /// counter that allows an adjustment every fifth frame, and a flag that resets both.
    /// </summary>
    int _frameCounter;
    float _prevTime;
    float[] _frameDurationHistory = new float[5];
    bool _invalidFrameDurationHistory = true;

    [Space(20)]
    [Range(0f, 8f)] public float GlobalEmissionMultiplier = 1f;
    [Range(0f, 8f)] public float GlobalEmissionMultiplierProbe;

    [Space(20)]
    [Header("Global Specular (Normal Mode)")]
    [Range(0f, 1f)] public float GlobalSpecularAmount = 0.2f;
    [Range(0.0f, 2.0f)] public float GlobalSpecularSize = 0.45f;
    [Range(0f, 1f)] public float GlobalShadowAmount = 0.98f;

    [Space(20)]
    [Range(0f, 2f)] public float UnityAmbientMul = 1f;
    [Range(0f, 2f)] public float UnityDirectionalMul = 1f;


    [Space(20)]

    [Space(20)]
    [Range(0f, 1f)] public float SequenceTimePos = 1f;
    [Range(0f, 1f)] public float SequenceTimePosSmoothing = 0.05f;
    /// <summary>
    /// Smooths SequenceTimePos before it is published as _SequenceTimePos each frame.
    /// </summary>
    RenderTools.ValueSmoother _sequenceTimePosSmooth = new RenderTools.ValueSmoother(0.5f, 1f, 0.004f, 2);
    public float SequenceAnimateDurationLength = 3f;

    [Space(20)]
    [Range(0f, 1f)] public float PostFX = 1f;
    [Range(0f, 8f)] public float Exposure = 1f;

    [Space(20)]
    public bool DoubleSided = false;
    RenderTools.CheckForUpdate<bool> DoubleSidedT;

    [Space(20)]
    public bool WhiteMaterials = false;
    RenderTools.CheckForUpdate<bool> WhiteMaterialsT;
    [Space(20)]
    public bool ShadedStyle = false;
    RenderTools.CheckForUpdate<bool> ShadedStyleT;
    public bool ShadedStyleSupportsTextures = false;

    [Header("Realtime shadow (Sun)")]
    public bool enableShadow = true;
    /// <summary>
    /// Becomes the directional light's culling mask only while useRealtimeShadow is set; otherwise
    /// SunCullingMask applies.
    /// </summary>
    public LayerMask RealtimeShadowCullingMask = -0x1; // default value means everything

    [Header("Non-realtime shadow (Sun)")]
    public LayerMask ShadowCullingMask = -0x1; // default value means everything

    public LayerMask SunCullingMask = -0x1; // default value means everything
    [Space(20)]
    public LayerMask GICullingMask = -0x1; // default value means everything

    public OverrideBool UseGI = OverrideBool.ByRenderingMode;
    RenderTools.CheckForUpdate<int> UseGIT;
    public OverrideBool UseCustomShadow = OverrideBool.ByRenderingMode;
    RenderTools.CheckForUpdate<int> UseCustomShadowT;
    RenderTools.CheckForUpdate<bool> HintUserNeedTemporaryFastShadowUpdateT;
    public OverrideBool UseUnityShadow = OverrideBool.ByRenderingMode;
    RenderTools.CheckForUpdate<int> UseUnityShadowT;

    // temporary; add shadows only via RealTimeShadowSection
    public bool useRealtimeShadow = false;

    /// <summary>
    /// Starting value for comparison with the GI proxy cubemap version, so any other version counts
    /// as new on the first check.
    /// </summary>
    private int _prevProxyCubeMapVersion = -666;
    RenderTools.CheckForUpdate<float> SunElevationT = new RenderTools.CheckForUpdate<float>(true, -1f);
    RenderTools.CheckForUpdate<float> CompassT;
    /// <summary>
    /// Indices into QualitySettings.names, resolved in OnEnable and falling back to 0 when no
    /// matching name exists.
    /// </summary>
    int _qualityLevelWithoutShadowCascade = -1;
    int _qualityLevelWithShadowCascade = -1;

    /// <summary>
    /// GPU pass created in OnEnable; its first returned color is read as environment brightness for
    /// auto exposure in Update.
    /// </summary>
    private RenderTools.GPULoop SampleEnvironment;
    /// <summary>
    /// Set by NowIsAGoodTimeToUpdateIfNeeded and consumed on the next Update, together with
    /// _updateHintPos.
    /// </summary>
    private bool _gotUpdateHint;
    public bool FollowEditorView;
    /// <summary>
    /// Multiplies the exposure color in UpdateGlobalFXExposure; SetGlobalShaderParameters resets it
    /// to one.
    /// </summary>
    private Vector4 _colorBalance = Vector4.one;

    public GameObject SunRotation;
    public GameObject SunDirectional;
    public GameObject SunCustom;
    public GameObject RefProbe;
    public TweakerReflectionProbe RefProbe2;
    ReflectionProbe _refProbe;

    public GIRenderer GIOrigin;
    public Material Skybox;
    public Material SunFlare;

    public Material MainLineMat;
    public GameObject TunnelVision;

    /// <summary>
    /// Caches the ReflectionProbe component of RefProbe once. Other methods use _refProbe without a
    /// null check, so OnEnable calls this first.
    /// </summary>
    void ValidateRefProbe() {
        if (_refProbe == null && RefProbe != null) {
            _refProbe = RefProbe.GetComponent<ReflectionProbe>();
        }
    }

    /// <summary>
    /// Checks the singleton without the warning GetGlobalInstance logs when it is missing.
    /// </summary>
    public static bool HasGlobalInstance() {
        return Instance != null;
    }

    public static bool Exists() {
        return Instance != null;
    }

    /// <summary>
    /// Returns the singleton or null and logs a warning when it is null; callers such as
    /// RegisterMaterialUsage must handle null.
    /// </summary>
    public static WelmeTorRenderControl GetGlobalInstance() {
        if (Instance == null) {
            Debug.Log("Warning: Missing WelmeTorRenderControl");
        }
        return Instance;
    }

    /// <summary>
    /// The first enabled instance becomes the singleton, resolves quality level indices and the GPU
    /// sampling pass, and applies the current mode to all registered materials. A later instance
    /// instead deactivates its own sun and probe objects. Every instance then resets the stripe
    /// size and turns the section cut off.
    /// </summary>
    void OnEnable() {
        ValidateRefProbe();

        if (Instance != null) {
            Debug.Log("Multiple WelmeTorRenderControl instances, only the first instance will be used");

            SunRotation.SetActive(false);
            _refProbe.gameObject.SetActive(false);
            RefProbe2.gameObject.SetActive(false);
        } else {
            Instance = this;
            if (Application.isPlaying) {
                DontDestroyOnLoad(this);
            }

            // Tries "Beautiful" and "Fantastic" first, then "Medium" and "High", and finally level
            // 0, so neither index stays -1.
            _qualityLevelWithoutShadowCascade = Array.IndexOf(QualitySettings.names, "Beautiful");
            _qualityLevelWithShadowCascade = Array.IndexOf(QualitySettings.names, "Fantastic");

            if (_qualityLevelWithoutShadowCascade == -1) { // handle close names
                _qualityLevelWithoutShadowCascade = Array.IndexOf(QualitySettings.names, "Medium");
            }
            if (_qualityLevelWithShadowCascade == -1) {
                _qualityLevelWithShadowCascade = Array.IndexOf(QualitySettings.names, "High");
            }

            if (_qualityLevelWithoutShadowCascade == -1) {
                _qualityLevelWithoutShadowCascade = 0;// fallback 
            }
            if (_qualityLevelWithShadowCascade == -1) {
                _qualityLevelWithShadowCascade = 0;// fallback 
            }

            if (SampleEnvironment == null) {
                SampleEnvironment = new RenderTools.GPULoop("Shaders/SampleEnvironment", 8, 8, 1);
            }

            // Materials registered before any instance existed got no mode styling, because
            // RegisterMaterialUsage found no instance; they receive it here.
            HandleRenderMode();
        }

        // Runs for every instance, including one that did not become the singleton.
        SetConceptualStripeSize(1f);
        DisableSectionCut();
        RenderTools.KeywordEnable(null, "_TS_SECTIONCUT_ON", false);
    }

    /// <summary>
    /// Only the singleton clears the slot, so disabling a duplicate leaves the active instance in
    /// place.
    /// </summary>
    void OnDisable() {
        if (Instance == this)
            Instance = null;
    }

    // Start is called before the first frame update
    void Start() {

    }

    /// <summary>
    /// Registration is deferred: true only queues the camera for Update, while false removes it
    /// from both the queue and the live dictionary at once.
    /// </summary>
    public static void RegisterCamera(GameObject camera, bool isInUse) {
        if (isInUse) {
            newlyRegisteredCameras.Add(camera);
        } else {
            newlyRegisteredCameras.Remove(camera);
            RegisteredCameras.Remove(camera);
        }
    }

    public static void UseInstanceDataInTexture(Material WelmeTorRegisteredMaterial, bool enable) {
        RenderTools.KeywordEnable(WelmeTorRegisteredMaterial, "_TS_USE_TEXTURE_INSTANCE_DATA", enable);
    }

    /// <summary>
    /// Reference-counts a source material and returns the working copy renderers should use. The
    /// first in-use call creates an entry: a new copy (or the passed material itself when
    /// isRuntimeCreated), a property snapshot and the original shader. The copy is then styled for
    /// the current mode if the singleton exists. Later calls add or subtract one; when the count
    /// drops below 1 the entry is removed, but the working copy is still returned. A release
    /// without an entry, or a null material, returns null.
    /// </summary>
    public static Material RegisterMaterialUsage(Material material, bool isInUse, bool isRuntimeCreated = false) {
        if (material == null) {
            Debug.Log("Warning, null material (RegisterMaterialUsage)");
            return null;
        }
        WelmeTorRenderControl ins = GetGlobalInstance();
        if (ins == null) {
            Debug.Log("Warning, RegisterMaterialUsage called before WelmeTorRenderControl created");
        }

        MaterialItem item;

        Material materialInUse = null;

        if (_materialLibrary.TryGetValue(material, out item)) {
            // modify ref count
            item.refCount += isInUse ? 1 : -1;
            if (item.refCount < 1) { // remove from dict
                _materialLibrary.Remove(material);
            }
            materialInUse = item.material;
        } else {
            if (isInUse) {
                // create missing value from scratch
                item = new MaterialItem();

                if (isRuntimeCreated) {
                    item.material = material;
                } else {
                    item.material = new Material(material); // copy the source, and create unique instance
                }
                materialInUse = item.material;
                // The snapshot is taken from the source, so HandleRenderMode can restore editor
                // values after the working copy was restyled. For a runtime-created material the
                // working copy is the source itself, so this snapshot is where its unmodified
                // properties survive.
                item.originalValues = new Material(material);
                item.originalValues.CopyPropertiesFromMaterial(material);
                item.originalShader = material.shader;
                item.refCount = 1;
                item.name = material.name;
                _materialLibrary.Add(material, item); // add a new item

                if (ins != null) { // modify 'currently in use' according to current render mode
                    ins.ModifyMaterialForRenderMode(materialInUse);
                }
            } else {
                Debug.Log("Warning, RegisterMaterialUsage() called with false before true: " + material.name);
            }
        }

        return materialInUse;
    }

    public void SetConceptualStripeSize(float scale) {
        Shader.SetGlobalFloat("_GlobalConceptualStripeSize", scale);
    }

    /// <summary>
    /// Each end point carries the radius in w, so both vectors hold the same radius; e.g. radius
    /// 0.5 from (0,0,0) to (0,2,0) sets A=(0,0,0,0.5) and B=(0,2,0,0.5).
    /// </summary>
    public void CutCapsuleUsingShader(float radius, Vector3 a, Vector3 b) {
        Shader.SetGlobalVector("_GlobalCutPosA", new Vector4(a.x, a.y, a.z, radius));
        Shader.SetGlobalVector("_GlobalCutPosB", new Vector4(b.x, b.y, b.z, radius));
    }

    /// <summary>
    /// Acts only when a cut is on. It clears the shared flag and keyword and sets _forceUpdate, so
    /// the next Update reruns SetGlobalShaderParameters and the shadow, GI and probe renders.
    /// </summary>
    public void DisableSectionCut() {
        if (RaycastWrapper.SectionCutEnabled) {
            RaycastWrapper.SectionCutEnabled = false;
            RenderTools.KeywordEnable(null, "_TS_SECTIONCUT_ON", RaycastWrapper.SectionCutEnabled);
            _forceUpdate = true;
        }
    }

    public bool IsSectionCutEnabled() {
        return RaycastWrapper.SectionCutEnabled;
    }

    /// <summary>
    /// Elevation and compass act as Euler pitch and yaw on the forward axis: (0,0) gives (0,0,1),
    /// and elevation 90 gives (0,-1,0), pointing straight down.
    /// </summary>
    public Vector3 GetSunDirection() {
        return Quaternion.Euler(SunElevation, Compass, 0f) * Vector3.forward;
    }

    /// <summary>
    /// Works on one box axis: returns the center offset of the kept interval and writes its length
    /// to outSize. An enabled side sits at half the size from the center (or at 0 and size for
    /// front/back), and a disabled side is pushed out to 2000 units. Example: size 4 with only
    /// hasMin, not front/back, gives minP -2, maxP 2000, outSize 2002 and result 999.
    /// </summary>
    static float getSetSectionCutOffset(float size, bool hasMin, bool hasMax, out float outSize, bool isFrontBack = false) {
        const float def = 2000f;
        float minP;
        float maxP;

        if (isFrontBack) {
            // for back and front we don't have width/height context and need special case
            minP = hasMin ? 0 : -def;
            maxP = hasMax ? size : def;
        } else {
            minP = hasMin ? -size * 0.5f : -def;
            maxP = hasMax ? size * 0.5f : def;
        }

        outSize = maxP - minP;
        return minP * 0.5f + maxP * 0.5f;
    }

    /// <summary>
    /// Computes the same box center and extents as SetSectionCut without touching shader or raycast
    /// state. Right/left, top/bottom and front/back are passed as hasMin/hasMax for the width,
    /// height and depth axes, and the summed offset is subtracted from pos. Example: depth 6 with
    /// only Front gives offset 1000 and z extent 2000, so the box spans from 2000 units against
    /// viewDir up to pos.
    /// </summary>
    public static void AdjustSectionCutBasedOnFlags(
        Vector3 pos,
        Quaternion rot,
        float width, float height, float depth, SectionBoxPlane enableFlags,
        out Vector3 outPos, out Vector3 outScale) {
        bool enableFront = (enableFlags & SectionBoxPlane.Front) != 0;
        bool enableBack = (enableFlags & SectionBoxPlane.Back) != 0;
        bool enableLeft = (enableFlags & SectionBoxPlane.Left) != 0;
        bool enableRight = (enableFlags & SectionBoxPlane.Right) != 0;
        bool enableTop = (enableFlags & SectionBoxPlane.Top) != 0;
        bool enableBottom = (enableFlags & SectionBoxPlane.Bottom) != 0;

        var viewDir = rot * Vector3.forward;
        var viewLeft = rot * Vector3.left;
        var viewUp = rot * Vector3.up;

        // The out arguments write straight into this vector's components, filling x, y and z in
        // call order.
        var outs = Vector3.zero;

        var newPos = pos - (

            getSetSectionCutOffset(width, enableRight, enableLeft, out outs.x) * viewLeft +
            getSetSectionCutOffset(height, enableTop, enableBottom, out outs.y) * viewUp +
            getSetSectionCutOffset(depth, enableFront, enableBack, out outs.z) * viewDir

        );

        outPos = newPos;
        outScale = outs;
    }

    /// <summary>
    /// Rebuilds the section cut from scratch: both plane lists are cleared first, None disables the
    /// cut, and otherwise the shader box is set and one plane per enabled side is added.
    /// RaycastWrapper.SectionCutPlanes and SectionBoxPlaneCategories are filled in the same fixed
    /// order (Front, Back, Left, Right, Top, Bottom), so index i of one names the side of index i
    /// in the other.
    /// </summary>
    public void SetSectionCut(Vector3 pos, Quaternion rot, float width, float height, float depth, SectionBoxPlane enableFlags, float burnSize, bool highlightBacksided) {
        RaycastWrapper.SectionCutPlanes.Clear();
        SectionBoxPlaneCategories.Clear();

        if (enableFlags == SectionBoxPlane.None) {
            DisableSectionCut();
            return;
        }
        bool enableFront = (enableFlags & SectionBoxPlane.Front) != 0;
        bool enableBack = (enableFlags & SectionBoxPlane.Back) != 0;
        bool enableLeft = (enableFlags & SectionBoxPlane.Left) != 0;
        bool enableRight = (enableFlags & SectionBoxPlane.Right) != 0;
        bool enableTop = (enableFlags & SectionBoxPlane.Top) != 0;
        bool enableBottom = (enableFlags & SectionBoxPlane.Bottom) != 0;

        var viewDir = rot * Vector3.forward;
        var viewLeft = rot * Vector3.left;
        var viewUp = rot * Vector3.up;

        var outScale = Vector3.zero;

        var newPos = pos - (

            getSetSectionCutOffset(width, enableRight, enableLeft, out outScale.x) * viewLeft +
            getSetSectionCutOffset(height, enableTop, enableBottom, out outScale.y) * viewUp +
            getSetSectionCutOffset(depth, enableFront, enableBack, out outScale.z) * viewDir

        );

        SetSectionBoxInternal(newPos, rot, outScale, burnSize, highlightBacksided);

        // Each plane passes through a face center half the extent from pos, with its normal
        // pointing away from pos; e.g. depth 6 puts the Front plane 3 units along viewDir.
        if (enableFront) {
            RaycastWrapper.SectionCutPlanes.Add(new Plane(viewDir, pos + viewDir * depth * 0.5f));
            SectionBoxPlaneCategories.Add(SectionBoxPlane.Front);
        }
        if (enableBack) {
            RaycastWrapper.SectionCutPlanes.Add(new Plane(-viewDir, pos - viewDir * depth * 0.5f));
            SectionBoxPlaneCategories.Add(SectionBoxPlane.Back);
        }
        if (enableLeft) {
            RaycastWrapper.SectionCutPlanes.Add(new Plane(viewLeft, pos + viewLeft * width * 0.5f));
            SectionBoxPlaneCategories.Add(SectionBoxPlane.Left);
        }
        if (enableRight) {
            RaycastWrapper.SectionCutPlanes.Add(new Plane(-viewLeft, pos - viewLeft * width * 0.5f));
            SectionBoxPlaneCategories.Add(SectionBoxPlane.Right);
        }
        if (enableTop) {
            RaycastWrapper.SectionCutPlanes.Add(new Plane(viewUp, pos + viewUp * height * 0.5f));
            SectionBoxPlaneCategories.Add(SectionBoxPlane.Top);
        }
        if (enableBottom) {
            RaycastWrapper.SectionCutPlanes.Add(new Plane(-viewUp, pos - viewUp * height * 0.5f));
            SectionBoxPlaneCategories.Add(SectionBoxPlane.Bottom);
        }
    }

    /// <summary>
    /// A zero size turns the cut off. The halved size goes out with burnSize in w, and the inverse
    /// TRS built with half extents maps world space into a box whose faces lie at ±1. Example: size
    /// (4,4,4), unrotated at the origin, sends scale (2,2,2) and maps world point (2,0,0) to local
    /// (1,0,0).
    /// </summary>
    void SetSectionBoxInternal(Vector3 position, Quaternion rotation, Vector3 size, float burnSize, bool highlightBacksided) {
        RaycastWrapper.SectionCutEnabled = size != Vector3.zero;
        size *= 0.5f;
        RenderTools.KeywordEnable(null, "_TS_SECTIONCUT_ON", RaycastWrapper.SectionCutEnabled);
        Shader.SetGlobalFloat("_GlobalSectionCutHighlightBacksided", highlightBacksided ? 1 : 0);
        Shader.SetGlobalVector("_GlobalSectionCutScale", new Vector4(size.x, size.y, size.z, burnSize));
        Shader.SetGlobalMatrix("_GlobalSectionCutTransform", Matrix4x4.TRS(position, rotation, size).inverse);
    }

    public void SetSectionBox(Matrix4x4 mat) {
        Debug.LogError("Legacy case! SetSectionBox(Matrix4x4 mat) is deprecated");
    }

    /// <summary>
    /// Does nothing when TunnelVision is unset. Otherwise the object is active only for amounts
    /// above 0, while the shader amount is set even for 0 or less.
    /// </summary>
    public void SetTunnelVisionAmount(float amount) {
        if (TunnelVision != null) {
            TunnelVision.SetActive(amount > 0f);
            Shader.SetGlobalFloat("_TunnelVisionAmount", amount);
        }
    }

    public static Color Clamp01(Color c) { return new Color(Mathf.Clamp01(c.r), Mathf.Clamp01(c.g), Mathf.Clamp01(c.b), Mathf.Clamp01(c.a)); }

    /// <summary>
    /// Rebuilds sun, sky, ambient and shadow state from inspector values and _CurrentRenderMode.
    /// Shadow choice is layered: the UseUnityShadow branch picks a base, the per-mode switch
    /// overrides it, and explicit ForceTrue/ForceFalse values of UseUnityShadow and UseCustomShadow
    /// override both. It needs SunRotation, SunCustom with a ManualShadowLight, SunDirectional with
    /// a Light, Skybox, GIOrigin, RefProbe2 and _refProbe.
    /// </summary>
    private void SetGlobalShaderParameters() {
        var flatness = Flatness;
        float unityDirectionalMul = 1.25f;

        float sunHour = SunElevation;
        float sunSeasonHemisphere = Compass;


        // SunRotation gets the raw angles; only the sun color below uses the folded elevation.
        SunRotation.transform.localEulerAngles = new Vector3(sunHour, sunSeasonHemisphere, 0);

        // Folds elevations past 90 back, e.g. 120 becomes 60 and 200 becomes -20; values below 90
        // pass through.
        sunHour = sunHour < 90 ? sunHour : 180 - sunHour;


        // Sketch and X-Ray use a fixed grey sun. Other modes derive color from the folded
        // elevation over 90 (e.g. 60 gives 0.667), scaled by 1.8.
        Color sunColor = _CurrentRenderMode == RenderingMode.SketchMode || _CurrentRenderMode == RenderingMode.XRay
            ? new Color(0.58f, 0.58f, 0.58f, 2.5f)
            : RenderTools.SunAngleToRGB(sunHour / 90f, 0.3f) * 1.8f;

        float ambientUnityColorMul = 1f / 3f;
        float SkyboxExposureMul = 1f;

        bool useCustomShadow = false;
        bool useUnityLight = false;

        ManualShadowLight shadowCompSun = SunCustom.GetComponent<ManualShadowLight>();

        var sectionCutEnableRtShadow = RealTimeShadowSection.IsEnabled();

        // ForceFalse means custom shadows only. A real-time request (open section or
        // useRealtimeShadow) switches the custom light to per-enable refresh at 1024 resolution;
        // otherwise it refreshes on demand at 4096.
        if (UseUnityShadow == OverrideBool.ForceFalse) {
            useCustomShadow = true;

            bool isHighQuality = _CurrentRenderMode == RenderingMode.HighQuality;
            bool isRTShadow = sectionCutEnableRtShadow || useRealtimeShadow;

            shadowCompSun.CascadeRatio = UsePCSSShadow ? 0.2f : 0.2f;
            shadowCompSun.shadowRefreshMode = (isRTShadow ? ManualShadowLight.RefreshMode.OnEnable : ManualShadowLight.RefreshMode.OnDemand);
            shadowCompSun.shadowMapResolution = isRTShadow ? ManualShadowLight.TextureSize._1024 : ManualShadowLight.TextureSize._4096;
            shadowCompSun.Angle = isHighQuality ? (isRTShadow ? 15 : 30) : 5; // has bigger impact on performance than we expected (larger = worse performance)
            shadowCompSun.ShadowSoftness = ShadowSoftness;
            shadowCompSun.UsePCSS = UsePCSSShadow;
        } else {
            // Here the custom light refreshes manually at 4096, and enableShadow picks between the
            // custom light (no real-time request) and the Unity light's shadows (real-time
            // requested).
            shadowCompSun.shadowRefreshMode = ManualShadowLight.RefreshMode.Manual; // we will prerender everything we need
            shadowCompSun.shadowMapResolution = ManualShadowLight.TextureSize._4096;
            shadowCompSun.Angle = 5;

            useCustomShadow = enableShadow && (!sectionCutEnableRtShadow && !useRealtimeShadow);
            useUnityLight = enableShadow && (sectionCutEnableRtShadow || useRealtimeShadow);
        }

        // NormalFast and Sketch drop both shadow sources. High Quality follows enableShadow for
        // the Unity light and nearly removes flatness (0.15 becomes 0.006). X-Ray drops shadows,
        // forces full flatness and darkens sky and ambient.
        switch (_CurrentRenderMode) {
            case RenderingMode.NormalFast:
                useCustomShadow = false;
                useUnityLight = false;
                break;

            case RenderingMode.SketchMode:
                flatness = Mathf.Clamp01(1.2f * flatness);
                useCustomShadow = false;
                useUnityLight = false;
                break;

            case RenderingMode.HighQuality:
                useUnityLight = enableShadow;
                flatness *= 0.04f;
                break;

            case RenderingMode.XRay:
                flatness = 1f;
                useUnityLight = false;
                useCustomShadow = false;
                SkyboxExposureMul = 0.15f;
                ambientUnityColorMul *= 0.5f;
                break;
        }

        // Sky exposure ends as 0.45 times this factor. Normal gives about 0.15 either way
        // (0.45*0.333 with post-processing, 0.45/3 without), while X-Ray without post-processing
        // gives 0.45*0.15/6, about 0.011.
        if (UseUnityPostFX) {
            SkyboxExposureMul *= 0.333f;
        } else {
            SkyboxExposureMul *= ambientUnityColorMul;
        }

        // The plain reflection probe serves Normal and Sketch only; RefProbe2 serves High Quality
        // only when GIOrigin does not use proxy optimization.
        _refProbe.gameObject.SetActive(_CurrentRenderMode == RenderingMode.Normal || _CurrentRenderMode == RenderingMode.SketchMode);
        RefProbe2.gameObject.SetActive(false == GIOrigin.UseProxyOptimization && _CurrentRenderMode == RenderingMode.HighQuality);

        // Explicit overrides are applied after the mode switch, so they win over it.
        if (UseUnityShadow != OverrideBool.ByRenderingMode)
            useUnityLight = UseUnityShadow == OverrideBool.ForceTrue;

        if (UseCustomShadow != OverrideBool.ByRenderingMode)
            useCustomShadow = UseCustomShadow == OverrideBool.ForceTrue;

        // Shadow keywords follow the same base choice. ForceFalse turns legacy shadow off and uses
        // cascades only in High Quality; ByRenderingMode turns legacy shadow on without cascades;
        // ForceTrue leaves keywords and cascades as they were.
        if (UseUnityShadow == OverrideBool.ForceFalse) {
            RenderTools.KeywordEnable(null, "_TS_USING_LEGACY_SHADOW", false);
            bool useCascade = _CurrentRenderMode == RenderingMode.HighQuality;
            shadowCompSun.UseCascade = useCascade;

            RenderTools.KeywordEnable(null, "_CUSTOMSHADOW_USE_CASCADE", useCascade);

        } else if (UseUnityShadow == OverrideBool.ByRenderingMode) {
            RenderTools.KeywordEnable(null, "_TS_USING_LEGACY_SHADOW", true);
            shadowCompSun.UseCascade = false;
        } 

        var lightDir = SunDirectional.GetComponent<Light>();
        var shadowComponent = lightDir.shadows;
        var shadowDesired = useUnityLight ? LightShadows.Soft : LightShadows.None;


        // Light shadows and the custom sun object are written only when they differ from the
        // desired state.
        if (shadowComponent != shadowDesired) {
            lightDir.shadows = shadowDesired;
        }

        if (SunCustom.activeSelf != useCustomShadow) {
            SunCustom.SetActive(useCustomShadow);
        }

        var baseSunColor = sunColor;

        Color skyboxColor = baseSunColor;
        _colorBalance = Vector4.one;

        if (GIOrigin.gameObject.activeInHierarchy) {
            // reduce color at low sun parameter
            sunColor *= RenderTools.Smoothstep(0f, 1f, sunHour);
        }

        // With UnityDirectionalMul 1, light intensity is 1.25/3, about 0.417, and half that in
        // X-Ray. The shader color is sun color times that intensity, converted from gamma to
        // linear per channel.
        var sunBrightness = unityDirectionalMul * UnityDirectionalMul * ambientUnityColorMul;
        lightDir.intensity = sunBrightness;
        lightDir.color = sunColor;
        Shader.SetGlobalVector("_GlobalSunColor", new Vector4(
                              Mathf.GammaToLinearSpace(sunColor.r * sunBrightness),
                              Mathf.GammaToLinearSpace(sunColor.g * sunBrightness),
                              Mathf.GammaToLinearSpace(sunColor.b * sunBrightness),
                              1.0f
        ));

        GIOrigin.CullingMask = GICullingMask;
        lightDir.cullingMask = useRealtimeShadow ?  (int)RealtimeShadowCullingMask : (int)SunCullingMask;
        shadowCompSun.cullingMask = ShadowCullingMask;


        // The tint blends 4 percent white into the sun color, and sky rotation runs against the
        // compass, e.g. compass 90 gives rotation 270.
        Skybox.SetColor("_Tint", skyboxColor * 0.96f + Color.white * 0.04f);
        Skybox.SetFloat("_Exposure", 0.45f * SkyboxExposureMul);
        Skybox.SetFloat("_Rotation", 360f - sunSeasonHemisphere);

        if (SunFlare != null)
            SunFlare.SetColor("_TintColor", sunColor * 0.43f);

        Shader.SetGlobalFloat("_GlobalEmissionMultiplier", GlobalEmissionMultiplier);
        Shader.SetGlobalFloat("_GlobalEmissionMultiplierProbe", GlobalEmissionMultiplierProbe);

        // _GlobalLightingMul is one minus flatness, so X-Ray's flatness of 1 sends 0.
        float _flatness = 1f - flatness;
        Shader.SetGlobalFloat("_GlobalLightingMul", _flatness);

        // Shadow tech
        Shader.SetGlobalFloat("_GlobalSpecularAmount", GlobalSpecularAmount);
        Shader.SetGlobalFloat("_GlobalShadowAmount", GlobalShadowAmount);
        Shader.SetGlobalFloat("_GlobalSpecularSize", GlobalSpecularSize);

        float unlitLift = 0.012f;
        // Without QuickMastering the lift stays 0.012. With it, positive Blacks fade the lift
        // toward 0 and negative Blacks raise it toward 0.25; e.g. Blacks 0.5 gives 0.006 and -0.5
        // gives about 0.131.
        float globalAddToUnlitRGB = !QuickMastering ? unlitLift : Blacks > 0f ? Mathf.Lerp(unlitLift, 0f, Blacks) : Mathf.Lerp(unlitLift, 0.25f, -Blacks);
        Shader.SetGlobalFloat("_GlobalAddToUnlitRGB", globalAddToUnlitRGB);

        Shader.SetGlobalFloat("_GlobalFX", PostFX);
        // Saturation in -1..1 becomes a factor in 0..2, or exactly 1 when QuickMastering is off.
        Shader.SetGlobalFloat("_GlobalFXSaturation", QuickMastering ? Saturation + 1f : 1f);

        RenderTools.KeywordEnable("_TS_USE_CUSTOMSHADOW_ON", useCustomShadow);
        RenderTools.KeywordEnable("_TS_USE_FASTMODE_ON", _CurrentRenderMode == RenderingMode.NormalFast);
        Shader.SetGlobalTexture("_GlobalNoiseTex", GetNoiseTex());

        // Ambient is forced to a flat light grey, and the skybox is reassigned on every call.
        RenderSettings.ambientSkyColor = new Color(0.85f, 0.85f, 0.85f, 1f); // ambient
        RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;

        RenderSettings.skybox = Skybox;
    }

    /// <summary>
    /// Recomputes exposure globals when forced, or in High Quality whenever GI render progress
    /// changed since the last call. Exposure is Exposure times 32^Brightness (e.g. 0.2 gives 2 and
    /// -1 gives 1/32), times the warmth and balance color, and its per-channel inverse is sent
    /// alongside.
    /// </summary>
    void UpdateGlobalFXExposure(bool forceUpdate) {
        bool renderUpdate = false;
        float renderProgress = -1;

        // Outside High Quality the stored progress becomes -1, so re-entering High Quality
        // registers a change unless the reported progress is also -1.
        if (_CurrentRenderMode == RenderingMode.HighQuality) {
            renderProgress = GIOrigin.GetProgress(true);
            if (renderProgress != _prevProgeress)
                renderUpdate = true;
        }
        _prevProgeress = renderProgress;

        if (renderUpdate || forceUpdate) {
            Color c = QuickMastering && ColorWarmth != 0 ? RenderTools.LinearPlanckianLocusCentered(-ColorWarmth) : Color.white;
            c *= (Color)_colorBalance;

            float brightness = QuickMastering ? Mathf.Pow(32f, Brightness) : 1f;
            float exposure = brightness * Exposure;

            if (UseUnityPostFX) {
                if (_CurrentRenderMode == RenderingMode.SketchMode)
                    exposure *= 1.2f;
                if (_CurrentRenderMode == RenderingMode.XRay)
                    exposure *= 4;
            }

            Color newExposure;
            if (_CurrentRenderMode == RenderingMode.HighQuality) {
                // The auto-exposure multiplier moves from _prevAutoExposureMul to _autoExposureMul
                // as progress runs from 0 to 1, without clamping.
                float mul = Mathf.LerpUnclamped(_prevAutoExposureMul, _autoExposureMul, renderProgress);
                newExposure = exposure * mul * c;
                float contrast = QuickMastering ? Contrast : 0;
                float softClip = 1f;
                float softClipSmooth = Mathf.LerpUnclamped(0.2f, 1f, RenderTools.Smoothstep(1f, 7f, brightness * mul));
                softClipSmooth = Mathf.Min(softClipSmooth, 0.6f);
                // Negative contrast pulls softClipSmooth toward 0.6; positive contrast pulls it
                // toward 0 at twice the rate, and above 0.5 it also lowers softClip. Example:
                // contrast 0.75 gives softClipSmooth 0 and softClip 0.5.
                if (contrast < 0)
                    softClipSmooth = Mathf.Lerp(softClipSmooth, 0.6f, -contrast);
                else {
                    softClipSmooth = Mathf.Lerp(softClipSmooth, 0f, Mathf.Clamp01(contrast * 2f));
                    softClip = 1f - Mathf.Clamp01(contrast * 2f - 1f);
                }
                Shader.SetGlobalFloat("_GlobalFXSoftclip", softClipSmooth);
                Shader.SetGlobalFloat("_GlobalFXSoftclipSmooth", softClip);

            } else {
                // Other modes use a fixed soft clip of 0.4.
                newExposure = exposure * c;
                Shader.SetGlobalFloat("_GlobalFXSoftclip", 0.4f);
            }

            Shader.SetGlobalVector("_GlobalFXExposure", newExposure);
            Shader.SetGlobalVector("_GlobalFXExposureInv", new Vector4(1f / newExposure.r, 1f / newExposure.g, 1f / newExposure.b, 1f));
        }
    }

    /// <summary>
    /// Turns optional shader features on only when a value differs from its neutral setting, e.g.
    /// the opacity keyword only when _Opacity is not exactly 1; post-processing is always on.
    /// </summary>
    void TweakerMaterialOptimize(Material m) {
        Vector4 rotation = m.GetVector("_MainTex_Rotation");
        RenderTools.KeywordEnable(m, "_TS_USE_UVROTATION_ON", rotation.z != 1 || rotation.w != 0);
        RenderTools.KeywordEnable(m, "_TS_USE_REFLECTION_ON", m.GetFloat("_ReflectAmount") != 0);
        RenderTools.KeywordEnable(m, "_TS_USE_OPACITY_ON", m.GetFloat("_Opacity") != 1f);
        RenderTools.KeywordEnable(m, "_TS_USE_POSTFX_ON", true);
        RenderTools.KeywordEnable(m, "_TS_USE_BUMP_ON", m.GetFloat("_BumpAmount") != 0); // don't use bump if it's 100% lack of bump
    }

    /// <summary>
    /// Loads the noise texture from Resources on first use and keeps it in a static field shared by
    /// all instances.
    /// </summary>
    Texture GetNoiseTex() {
        if (NoiseTex == null) {
            NoiseTex = Resources.Load<Texture>("noise-bump-fallback");
        }

        return NoiseTex;
    }

    /// <summary>
    /// Swaps the shader while keeping the main texture offset and scale the material had before the
    /// swap.
    /// </summary>
    void replaceShader(Material mat, Shader newShader) {
        Vector2 offsetCache = mat.mainTextureOffset;
        Vector2 scaleCache = mat.mainTextureScale;

        mat.shader = newShader;

        mat.mainTextureOffset = offsetCache;
        mat.mainTextureScale = scaleCache;
    }

    /// <summary>
    /// Opaque materials (no _Opacity, or original opacity exactly 1) switch to the sketch shader
    /// with the noise texture. Translucent ones keep their shader but lose the main texture and
    /// turn grey with the same alpha. White or untextured shaded styles then force white color and
    /// tint, and white mode without shaded style also sets the conceptual color to white.
    /// </summary>
    void ApplySketchMode(Material mat, float originalTransparency) {
        if (!mat.HasProperty("_Opacity") || originalTransparency == 1) {
            Vector2 offsetCache = mat.mainTextureOffset;
            Vector2 scaleCache = mat.mainTextureScale;

            replaceShader(mat, Shader.Find("WelmeTor/SketchMode"));

            mat.mainTextureOffset = offsetCache;
            mat.mainTextureScale = scaleCache;

            mat.SetTexture("_NoiseTex", GetNoiseTex());
            mat.SetFloat("_NoiseTexGain", 1f);
        } else {
            Color newColor = mat.GetColor("_Color");
            newColor = new Color(newColor.grayscale, newColor.grayscale, newColor.grayscale, newColor.a);
            mat.SetColor("_Color", newColor);
            mat.SetTexture("_MainTex", null);
        }

        if (WhiteMaterials || ShadedStyle && !ShadedStyleSupportsTextures) {
            if (!ShadedStyle) {
                mat.SetColor("_ConceptualColor", Color.white);
            }
            mat.SetColor("_Color", Color.white);
            mat.SetColor("_Tint", Color.white);
        }
    }

    public static void RegisterEdgeUsage(MeshFilter f, bool isInUse) {
        
    }


    /// <summary>
    /// Ambient occlusion applies only when enabled and either forced for all modes or in High
    /// Quality; SSR applies only in High Quality. AO is scaled by AOMul, and bloom, sharpness and
    /// SSR by screenSpaceFXMul, before the values go to PostFXGlue.
    /// </summary>
    public void PostFXUpdate(UnityEngine.Camera camera, WelmeTorRenderRegisterCamera regComp, float screenSpaceFXMul=1, float AOMul=1) {
        float AO = 0;
        if (UseAmbientOcclusion) {
            if (ForceAOForAllRenderingModes || _CurrentRenderMode == RenderingMode.HighQuality) {
                AO = AmbientOcclusionAmount;
            }
        }

        float ssrAmount = _CurrentRenderMode == RenderingMode.HighQuality ? SsrAmount : 0;
        PostFXGlue.SetPostFX(camera, regComp, UseUnityPostFX, AO* AOMul, Bloom* screenSpaceFXMul, Sharpness* screenSpaceFXMul, ssrAmount* screenSpaceFXMul, SsrIncrease, SsrRange, SsrSamples);
        RenderTools.KeywordEnable("_USE_HDR_CAM_ON", UseUnityPostFX);
    }

    /// <summary>
    /// Restyles one working copy in place for _CurrentRenderMode. A non-Tweaker material is first
    /// converted to the Tweaker shader, carrying over glossiness and, for StandardMask materials,
    /// textures and strengths. Then come steps shared by all modes, the mode-specific changes,
    /// shaded-style color, and keyword optimization for Tweaker materials. On mode changes
    /// HandleRenderMode calls this after restoring the snapshot, so it starts from editor values.
    /// </summary>
    void ModifyMaterialForRenderMode(Material mat) {
        // Shaders are looked up once and cached in static fields; StandardMaskShader may stay
        // null, which only disables the StandardMask transfer below.
        if (TweakerShader == null) {
            TweakerShader = Shader.Find("WelmeTor/Tweaker");
            if (TweakerShader == null) {
                Debug.LogError("Missing Tweaker shader");
            }
            TweakerWaterShader = Shader.Find("WelmeTor/TweakerWater");
            if (TweakerWaterShader == null) {
                Debug.LogError("Missing Tweaker shader");
            }

            if (StandardMaskShader == null) {
                StandardMaskShader = Shader.Find("StandardMask");
            }
        }

        // Tweaker in use?
        if (mat.shader != TweakerShader && mat.shader != TweakerWaterShader) {
            string renderType = mat.GetTag("RenderType", false, "");
            Color color = mat.HasProperty("_Color") ? mat.color : Color.white;
            float glossiness = mat.HasProperty("_Glossiness") ? mat.GetFloat("_Glossiness") : -1f; // -1 = don't overwrite value
            Texture albedo = null;
            Texture normal = null;
            // -1 and null mark values that were not read from a StandardMask material; the
            // transfer below writes textures only when they were found.
            float normalStrength = -1;
            Texture mask = null;
            float metallic = -1;
            float roughness = -1;
            float ao = -1;
            if (StandardMaskShader != null && mat.shader == StandardMaskShader) {
                albedo = mat.GetTexture("_Albedo");
                normal = mat.GetTexture("_Normal");
                mask = mat.GetTexture("_Mask");
                normalStrength = mat.GetFloat("_NormalStrength");
                metallic = mat.GetFloat("_MetallicStrength");
                ao = mat.GetFloat("_AOStrength");
                roughness = mat.GetFloat("_SmoothnessStrength");
            }
            replaceShader(mat, TweakerShader);
            if (glossiness >= 0f)
                mat.SetFloat("_ReflectGlossiness", glossiness);

            if (albedo != null) {
                mat.SetTexture("_MainTex", albedo);
            }
            if (normal != null) {
                mat.SetTexture("_RGBNormalMap", normal);
                mat.SetFloat("_BumpAmount", normalStrength);
            }

            if (mask != null) {
                RenderTools.KeywordEnable(mat, "_TS_USE_PBS_ON", true);
                mat.SetTexture("_PBSMask", mask);
                mat.SetFloat("_PBSMaskMetallicStrength", metallic);
                mat.SetFloat("_PBSMaskAOStrength", ao);
                mat.SetFloat("_PBSMaskSmoothnessStrength", roughness);
                mat.SetFloat("_ReflectAmount", 0.0001f);
                mat.SetFloat("_ReflectGlossiness", 0f);
            } else {
                RenderTools.KeywordEnable(mat, "_TS_USE_PBS_ON", false);
                mat.SetTexture("_PBSMask", null);
                mat.SetFloat("_PBSMaskMetallicStrength", 0);
                mat.SetFloat("_PBSMaskAOStrength", 0);
                mat.SetFloat("_PBSMaskSmoothnessStrength", 0);
            }

            RenderTools.KeywordEnable(mat, "_TS_DONT_MULTIPLY_TEXTURE_BY_COLOR_ON", false);
            RenderTools.KeywordEnable(mat, "_TS_USE_SEQUENCE_TIME_POS_ON", false);

            // The old shader's RenderType tag picks the blend mode: cutout stays cutout, and
            // transparent materials with alpha other than 1 fade, with that alpha as opacity.
            if (renderType == "TransparentCutout") {
                SetStandardBlendingMode.SetupMaterialWithBlendMode(mat, SetStandardBlendingMode.BlendMode.Cutout);
            } else if (renderType == "Transparent" && color.a != 1f) {
                SetStandardBlendingMode.SetupMaterialWithBlendMode(mat, SetStandardBlendingMode.BlendMode.Fade);
                mat.SetFloat("_Opacity", color.a);
            }
        }


        // needed for all render types
        float originalOpacity = mat.GetFloat("_Opacity");
        // originalOpacity is read before this curve, so later checks use the unmodified value.
        // With Unity post-processing, opacity becomes opacity^2.5, e.g. 0.5 becomes about 0.18.
        if (UseUnityPostFX) {
            mat.SetFloat("_Opacity", Mathf.Pow(originalOpacity, 2.5f));
        }
        // Following Unity's CullMode values, 0 disables culling for double-sided display and 2
        // culls back faces.
        mat.SetFloat("_Cull", DoubleSided ? 0f : 2f);

        if (mat.shader == TweakerWaterShader) {
            mat.SetFloat("_ReflectAmount", 0.3f);
        }


        switch (_CurrentRenderMode) {
            case RenderingMode.Normal:
            case RenderingMode.HighQuality:
            case RenderingMode.NormalFast:

                // High Quality turns nearly transparent, non-emissive materials into glass. With
                // threshold 0.5, opacity 0.3 qualifies, while opacity 0.6 or any emission color
                // leaves the material unchanged; a threshold of 0 disables the effect.
                if (_CurrentRenderMode == RenderingMode.HighQuality) {
                    // special glass effect for High Quality mode
                    var emissionOld = mat.GetColor("_EmissionColor");
                    if (GlassOverrideThreshold != 0f &&
                        originalOpacity < GlassOverrideThreshold &&
                        emissionOld.r == 0f && emissionOld.g == 0f && emissionOld.b == 0f) { // avoid having emission change
                        mat.SetFloat("_Opacity", RenderTools.CurveFit3(GlassAmount * 0.5f, 0f, 0.07f, 0.5f));
                        mat.SetFloat("_OpacityStyle", 0f);

                        mat.SetFloat("_ReflectAmount", GlassGlare * 0.43f);
                        mat.SetColor("_Color", new Color(0.039215688f, 0.27058825f, 0.18431373f) * RenderTools.CurveFit3(GlassClarity * 0.5f, 0.3f, 0.05f, 0f) + Color.white * GlassWearAndDust * 0.2f);
                        mat.SetFloat("_MainTexAmount", 0f);
                    }
                }

                if (_CurrentRenderMode == RenderingMode.NormalFast)
                    replaceShader(mat, Shader.Find("WelmeTor/TweakerFastMode"));

                // Untextured styles drop the main texture and specular; reflection stays slightly
                // on only while GI is in use.
                if (WhiteMaterials || ShadedStyle && !ShadedStyleSupportsTextures) {
                    mat.mainTexture = null;
                    mat.SetFloat("_MainTexAmount", 0f);
                    mat.SetFloat("_MainTexGain", 1f);

                    if (IsUsingGI()) {
                        mat.SetFloat("_ReflectAmount", 0.01f);
                        mat.SetFloat("_ReflectMetal", 0f);
                        mat.SetFloat("_ReflectByAngle", 0f);
                        mat.SetFloat("_ReflectGlossiness", 0.25f);
                    } else {
                        mat.SetFloat("_ReflectAmount", 0);
                    }

                    var addColor = Color.white;
                    addColor.a = mat.GetColor("_Color").a;
                    mat.SetColor("_Color", addColor);
                    mat.SetColor("_Tint", Color.white);
                    mat.SetFloat("_SpecularAmount", 0);
                }
                break;

            case RenderingMode.SketchMode:
                ApplySketchMode(mat, originalOpacity);
                break;
            case RenderingMode.XRay:
                // In shaded style the conceptual color replaces the main color before it is
                // captured, so it decides the solid test below.
                if (ShadedStyle && mat.HasProperty("_ConceptualColor")) {
                    mat.color = mat.GetColor("_ConceptualColor");
                }
                Color origColor = mat.color;

                replaceShader(mat, Shader.Find("WelmeTor/TweakerXRay"));

                // find the solid color if any, by grayscaling on the assumption solid
                // colors are shades of grey and it'll be zero.

                var greyscale = origColor.grayscale;


                // Example: color (0.8,0.2,0.2) has grayscale about 0.379 and summed distance about
                // 0.78, above the default 0.3, so it takes the sketch path. A neutral grey has
                // distance 0 and becomes additive.
                if (Mathf.Abs(greyscale - origColor.r) + Mathf.Abs(greyscale - origColor.g) + Mathf.Abs(greyscale - origColor.b) > XRaySolidThreshold) {
                    ApplySketchMode(mat, originalOpacity);
                    mat.SetColor("_ConceptualColor", origColor);
                } else {
                    // Grey materials become additive: One/One blending with no depth write at
                    // queue 2999, one before the default transparent queue. Below half original
                    // opacity they get black color and no texture. Otherwise opacity becomes 0.5,
                    // texture strength drops to 30 percent, and color moves 30 percent from dark
                    // grey toward the original.
                    SetStandardBlendingMode.SetupMaterialWithBlendMode(mat, SetStandardBlendingMode.BlendMode.Fade);

                    mat.renderQueue = 3000 - 1;
                    mat.SetFloat("_ZWrite", 0f);
                    mat.SetFloat("_SrcBlend", 1f);
                    mat.SetFloat("_DstBlend", 1f);

                    if (originalOpacity < 0.5f) {
                        mat.SetFloat("_MainTexAmount", 0f);
                        mat.SetColor("_Color", Color.black);
                        if (WhiteMaterials || ShadedStyle && !ShadedStyleSupportsTextures) {
                            mat.SetColor("_Tint", Color.white);
                        }
                    } else {
                        mat.SetFloat("_Opacity", 0.5f);
                        mat.SetFloat("_OpacityStyle", 0f);
                        mat.SetFloat("_MainTexAmount", WhiteMaterials ? 0 : mat.GetTexture("_MainTex") == null ? 0 : mat.GetFloat("_MainTexAmount") * 0.3f);
                        var origCol = WhiteMaterials ? Color.white : Clamp01(mat.GetColor("_Color"));
                        mat.SetColor("_Color", Color.Lerp(new Color(0.2f, 0.2f, 0.2f, 1f), origCol, 0.3f));
                        mat.SetColor("_Tint", WhiteMaterials ? Color.white : Color.Lerp(Clamp01(mat.GetColor("_Tint")), Color.white, 0.5f));
                    }
                    mat.SetFloat("_SpecularAmount", 0);
                    mat.SetFloat("_ReflectAmount", 0);
                    mat.SetColor("_EmissionColor", Color.black);
                    RenderTools.KeywordEnable(mat, "_TS_USE_OPACITY_ON", true);
                }
                break;
        }

        // Whenever textures are unsupported or absent, shaded style replaces the color with
        // _ConceptualColor and keeps alpha; X-Ray is skipped because it handled that color above.
        // Textured materials with texture support get full texture strength.
        if (ShadedStyle) {
            if (!ShadedStyleSupportsTextures || mat.mainTexture == null) {
                if (_CurrentRenderMode != RenderingMode.XRay  // xray is customized white-ish or some other conceptual style force color
                    && mat.HasProperty("_ConceptualColor")
                ) {
                    Color c = mat.GetColor("_ConceptualColor");
                    c.a = mat.color.a;
                    mat.color = c;
                }
                mat.mainTexture = null;
                if (mat.HasProperty("_MainTexAmount")) {
                    mat.SetFloat("_MainTexAmount", 0f);
                }
            } else if (mat.HasProperty("_MainTexAmount")) {
                mat.SetFloat("_MainTexAmount", 1f);
            }
        }

        // Runs last so the keywords reflect final property values; materials switched to the
        // X-Ray, sketch or fast shaders do not match and are skipped.
        if (mat.shader == TweakerShader) {
            TweakerMaterialOptimize(mat);
        }
    }

    /// <summary>
    /// Only records the position; the next Update decides whether moving the GI origin there is
    /// worth a refresh.
    /// </summary>
    public void NowIsAGoodTimeToUpdateIfNeeded(Vector3 newPos) {
        _gotUpdateHint = true;
        _updateHintPos = newPos;
    }

    private Vector3 _updateHintPos = Vector3.zero;

    /// <summary>
    /// Reverts every working copy to its source shader and snapshot properties, then restyles it,
    /// so changes from the previous mode never stack. Entries whose working copy was destroyed are
    /// collected and removed after the loop, because the dictionary cannot change during
    /// enumeration. Also toggles X-Ray fade-out on MainLineMat from RenderMode.
    /// </summary>
    private void HandleRenderMode() {
        List<Material> matToClean = new List<Material>();
        foreach (var pair in _materialLibrary) {
            Material m = pair.Value.material;
            if (m != null) {
                // don't destroy! just revert parameters to set in the editor
                replaceShader(m, pair.Value.originalShader);
                m.CopyPropertiesFromMaterial(pair.Value.originalValues);
                ModifyMaterialForRenderMode(m);
            }else {
                matToClean.Add(pair.Key);
            }

        }

        foreach (var m in matToClean) {
            _materialLibrary.Remove(m);
        }

        // Tweaks depending on render mode
        if (RenderMode == RenderingMode.XRay) {
            MainLineMat.EnableKeyword("_USE_XRAY_FADEOUT_ON");
        } else {
            MainLineMat.DisableKeyword("_USE_XRAY_FADEOUT_ON");
        }
    }

    /// <summary>
    /// Requests the same full refresh on the next Update as a changed sun or shadow setting would.
    /// </summary>
    public void ForceUpdate() {
        _forceUpdate = true;
    }

    /// <summary>
    /// ForceTrue and ForceFalse decide directly; otherwise GI is on only in High Quality.
    /// </summary>
    private bool IsUsingGI() {
        if (UseGI == OverrideBool.ForceTrue) return true;
        if (UseGI == OverrideBool.ForceFalse) return false;
        return _CurrentRenderMode == RenderingMode.HighQuality;
    }

    // Update is called once per frame
    void Update() {
        // Runs the per-frame pipeline only on the singleton, in a fixed order: update hint, GI
        // probe budget, mode switch, change-tracked material and post-processing refreshes, full
        // light and shadow refresh, auto exposure, and sun direction.
        if (this != Instance) return;

        bool forceUpdateGIPosition = false;

        if (_gotUpdateHint) {
            _gotUpdateHint = false;
            // The GI origin moves to the hinted position when it is more than 12 units away, or
            // farther than the average local GI size while GI is on, or when a line cast between
            // the two hits the GI trace layers. A move forces the full refresh below.
            float distance = (transform.position - _updateHintPos).magnitude;
            bool doUpdate = distance > 12.0f; // 12
            if (!doUpdate && IsUsingGI() && distance > GIOrigin.GetGILocalSizeAverage()) { // we don't have good in-between value as of right now
                doUpdate = true;
            }
            if (!doUpdate && RaycastWrapper.Linecast(transform.position, _updateHintPos, (int)GIOrigin.TraceCullingMask, false)) {
                doUpdate = true;
            }
            if (doUpdate) {
                forceUpdateGIPosition = true;
                transform.position = _updateHintPos;
            }
        }

        // While GI probes render, the per-frame probe count adapts to a frame rate taken from the
        // shortest recent frame, so single slow frames do not cut the budget.
        if (IsUsingGI() && GIOrigin.IsRenderingProbes()) {
            // After a reset the zeroed history keeps the minimum at 0, so nothing is adjusted
            // until five new durations have pushed the zeros out; the first adjustment comes at
            // counter value 5.
            if (_invalidFrameDurationHistory) {
                _invalidFrameDurationHistory = false;
                _frameCounter = 0;
                GIOrigin.ProbesToRenderPerFrame = 0;
                for (int i = 0; i < _frameDurationHistory.Length; ++i) {
                    _frameDurationHistory[i] = 0;
                }
            }

            // use min value from the recent history to detect frame rate

            float minDurationHistory = 9999999;
            for (int i = 0; i < _frameDurationHistory.Length - 1; ++i) {
                minDurationHistory = Mathf.Min(minDurationHistory, _frameDurationHistory[i]);
                _frameDurationHistory[i] = _frameDurationHistory[i + 1];
            }

            float newTime = Time.realtimeSinceStartup;
            float frameDuration = (newTime - _prevTime) + 0.0000001f; // avoid 0 at all costs;
            _prevTime = newTime;

            minDurationHistory = Mathf.Min(minDurationHistory, frameDuration);
            _frameDurationHistory[_frameDurationHistory.Length - 1] = frameDuration;

            // frameDuration can potentially be 0
            if (minDurationHistory != 0f) {
                float fps = 1f / minDurationHistory;
                debugFPSMin = (int)fps;
                if (_frameCounter % _frameDurationHistory.Length == 0 && IsUsingGI() && GIOrigin.IsRenderingProbes()) {
                    // With TargetFPS 50: above 110 fps the count doubles (to at least 1), below
                    // about 27.8 it halves, above 57 it grows by one, below 43 it shrinks by one,
                    // and it never ends below 1. Example: 120 fps turns 3 probes into 6.
                    if (fps > TargetFPS * 2.2f) { // use exponential scale
                        GIOrigin.ProbesToRenderPerFrame = Mathf.Max(1, 2 * GIOrigin.ProbesToRenderPerFrame);
                    } else if (fps < TargetFPS * 1f / 1.8f) { // use exponential scale
                        GIOrigin.ProbesToRenderPerFrame = GIOrigin.ProbesToRenderPerFrame / 2;
                    } else if (fps > TargetFPS + 7f) {
                        GIOrigin.ProbesToRenderPerFrame++;
                    } else if (fps < TargetFPS - 7f) {
                        GIOrigin.ProbesToRenderPerFrame--;
                    }
                    GIOrigin.ProbesToRenderPerFrame = Mathf.Max(1, GIOrigin.ProbesToRenderPerFrame);
                }
            }
            _frameCounter++;

        } else {
            // When GI is off or not rendering probes, the history is marked invalid and the budget
            // returns to one probe per frame.
            _invalidFrameDurationHistory = true;
            GIOrigin.ProbesToRenderPerFrame = 1;
        }

        if (FollowEditorView) {
            UpdateBasePositionFromEditorView();
        }

        // setup
        var newRenderMode = RenderMode;
        // A mode change forces the post-processing, GI, material and full refreshes below in this
        // same frame.
        bool forced = _CurrentRenderMode != newRenderMode;
        _CurrentRenderMode = newRenderMode;

        bool postFxForceNeeded = UseUnityPostFXT.WasUpdated(UseUnityPostFX);
        bool updatePostFX = false;

        bool ssrAmount_updated = SsrAmountT.WasUpdated(SsrAmount);
        updatePostFX = postFxForceNeeded || updatePostFX;
        updatePostFX = ssrAmount_updated || updatePostFX;
        // Each tracker call comes before ||, so it always runs and records the current value even
        // when updatePostFX is already true; the |= lines below rely on the same non-short-circuit
        // evaluation.
        updatePostFX = SsrIncreaseT.WasUpdated(SsrIncrease) || updatePostFX;
        updatePostFX = SsrRangeT.WasUpdated(SsrRange) || updatePostFX;
        updatePostFX = SsrSamplesT.WasUpdated(SsrSamples) || updatePostFX;

        updatePostFX = BloomT.WasUpdated(Bloom) || updatePostFX;
        updatePostFX = SharpnessT.WasUpdated(Sharpness) || updatePostFX;

        updatePostFX = UseAmbientOcclusionT.WasUpdated(UseAmbientOcclusion) || updatePostFX;
        updatePostFX = AmbientOcclusionAmountT.WasUpdated(AmbientOcclusionAmount) || updatePostFX;
        updatePostFX = ForceAOForAllRenderingModesT.WasUpdated(ForceAOForAllRenderingModes) || updatePostFX;


        // New cameras move into RegisteredCameras before every registered camera refreshes its
        // post-processing.
        if (updatePostFX || newlyRegisteredCameras.Count > 0 || forced) {
            if (newlyRegisteredCameras.Count > 0) {
                foreach (var camera in newlyRegisteredCameras) {
                    RegisteredCameras.Add(camera, camera.GetComponent<WelmeTorRenderRegisterCamera>());
                }
                newlyRegisteredCameras.Clear();
            }
            foreach (var cam in RegisteredCameras) {
                cam.Value.UpdatePostFX();
            }
        }

        // X-Ray and Sketch have their own line toggles; all other modes use RenderLines.
        bool renderLines = _CurrentRenderMode == RenderingMode.XRay ? RenderLinesXRay : _CurrentRenderMode == RenderingMode.SketchMode ? RenderLinesSketch : RenderLines;
        if (RenderLinesT.WasUpdated(renderLines)) {
            RenderTools.KeywordEnable(MainLineMat, "_USE_GLOBAL_DISABLE_ON", !renderLines);
        }

        if (XRayDepthT.WasUpdated(XRayDepth)) {
            Shader.SetGlobalFloat("_XRayDepth", XRayDepth);
        }

        bool UseGIT_updated = UseGIT.WasUpdated((int)UseGI);
        if (UseGIT_updated || forced) {
            // The GI object is switched only when UseGI or the mode changed.
            GIOrigin.gameObject.SetActive(IsUsingGI());
        }

        bool DoubleSidedT_updated = DoubleSidedT.WasUpdated(DoubleSided);
        bool WhiteMaterialsT_updated = WhiteMaterialsT.WasUpdated(WhiteMaterials);
        bool ShadedStyleT_updated = ShadedStyleT.WasUpdated(ShadedStyle);
        bool XRaySolidThreshold_updated = XRaySolidThresholdT.WasUpdated(XRaySolidThreshold);

        bool GlassOverrideThreshold_updated = GlassOverrideThresholdT.WasUpdated(GlassOverrideThreshold);
        bool GlassAmount_updated = GlassAmountT.WasUpdated(GlassAmount);
        bool GlassWearAndDust_updated = GlassWearAndDustT.WasUpdated(GlassWearAndDust);
        bool GlassGlare_updated = GlassGlareT.WasUpdated(GlassGlare);
        bool GlassClarity_updated = GlassClarityT.WasUpdated(GlassClarity);
        // Any setting that affects material restyling reruns HandleRenderMode for every registered
        // material. postFxForceNeeded is included because the opacity curve in
        // ModifyMaterialForRenderMode depends on UseUnityPostFX.
        if (forced || UseGIT_updated
            || DoubleSidedT_updated || WhiteMaterialsT_updated || ShadedStyleT_updated || XRaySolidThreshold_updated
            || GlassOverrideThreshold_updated || GlassAmount_updated || GlassWearAndDust_updated || GlassGlare_updated || GlassClarity_updated || postFxForceNeeded) {
            Physics.queriesHitBackfaces = DoubleSided; // hit raytracing from MeshColliders for double sided usage
            HandleRenderMode();
        }

        if( GlassReflectionT.WasUpdated(GlassReflection) ||
            ssrAmount_updated ||
            GlassOverrideThreshold_updated
            )
        {
            // Glass SSR is zero while a threshold of 0 disables the glass override.
            Shader.SetGlobalFloat("_GSSR_TransparentAmount", GlassOverrideThreshold > 0 ? GlassReflection * SsrAmount : 0);
            Shader.SetGlobalFloat("_GSSR_TransparentAmountWater", SsrAmount);
        }

        // Brightness, contrast and warmth feed only UpdateGlobalFXExposure. Saturation and blacks
        // are globals set by SetGlobalShaderParameters, so they trigger its lighter rerun below.
        bool quickMastering_updated = QuickMasteringT.WasUpdated(QuickMastering);
        bool updateRenderModeExposure = quickMastering_updated;
        updateRenderModeExposure |= BrightnessT.WasUpdated(Brightness);
        updateRenderModeExposure |= ContrastT.WasUpdated(Contrast);
        updateRenderModeExposure |= ColorWarmthT.WasUpdated(ColorWarmth);

        bool updateParametersInShaders = quickMastering_updated || postFxForceNeeded;
        updateParametersInShaders |= SaturationT.WasUpdated(Saturation);
        updateParametersInShaders |= BlacksT.WasUpdated(Blacks);

        // Tracks whether any real-time shadow section is open; a change in that state joins the
        // full refresh.
        bool hintUserNeedTemporaryFastShadowUpdate = HintUserNeedTemporaryFastShadowUpdateT.WasUpdated(RealTimeShadowSection.IsEnabled());


        bool UsePCSSShadow_Updated = UsePCSSShadowT.WasUpdated(UsePCSSShadow);

        var shadowSoftness_changed = ShadowSoftnessT.WasUpdated(ShadowSoftness);
        var shadowSoftnessPCSS_changed = ShadowSoftnessPCSST.WasUpdated(ShadowSoftnessPCSS);
        if (UsePCSSShadow_Updated ||  shadowSoftness_changed || shadowSoftnessPCSS_changed) {
            ManualShadowLight shadowCompSun = SunCustom.GetComponent<ManualShadowLight>();
            // Both softness values pass through RenderTools.Curve with 0.67 whenever the PCSS
            // switch or either softness changes.
            shadowCompSun.ShadowSoftness = RenderTools.Curve(ShadowSoftness, 0.67f);
            shadowCompSun.ShadowSoftnessPCSS = RenderTools.Curve(ShadowSoftnessPCSS, 0.67f);
        }
        
        // some options are needed to be redone when non-shader part is changed
        bool firstChanges = false;
        firstChanges |= ShadedStyleT_updated;
        firstChanges |= WhiteMaterialsT_updated;
        firstChanges |= UseGIT_updated;
        firstChanges |= forced;

        // The full-refresh conditions (sun, shadow modes, GI position) include every earlier
        // change; together with _forceUpdate they trigger the light, shadow, GI and probe refresh.
        bool secondChanges = firstChanges;
        secondChanges = SunElevationT.WasUpdated(SunElevation) || secondChanges;
        secondChanges = CompassT.WasUpdated(Compass) || secondChanges;

        secondChanges = hintUserNeedTemporaryFastShadowUpdate || secondChanges;
        secondChanges = UseCustomShadowT.WasUpdated((int)UseCustomShadow) || secondChanges;
        secondChanges = UseUnityShadowT.WasUpdated((int)UseUnityShadow) || secondChanges;
        secondChanges = UsePCSSShadow_Updated || secondChanges;


        secondChanges = forceUpdateGIPosition || secondChanges;


        float sequenceTimePosInner = _sequenceTimePosSmooth.smooth(SequenceTimePos, Time.deltaTime, SequenceTimePosSmoothing, 1f, 0.004f);
        Shader.SetGlobalFloat("_SequenceTimePos", sequenceTimePosInner);
        Shader.SetGlobalFloat("_SequenceAnimateDurationLength", SequenceAnimateDurationLength);

        // The full refresh also invalidates frame timing and schedules a brightness measurement.
        // Before GI re-renders, the current blend point between the two auto-exposure multipliers
        // is frozen into both, so exposure continues from its shown value instead of jumping.
        if (secondChanges || _forceUpdate) {
            _invalidFrameDurationHistory = true;
            _forceUpdate = false;
            NeedBrightnessUpdate = true;
            updateRenderModeExposure = true;

            SetGlobalShaderParameters();

            if (SunCustom.activeInHierarchy) {
                SunCustom.GetComponent<ManualShadowLight>().RenderShadow();
            }
            if (IsUsingGI()) {
                _prevAutoExposureMul = Mathf.LerpUnclamped(_prevAutoExposureMul, _autoExposureMul, GIOrigin.GetProgress(true));
                _autoExposureMul = _prevAutoExposureMul;
                GIOrigin.GetComponent<GIRenderer>().RenderNow = true;
            }
            if (_refProbe.gameObject.activeInHierarchy)
                _refProbe.RenderProbe();
            if (RefProbe2.gameObject.activeInHierarchy)
                RefProbe2.RenderProbe();
        }

        // A new reflection source means RefProbe2 finished rendering, or an active GI origin has a
        // valid proxy cubemap whose version differs from the last one seen.
        bool hasNewCombinedReflectionSource = (RefProbe2.gameObject.activeInHierarchy && RefProbe2.IsFinishedRendering(-1)) ||
            (GIOrigin.gameObject.activeInHierarchy && GIOrigin.ProxyCubeMapValid && _prevProxyCubeMapVersion != GIOrigin.ProxyCubeMapVersion);

        if (hasNewCombinedReflectionSource) {
            // A new cubemap version is bound for auto-exposure sampling, and the exposure blend is
            // frozen the same way as in the full refresh.
            if (_prevProxyCubeMapVersion != GIOrigin.ProxyCubeMapVersion) {
                _prevProxyCubeMapVersion = GIOrigin.ProxyCubeMapVersion;
                NeedBrightnessUpdate = true;
                Shader.SetGlobalTexture("_GlobalEnvironmentCubeForAutoExposure", GIOrigin.ProxyCubeMap);
                _prevAutoExposureMul = Mathf.LerpUnclamped(_prevAutoExposureMul, _autoExposureMul, GIOrigin.GetProgress(true));
                _autoExposureMul = _prevAutoExposureMul;
            }
        } 
        // The brightness measurement waits for a new reflection source and weighs channels
        // 0.3/0.6/0.1. With full AutoExposureAmount, brightness 0.085 gives multiplier 2, and
        // anything above 0.17 clamps to 1. Amount 0 skips sampling and yields 1.
        if (hasNewCombinedReflectionSource && NeedBrightnessUpdate) {
            NeedBrightnessUpdate = false;
            Color c = AutoExposureAmount == 0 ? Color.black : SampleEnvironment.Render(null)[0];
            float brightness = (c.r * 0.3f + c.g * 0.6f + c.b * 0.1f);
            _autoExposureMul = Mathf.Clamp(Mathf.Lerp(1f, 0.17f / (brightness + 0.000001f), AutoExposureAmount), 1f, AutoExposureMax);
            updateRenderModeExposure = true;
        }
        // Called every frame; it does work only when forced here or when High Quality GI progress
        // moved.
        UpdateGlobalFXExposure(updateRenderModeExposure);

        // Saturation and blacks changes take effect here without a shadow or probe re-render.
        if (updateParametersInShaders) {
            SetGlobalShaderParameters();
        }

        // Refreshed every frame from the light's transform; negating forward gives the direction
        // from the scene toward the light.
        var sunShaderCoord = -SunDirectional.transform.forward;
        Shader.SetGlobalVector("_GlobalSunDirection", new Vector4(sunShaderCoord.x, sunShaderCoord.y, sunShaderCoord.z, 0));
    }

    /// <summary>
    /// Set by full refreshes and new cubemap versions; cleared only when a new reflection source
    /// allows a measurement.
    /// </summary>
    private bool NeedBrightnessUpdate = false;

    /// <summary>
    /// Set by ForceUpdate and DisableSectionCut; consumed by the next Update's full refresh.
    /// </summary>
    private bool _forceUpdate;

    private void UpdateBasePositionFromEditorView() {
        
    }

    /// <summary>
    /// Names the side of each plane in RaycastWrapper.SectionCutPlanes, index by index, as
    /// SetSectionCut fills them.
    /// </summary>
    public List<SectionBoxPlane> SectionBoxPlaneCategories = new List<SectionBoxPlane>();
    /// <summary>
    /// Bit flags, one per box side, combined with | for SetSectionCut; None disables the cut.
    /// </summary>
    public enum SectionBoxPlane {
        None = 0,
        Front = 1 << 0,
        Back = 1 << 1,
        Left = 1 << 2,
        Right = 1 << 3,
        Top = 1 << 4,
        Bottom = 1 << 5,
    }

    /// <summary>
    /// Float texture of per-instance data, one pixel per handle, bound globally as
    /// _GlobalInstanceData. It is created by the first MeshInstanceRegister that finds no free
    /// slot.
    /// </summary>
    [SerializeField] private Texture2D _instanceTexture;

    /// <summary>
    /// Next id to map to a pixel, starting at 1; released handles in _freeSlots are reused last-in
    /// first-out before any new id is taken.
    /// </summary>
    private UInt32 _instanceId = 1;
    private Stack<Vector2Int> _freeSlots = new Stack<Vector2Int>();

    /// <summary>
    /// Like the other setters, this changes only the CPU copy until MeshInstanceApplyChanges
    /// uploads it.
    /// </summary>
    public void MeshInstanceSetHidden(Vector2Int meshInstanceHandle) {
        _instanceTexture.SetPixel(meshInstanceHandle.x, meshInstanceHandle.y, new Color(-1, 0, 0, 0)); // red = -1 -> hide
    }

    public void MeshInstanceSetVisibleWithColor(Vector2Int meshInstanceHandle, Color color) {
        _instanceTexture.SetPixel(meshInstanceHandle.x, meshInstanceHandle.y, color);
    }

    /// <summary>
    /// Uploads all pending SetPixel changes in one call, without updating mipmaps and keeping the
    /// texture readable.
    /// </summary>
    public void MeshInstanceApplyChanges() {
        _instanceTexture.Apply(false, false);
    }

    /// <summary>
    /// Pushing the handle leaves its pixel as it was, so the next MeshInstanceRegister returns it
    /// with the old value still in place.
    /// </summary>
    public void MeshInstanceUnregister(Vector2Int meshInstanceHandle) {
        _freeSlots.Push(meshInstanceHandle);
    }

    /// <summary>
    /// Maps the running id to 2D coordinates through RenderTools.ExtractEvenAndOddBits. When those
    /// fall outside the texture, a double-size copy replaces it and the old texture is destroyed.
    /// The global binding is then renewed, because it still referred to the destroyed texture.
    /// </summary>
    public Vector2Int MeshInstanceRegister() {
        if (_freeSlots.Count > 0) {
            return _freeSlots.Pop();
        }

        var ind = RenderTools.ExtractEvenAndOddBits(_instanceId);

        if (_instanceTexture == null) {
            // Starts at 16x16 RGBA float, linear and point filtered, so each pixel reads back as
            // written without blending with neighbors.
            _instanceTexture = new Texture2D(16, 16, TextureFormat.RGBAFloat, false, true);
            _instanceTexture.filterMode = FilterMode.Point;
            Shader.SetGlobalTexture("_GlobalInstanceData", _instanceTexture);
        }

        if (ind.x >= _instanceTexture.width || ind.y >= _instanceTexture.height) {
            var tmpTexture = _instanceTexture;

            _instanceTexture = RenderTools.ExtendToDoubleSize_KeepPixels(tmpTexture);

            UnityEngine.Object.Destroy(tmpTexture);

            Shader.SetGlobalTexture("_GlobalInstanceData", _instanceTexture);
        }

        _instanceId++;

        return ind;
    }


    public float RealtimeShadowDistance = 35f;

    /// <summary>
    /// Last frame rate measured by the adaptive probe loop, truncated to int; written only while GI
    /// probes render.
    /// </summary>
    public int debugFPSMin = 3;

}
