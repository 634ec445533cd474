/*
 * Static helpers for Unity rendering: easing curves and step functions, colour formulas, shader
 * keyword toggles, frame-rate-aware smoothing, gizmo objects built from primitive meshes, a
 * multi-ray surface picker, mesh-building helpers, vector/string conversion and texture copies.
 * Most helpers are stateless functions. The gizmo classes share one lifecycle: InitResources must
 * run before Update or Disable, and Cleanup destroys the scene objects. RaycastWithTolerance fills
 * a static plane table through InsertPlane and clears it at the start of each call, so that table
 * is only valid until the next call. The smoother classes keep chains of intermediate values
 * between calls and build on stepTowardsLin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
/// <summary>
/// Only static members and nested helper types; nothing here needs an instance.
/// </summary>
public class RenderTools
{
    // Helper functions

    static public void DestroyCorrectly(UnityEngine.Object obj)
    {
        // Object.Destroy is deferred until the end of the current frame, so the object stays
        // usable in the same frame.
        UnityEngine.Object.Destroy(obj);
    }

    /// <summary>
    /// Each channel is divided by 0xff, giving roughly (1, 0.627, 0.0196, 1).
    /// </summary>
    static public Color WelmeTorOrange = new Color(255f/(float)0xff, 160.0f / (float)0xff, 5.0f / (float)0xff, 0xff / (float)0xff);

    static public Shader LoadShader(string shaderName)
    {
        // Resources.Load returns null when no asset matches; the warning is logged and the null is
        // still returned, so callers must check it.
        Shader ret = Resources.Load<Shader>(shaderName);
        if (ret == null) Debug.LogWarning("Could not find shader " + shaderName);
        return ret;
    }
    static public GameObject createCylinderWithoutCollider(Material mat)
    {
        GameObject ret = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        ret.GetComponent<MeshRenderer>().material = mat;
        // The collider is removed because these meshes are visual only. Object.Destroy is
        // deferred, so the collider still exists until the frame ends.
        UnityEngine.Object.Destroy(ret.GetComponent<Collider>());
        return ret;
    }
    /// <summary>
    /// Unity's primitive cylinder is 2 units tall along its local Y and 1 unit wide. The centre
    /// goes to the midpoint, LookRotation aims local Z along the segment, and Euler(90,0,0) turns
    /// local Y onto that Z axis. Y scale is half the length because of the 2-unit height, and the
    /// radius argument becomes the full width across.
    /// </summary>
    static private void arrangeUnityCylinderAsLineSegment(GameObject o, Vector3 v1, Vector3 v2, float radius)
    {
        o.transform.position = (v2 + v1) * 0.5f;
        o.transform.rotation = Quaternion.LookRotation((v2 - v1).normalized) * Quaternion.Euler(90.0f, 0.0f, 0.0f);
        o.transform.localScale = new Vector3(radius, (v2 - v1).magnitude * 0.5f, radius);
    }
    /// <summary>
    /// A one-parameter easing curve through (0,0), (0.5,a) and (1,1). Example a=0.25, x=0.5:
    /// 0.125/(0.25-0.25-0.5+1)=0.25. With a=0.5 the denominator is 0.5 and the curve is the
    /// identity.
    /// </summary>
    static public float Curve(float x, float a)
    {
        return a * x / (2 * a * x - a - x + 1);
    }
    /// <summary>
    /// Fits a curve through three samples at x=0, 0.5 and 1. Example y0=0, y0_5=1, y1=4: a=0.25,
    /// x=0.5 gives Curve=0.25 and a lerp result of 1. y1 must differ from y0.
    /// </summary>
    static public float CurveFit3(float x, float y0, float y0_5, float y1)
    {
        return Mathf.LerpUnclamped(y0, y1, Curve(x, (y0_5 - y0) / (y1 - y0)));
    }
    /// <summary>
    /// Inverse of CurveFit3: it normalises a value into the y0..y1 range, then applies Curve with
    /// 1-a, which undoes Curve with a. Example, same samples: value 1 normalises to 0.25, and
    /// Curve(0.25,0.75)=0.1875/0.375=0.5.
    /// </summary>
    static public float CurveFit3i(float x, float y0, float y0_5, float y1)
    {
        return Curve((x - y0) / (y1 - y0), 1.0f - (y0_5 - y0) / (y1 - y0));
    }

    /// <summary>
    /// The Vector3 literals convert implicitly to Vector2, keeping x and y.
    /// </summary>
    static public Vector2 TriangleUVA = new Vector3(0f, 1.36602540f);
    static public Vector2 TriangleUVB = new Vector3(0f, -0.36602540f);
    static public Vector2 TriangleUVC = new Vector3(1.5f, 0.5f);

    /// <summary>
    /// Each channel is a closed-form function of x. Red is an exponential offset by a constant,
    /// green rises toward a constant, and blue is a smoothstep of a quadratic, clamped by
    /// Smoothstep's -1..1 range before scaling. Alpha is always 1.
    /// </summary>
    static public Color LinearPlanckianLocusCentered(float x)
    {
        return new Color(
            Mathf.Exp(-x * 2.612f - 1.2985557f) + 0.7270743f,
            1.0183157f - Mathf.Exp((-1 - x) * 4),
            Smoothstep(-1, 1, -0.204207f * x * x + 0.920197f * x - 0.035048f) * 2.1109304f,
            1.0f
        );
    }
    /// <summary>
    /// Channels are built from Curve, Smoothstepc and Smootherstepc of x. Negatives are clamped to
    /// zero. The colour is blended toward narrowGamut by the narrowGamut factor (0 means unchanged,
    /// 1 means fully narrowed, and values outside 0..1 extrapolate because the lerp is unclamped).
    /// Finally each channel is raised to 1/2.2.
    /// </summary>
    static public Color SunAngleToRGB(float x, float narrowGamut)
    {
        Color c = new Color(
            Curve(1 - Mathf.Pow(1 - x, 4), 0.831f) * 0.947f + 0.053f,
            Smoothstepc(1 - Mathf.Pow(1 - Curve(x, 0.92777f), 0.791111f)),
            Smootherstepc(Mathf.Log(1 - Mathf.Pow(1 - x, 0.66666f)) / 4.2867f + 1),
            1.0f
        );
        // The clamping happens before the blend and the power, because Mathf.Pow of a negative
        // base with a fractional exponent gives NaN.
        c.r = Mathf.Max(c.r, 0);
        c.g = Mathf.Max(c.g, 0);
        c.b = Mathf.Max(c.b, 0);
        c = Color.LerpUnclamped(c, RenderTools.narrowGamut(c), narrowGamut);
        c.r = Mathf.Pow(c.r, 1.0f/2.2f);
        c.g = Mathf.Pow(c.g, 1.0f / 2.2f);
        c.b = Mathf.Pow(c.b, 1.0f / 2.2f);
        return c;
    }
    static public void KeywordEnable(Material m, string keyword, bool enable)
    {
        // A null material falls back to the global shader keyword, so one call site can target
        // either one material or every shader.
        if (m == null)
        {
            if (enable) Shader.EnableKeyword(keyword);
            else Shader.DisableKeyword(keyword);
        }
        else if (enable) m.EnableKeyword(keyword);
        else m.DisableKeyword(keyword);
    }
    /// <summary>
    /// Linear ramp from 0 at a to 1 at b, clamped outside. It needs b &gt; a; with a == b, x == a
    /// divides by zero.
    /// </summary>
    static public float Linstep(float a, float b, float x)
    {
        if (x < a) return 0;
        if (x > b) return 1;
        return (x - a) / (b - a);
    }
    /// <summary>
    /// Cubic ease 3y²-2y³ on the clamped ramp. Example a=0, b=1, x=0.25: 0.0625*2.5=0.15625.
    /// </summary>
    static public float Smoothstep(float a, float b, float x)
    {
        if (x < a) return 0;
        if (x > b) return 1;
        float y = (x - a) / (b - a);
        return y * y * (3 - 2 * y);
    }
    /// <summary>
    /// Unclamped Smoothstep core: the caller has already normalised y, and inputs outside 0..1
    /// overshoot.
    /// </summary>
    static public float Smoothstepc(float y)
    {
        return y * y * (3 - 2 * y);
    }
    /// <summary>
    /// Inverts Smoothstepc on 0..1 by solving the cubic with the trigonometric method. Example
    /// x=0.5: 1-2x=0, acos gives π/2, cos(π/6)≈0.866, sqrt(3-2.25)=0.866, result
    /// (1+0.866-0.866)/2=0.5. For x=0 the result is 0.
    /// </summary>
    static public float Smoothstepc_inv(float x)
    {
        x = 1.0f - 2.0f * x;
        float ax = Mathf.Cos(Mathf.Acos(x) / 3.0f);
        return (1.0f + Mathf.Sqrt(3.0f - ax * ax * 3.0f) - ax) / 2.0f;
    }
    /// <summary>
    /// Quintic ease 6y⁵-15y⁴+10y³, whose first and second derivatives are zero at both ends.
    /// </summary>
    static public float Smootherstep(float a, float b, float x)
    {
        if (x < a) return 0;
        if (x > b) return 1;
        float y = (x - a) / (b - a);
        return y * y * y * (y * (y * 6 - 15) + 10);
    }
    static public float Smootherstepc(float y)
    {
        return y * y * y * (y * (y * 6 - 15) + 10);
    }
    static public void KeywordEnable(string keyword, bool enable)
    {
        if (enable) Shader.EnableKeyword(keyword);
        else Shader.DisableKeyword(keyword);
    }
    /// <summary>
    /// Colours are passed by value, so this returns a new Colour and never changes the caller's.
    /// </summary>
    static public Color ReplaceAlpha(Color c, float alpha)
    {
        return new Color(c.r, c.g, c.b, alpha);
    }
    /// <summary>
    /// Combines two 0..1 values so that each one's complement multiplies. Example a=b=0.5 gives
    /// 1-0.25=0.75. A result of 1 is reached if either input is 1.
    /// </summary>
    static public float ReversedMul(float a, float b)
    {
        return 1-(1-a)*(1-b);
    }
    /// <summary>
    /// Moves at most speed*dt toward target and never overshoots. A speed of 0 returns x unchanged.
    /// </summary>
    static public float stepTowardsLin(float x, float target, float speed, float dt)
    {
        if (speed != 0)
        {
            if (target > x) x = Mathf.Min(target, x + speed * dt);
            else x = Mathf.Max(target, x - speed * dt);
        }
        return x;
    }
    static public Vector3 stepTowardsLin(Vector3 x, Vector3 target, float speed, float dt)
    {
        Vector3 diff = target - x;
        float speedDt = speed * dt;
        // Compares squared lengths to avoid a square root; if the step would reach or pass the
        // target, it snaps to the target exactly.
        if (speedDt * speedDt > diff.sqrMagnitude) return target;
        return x + speedDt * diff.normalized;
    }
    static public Quaternion stepTowardsLin(Quaternion x, Quaternion target, float speed, float dt)
    {
        // For quaternions, speed is in degrees per second, since RotateTowards takes a maximum
        // angle step.
        return Quaternion.RotateTowards(x, target, speed * dt);
    }

    static public float stepTowardsExp(float x, float target, float speed, float dt)
    {
        // Covers the fraction 1-e^(-speed*dt) of the remaining gap. This is frame-rate
        // independent: two steps of dt/2 leave the same e^(-speed*dt) of the gap as one step of
        // dt. Example speed=1, dt=1 covers about 63.2%.
        if (speed != 0) x += (target-x) * (1-Mathf.Exp(-speed * dt));
        return x;
    }

    /// <summary>
    /// Runs a fragment shader once per cell of an iw×ih grid and reads the results back to the CPU
    /// as colours. Each cell's shader input is its own integer coordinate.
    /// </summary>
    public class GPULoop
    {
        public Texture2D IterationSource;
        public Material ProcessMat;
        public Texture2D Output;

        public GPULoop(Shader shader, int iw, int ih = 1, int id = 1)
        {
            Init(shader, iw, ih, id);
        }
        public GPULoop(string shaderName, int iw, int ih = 1, int id = 1) {
            Shader shader = RenderTools.LoadShader(shaderName);
            Init(shader, iw, ih, id);
        }

        public void Init(Shader process, int iw, int ih=1, int id=1)
        {
            // Texture sizes are rounded up to powers of two. Example iw=3 gives w=4, and the extra
            // column stays default Color (0,0,0,0). Real cells carry alpha 1, so padding can be
            // told apart by alpha.
            int w = Mathf.NextPowerOfTwo(iw);
            int h = Mathf.NextPowerOfTwo(ih);
            int d = id;
            Color[] cols = new Color[w * (h*d)];
            for (int i2=0; i2<id; i2++) {
                for (int i = 0; i < ih; i++) {
                    for (int j = 0; j < iw; j++) {
                        // Row-major layout with depth slabs after each other. Example w=4: cell
                        // (2,1,0) lands at index 2+1*4=6 and stores colour (2,1,0,1).
                        cols[j + i * w + i2 * h * w] = new Color(j, i, i2, 1.0f);
                    }
                }
            }   
            IterationSource = new Texture2D(w, h, TextureFormat.RGBAFloat, false, true);
            IterationSource.SetPixels(cols);
            // The last argument releases the CPU copy after upload, so IterationSource can no
            // longer be read or changed with SetPixels.
            IterationSource.Apply(false, true);

            ProcessMat = new Material(process);
            Output = new Texture2D(w, h, TextureFormat.RGBAFloat, false);
        }
        /// <summary>
        /// Float inputs persist on ProcessMat between calls. A null list reuses the previous
        /// values. The returned array has width*height entries in the same row-major order used in
        /// Init.
        /// </summary>
        public Color[] Render(List<KeyValuePair<string, float>> inputs) {
            if (inputs != null)
            {
                foreach (KeyValuePair<string, float> input in inputs) ProcessMat.SetFloat(input.Key, input.Value);
            }
            // The temporary target is float and linear so that coordinate values and results
            // survive without colour conversion. It is released before returning.
            RenderTexture rt = RenderTexture.GetTemporary(IterationSource.width, IterationSource.height, 0, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Linear);
            Graphics.Blit(IterationSource, rt, ProcessMat);
            // ReadPixels reads from the active render target, so rt must be active when it runs;
            // the active target is cleared afterwards.
            RenderTexture.active = rt;
            Output.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
            Output.Apply();
            RenderTexture.active = null;
            RenderTexture.ReleaseTemporary(rt);
            return Output.GetPixels();
        }
        
    }

    /// <summary>
    /// Shows one highlight sphere. InitResources must run before Update, because Update uses _mat
    /// and _sphere without null checks.
    /// </summary>
    public class SphereGizmo
    {
        private Material _mat;
        private GameObject _sphere;

        public void InitResources()
        {
            // Objects are created only when missing, so repeated InitResources calls reuse them.
            // After Cleanup nulls _sphere, both objects are created again.
            if (_mat == null || _sphere == null)
            {
                _mat = new Material((Material)Resources.Load("Materials/RenderToolsSphere"));
                _sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                _sphere.GetComponent<MeshRenderer>().material = _mat;
                UnityEngine.Object.Destroy(_sphere.GetComponent<Collider>());
            }
            // The sphere always starts hidden; it becomes visible only when Update runs.
            Disable();
        }
        public void Cleanup()
        {
            if (_sphere != null)
            {
                UnityEngine.Object.Destroy(_sphere);
                _sphere = null;
            }
        }
        public void Disable()
        {
            if (_sphere != null) _sphere.SetActive(false);
        }
        public void Update(Vector3 pos, float scale, float highLightSizeMul = 1.0f)
        {
            // The highlight position goes to the shader in world space, with w set to 0.
            _mat.SetVector("_HighlightPosition", new Vector4(pos.x, pos.y, pos.z, 0));
            _mat.SetFloat("_HighlightSize", highLightSizeMul);
            _sphere.transform.position = pos;
            _sphere.transform.localScale = Vector3.one*scale;
            _sphere.SetActive(true);
        }
    }

    /// <summary>
    /// Same lifecycle as SphereGizmo, but with a flattened cube that stands in for a plane.
    /// </summary>
    public class PlaneGizmo
    {
        private Material _mat;
        private GameObject _cube;

        public void InitResources()
        {
            if (_mat == null || _cube == null)
            {
                _mat = new Material((Material)Resources.Load("Materials/RenderToolsPlane"));
                _cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                _cube.GetComponent<MeshRenderer>().material = _mat;
                UnityEngine.Object.Destroy(_cube.GetComponent<Collider>());
            }
            Disable();
        }
        public void Cleanup()
        {
            if (_cube != null)
            {
                UnityEngine.Object.Destroy(_cube);
                _cube = null;
            }
        }
        public void Disable()
        {
            if (_cube != null) _cube.SetActive(false);
        }
        public void Update(Vector3 pos, Vector3 dir, float highLightSizeMul = 1.0f)
        {
            _mat.SetVector("_HighlightPosition", new Vector4(pos.x, pos.y, pos.z, 0));
            _mat.SetFloat("_HighlightSize", highLightSizeMul);
            _cube.transform.position = pos;
            // Local Z of the cube is turned to face dir. The cube is flat along Z, so dir acts as
            // the plane normal. A dir parallel to Vector3.up makes the up hint degenerate.
            _cube.transform.rotation = Quaternion.LookRotation(dir, Vector3.up);
            _cube.transform.localScale = new Vector3(10, 10, 0.0000001f); // 0 scales to 1!!??!
            _cube.SetActive(true);
        }
    }

    /// <summary>
    /// Draws a box as a translucent cube plus twelve thin edge cubes under one root object.
    /// Position and rotation go on the root; scale goes only on the box and the edge lengths, so
    /// edge thickness is not stretched.
    /// </summary>
    public class BoxGizmo
    {
        private Material _mat;
        private Material _matLine;
        private GameObject _root;
        private GameObject _box;
        private List<GameObject> _lines = new List<GameObject>();

        /// <summary>
        /// Unlike the other gizmos, this creates a fresh root, materials and edges on every call,
        /// so Cleanup should precede a repeat call.
        /// </summary>
        public void InitResources(GameObject parent = null)
        {
            _mat = new Material((Material)Resources.Load("Materials/RenderToolsBox"));
            _matLine = new Material((Material)Resources.Load("Materials/RenderToolsBoxEdges"));


            _root = new GameObject("BoxGizmo");
            if (parent!=null) _root.transform.SetParent(parent.transform, false);

            _box = GameObject.CreatePrimitive(PrimitiveType.Cube);
            UnityEngine.Object.Destroy(_box.GetComponent<Collider>());
            // sharedMaterial is used, so all edges share _matLine, and a change to it affects
            // every edge.
            _box.GetComponent<MeshRenderer>().sharedMaterial = _mat;
            _box.transform.SetParent(_root.transform, false);

            _lines.Clear();
            for (int i = 0; i < 12; i++)
            {
                GameObject lineContainer = GameObject.CreatePrimitive(PrimitiveType.Cube);
                UnityEngine.Object.Destroy(lineContainer.GetComponent<Collider>());
                lineContainer.GetComponent<MeshRenderer>().sharedMaterial = _matLine;
                lineContainer.transform.SetParent(_root.transform, false);
                _lines.Add(lineContainer);
            }
        }
        public void Cleanup()
        {
            if (_root != null)
            {
                UnityEngine.Object.Destroy(_root);
                _root = null;
            }
            _box = null;
            _lines.Clear();
        }
        public void Disable()
        {
            // Requires InitResources first, since _root is used without a null check.
            _root.SetActive(false);
        }
        public void Update(Vector3 center, Quaternion rot, Vector3 scale, float lineSizeMul = 1.0f)
        {
            _root.SetActive(true);
            _root.transform.localPosition = center;
            _root.transform.localRotation = rot;
            _box.transform.localScale = scale;

            // Each V vector has a zero on the axis an edge runs along and ±1 on the other two. V1,
            // V4, V7 and VA are the four Z edges, V2, V5, V8 and VB the Y edges, and V3, V6, V9
            // and VC the X edges.
            Vector3 V1 = new Vector3(1, 1, 0);
            Vector3 V2 = new Vector3(1, 0, 1);
            Vector3 V3 = new Vector3(0, 1, 1);
            Vector3 V4 = new Vector3(-1, -1, 0);
            Vector3 V5 = new Vector3(-1, 0, -1);
            Vector3 V6 = new Vector3(0, -1, -1);
            Vector3 V7 = new Vector3(1, -1, 0);
            Vector3 V8 = new Vector3(1, 0, -1);
            Vector3 V9 = new Vector3(0, 1, -1);
            Vector3 VA = new Vector3(-1, 1, 0);
            Vector3 VB = new Vector3(-1, 0, 1);
            Vector3 VC = new Vector3(0, -1, 1);
            float width = 0.01f * lineSizeMul;
            // If the edges are gone, the root has already been activated and the box scaled, so
            // the box alone shows.
            if (_lines[0] == null)
            {
                Debug.Log("???");
                return;
            }
            // Each edge gets width on its two thin axes and the full box size on its long axis.
            // Example V1=(1,1,0) with scale (2,3,4) and width 0.01 gives (0.01,0.01,4). The same
            // three scales repeat for each group of four parallel edges.
            _lines[0].transform.localScale = width * V1 + Vector3.Scale(scale, Vector3.one - V1);
            _lines[1].transform.localScale = width * V2 + Vector3.Scale(scale, Vector3.one - V2);
            _lines[2].transform.localScale = width * V3 + Vector3.Scale(scale, Vector3.one - V3);

            _lines[3].transform.localScale = width * V1 + Vector3.Scale(scale, Vector3.one - V1);
            _lines[4].transform.localScale = width * V2 + Vector3.Scale(scale, Vector3.one - V2);
            _lines[5].transform.localScale = width * V3 + Vector3.Scale(scale, Vector3.one - V3);

            _lines[6].transform.localScale = width * V1 + Vector3.Scale(scale, Vector3.one - V1);
            _lines[7].transform.localScale = width * V2 + Vector3.Scale(scale, Vector3.one - V2);
            _lines[8].transform.localScale = width * V3 + Vector3.Scale(scale, Vector3.one - V3);

            _lines[9].transform.localScale = width * V1 + Vector3.Scale(scale, Vector3.one - V1);
            _lines[10].transform.localScale = width * V2 + Vector3.Scale(scale, Vector3.one - V2);
            _lines[11].transform.localScale = width * V3 + Vector3.Scale(scale, Vector3.one - V3);

            // Pulls edge centres in by half the width, so each edge's outer face sits flush with
            // the box face. Example: box x-size 1, width 0.01, centre at 0.495, edge spanning 0.49
            // to 0.5.
            scale -= Vector3.one * width; // allow for line to intersect perfectly

            _lines[0].transform.localPosition = 0.5f * Vector3.Scale(scale, V1);
            _lines[1].transform.localPosition = 0.5f * Vector3.Scale(scale, V2);
            _lines[2].transform.localPosition = 0.5f * Vector3.Scale(scale, V3);

            _lines[3].transform.localPosition = 0.5f * Vector3.Scale(scale, V4);
            _lines[4].transform.localPosition = 0.5f * Vector3.Scale(scale, V5);
            _lines[5].transform.localPosition = 0.5f * Vector3.Scale(scale, V6);

            _lines[6].transform.localPosition = 0.5f * Vector3.Scale(scale, V7);
            _lines[7].transform.localPosition = 0.5f * Vector3.Scale(scale, V8);
            _lines[8].transform.localPosition = 0.5f * Vector3.Scale(scale, V9);

            _lines[9].transform.localPosition = 0.5f * Vector3.Scale(scale, VA);
            _lines[10].transform.localPosition = 0.5f * Vector3.Scale(scale, VB);
            _lines[11].transform.localPosition = 0.5f * Vector3.Scale(scale, VC);
        }
    }

    /// <summary>
    /// Draws an arrow from three collider-less cylinders and a sphere, all sharing one material
    /// instance. The sphere covers the joint at the tip.
    /// </summary>
    public class ArrowGizmo
    {
        private Material _mat;
        private GameObject _beam;
        private GameObject _arrowHeadPart1, _arrowHeadPart2;
        private GameObject _sphere;

        public void InitResources()
        {
            _mat = new Material((Material)Resources.Load("Materials/RenderToolsArrow"));
            _beam = createCylinderWithoutCollider(_mat);
            _arrowHeadPart1 = createCylinderWithoutCollider(_mat);
            _arrowHeadPart2 = createCylinderWithoutCollider(_mat);
            _sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            _sphere.GetComponent<MeshRenderer>().material = _mat;
            UnityEngine.Object.Destroy(_sphere.GetComponent<Collider>());
            Disable();
        }
        public void Cleanup()
        {
            if (_beam != null)
            {
                UnityEngine.Object.Destroy(_beam);
                _beam = null;
            }
            if (_arrowHeadPart1 != null)
            {
                UnityEngine.Object.Destroy(_arrowHeadPart1);
                _arrowHeadPart1 = null;
            }
            if (_arrowHeadPart2 != null)
            {
                UnityEngine.Object.Destroy(_arrowHeadPart2);
                _arrowHeadPart2 = null;
            }
            if (_sphere != null)
            {
                UnityEngine.Object.Destroy(_sphere);
                _sphere = null;
            }
        }
        /// <summary>
        /// Requires InitResources first; every part is used without null checks.
        /// </summary>
        public void Disable() {
            _beam.SetActive(false);
            _arrowHeadPart1.SetActive(false);
            _arrowHeadPart2.SetActive(false);
            _sphere.SetActive(false);
        }
        public void Update(Vector3 from, Vector3 to, Vector3 highLightPos, Vector3 facingDir, float sizeMul = 1.0f, float highLightSizeMul = 1.0f, float beamRadius = 0.008f, float arrowHeadLength = 0.05f)
        {
            arrangeUnityCylinderAsLineSegment(_beam, from, to, beamRadius * sizeMul);
            Vector3 line = (to - from).normalized;
            // The head strokes lie in the plane spanned by the arrow line and side, which is
            // perpendicular to facingDir. If facingDir is parallel to the line, side becomes zero
            // and both strokes fold onto the beam.
            Vector3 side = Vector3.Cross(line, facingDir).normalized;
            _mat.SetVector("_HighlightPosition", new Vector4(highLightPos.x, highLightPos.y, highLightPos.z, 0));
            _mat.SetFloat("_HighlightSize", 0.5f*sizeMul * highLightSizeMul);
            // Each stroke runs from the tip back arrowHeadLength along the line and half that
            // sideways, scaled by sizeMul. Example with defaults: 0.05 back and 0.025 to one side.
            arrangeUnityCylinderAsLineSegment(_arrowHeadPart1, to, to + (side * arrowHeadLength * 0.5f - arrowHeadLength * line)*sizeMul, beamRadius*sizeMul);
            arrangeUnityCylinderAsLineSegment(_arrowHeadPart2, to, to + (-side * arrowHeadLength * 0.5f - arrowHeadLength * line)*sizeMul, beamRadius*sizeMul);
            _sphere.transform.position = to;
            _sphere.transform.localScale = Vector3.one * beamRadius * sizeMul;
            _beam.SetActive(true);
            _arrowHeadPart1.SetActive(true);
            _arrowHeadPart2.SetActive(true);
            _sphere.SetActive(true);
        }
    }

    // Helper for simple cases of checking for updates. Will work for reference types as well as basic types (int, float, bool, etc).
    public struct CheckForUpdate<T>
    {
        public T LastValue;
        public bool LastValueValid;
        /// <summary>
        /// Without useStartingValue, the first WasUpdated call only records the value and reports
        /// false.
        /// </summary>
        public CheckForUpdate(bool useStartingValue = false, T startingValue = default)
        {
            LastValue = startingValue;
            LastValueValid = useStartingValue;
        }
        /// <summary>
        /// This is a mutable struct, so it must live in a writable field or variable. A call on a
        /// copy, for example one read through a property, updates only the copy.
        /// </summary>
        public bool WasUpdated(T cur)
        {
            if (!LastValueValid)
            {
                LastValueValid = true;
                LastValue = cur;
                return false;
            }
            else if (!EqualityComparer<T>.Default.Equals(LastValue, cur))
            {
                LastValue = cur;
                return true;
            }
            return false;
        }
        // Some cases (ex SteamVR_Settings) may not implement the necessary Equals operator, so a custom comparison can be passed in.
        public bool WasUpdated(T cur, Func<T,T,bool> equals)
        {
            if (!LastValueValid)
            {
                LastValueValid = true;
                LastValue = cur;
                return false;
            }
            else if (!equals(LastValue, cur))
            {
                LastValue = cur;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Makes the next WasUpdated call record its value without reporting a change.
        /// </summary>
        public void Reset()
        {
            LastValueValid = false;
        }
    }

    /// <summary>
    /// One candidate surface for RaycastWithTolerance. count is the number of rays that landed on
    /// it, and hit is the nearest hit merged into it.
    /// </summary>
    private struct PlaneItem
    {
        public Plane plane;
        public RaycastHit hit;
        public int count;
    }
    static private int _planesInfoPos = 0;
    /// <summary>
    /// Static scratch table shared across calls. Each RaycastWithTolerance call adds at most nine
    /// entries and resets _planesInfoPos first.
    /// </summary>
    static private PlaneItem[] _planesInfo = new PlaneItem[12];

    static public Plane ToPlane(RaycastHit hit)
    {
        return new Plane(hit.normal, hit.point);
    }
    /// <summary>
    /// Vector3 != uses Unity's approximate comparison. Planes whose normals differ return the large
    /// sentinel 9999, so they never pass a small threshold.
    /// </summary>
    static public float PlaneDiff(Plane a, Plane b)
    {
        if (a.normal != b.normal) return 9999;
        return Mathf.Abs(a.distance - b.distance);
    }
    /// <summary>
    /// A hit joins an existing entry when it lies on the same plane within 0.0001, or when its
    /// normal is within 3° and its hit distance is within autoJoinPlaneDistance. Otherwise it
    /// starts a new entry with count 1. Only the first matching entry is credited.
    /// </summary>
    static private void InsertPlane(ref RaycastHit rayhit, float autoJoinPlaneDistance)
    {
        Plane p = RenderTools.ToPlane(rayhit);
        const float minDelta = 0.0001f;

        for (int i = 0; i < _planesInfoPos; i++)
        {
            if (PlaneDiff(_planesInfo[i].plane, p) < minDelta)
            {
                _planesInfo[i].count++;
                return;
            }
            else if (Vector3.Angle(_planesInfo[i].hit.normal, rayhit.normal) < 3
                && Mathf.Abs(_planesInfo[i].hit.distance - rayhit.distance) <
                    autoJoinPlaneDistance)
            {
                _planesInfo[i].count++;
                // The nearer hit becomes the entry's representative, and its plane is the one
                // later intersected with the centre ray.
                if (rayhit.distance < _planesInfo[i].hit.distance)
                {
                    _planesInfo[i].hit = rayhit;
                    _planesInfo[i].plane = p;
                }
                return;
            }
        }
        _planesInfo[_planesInfoPos].plane = p;
        _planesInfo[_planesInfoPos].hit = rayhit;
        _planesInfo[_planesInfoPos].count = 1;
        _planesInfoPos++;
    }
    /// <summary>
    /// Casts nine parallel rays: the centre, four offsets at ±delta and ±deltaP, and four
    /// diagonals. Hits are grouped into planes and the one with most votes wins. The centre ray is
    /// then intersected with that plane. Example: the centre ray hits a thin pole at 1 m and the
    /// other eight rays hit a wall at 3 m; the wall gets 8 votes and the result is the centre ray's
    /// point on the wall.
    /// </summary>
    static public bool RaycastWithTolerance(Vector3 pos, Vector3 dir, out RaycastHit outhit, float maxDistance, LayerMask RaycastLayerMask, float smallObjToleranceDist = 0.14f)
    {

        float autoJoinPlane = smallObjToleranceDist;
        RaycastHit rayhit, rayhitCenter;
        // delta is perpendicular to dir, and deltaP is perpendicular to both. If dir is parallel
        // to (0.5,1,0), the cross product is zero and every offset ray repeats the centre ray.
        Vector3 delta = smallObjToleranceDist * Vector3.Cross(dir, (new Vector3(0.5f, 1, 0)).normalized);
        Vector3 deltaP = smallObjToleranceDist * Vector3.Cross(dir, delta.normalized);
        _planesInfoPos = 0;
        
        bool centerHit = RaycastWrapper.Raycast(pos, dir, out rayhitCenter, maxDistance, RaycastLayerMask);
        if (centerHit)
        {
            InsertPlane(ref rayhitCenter, autoJoinPlane);
        }
        if (RaycastWrapper.Raycast(pos + deltaP, dir, out rayhit, maxDistance, RaycastLayerMask)) InsertPlane(ref rayhit, autoJoinPlane);
        if (RaycastWrapper.Raycast(pos - deltaP, dir, out rayhit, maxDistance, RaycastLayerMask)) InsertPlane(ref rayhit, autoJoinPlane);
        if (RaycastWrapper.Raycast(pos + delta, dir, out rayhit, maxDistance, RaycastLayerMask)) InsertPlane(ref rayhit, autoJoinPlane);
        if (RaycastWrapper.Raycast(pos - delta, dir, out rayhit, maxDistance, RaycastLayerMask)) InsertPlane(ref rayhit, autoJoinPlane);

        // Scaling both offsets by about 1/√2 puts the diagonal rays roughly the same distance from
        // the centre as the axis-aligned ones.
        deltaP*=0.7071f;
        delta *= 0.7071f;

        if (RaycastWrapper.Raycast(pos + delta+deltaP, dir, out rayhit, maxDistance, RaycastLayerMask)) InsertPlane(ref rayhit, autoJoinPlane);
        if (RaycastWrapper.Raycast(pos + delta - deltaP, dir, out rayhit, maxDistance, RaycastLayerMask)) InsertPlane(ref rayhit, autoJoinPlane);
        if (RaycastWrapper.Raycast(pos - delta + deltaP, dir, out rayhit, maxDistance, RaycastLayerMask)) InsertPlane(ref rayhit, autoJoinPlane);
        if (RaycastWrapper.Raycast(pos - delta - deltaP, dir, out rayhit, maxDistance, RaycastLayerMask)) InsertPlane(ref rayhit, autoJoinPlane);

        // When no ray hit anything, this returns the centre result, which is then false.
        if (_planesInfoPos == 0)
        {
            outhit = rayhitCenter;
            return centerHit;
        }
        int maxI = 0;
        // Ties keep the earlier entry. The centre ray is inserted first, so its plane wins ties
        // with it.
        for (int i = 1; i < _planesInfoPos; i++)
        {
            if (_planesInfo[maxI].count < _planesInfo[i].count) maxI = i;
        }
        float enter;
        // Plane.Raycast returns false when the ray is parallel to the plane or meets it behind
        // pos. That case gives an empty hit and false.
        if (_planesInfo[maxI].plane.Raycast(new Ray(pos, dir), out enter))
        {
            // Collider and normal come from the representative hit, but distance and point are
            // recomputed on the centre ray.
            outhit = _planesInfo[maxI].hit;
            outhit.distance = enter;
            outhit.point = pos + dir * enter;
            return true;
        }
        else
        {
            outhit = new RaycastHit();
            return false;
        }
    }

    /// <summary>
    /// Appends four new vertices and two triangles (0,1,2) and (2,3,0), so winding follows the
    /// vertex order. Example verts.Count=8 adds indices 8,9,10,10,11,8. Vertices are never shared
    /// with earlier calls.
    /// </summary>
    static public void AddQuad(Vector3 v0, Vector3 v1, Vector3 v2, Vector3 v3, List<Vector3> verts, List<int> tris)
    {
        int startingVert = verts.Count;
        verts.Add(v0);
        verts.Add(v1);
        verts.Add(v2);
        verts.Add(v3);
        tris.Add(startingVert);
        tris.Add(startingVert + 1);
        tris.Add(startingVert + 2);
        tris.Add(startingVert + 2);
        tris.Add(startingVert + 3);
        tris.Add(startingVert);
    }
    static public void AddTri(Vector3 v0, Vector3 v1, Vector3 v2, List<Vector3> verts, List<int> tris)
    {
        int startingVert = verts.Count;
        verts.Add(v0);
        verts.Add(v1);
        verts.Add(v2);
        tris.Add(startingVert);
        tris.Add(startingVert + 1);
        tris.Add(startingVert + 2);
    }
    /// <summary>
    /// Builds an equilateral triangle centred at the origin in the plane perpendicular to normal,
    /// with each corner 1 from the centre when normal is unit length. b and c sit at -a/2 ± (√3/2)
    /// along the third axis. A normal parallel to (1,1,0) gives a zero a.
    /// </summary>
    static public void CreateTriangleFacingNormal(Vector3 normal, out Vector3 a, out Vector3 b, out Vector3 c)
    {
        a = Vector3.Cross(normal, new Vector3(1, 1, 0)).normalized;
        Vector3 side = 0.5f * (float)Math.Sqrt(3) * Vector3.Cross(normal, a);
        Vector3 down = -a * 0.5f;
        b = down + side;
        c = down - side;
    }
    static public string Vector3ToString(Vector3 v)
    {
        // Invariant culture keeps '.' as the decimal separator, so the text parses the same way on
        // any locale; StringToVector3 reads this format back.
        return "" + v.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + v.y.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + v.z.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
    static public Vector3 StringToVector3(string text)
    {
        if (!string.IsNullOrEmpty(text))
        {
            // Splitting on single spaces means a doubled space yields an empty token, and
            // float.Parse throws on it or on any non-number. Any count other than three falls
            // through to Vector3.zero.
            float[] vals = text.Split(' ').Select(strVal => float.Parse(strVal, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            if (vals.Length == 3) return new Vector3(vals[0], vals[1], vals[2]);
        }
        return Vector3.zero;
    }
    /// <summary>
    /// Matches the size, format and antialiasing of rt, with linear read/write. An overrideDepth of
    /// -1 keeps rt's depth. The caller must call RenderTexture.ReleaseTemporary on the result.
    /// </summary>
    static public RenderTexture TempCopy(RenderTexture rt, int overrideDepth = -1) {
        return RenderTexture.GetTemporary(rt.width, rt.height, overrideDepth==-1 ? rt.depth : overrideDepth, rt.format, RenderTextureReadWrite.Linear, rt.antiAliasing);
    }

    /// <summary>
    /// A chain of N exponential stages, each chasing the one before, with a minimum linear speed so
    /// it reaches the target in finite time. The stages start at Vector3.zero, so reset should run
    /// first or output glides in from the origin.
    /// </summary>
    public class PositionSmoother
    {
        int N;
        Vector3[] cur;
        float timeExp, minSpeed;
        public void setTime(float time, float minspeed = 4.0f / 1000.0f)
        {
            timeExp = time;
            minSpeed = minspeed;
        }
        public PositionSmoother(int _N = 2)
        {
            cur = new Vector3[_N + 1];
            setTime(0.5f, 4.0f / 1000.0f);
            N = _N;
        }
        public PositionSmoother(float time, float minspeed = 4.0f / 1000.0f, int _N = 2)
        {
            cur = new Vector3[_N + 1];
            setTime(time, minspeed);
            N = _N;
        }
        public Vector3 smooth(Vector3 x, float dt, float time, float minspeed = 4.0f / 1000.0f)
        {
            setTime(time, minspeed);
            return smooth(x, dt);
        }
        public Vector3 smooth(Vector3 x, float dt)
        {
            // If the last stage and all earlier ones already equal x, nothing moves and x is
            // returned. The switch covers N from 1 to 4; other N always run the full update.
            if (x == cur[N - 1])
                switch (N)
                {
                    case 1:
                        return x;
                    case 2:
                        if (x == cur[0])
                            return x;
                        break;
                    case 3:
                        if (x == cur[0] && x == cur[1])
                            return x;
                        break;
                    case 4:
                        if (x == cur[0] && x == cur[1] && x == cur[2])
                            return x;
                        break;
                }
            // Each stage's rate grows with N, which keeps the total lag near timeExp. Example
            // dt=0.01, N=2, timeExp=0.5: t=1-e^(-0.08)≈0.077.
            float t = 1.0f - Mathf.Exp(-dt * 2.0f * N / timeExp);
            cur[0] += t * (x - cur[0]);
            cur[0] = RenderTools.stepTowardsLin(cur[0], x, minSpeed, dt);
            for (int i = 1; i < N; i++)
            {
                cur[i] += t * (cur[i - 1] - cur[i]);
                cur[i] = RenderTools.stepTowardsLin(cur[i], cur[i - 1], minSpeed, dt);
            }
            return cur[N - 1];
        }
        public void reset(Vector3 x)
        {
            for (int i = 0; i < N; i++)
            {
                cur[i] = x;
            }
        }
        /// <summary>
        /// Reports whether the stages agree with each other. It does not compare them against the
        /// latest input.
        /// </summary>
        public bool isSmoothComplete()
        {
            Vector3 c = cur[0];
            for (int i = 1; i < N; i++)
            {
                if (c != cur[i]) return false;
            }
            return true;
        }
    }
    /// <summary>
    /// Rotation version of PositionSmoother. minSpeed is in degrees per second, passed to
    /// RotateTowards. Stages start as all-zero quaternions, so reset should run before the first
    /// smooth.
    /// </summary>
    public class RotationSmoother
    {
        int N;
        Quaternion[] cur;
        float timeExp, minSpeed;
        public void setTime(float time, float minspeed = 0.72f)
        {
            timeExp = time;
            minSpeed = minspeed;
        }
        public RotationSmoother(int _N = 2)
        {
            cur = new Quaternion[_N + 1];
            setTime(0.5f, 4.0f / 1000.0f);
            N = _N;
        }
        public RotationSmoother(float time, float minspeed = 0.72f, int _N = 2)
        {
            cur = new Quaternion[_N + 1];
            setTime(time, minspeed);
            N = _N;
        }
        public Quaternion smooth(Quaternion x, float dt, float time, float minspeed = 0.72f)
        {
            setTime(time, minspeed);
            return smooth(x, dt);
        }
        public Quaternion smooth(Quaternion x, float dt)
        {
            float t = 1.0f - Mathf.Exp(-dt * 2.0f * N / timeExp);
            cur[0] = Quaternion.LerpUnclamped(cur[0], x, t);
            cur[0] = RenderTools.stepTowardsLin(cur[0], x, minSpeed, dt);
            for (int i = 1; i < N; i++)
            {
                cur[i] = Quaternion.LerpUnclamped(cur[i], cur[i - 1], t);
                cur[i] = RenderTools.stepTowardsLin(cur[i], cur[i - 1], minSpeed, dt);
            }
            return cur[N - 1];
        }
        public void reset(Quaternion x)
        {
            for (int i = 0; i < N; i++)
            {
                cur[i] = x;
            }
        }
    }
    /// <summary>
    /// Stage 0 ramps linearly toward the input at 1/timeLin units per second, and stages 1..N then
    /// smooth it exponentially. Unlike the other two smoothers, this one uses all N+1 entries.
    /// </summary>
    public class ValueSmoother
    {
        int N;
        float[] cur;
        float timeLin, timeExp, minSpeed;
        public void setTime(float time, float smoothness = 1.0f, float minspeed = 4.0f / 1000.0f)
        {
            // Multiplying by about 0.778 keeps some linear time even at smoothness 1. Example
            // time=0.5, smoothness=1: timeLin≈0.111, a ramp of about 9 units per second, and
            // timeExp≈0.389.
            smoothness = smoothness * 0.7777777f;
            timeLin = time * (1 - smoothness);
            timeExp = time * smoothness;
            minSpeed = minspeed;
        }
        public ValueSmoother(float time = 0.5f, float smoothness = 1.0f, float minspeed = 4.0f / 1000.0f, int _N = 2)
        {
            cur = new float[_N + 1];
            setTime(time, smoothness, minspeed);
            N = _N;
        }
        public float smooth(float x, float dt, float time, float smoothness = 1.0f, float minspeed = 4.0f / 1000.0f)
        {
            setTime(time, smoothness, minspeed);
            return smooth(x, dt);
        }
        public float smooth(float x, float dt)
        {
            // Returns early only when all N+1 stages equal x; the switch covers N from 1 to 4.
            if (x == cur[N])
                switch (N)
                {
                    case 1:
                        if (x == cur[0])
                            return x;
                        break;
                    case 2:
                        if (x == cur[0] && x == cur[1])
                            return x;
                        break;
                    case 3:
                        if (x == cur[0] && x == cur[1] && x == cur[2])
                            return x;
                        break;
                    case 4:
                        if (x == cur[0] && x == cur[1] && x == cur[2] && x == cur[3])
                            return x;
                        break;
                }
            float t = 1.0f - Mathf.Exp(-dt * 2.0f * N / timeExp);
            cur[0] = RenderTools.stepTowardsLin(cur[0], x, 1.0f / timeLin, dt);
            cur[1] += t * (cur[0] - cur[1]);
            cur[1] = RenderTools.stepTowardsLin(cur[1], cur[0], minSpeed, dt);
            for (int i = 2; i <= N; i++)
            {
                cur[i] += t * (cur[i - 1] - cur[i]);
                cur[i] = RenderTools.stepTowardsLin(cur[i], cur[i - 1], minSpeed, dt);
            }
            return cur[N];
        }
        /// <summary>
        /// Returns the current output without advancing time.
        /// </summary>
        public float getLastValue()
        {
            return cur[N];
        }
        public void reset(float x)
        {
            for (int i = 0; i <= N; i++)
            {
                cur[i] = x;
            }
        }
    }

    /// <summary>
    /// Each row of weights sums to 1, so greys pass through unchanged while saturated colours move
    /// toward grey. Example: pure red (1,0,0) becomes (0.7,0.3,0.15). Alpha is kept.
    /// </summary>
    static public Color narrowGamut(Color c)
    {
        return new Color(
            c.r * 0.7f + c.g * 0.2f + c.b * 0.1f,
            c.r * 0.3f + c.g * 0.5f + c.b * 0.2f,
            c.r * 0.15f + c.g * 0.3f + c.b * 0.55f,
            c.a);
    }

    /// <summary>
    /// The triple product of the first three rows is the determinant of the upper 3×3. It is
    /// negative when the matrix mirrors, for example Matrix4x4.Scale(-1,1,1).
    /// </summary>
    static public bool DoesMatrixNeedNormalFlip(Matrix4x4 m)
    {
        Vector3 i = m.GetRow(0), j = m.GetRow(1), k = m.GetRow(2);
        return Vector3.Dot(Vector3.Cross(i,j),k)<0;
    }

    /// <summary>
    /// Returns a texture twice the width and height, with the source pixels copied unscaled into
    /// its bottom-left quarter. The other three quarters are not written here. The source's
    /// filterMode is changed to Point as a side effect.
    /// </summary>
    static public Texture2D ExtendToDoubleSize_KeepPixels(Texture2D source)
    {
        source.filterMode = FilterMode.Point; // needed to help smoothness when moving character
        RenderTexture tmp = RenderTexture.GetTemporary(
            source.width, source.height, 0, RenderTextureFormat.ARGBFloat);
        tmp.filterMode = FilterMode.Point;
        RenderTexture.active = tmp;

        Graphics.Blit(source, tmp);
        Texture2D ret = new Texture2D(source.width*2, source.height*2, source.format, false, true);
        ret.filterMode = source.filterMode;
        // ReadPixels copies from the active target, which tmp became above. Only a source-sized
        // rectangle is read, placed at (0,0).
        ret.ReadPixels(new Rect(0, 0, source.width, source.height), 0, 0);
        ret.Apply();
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(tmp);
        return ret;
    }
    /// <summary>
    /// Packs bits 0,2,4,…,30 into the low 16 bits; each line halves the gaps between the kept bits.
    /// Example x=5 (binary 101) gives binary 11, which is 3.
    /// </summary>
    static private uint ExtractEvenBits(uint x)
    {
        x &= 0x55555555u;
        x = (x | (x >> 1)) & 0x33333333u;
        x = (x | (x >> 2)) & 0x0f0f0f0fu;
        x = (x | (x >> 4)) & 0x00ff00ffu;
        x = (x | (x >> 8)) & 0x0000ffffu;
        return x;
    }

    /// <summary>
    /// Splits a Morton (Z-order) code into coordinates: even bits give x and odd bits give y.
    /// Example z=6 (binary 110): x=2, y=1.
    /// </summary>
    static public Vector2Int ExtractEvenAndOddBits(uint z)
    {
        Vector2Int ret = new Vector2Int();
        ret.x = (int)ExtractEvenBits(z);
        ret.y = (int)ExtractEvenBits(z >> 1);
        return ret;
    }

}
