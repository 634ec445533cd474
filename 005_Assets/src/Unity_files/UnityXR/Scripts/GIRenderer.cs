/*
 * Builds a set of light probes around this object's position and fills a float render texture, the
 * GI map, with their lighting, spreading the work over many frames. Update watches the object;
 * when it moves more than 0.25 units or RenderNow is set, and MinDelayBetweenRecalc seconds have
 * passed, it pushes the trace sphere out of colliders and snaps the result to a grid. It then
 * casts one ray per direction of an octahedral grid and places each probe just in front of its
 * hit. LateUpdate renders a budget of probes per frame into a temporary cube map, then renders the
 * layout camera into the GI map, which makes OnPostRender draw that probe's quads into every cell
 * sharing its direction. Sweeps repeat MaxTransferCount times with a rising GI amount, and an
 * optional proxy mesh textured with one scene cube map can stand in for the scene during probe
 * renders.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using MiddleVR;
using UnityEngine.Rendering;
using System.Linq;

[ExecuteInEditMode]
public class GIRenderer : MonoBehaviour
{
    /// <summary>
    /// Values are pixel edge lengths and are cast straight to int, so (int)TextureSize._4096 is
    /// 4096.
    /// </summary>
    public enum TextureSize
    {
        _8 = 8, _16 = 16, _32 = 32, _64 = 64, _128 = 128, _256 = 256, _512 = 512, _1024 = 1024, _2048 = 2048, _4096 = 4096, _8192 = 8192,
    };

    /// <summary>
    /// Pushed to globals every Update, and set again by the second command buffer after each probe
    /// render.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float BaseGIAmount = 0.35f;
    [Range(0.0f, 10.0f)]
    public float BaseGIGain = 1.0f;

    /// <summary>
    /// Copy of GIMapSize taken only when Init(true) creates the GI map.
    /// </summary>
    TextureSize _curGIMapSize = TextureSize._4096;
    [Space]
    [Range(0.0f, 1.0f)]
    public float Quality = 0.2f;

    public bool UseMipmaps = true;
    /// <summary>
    /// Number of full sweeps over all probes before the GI map is marked complete.
    /// </summary>
    public int MaxTransferCount = 4;

    [Range(0.0f, 1.0f)]
    public float SmoothProbePositions = 0.5f;

    [Range(0.0f, 1.0f)]
    public float ProxyUseProbeSmoothing = 0.5f;

    const int progressStart = -1;
    /// <summary>
    /// Index into _CurrentNonDuplicateIds of the probe rendered last; -1 means none yet, and
    /// LateUpdate increments it before use.
    /// </summary>
    public int _progress = progressStart;
    /// <summary>
    /// Probes rendered since the last regeneration, counted across all sweeps; GetProgress divides
    /// it.
    /// </summary>
    public int _progressCount = 0;
    /// <summary>
    /// Zero-based sweep index; sweep 0 renders with _DISABLE_GI enabled.
    /// </summary>
    public int _progressTransfer = 0;

    /// <summary>
    /// One-shot trigger: Update clears it and sets _forcedTrig, which survives throttled frames.
    /// </summary>
    public bool RenderNow = false;

    public bool Gismos = false;

    [Space]
    public bool GenerateByInterpolation = false;
    /// <summary>
    /// Set when the last sweep ends with GenerateByInterpolation on; the next LateUpdate consumes
    /// it.
    /// </summary>
    private bool _readyToGenerateByInterpolation = false;

    [Space]
    public GameObject TraceSphere;

    [Space]
    public float RenderGIMaxAmount = 0.5f;
    public float RenderGIMinAmount = 0.5f;

    Material _blitMat;
    /// <summary>
    /// For each grid cell, the index into _CurrentNonDuplicateIds of the probe owning that
    /// direction; also serves as the proxy mesh vertex index.
    /// </summary>
    List<int> _CurrentDuplicateToNonDuplicateIdMap = new List<int>();
    /// <summary>
    /// Grid cell indices of the probes that are raycast and rendered, in scan order.
    /// </summary>
    List<int> _CurrentNonDuplicateIds = new List<int>();

    /// <summary>
    /// Passed as _Lod to the blit shader: ReflectionLod for the lower copy of each probe cell,
    /// AmbientLod for the copy 0.5 higher.
    /// </summary>
    public float AmbientLod = 100;
    public float ReflectionLod = 2.5f;

    [Space]
    [Range(0.0f, 1.0f)]
    public float LightInjection = 0.0f;
    public GameObject LightInjectionMesh;

    [Space]
    public bool UseProxyOptimization = false;
    public GameObject ProxyMeshTarget;
    /// <summary>
    /// Added to every proxy vertex's distance from the origin.
    /// </summary>
    public float ProxyMeshSizeAdjust;
    public TextureSize ProxyCubeMapSize = TextureSize._128;
    [HideInInspector]
    public RenderTexture ProxyCubeMap;
    public int ProxyCubeMapVersion = 0;
    public bool ProxyCubeMapValid = false;
    int _proxyFaceProgress = 0;

    Material _proxyMaterial;

    public TextureSize GIMapSize = TextureSize._4096;
    public TextureSize CubeRenderSize = TextureSize._128;
    /// <summary>
    /// Pixel height of one probe cell in the GI map; a cell is twice as wide as it is tall.
    /// </summary>
    public TextureSize GIProbeHalfSphereSize = TextureSize._32;

    /// <summary>
    /// CullingMask is used for scene renders; TraceCullingMask for the origin trace and the probe
    /// raycasts.
    /// </summary>
    public LayerMask CullingMask = (LayerMask)~0;
    public LayerMask TraceCullingMask = (LayerMask)~0;
    public int ProbesToRenderPerFrame = 10;
    public GameObject CubemapRenderer;
    Camera _cameraRenderer;
    Camera _cameraLayoutMap;
    [NonSerialized]
    RenderTexture _giProbeMap;
    [NonSerialized]
    RenderTexture _tempCubeMap;

    public Material DebugGIMap;

    /// <summary>
    /// Creates render targets and configures both cameras; Init(false) keeps the existing GI map
    /// and blit material so regeneration overwrites the old probe data in place.
    /// </summary>
    void Init(bool initAll = true)
    {
        // 32-bit float channels keep lighting values above 1.
        RenderTextureFormat renderFormat = RenderTextureFormat.ARGBFloat;
        bool enableDepth = false;

        // Recreated on every Init, including the one during regeneration, so the proxy cube map
        // must be rendered again before probes can use it.
        if (UseProxyOptimization)
        {
            ProxyCubeMap = new RenderTexture((int)ProxyCubeMapSize, (int)ProxyCubeMapSize, enableDepth ? 24 : 0, renderFormat, RenderTextureReadWrite.Linear);
            ProxyCubeMap.dimension = TextureDimension.Cube;
            ProxyCubeMap.useMipMap = true;
            ProxyCubeMap.filterMode = FilterMode.Trilinear;

            ProxyCubeMapValid = false;
            _proxyFaceProgress = 0;
        }

        if (initAll)
        {
            _curGIMapSize = GIMapSize;
            _giProbeMap = new RenderTexture((int)_curGIMapSize, (int)_curGIMapSize, enableDepth ? 24 : 0, renderFormat, RenderTextureReadWrite.Linear);
            // Mips are built explicitly with GenerateMips once the final sweep finishes.
            _giProbeMap.autoGenerateMips = false;
            _giProbeMap.useMipMap = UseMipmaps;
            _giProbeMap.filterMode = FilterMode.Bilinear;

            _blitMat = new Material(RenderTools.LoadShader("Shaders/GIMoveToGIMap"));
        }

        // Receives one probe at a time before it is copied into the GI map.
        _tempCubeMap = new RenderTexture((int)CubeRenderSize, (int)CubeRenderSize, enableDepth ? 24 : 0, renderFormat, RenderTextureReadWrite.Linear);
        _tempCubeMap.dimension = TextureDimension.Cube;
        _tempCubeMap.useMipMap = true;
        _tempCubeMap.filterMode = FilterMode.Trilinear;

        // The cube camera stays disabled and is only driven through RenderToCubemap; the 90 degree
        // field of view matches one cube face.
        _cameraRenderer = CubemapRenderer.GetComponent<Camera>();
        if(_cameraRenderer == null)
        {
            _cameraRenderer = CubemapRenderer.AddComponent<Camera>();
        }
        _cameraRenderer.hideFlags = HideFlags.DontSave | HideFlags.HideInHierarchy | HideFlags.HideInInspector;
        _cameraRenderer.clearFlags = CameraClearFlags.Skybox;
        _cameraRenderer.useOcclusionCulling = false;
        _cameraRenderer.allowHDR = true;
        _cameraRenderer.allowMSAA = false;
        _cameraRenderer.enabled = false;
        _cameraRenderer.nearClipPlane = 0.01f;
        _cameraRenderer.renderingPath = RenderingPath.Forward;
        _cameraRenderer.stereoTargetEye = StereoTargetEyeMask.None;
        _cameraRenderer.fieldOfView = 90.0f;
        _cameraRenderer.farClipPlane = 1000.0f;

        // Sits on this object so Unity calls this script's OnPostRender whenever it renders; with
        // culling mask 0 and no clear, rendering it draws no scene objects and keeps the target's
        // contents, leaving only the GL quads to write.
        _cameraLayoutMap = this.gameObject.GetComponent<Camera>();
        if (_cameraLayoutMap == null)
        {
            _cameraLayoutMap = this.gameObject.AddComponent<Camera>();
        }
        _cameraLayoutMap.hideFlags = HideFlags.DontSave | HideFlags.HideInHierarchy | HideFlags.HideInInspector;
        _cameraLayoutMap.clearFlags = CameraClearFlags.Nothing;
        _cameraLayoutMap.orthographic = true;
        _cameraLayoutMap.orthographicSize = 10;

        _cameraLayoutMap.cullingMask = 0;
        _cameraLayoutMap.allowHDR = true;
        _cameraLayoutMap.allowMSAA = false;
        _cameraLayoutMap.enabled = false;

        _cameraLayoutMap.stereoTargetEye = StereoTargetEyeMask.None;

        if (DebugGIMap != null)
        {
            DebugGIMap.SetTexture("_MainTex", _giProbeMap);
        }
        Shader.SetGlobalTexture("_GIProbesRead", _giProbeMap);
        // With the defaults 32 / 4096 = 1/128, the height of one probe cell as a fraction of the
        // GI map.
        var newScale = (((float)(int)GIProbeHalfSphereSize / (float)(int)GIMapSize));
        Shader.SetGlobalFloat("_GIProbesHemiSphereSize", newScale);

        // Because _probeList is cleared here, the regeneration in Update always allocates new
        // ProbeInfo objects and restarts _UsedProbes and _GIOriginSum.
        _writeGIOrigin = Vector3.one;
        _probeList = null;
    }
    /// <summary>
    /// Builds every resource and enables the GI keyword; OnDisable undoes both.
    /// </summary>
    void OnEnable()
    {
        Init(true);
        Shader.EnableKeyword("_TS_USE_GI_ON");
    }

    /// <summary>
    /// clearAll false keeps the GI map and its global binding, while the proxy and temporary cube
    /// maps are always freed.
    /// </summary>
    void DestroyResources(bool clearAll = true)
    {
        if(DebugGIMap != null)
        {
            DebugGIMap.SetTexture("_MainTex", null);
        }

        if (ProxyCubeMap)
        {
            ProxyCubeMap.Release();
            DestroyImmediate(ProxyCubeMap);
            ProxyCubeMap = null;
        }
        if (_giProbeMap && clearAll)
        {
            Shader.SetGlobalTexture("_GIProbesRead", null);
            _giProbeMap.Release();
            DestroyImmediate(_giProbeMap);
            _giProbeMap = null;
        }
        if (_tempCubeMap)
        {
            _tempCubeMap.Release();
            DestroyImmediate(_tempCubeMap);
            _tempCubeMap = null;
        }
    }

    void OnDisable()
    {
        Shader.DisableKeyword("_TS_USE_GI_ON");
        DestroyResources();
    }
    /// <summary>
    /// Maps -1, 0 and 1 onto -1, 0 and 1: for x = 1, A = pi/3 gives 1.5 - 0.5 = 1. Input outside -1
    /// to 1 yields NaN from Mathf.Acos.
    /// </summary>
    float smoothstepc0i(float x)
    {
        var A = 1.0f/3.0f * Mathf.Acos(-x);
        return Mathf.Sqrt(3.0f) * Mathf.Sin(A) - Mathf.Cos(A);
    }

    /// <summary>
    /// Returns a size by size grid of unnormalized directions, size = 3 + 2N, laid out as an
    /// unfolded octahedron: corners +Z, centre -Z, edge midpoints +Y, -X, +X and -Y. The duplicates
    /// array marks border cells whose direction repeats another cell's.
    /// </summary>
    Vector3[] generateOctahedron3DPoints(int N, out int stride, out int[] duplicates)
    {
        // For N = 1: size 5, m = 2, 25 cells.
        int size = 3 + N * 2;
        stride = size;
        int m = N + 1;
        int szm1 = size - 1;
        Vector3[] tile = new Vector3[size * size];

        // All four corners are the +Z pole.
        tile[szm1 + szm1 * size] = new Vector3(0, 0, 1);
        tile[0 + szm1 * size] = new Vector3(0, 0, 1);
        tile[0 + 0 * size] = new Vector3(0, 0, 1);
        tile[szm1 + 0 * size] = new Vector3(0, 0, 1);

        // northern hemisphere
        tile[m + 0 * size] = new Vector3(0, 1, 0);
        tile[0 + m * size] = new Vector3(-1, 0, 0);
        tile[m + m * size] = new Vector3(0, 0, -1);
        tile[szm1 + m * size] = new Vector3(1, 0, 0);

        // opposite point
        tile[0 + szm1 * size + m] = new Vector3(0, -1, 0);

        // each tuple describes placement (stride) and rasterization direction of each triangle
        int[] rasterizeOptions = {
            0, 1, 1, szm1,
            -1, 1, szm1 * size,
            1, -1, szm1 + szm1 * size,
            -1, -1, m + m * size,
            -1, -1, m + m * size,
            -1, 1, m + m * size,
            1, 1, m + m * size,
            1, -1
        };

        // Each triple is start cell, column step and row step; the first four triangles start at
        // corners, the last four at the centre. Legs are m cells long, and cells already set are
        // skipped, so shared edges are filled once.
        int triangleMaxPixel = N + 2;
        for (int rasterizeIdx = 0; rasterizeIdx < rasterizeOptions.Length; rasterizeIdx += 3)
        {
            int start = rasterizeOptions[rasterizeIdx + 0];
            int dir1 = rasterizeOptions[rasterizeIdx + 1];
            int dir2 = rasterizeOptions[rasterizeIdx + 2];

            for (int a2 = 0; a2 < triangleMaxPixel; a2++)
            {
                for (int a1 = 0; a1 < triangleMaxPixel - a2; a1++)
                {
                    int p = start + dir1 * a1 + dir2 * a2 * size;

                    if (tile[p] == Vector3.zero)
                    {
                        // Barycentric weights; for N = 1, cell (1,0) of the first triangle is
                        // 0.5*(0,0,1) + 0.5*(0,1,0) = (0,0.5,0.5), normalized later in Update.
                        float u = (float)a1 / (float)(triangleMaxPixel - 1);
                        float v = (float)a2 / (float)(triangleMaxPixel - 1);
                        Vector3 linearInterp = (1.0f - u - v) * tile[start];
                        linearInterp += u * tile[start + dir1 * m];
                        linearInterp += v * tile[start + dir2 * m * size];
                        tile[p] = linearInterp;
                    }
                }
            }
        }
        // -1 marks a cell that owns its direction; otherwise the entry is the cell index holding
        // the same direction across the fold.
        duplicates = new int[size * size];
        for (int i = 0; i < duplicates.Length; i++)
        {
            duplicates[i] = -1;
        }
        // The other three corners refer to cell 0.
        duplicates[szm1] = 0;
        duplicates[szm1 + szm1 * size] = 0;
        duplicates[(szm1) * size] = 0;
        // Border cells mirror across each edge midpoint; for N = 1, size 5: 3 to 1, 15 to 5, 21 to
        // 23, 19 to 9. Bottom-row cells point to higher indices, which Update resolves in a second
        // pass.
        for (int i = 0; i < N; i++)
        {
            duplicates[size - 2 - i] = 1 + i;
            duplicates[(size - 2 - i) * size] = (1 + i) * size;
            duplicates[1 + i + size * szm1] = size - 2 - i + size * szm1;
            duplicates[(size - 2 - i) * size + szm1] = (1 + i) * size + szm1;
        }
        return tile;
    }
    /// <summary>
    /// With 198 probes, MaxTransferCount 4 and 99 rendered: 0.5 for the first transfer alone, 99 /
    /// 792 = 0.125 overall. Returns 0 before any grid exists.
    /// </summary>
    public float GetProgress(bool onlyFirstTransfer)
    {
        if (_CurrentNonDuplicateIds.Count == 0)
        {
            return 0;
        }

        if (onlyFirstTransfer)
        {
            return Mathf.Clamp01(_progressCount / (float)(_CurrentNonDuplicateIds.Count));
        }
        else
        {
            return (_progressCount / (float)(_CurrentNonDuplicateIds.Count * MaxTransferCount));
        }
    }
    /// <summary>
    /// Fills the one-cell border of the padded grid (side s, last = s - 1) with reversed copies of
    /// the second inner row or column, so the 3 by 3 stencil at grid edges reads values from across
    /// the fold.
    /// </summary>
    void copyframe(ref float[] dists, int last, int s)
    {
        for (int i = 1; i < s - 1; i++)
        {
            dists[i] = dists[last - i + 2 * s];
            dists[i + last * s] = dists[last - i + (last - 2) * s];
        }
        for (int i = 0; i < s; i++)
        {
            dists[i * s] = dists[2 + (last - i) * s];
            dists[last + i * s] = dists[last - 2 + (last - i) * s];
        }
        // Border cells beside grid corners take grid cell (0,0), the direction all four corners
        // share.
        dists[last - 1] = dists[1 + s];
        dists[(last - 1) * s] = dists[1 + s];
        dists[last - 1 + (last - 1) * s] = dists[1 + s];
    }

    /// <summary>
    /// Smooths probe distances on a grid padded by one cell, then writes them back to owning
    /// probes.
    /// </summary>
    void SmoothProbeDists(int iterations)
    {
        int s = _probeStride + 2;
        int last = s - 1;
        var orgDists = new float[s * s];
        var dists = new float[s * s];
        var next_dists = new float[s * s];
        for (int i = 0; i < _probeStride; i++)
        {
            for (int j = 0; j < _probeStride; j++)
            {
                ProbeInfo p = _probeList[j + i * _probeStride];
                // A duplicate reads its owner's distance so both sides of a fold agree.
                if (p.IsDuplicate())
                {
                    p = _probeList[p.DuplicateRef];
                }

                dists[1 + j + (1 + i) * s] = p.Dist;
            }
        }
        // Distances on entry, already clamped, act as an upper bound.
        for (int i = 0; i < dists.Length; i++)
        {
            orgDists[i] = dists[i];
        }

        for (int iter = 0; iter < iterations; iter++)
        {
            // copy border
            copyframe(ref dists, last, s);
            for (int i = 0; i < _probeStride; i++)
            {
                for (int j = 0; j < _probeStride; j++)
                {
                    var idx = j + 1 + (i + 1) * s;
                    // Blend is 0.6 of the cross average plus 0.4 of the diagonal average; a probe
                    // at 8 with all neighbours at 4 gives 4.8 and 4, so 4.48. The min below keeps
                    // any probe from moving outward past its entry distance.
                    float avg = (dists[idx] + dists[idx + 1] + dists[idx - 1] + dists[idx + s] + dists[idx - s]) / 5.0f;
                    float avg2 = (dists[idx + 1 + s] + dists[idx - 1 - s] + dists[idx - 1 + s] + dists[idx + 1 - s]) / 4.0f;

                    next_dists[idx] = Mathf.LerpUnclamped(avg, avg2, 0.4f);
                    next_dists[idx] = Mathf.Min(next_dists[idx], orgDists[idx]);
                }
            }
            // Swap buffers; copyframe refreshes the border of the new current buffer next
            // iteration.
            var t = dists;
            dists = next_dists;
            next_dists = t;
        }

        for (int i = 0; i < _probeStride; i++)
        {
            for (int j = 0; j < _probeStride; j++)
            {
                ProbeInfo p = _probeList[j + i * _probeStride];
                if (p.IsDuplicate())
                    continue;
                p.Dist = dists[1 + j + (1 + i) * s];
            }
        }
    }
    /// <summary>
    /// Top-left UV of a grid cell; with the defaults, cell (3,2) maps to (6/128, 2/128).
    /// </summary>
    Vector2 OctohedronMapXYToGIMap(int x, int y)
    {
        var newScale = (((float)(int)GIProbeHalfSphereSize) / (float)((int)GIMapSize));

        Vector2 perGIMp = new Vector2(2 * newScale, 1 * newScale);
        return Vector2.Scale(new Vector2(x, y), perGIMp);
    }

    /// <summary>
    /// With the proxy enabled this stays false until the proxy cube map is complete.
    /// </summary>
    public bool IsRenderingProbes()
    {
        if (UseProxyOptimization)
        {
            return ProxyCubeMapValid && !_allValid;
        }

        return !_allValid;
    }

    /// <summary>
    /// iterations drives the origin trace; floorToIntScale is the snapping step;
    /// MinDelayBetweenRecalc is in real-time seconds.
    /// </summary>
    public int iterations = 2;
    public float floorToIntScale = 0.1f;
    public float MinDelayBetweenRecalc = 2.0f;

    /// <summary>
    /// Starts the sphere at radius 2 and, on each iteration, moves it away from the deepest
    /// overlapping collider and shrinks it by the distance moved. If the radius falls below about
    /// 0.125, the start position is restored.
    /// </summary>
    static void GetDistanceToGeometry(SphereCollider check, LayerMask whichGeometry, int iterations)
    {
        check.radius = 2.0f;
        Vector3 oldPosition = check.transform.position;

        for (int iter = 0; iter < iterations; iter++)
        {
            Vector3 dir;
            float dist;
            var cols = Physics.OverlapSphere(check.transform.position, check.radius, (int)whichGeometry).ToList();
            float mostDist = 0.0f;
            Vector3 mostDir = Vector3.forward;
            for (int i = 0; i < cols.Count; i++)
            {
                var col = cols[i];
                if (col == (Collider)check)
                {
                    continue;
                }
                // Penetration of each other collider against the sphere; only the deepest is kept.
                Physics.ComputePenetration(col, col.gameObject.transform.position, col.gameObject.transform.rotation, check, check.gameObject.transform.position, check.gameObject.transform.rotation, out dir, out dist);
                if (dist > mostDist)
                {
                    mostDist = dist;
                    mostDir = dir;
                }
            }

            // Nothing overlapping means the current position stands.
            if (cols.Count == 0)
            {
                return;
            }

            // Moves half of 1.01 times the depth: a 0.4 penetration moves 0.202 and shrinks radius
            // 2 to 1.798.
            Vector3 restrain = -1.01f * mostDist * mostDir;
            restrain *= 0.5f;
            check.transform.position += restrain;
            check.radius -= restrain.magnitude;
            if (check.radius < 0.125001)
            {
                check.radius = 0.125f;
                check.transform.position = oldPosition;
                return;
            }
        }
    }

    /// <summary>
    /// One grid cell. Pos is in world space, Dir is unit length, Dist is the clamped and smoothed
    /// hit distance, and OrgDist is the raw hit distance. Valid means rendered in the current
    /// sweep, InUse means counted in _UsedProbes, and GIOrigin holds the origin at its last render.
    /// </summary>
    class ProbeInfo
    {
        public Vector3 Pos;
        public Vector3 Dir;

        public float Dist;
        public float OrgDist;
        public int DuplicateRef;
        /// <summary>
        /// Every GI map UV this probe writes: its own cell plus the cells that duplicate it.
        /// </summary>
        public List<Vector2> GIMapUVPos = new List<Vector2>();

        public bool Valid = false;
        public bool InUse = false;

        public Vector3 GIOrigin;

        public bool IsDuplicate()
        {
            return !(DuplicateRef == -1);
        }
    }
    ProbeInfo[] _probeList;
    int _probeStride;
    /// <summary>
    /// Set after the final sweep; LateUpdate then stops rendering.
    /// </summary>
    bool _allValid = false;

    /// <summary>
    /// _UsedProbes counts probes rendered since the list was built, and _GIOriginSum sums their
    /// GIOrigin; their mean is sent as _GIProbesOrigin.
    /// </summary>
    int _UsedProbes = 0;
    Vector3 _writeGIOrigin = Vector3.one;
    Vector3 _GIOriginSum = Vector3.zero;
    /// <summary>
    /// Mean hit distance from the last regeneration, or -1 before any.
    /// </summary>
    public float GetGILocalSizeAverage()
    {
        return _averageDist;
    }
    /// <summary>
    /// Starting at -100 keeps the first request from being throttled.
    /// </summary>
    float _lastRequestTime = -100.0f;
    private float _averageDist = -1.0f;
    bool _forcedTrig = false;
    /// <summary>
    /// Publishes global GI values each frame, regenerates the probe set when needed, and keeps the
    /// proxy and light injection meshes placed.
    /// </summary>
    private void Update()
    {
        Vector3 newOrigin = gameObject.transform.position;
        Shader.SetGlobalFloat("_GlobalGIAmount", BaseGIAmount);
        Shader.SetGlobalFloat("_GlobalGIGain", BaseGIGain);
        // While no probe of the current set has been rendered, the global origin keeps its
        // previous value.
        if (_UsedProbes != 0)
        {
            Shader.SetGlobalVector("_GIProbesOrigin", new Vector4(_GIOriginSum.x / _UsedProbes, _GIOriginSum.y / _UsedProbes, _GIOriginSum.z / _UsedProbes, 0));
        }

        if(RenderNow)
        {
            RenderNow = false;
            _forcedTrig = true;
        }

        bool requestNewGen = false;
        requestNewGen = _forcedTrig;
        // Compared against the unsnapped position, with a 0.25 unit threshold.
        requestNewGen |= (gameObject.transform.position - _writeGIOrigin).magnitude > 0.25f;

        var current = Time.realtimeSinceStartup;
        var deltaTime = current - _lastRequestTime;
        // While throttled, the request stays pending because _forcedTrig and the distance persist.
        bool end = deltaTime < MinDelayBetweenRecalc;

        if (requestNewGen && !end)
        {
            TraceSphere.SetActive(true);
            TraceSphere.transform.position = newOrigin;
            var col = TraceSphere.GetComponent<SphereCollider>();
            GetDistanceToGeometry(col, TraceCullingMask, iterations);
            newOrigin = TraceSphere.transform.position;
            TraceSphere.SetActive(false);

            // Snaps down to multiples of floorToIntScale: with 0.1, 1.234 becomes 1.2 and -0.05
            // becomes -0.1.
            newOrigin = new Vector3(Mathf.Floor(newOrigin.x / floorToIntScale) * floorToIntScale,
                Mathf.Floor(newOrigin.y / floorToIntScale) * floorToIntScale,
                Mathf.Floor(newOrigin.z / floorToIntScale) * floorToIntScale);

            // Returning here also skips the mesh placement at the end of Update.
            if (_forcedTrig == false && newOrigin == _writeGIOrigin)
            {
                return;
            }
            _forcedTrig = false;
            // A sphere left at radius 2 gives scale 0.5; at radius 0.5 it gives 0.25.
            LightInjectionMesh.transform.localScale = Vector3.one * Mathf.Min(0.5f, col.radius * 0.5f);
            _lastRequestTime = current;

            // Frees and rebuilds the proxy and temporary cube maps, keeping the GI map.
            DestroyResources(false);
            Init(false);

            _writeGIOrigin = newOrigin;

            // At Quality 1 and the defaults, N = 30 and stride 63, so rows fill 63/128 of the
            // height, just under the second copy at +0.5, and columns fill 126/128 of the width.
            var maxHalfDimension = Mathf.FloorToInt((Quality) * 0.234375f * (int)GIMapSize / (int)GIProbeHalfSphereSize);

            Shader.SetGlobalFloat("_GIProbesN", maxHalfDimension);

            int[] duplicates = null;
            Vector3[] tilePoints = generateOctahedron3DPoints(maxHalfDimension, out _probeStride, out duplicates);

            int tilePointsSize = _probeStride * _probeStride;

            // Always null here after Init, so a new list is built.
            if (_probeList == null || _probeList.Length != tilePointsSize)
            {
                _probeList = new ProbeInfo[tilePointsSize];

                _UsedProbes = 0;
                _GIOriginSum = Vector3.zero;
            }
            int actualPix = 0;
            float avgDist = 0.0f;
            for (int ds = 0; ds < tilePointsSize; ds++)
            {
                if (_probeList[ds] == null)
                {
                    _probeList[ds] = new ProbeInfo();
                }
                _probeList[ds].DuplicateRef = duplicates[ds];

                if (_probeList[ds].IsDuplicate())
                    continue;

                ProbeInfo p = _probeList[ds];

                RaycastHit hit = default(RaycastHit);
                p.Dir = tilePoints[ds].normalized;
                // A miss stores 1e10, which the clamp below lowers to twice the mean.
                if (tilePoints[ds] != Vector3.zero &&
                    RaycastWrapper.Raycast(newOrigin, tilePoints[ds].normalized, out hit, (int)TraceCullingMask))
                {
                    p.Dist = (hit.point - newOrigin).magnitude;
                    p.OrgDist = p.Dist;
                    avgDist += p.Dist;
                    actualPix++;
                }
                else
                {
                    p.Dist = 1e10f;
                }
                // Starts with the probe's own cell; duplicates append theirs later.
                p.GIMapUVPos.Clear();
                p.GIMapUVPos.Add(OctohedronMapXYToGIMap(ds % _probeStride, ds / _probeStride));
            }
            // The tiny term avoids dividing by zero; hits at 3, 5 and 4 give mean 4 and clamp 8.
            // With no hits, the clamp is near zero and every probe sits about 0.1 behind the
            // origin.
            _averageDist = avgDist = avgDist / (actualPix + 1e-5f);
            float distanceClamp = _averageDist * 2.0f;

            for (int ds = 0; ds < tilePointsSize; ds++)
            {
                ProbeInfo p = _probeList[ds];
                if (tilePoints[ds] == Vector3.zero)
                {
                    Debug.Log("This should not happen");
                }

                if (_probeList[ds].IsDuplicate())
                    continue;
                p.Dist = Mathf.Min(p.Dist, distanceClamp);
            }

            if (SmoothProbePositions != 0.0f)
            {
                // Stride 15 and 0.5 give floor(0.02 * 0.5 * 225) = 2 passes.
                var iterations = Mathf.FloorToInt(0.02f * SmoothProbePositions * Mathf.Pow(_probeStride, 2));
                SmoothProbeDists(iterations);
            }

            _CurrentDuplicateToNonDuplicateIdMap.Clear();
            _CurrentNonDuplicateIds.Clear();
            for (int ds = 0; ds < tilePointsSize; ds++)
            {
                ProbeInfo p = _probeList[ds];
                if (_probeList[ds].IsDuplicate())
                {
                    int refId = _probeList[ds].DuplicateRef;

                    // The owner also writes this cell, so both sides of a fold get the same data.
                    _probeList[refId].GIMapUVPos.Add(OctohedronMapXYToGIMap(ds % _probeStride, ds / _probeStride));
                    // Owners that come later in the scan, as on the bottom row, are not yet
                    // mapped; -1 is patched in the next loop.
                    if (refId < _CurrentDuplicateToNonDuplicateIdMap.Count)
                    {
                        _CurrentDuplicateToNonDuplicateIdMap.Add(_CurrentDuplicateToNonDuplicateIdMap[refId]);
                    }
                    else
                    {
                        _CurrentDuplicateToNonDuplicateIdMap.Add(-1);
                    }
                }
                else
                {
                    // 0.1 units short of the hit, on the origin side of the surface.
                    p.Pos = newOrigin + p.Dir * (p.Dist - 0.1f);
                    // Cleared so the next sweep renders the probe at its new position.
                    p.Valid = false;

                    _CurrentDuplicateToNonDuplicateIdMap.Add(_CurrentNonDuplicateIds.Count);
                    _CurrentNonDuplicateIds.Add(ds);

                }
            }
            for (int ds = 0; ds < tilePointsSize; ds++)
            {
                if (_CurrentDuplicateToNonDuplicateIdMap[ds] == -1)
                {
                    _CurrentDuplicateToNonDuplicateIdMap[ds] = _CurrentDuplicateToNonDuplicateIdMap[_probeList[ds].DuplicateRef];
                    if (_CurrentDuplicateToNonDuplicateIdMap[ds] == -1)
                    {
                        Debug.LogError("GIRenderer() Unexpected point reached");
                    }
                }
            }
            // Vertices are relative to ProxyMeshTarget, which the end of Update places at
            // _writeGIOrigin.
            if (UseProxyOptimization)
            {
                Mesh m = new Mesh();
                var vertices = new Vector3[_CurrentNonDuplicateIds.Count];

                var normals = new Vector3[_CurrentNonDuplicateIds.Count];
                for (int i = 0; i < vertices.Length; i++)
                {
                    int x = _CurrentNonDuplicateIds[i];
                    // OrgDist 6, Dist 4 and ProxyUseProbeSmoothing 0.5 give radius 5 plus
                    // ProxyMeshSizeAdjust.
                    vertices[i] = _probeList[x].Dir * (Mathf.Lerp(_probeList[x].OrgDist, _probeList[x].Dist, ProxyUseProbeSmoothing) + ProxyMeshSizeAdjust);
                    normals[i] = vertices[i].normalized;

                }
                // Equals N + 1, the centre row and column.
                int hpSz = _probeStride / 2;
                int[] trisUse = new int[(_probeStride - 1) * (_probeStride - 1) * 6];
                for (int i = 0; i < _probeStride - 1; i++)
                {
                    for (int j = 0; j < _probeStride - 1; j++)
                    {
                        // Six indices per quad, with quads row-major and stride - 1 wide; stride
                        // 15 gives 196 quads and 1176 indices.
                        int idx = (j + (i * ((_probeStride - 1)))) * 6;
                        // Top-left and bottom-right quadrants split along the anti-diagonal and
                        // the rest along the main diagonal, matching the direction of the diamond
                        // edge in each quadrant.
                        if (((j < hpSz) && (i < hpSz)) || ((j >= hpSz) && (i >= hpSz)))
                        {
                            trisUse[idx] = _CurrentDuplicateToNonDuplicateIdMap[j + i * _probeStride];
                            trisUse[idx + 1] = _CurrentDuplicateToNonDuplicateIdMap[j + (i + 1) * _probeStride];
                            trisUse[idx + 2] = _CurrentDuplicateToNonDuplicateIdMap[j + 1 + i * _probeStride];
                            trisUse[idx + 3] = _CurrentDuplicateToNonDuplicateIdMap[j + 1 + i * _probeStride];
                            trisUse[idx + 4] = _CurrentDuplicateToNonDuplicateIdMap[j + (i + 1) * _probeStride];
                            trisUse[idx + 5] = _CurrentDuplicateToNonDuplicateIdMap[j + 1 + (i + 1) * _probeStride];
                        }
                        else
                        {
                            trisUse[idx] = _CurrentDuplicateToNonDuplicateIdMap[j + i * _probeStride];
                            trisUse[idx + 1] = _CurrentDuplicateToNonDuplicateIdMap[j + 1 + (i + 1) * _probeStride];
                            trisUse[idx + 2] = _CurrentDuplicateToNonDuplicateIdMap[j + 1 + i * _probeStride];
                            trisUse[idx + 3] = _CurrentDuplicateToNonDuplicateIdMap[j + i * _probeStride];
                            trisUse[idx + 4] = _CurrentDuplicateToNonDuplicateIdMap[j + (i + 1) * _probeStride];
                            trisUse[idx + 5] = _CurrentDuplicateToNonDuplicateIdMap[j + 1 + (i + 1) * _probeStride];
                        }
                    }
                }
                m.vertices = vertices;
                m.triangles = trisUse;
                m.normals = normals;

                if (ProxyMeshTarget.GetComponent<MeshFilter>() == null)
                {
                    ProxyMeshTarget.AddComponent<MeshFilter>();
                }
                ProxyMeshTarget.GetComponent<MeshFilter>().mesh = m;

                if (_proxyMaterial == null)
                {
                    _proxyMaterial = new Material(RenderTools.LoadShader("Shaders/GIProxy"));
                }
                // The proxy shader samples the scene cube map.
                _proxyMaterial.SetTexture("_Cube", ProxyCubeMap);

                if (ProxyMeshTarget.GetComponent<MeshRenderer>() == null)
                {
                    ProxyMeshTarget.AddComponent<MeshRenderer>();
                }
                ProxyMeshTarget.GetComponent<MeshRenderer>().material = _proxyMaterial;
            }

            // restart
            if (_progress == progressStart)
            {
                _progress = progressStart;
            }
            else
            {
                _progress = (_progress + 1) % _CurrentNonDuplicateIds.Count - 1;
            }
            _progressCount = 0;
            _progressTransfer = 0;
            _allValid = false;

            ProxyCubeMapValid = false;
            _proxyFaceProgress = 0;
        }

        // Runs every frame; LightInjectionMesh follows newOrigin, the raw position unless a
        // regeneration just ran.
        if (UseProxyOptimization)
        {
            ProxyMeshTarget.transform.position = _writeGIOrigin;
            LightInjectionMesh.transform.position = newOrigin;

        }
    }

    /// <summary>
    /// Draws a two-unit cross at the GI origin, plus probe spheres when Gismos is set.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.DrawLine(_writeGIOrigin - new Vector3(1, 0, 0), _writeGIOrigin + new Vector3(1, 0, 0));
        Gizmos.DrawLine(_writeGIOrigin - new Vector3(0, 1, 0), _writeGIOrigin + new Vector3(0, 1, 0));
        Gizmos.DrawLine(_writeGIOrigin - new Vector3(0, 0, 1), _writeGIOrigin + new Vector3(0, 0, 1));
        if (_probeList != null && Gismos)
        {
            Gizmos.color = new Color(1.0f, 0.6f, 0.2f, 0.8f);
            float sz = 0.04f;
            foreach (var it in _probeList)
            {
                Gizmos.DrawSphere(it.Pos, sz);
            }
        }
    }

    /// <summary>
    /// Clears Valid on every rendered probe so the next sweep renders all of them again.
    /// </summary>
    void InvalidateProbes()
    {
        for (int i = 0; i < _CurrentNonDuplicateIds.Count; i++)
        {
            _probeList[_CurrentNonDuplicateIds[i]].Valid = false;
        }
    }

    /// <summary>
    /// Renders the layout camera into a temporary target (1920 by 960 for stride 15 and size 32),
    /// then into the GI map. The flag is still set during both renders, so OnPostRender returns
    /// early.
    /// </summary>
    void GenerateFinalProbesByInterpolation()
    {
        var probeInterMap = RenderTexture.GetTemporary(2 * _probeStride * (int)GIProbeHalfSphereSize * 2, 2 * _probeStride * (int)GIProbeHalfSphereSize, 0, _giProbeMap.format);

        Debug.Log("GenerateFinalProbesByInterpolation 1");

        _cameraLayoutMap.targetTexture = probeInterMap;
        _cameraLayoutMap.Render();
        _cameraLayoutMap.targetTexture = null;
        Debug.Log("GenerateFinalProbesByInterpolation 2");


        _cameraLayoutMap.targetTexture = _giProbeMap;
        _cameraLayoutMap.Render();
        _cameraLayoutMap.targetTexture = null;
        Debug.Log("GenerateFinalProbesByInterpolation 3");
        RenderTexture.ReleaseTemporary(probeInterMap);
    }

    /// <summary>
    /// The first buffer runs before opaque geometry with probe settings, and the second runs after
    /// everything to restore the values the main view uses. Both are detached right after the
    /// render.
    /// </summary>
    void RenderCubeMap(Vector3 pos, float GIAmt, RenderTexture dest, int faceMask = (1 << 6) - 1)
    {
        CubemapRenderer.transform.position = pos;
        _cmdBuffers[0].SetGlobalVector("_GIProbesOrigin", new Vector4(_writeGIOrigin.x, _writeGIOrigin.y, _writeGIOrigin.z, 0));
        _cmdBuffers[1].SetGlobalVector("_GIProbesOrigin", _UsedProbes == 0 ? new Vector4(_writeGIOrigin.x, _writeGIOrigin.y, _writeGIOrigin.z, 0) : new Vector4(_GIOriginSum.x / _UsedProbes, _GIOriginSum.y / _UsedProbes, _GIOriginSum.z / _UsedProbes, 0));
        _cmdBuffers[0].SetGlobalFloat("_GlobalGIAmount", GIAmt);
        _cmdBuffers[1].SetGlobalFloat("_GlobalGIAmount", BaseGIAmount);
        _cmdBuffers[0].EnableShaderKeyword("_GI_PROBE_RENDER");
        _cmdBuffers[1].DisableShaderKeyword("_GI_PROBE_RENDER");
        // Only the first sweep disables GI in the shaders.
        if (_progressTransfer == 0)
        {
            _cmdBuffers[0].EnableShaderKeyword("_DISABLE_GI");
            _cmdBuffers[1].DisableShaderKeyword("_DISABLE_GI");
        }
        _cameraRenderer.AddCommandBuffer(CameraEvent.BeforeForwardOpaque, _cmdBuffers[0]);
        _cameraRenderer.AddCommandBuffer(CameraEvent.AfterEverything, _cmdBuffers[1]);

        // The default mask 63 renders all six faces.
        _cameraRenderer.RenderToCubemap((dest), faceMask);
        _cameraRenderer.RemoveCommandBuffers(CameraEvent.BeforeForwardOpaque);
        _cameraRenderer.RemoveCommandBuffers(CameraEvent.AfterEverything);
    }

    CommandBuffer[] _cmdBuffers;
    /// <summary>
    /// Renders probes for the current sweep within the per-frame budget, advances sweeps, and marks
    /// the map complete after the last one.
    /// </summary>
    private void LateUpdate()
    {
        if(_cmdBuffers == null)
        {
            _cmdBuffers = new CommandBuffer[2];
        }

        // Fresh buffers each frame, so commands from earlier frames never carry over.
        _cmdBuffers[0] = new CommandBuffer();
        _cmdBuffers[1] = new CommandBuffer();

        if (_readyToGenerateByInterpolation)
        {
            GenerateFinalProbesByInterpolation();
            _readyToGenerateByInterpolation = false;

            if (UseMipmaps)
            {
                _giProbeMap.GenerateMips();
            }
            _allValid = true;
            return;
        }

        if (_allValid || _probeList == null)
            return;

        var pRendered = ProbesToRenderPerFrame;
        int find = 0;
        int alwaysTerminate = 0;
        // Caps visits at twice the probe count per frame; alwaysTerminate counts visits since the
        // last sweep change.
        while (find < _CurrentNonDuplicateIds.Count * 2)
        {
            // A whole sweep has been visited: start the next one or finish.
            if (alwaysTerminate >= _CurrentNonDuplicateIds.Count)
            {
                if (_progressTransfer < MaxTransferCount - 1)
                {
                    alwaysTerminate = 0;
                    InvalidateProbes();
                    _progressTransfer++;
                    ProxyCubeMapValid = false;
                    _proxyFaceProgress = 0;
                    // -1 so the next increment starts at probe 0.
                    _progress = -1;

                    continue;
                }
                else
                {
                    if (GenerateByInterpolation)
                    {
                        _readyToGenerateByInterpolation = true;
                        break;
                    }

                    if (UseMipmaps)
                    {
                        _giProbeMap.GenerateMips();
                    }
                    _allValid = true;
                    break;
                }
            }

            // With MaxTransferCount 4, sweeps use t = 0, 1/3, 2/3 and 1.
            float amt = Mathf.Lerp(RenderGIMinAmount, RenderGIMaxAmount, ((_progressTransfer / ((float)MaxTransferCount - 1.0f))));
            if (UseProxyOptimization)
            {
                LightInjectionMesh.layer = ProxyMeshTarget.layer;
                int cullMaskNoProxyMesh = 1 << ProxyMeshTarget.layer;
                if (!ProxyCubeMapValid)
                {
                    _cameraRenderer.cullingMask = (int)CullingMask;
                    // One face per frame; probe rendering waits until all six are done.
                    RenderCubeMap(_writeGIOrigin, amt, ProxyCubeMap, 1 << _proxyFaceProgress);
                    _proxyFaceProgress = _proxyFaceProgress + 1;
                    if (_proxyFaceProgress < 6)
                    {
                        return;
                    }
                    ProxyCubeMapValid = true;
                    ProxyCubeMapVersion = ProxyCubeMapVersion + 1;
                }
                // Probes then see only the proxy layer, and the light injection mesh was moved
                // onto it.
                _cameraRenderer.cullingMask = cullMaskNoProxyMesh;

            }
            else
            {
                _cameraRenderer.cullingMask = (int)CullingMask;
            }

            _progress = _progress + 1; // always try to render next one
            if (_progress >= _CurrentNonDuplicateIds.Count)
            {
                _progress = 0;
            }

            ProbeInfo p = _probeList[_CurrentNonDuplicateIds[_progress]];
            // A probe already rendered in this sweep is skipped but still counts as visited.
            if (p.IsDuplicate())
            {
                find++;
                alwaysTerminate++;
                continue;
            }
            if (p.Valid)
            {
                find++;
                alwaysTerminate++;
                continue;
            }

            RenderCubeMap(p.Pos, amt, _tempCubeMap);


            // Move rendered cube map to GI map!
            _blitMat.SetTexture("_Cube", _tempCubeMap);

            _blitMat.SetFloat("_DistanceFromGIOrigin", (p.Pos - _writeGIOrigin).magnitude);
            // Rendering the layout camera triggers OnPostRender, which reads _progress, so
            // _progress must still point at this probe.
            _cameraLayoutMap.targetTexture = _giProbeMap;
            _cameraLayoutMap.Render();

            _cameraLayoutMap.targetTexture = null;

            p.Valid = true;
            _progressCount++;

            // Each probe is counted once; a re-render swaps its old origin in the sum for the
            // current one.
            if (!p.InUse)
            {
                p.InUse = true;
                _UsedProbes++;
            }
            else
            {
                _GIOriginSum -= p.GIOrigin;
            }
            _GIOriginSum += _writeGIOrigin;
            p.GIOrigin = _writeGIOrigin;

            pRendered--;

            // The loop breaks after ProbesToRenderPerFrame + 1 renders: 11 for the default 10.
            if (pRendered < 0)
            {
                break;
            }

            find++;
            alwaysTerminate++;
        }
        _cmdBuffers[0] = null;
        _cmdBuffers[1] = null;
    }

    /// <summary>
    /// Runs after the layout camera renders and draws the current probe into each of its GI map
    /// cells.
    /// </summary>
    void OnPostRender()
    {
        if (_readyToGenerateByInterpolation)
        {
            Debug.Log("OnPostRender() _readyToGenerateByInterpolation");
            return;
        }
        // Skips when no probe has been rendered yet or _progress is out of range.
        if (_probeList != null && _progress >= 0 && _progress < _CurrentNonDuplicateIds.Count)
        {
            foreach (var pt in _probeList[_CurrentNonDuplicateIds[_progress]].GIMapUVPos)
            {
                // j = 0 draws at the cell with ReflectionLod; j = 1 draws 0.5 higher with
                // AmbientLod.
                for (int j = 0; j < 2; j++)
                {
                    var newScale = (((float)(int)GIProbeHalfSphereSize) / (float)((int)GIMapSize));
                    Vector2 perGIMp = new Vector2(2 * newScale, 1 * newScale);
                    _blitMat.SetFloat("_Lod", j == 0 ? ReflectionLod : AmbientLod);
                    _blitMat.SetPass(0);
                    GL.PushMatrix();
                    // LoadOrtho makes 0 to 1 span the target, matching the UVs from
                    // OctohedronMapXYToGIMap.
                    GL.LoadOrtho();
                    GL.Begin(GL.QUADS);

                    Vector2 xy = pt + new Vector2(0, j * 0.5f);

                    // Quad size is one cell, 2/128 by 1/128 with the defaults, or 64 by 32 pixels;
                    // texture coordinates run 0 to 1 across it.
                    GL.TexCoord2(0.0f, 0.0f); GL.Vertex3(xy.x, xy.y, -12.0f);
                    GL.TexCoord2(0.0f, 1.0f); GL.Vertex3(xy.x, xy.y + perGIMp.y, -12.0f);
                    GL.TexCoord2(1.0f, 1.0f); GL.Vertex3(xy.x + perGIMp.x, xy.y + perGIMp.y, -12.0f);
                    GL.TexCoord2(1.0f, 0.0f); GL.Vertex3(xy.x + perGIMp.x, xy.y, -12.0f);

                    GL.End();
                    GL.PopMatrix();
                }
            }
        }
    }
}
