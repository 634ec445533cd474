/*
 * Builds a level-of-detail octree from a colored point cloud and draws only the parts a camera
 * needs, with helpers that load a PLY file into one point mesh. ProcessScene quantizes points into
 * level-0 voxel cubes, each storing up to 500 positions per axis packed into a uint key. It then
 * halves the grid repeatedly, merging each 2x2x2 block of positions into one, until a single cube
 * remains. Each level gets its own scale and material. CullAndCache walks down from RootCube,
 * refining while the camera is close enough for the quality setting, and builds one GameObject per
 * drawn cube, reusing it on later calls. ProcessScene must run before the culling, point-size and
 * debug methods.
 */
using Mirror;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public static class TeaCloud
{
    public class LODAndOptimize
    {
        /// <summary>
        /// Positions inside a cube are quantized to this many steps per axis and packed as x + y*N
        /// + z*N*N; with 500 the largest key is about 1.25e8, well within uint.
        /// </summary>
        const uint GRID_ITEM_SIDE_N = 500;
        public VoxelCube RootCube;
        VoxelCube _baseLevelCube;
        Shader _shader;

        public GameObject PointCloudTransformGO;
        public GameObject CacheDestinationGO = null;

        private float      _gridScaleLevel0 = 1.0f;
        /// <summary>
        /// Multiplier from point-cloud units to level-0 grid units: a level-0 cube is
        /// 1/_sourceScaleMul units wide and a level-L cube is 2^L times that. It stays -1 until
        /// ProcessScene runs.
        /// </summary>
        private float      _sourceScaleMul = -1.0f;    // pre process scale
        /// <summary>
        /// First level that holds a single cube; culling measures distance from _baseLevelCube for
        /// cubes at or above this level.
        /// </summary>
        private int        _baseLevelId = -1;
        /// <summary>
        /// One dictionary per level, keyed by integer grid cell; a key at level L+1 is a level-L
        /// key shifted right by one.
        /// </summary>
        private List<Dictionary<Vector3Int, VoxelCube>> _levels = new List<Dictionary<Vector3Int, VoxelCube>>();
        /// <summary>
        /// Edge length of a cube at each level in point-cloud units, indexed like _levels.
        /// </summary>
        public List<float> _levelScaleForLevels = new List<float>();
        public List<Material> _materialsForLevels = new List<Material>();
        
        // temp var
        Vector3 _cameraPosInPointCloudSpace = Vector3.zero;
        /// <summary>
        /// Set by CullAndCache and read by CullAndCacheRec during one traversal.
        /// </summary>
        float   _quality = 1f;
        
        ///////////////////////////////////////////////////////////////
        ///// uint <-> int3
        static public Vector3Int Decimate(Vector3 v, out Vector3 frac)
        {
            // Floor rather than truncation keeps the fraction in [0, 1) for negative inputs too;
            // -0.25 gives cell -1 and fraction 0.75.
            Vector3Int v1 = new Vector3Int(Mathf.FloorToInt(v.x), Mathf.FloorToInt(v.y), Mathf.FloorToInt(v.z));
            frac = new Vector3(v.x - v1.x, v.y - v1.y, v.z - v1.z);
            return v1;
        }
        static private uint toUint(float v)
        {
            return (uint)v;
        }
        static private Vector3Int Half(Vector3Int v)
        {
            // Arithmetic shift floors, so both children of a pair map to one parent cell: 5 and 4
            // both become 2.
            return new Vector3Int(v.x >> 1, v.y >> 1, v.z >> 1);
        }
        static private Vector3Int Double(Vector3Int v)
        {
            return new Vector3Int(v.x << 1, v.y << 1, v.z << 1);
        }
        static private uint Half_PackedUint(uint packed, uint N)
        {
            uint x, y, z;
            // Works on each axis separately so no carry crosses packed fields; (7,10,3) becomes
            // (3,5,1).
            UnpackUint(packed, N, out x, out y, out z);
            x >>= 1;
            y >>= 1;
            z >>= 1;

            return PackToUint(x, y, z, N);
        }
        static private uint Double_PackedUint(uint packed, uint N)
        {
            uint x, y, z;
            UnpackUint(packed, N, out x, out y, out z);
            x <<= 1;
            y <<= 1;
            z <<= 1;

            return PackToUint(x, y, z, N);
        }

        static private uint DecimateAndPackToUint(Vector3 v, uint N)
        {
            // Each fraction in [0,1) is truncated to 0..N-1; (0.5, 0.25, 0.999) with N 500 gives
            // 250 + 125*500 + 499*250000 = 124812750.
            return (uint) (v.x * N) + ((uint)(v.y * N)) * N + ((uint)(v.z * N)) * N * N;
        }
        static private uint PackToUint(uint x, uint y, uint z, uint N)
        {
            return x + y * N + z * N * N;
        }
        static private void UnpackUint(uint packed, uint N, out uint x, out uint y, out uint z)
        {
            // Inverse of PackToUint while every component is below N; 124812750 with N 500 gives z
            // 499, leaving 62750, so y 125 and x 250.
            z = packed / (N * N);
            packed -= z * (N * N);
            y = packed / N;
            packed -= y * N;
            x = packed;
        }

        ///////////////////////////////////////////////////////////////
        //// file process
        
        public void ProcessScene(List<Vector3> vertices, List<Color32> colors, Vector3 AABoxMin, Vector3 AABoxMax)
        {
            // Expects vertices and colors to be parallel lists and AABoxMin/AABoxMax to enclose
            // every vertex, so all grid keys are non-negative. Levels are appended to _levels
            // without clearing it first.
            int                         vertexCount = vertices.Count;
            _baseLevelId = -1;
            
            // 1. make grid
            Vector3 boundSize = AABoxMax - AABoxMin;
            float maxBoundSize = Mathf.Max(boundSize.x, boundSize.y, boundSize.z);
            // The grid gets 2^floor(log2(0.007*count/500)) cells along the largest extent;
            // 10,000,000 points give log2(140) ≈ 7.13, so 128 cells. The 1.01 margin keeps the
            // farthest point below that count. Below about 71,429 points the exponent is negative
            // and the whole cloud lands in one cell.
            float levelCount = Mathf.Log(0.007f * vertexCount / GRID_ITEM_SIDE_N) * 1.442695f; // log2
            _sourceScaleMul = Mathf.Pow(2.0f, Mathf.Floor(levelCount)) / (maxBoundSize * 1.01f);

            Dictionary<Vector3Int, VoxelCubeBuilder> level0 = new Dictionary<Vector3Int, VoxelCubeBuilder>();
            int lossCount = 0;
            for (int i = 0; i < vertexCount; i++)
            {
                Vector3 inPointFrac;
                // The integer part of the scaled position picks the level-0 cell; the fraction
                // locates the point inside it.
                Vector3Int zero = Decimate((vertices[i] - AABoxMin) * _sourceScaleMul * _gridScaleLevel0, out inPointFrac);
                VoxelCubeBuilder voxelCube0 = null;
                if (!level0.TryGetValue(zero, out voxelCube0))
                {
                    voxelCube0 = new VoxelCubeBuilder();
                    level0.Add(zero, voxelCube0);
                }
                
                // Points on the same one-of-500 sub-step share a key; their colors are averaged
                // and each extra point counts as loss.
                var level0InCubeIndex = DecimateAndPackToUint(inPointFrac, GRID_ITEM_SIDE_N);
                if (voxelCube0.points.TryGetValue(level0InCubeIndex, out var found))
                {
                    found.Accumulate(colors[i]);
                    lossCount++;
                }
                else
                {
                    voxelCube0.points.Add(level0InCubeIndex, new accumPoints(colors[i]));                    
                }
                
                
                const int LEVEL0_COUNT_LIMIT = 10 * 1000;

                // Throws as soon as more than 10,000 level-0 cells exist, before anything is added
                // to _levels.
                if(level0.Count > LEVEL0_COUNT_LIMIT)
                {
                    throw new Exception("Level0.Count > 10000");
                }
            }
            // For example, 1,000,000 vertices with 150,000 merged log 15%; integer math truncates
            // the percentage.
            if (lossCount > vertexCount/10)
            {
                Debug.LogWarning("Level0 Loss:" + 100 * lossCount / vertexCount + "%");
            }
            
            // convert to VoxelCubeSparse level 0

            _levels.Add(new Dictionary<Vector3Int, VoxelCube>());
            foreach (var v in level0)
            {
                // The cube's minimum corner is its cell key converted back to point-cloud units,
                // plus AABoxMin.
                var cube = new VoxelCube( (Vector3)v.Key * _gridScaleLevel0 / _sourceScaleMul + AABoxMin, 
                    _gridScaleLevel0 / _sourceScaleMul,
                    "L0 " + v.Key.x + " " + v.Key.y + " " + v.Key.z);
                
                _levels[0].Add(v.Key, cube);
                foreach (var p in v.Value.points)
                {
                    // Divides the float color sum by the count, and the average is stored as
                    // Color32.
                    cube.points.Add(p.Key, (p.Value.colorSum * (1.0f / p.Value.count)));
                }
            }

            // level 1~N
            {
                int maxLevel = 30;
                for(int lvl = 0; lvl < maxLevel; ++lvl)
                {
                    var prevLevel = _levels[lvl];
                    var curLevel = new Dictionary<Vector3Int, VoxelCube>();
                    var pointCount = 0;
                    foreach (KeyValuePair<Vector3Int, VoxelCube> prevKV in prevLevel)
                    {
                        // Several children share a parent key, and only the first one seen builds
                        // the parent. That parent then pulls in all eight children itself.
                        var lvlKeyC = Half(prevKV.Key);
                        // Cube edge at the level being built, lvl+1, in point-cloud units.
                        var curGridSize = _gridScaleLevel0 * Mathf.Pow(2.0f, lvl+1) / _sourceScaleMul;
                        if (!curLevel.ContainsKey(lvlKeyC))
                        {
                            var debugName = "L" + lvl + " " + lvlKeyC.x + " " + lvlKeyC.y + " " + lvlKeyC.z;
                            VoxelCube newCube = new VoxelCube((Vector3)lvlKeyC * curGridSize + AABoxMin, curGridSize, debugName);

                            // Key of the parent's (0,0,0) child; the eight calls add each corner
                            // offset, and children that don't exist are skipped inside the call.
                            Vector3Int GLOBAL_POS_OFFSET = Double(lvlKeyC);

                            DownFilterVoxelCubeAndWriteWithOffset(newCube, new Vector3Int(0, 0, 0), prevLevel, GLOBAL_POS_OFFSET);
                            DownFilterVoxelCubeAndWriteWithOffset(newCube, new Vector3Int(1, 0, 0), prevLevel, GLOBAL_POS_OFFSET);
                            DownFilterVoxelCubeAndWriteWithOffset(newCube, new Vector3Int(0, 1, 0), prevLevel, GLOBAL_POS_OFFSET);
                            DownFilterVoxelCubeAndWriteWithOffset(newCube, new Vector3Int(1, 1, 0), prevLevel, GLOBAL_POS_OFFSET);
                            DownFilterVoxelCubeAndWriteWithOffset(newCube, new Vector3Int(0, 0, 1), prevLevel, GLOBAL_POS_OFFSET);
                            DownFilterVoxelCubeAndWriteWithOffset(newCube, new Vector3Int(1, 1, 1), prevLevel, GLOBAL_POS_OFFSET);
                            DownFilterVoxelCubeAndWriteWithOffset(newCube, new Vector3Int(0, 1, 1), prevLevel, GLOBAL_POS_OFFSET);
                            DownFilterVoxelCubeAndWriteWithOffset(newCube, new Vector3Int(1, 0, 1), prevLevel, GLOBAL_POS_OFFSET);

                            curLevel.Add(lvlKeyC, newCube);
                            
                            // pointCount and RootCube reflect the last cube built in this pass.
                            // They describe the whole level only when it holds a single cube.
                            pointCount = newCube.points.Count;
                            RootCube = newCube;
                        }
                    }

                    // The first single-cube level becomes the base level for culling distances.
                    if (_baseLevelId == -1 && curLevel.Count == 1)
                    {
                        _baseLevelId = lvl+1;
                        _baseLevelCube = RootCube;
                    }

                    _levels.Add(curLevel);
                    // Stops when one cube remains with fewer than 1,200 points. A single cube with
                    // more points keeps being halved, each pass merging 2x2x2 position blocks, up
                    // to 30 passes.
                    if (curLevel.Count == 1 && pointCount < 1200)
                    {
                        break;
                    }
                }
            }

            if (_shader == null)
            {
                _shader = Resources.Load<Shader>("Shaders/CloudRender");
            }

            _materialsForLevels.Clear();
            // One material per level, with _PointSize equal to one sub-step at that level; with
            // _sourceScaleMul 0.5, level-3 cubes are 16 units wide and their points 0.032.
            for (int lvl = 0; lvl < _levels.Count; lvl++)
            {
                // render material
                float levelUnitScale = _gridScaleLevel0 / _sourceScaleMul;

                float levelScale = Mathf.Pow(2.0f, lvl) * levelUnitScale;
                _levelScaleForLevels.Add(levelScale);
                
                Material mat = new Material(_shader);
                mat.SetFloat("_PointSize", levelScale / 500f);
                _materialsForLevels.Add(mat);
                
                foreach (var pair in _levels[lvl])
                {
                    // levelId links each cube to its scale and material for VoxelCubeToGameObject.
                    pair.Value.levelId = lvl;
                }
            }
        }
        public void SetBasePointSize(float pointSize)
        {
            // Points are never shrunk below one sub-step of their level, so coarse levels keep
            // points at least as large as their spacing.
            for (int lvl = 0; lvl < _levels.Count; lvl++)
            {
                var levelRadius = _levelScaleForLevels[lvl] / 500.0f; // radius
                _materialsForLevels[lvl].SetFloat("_PointSize", Mathf.Max(pointSize, levelRadius));
            }
        }

        public void DebugLevels(GameObject debugOutParent)
        {
            // Builds every cube of every level at once under debugOutParent, apart from the
            // culling cache; a null parent does nothing.
            if (debugOutParent != null)
            {
                for (int lvl = 0; lvl < _levels.Count; lvl++)
                {
                    LevelToGameObjects(debugOutParent, _levels[lvl], lvl, _gridScaleLevel0 / _sourceScaleMul);
                }
            }
        }

        public GameObject VoxelCubeToGameObject(VoxelCube cube, string name, GameObject parent)
        {
            // Looks up the level tables, so the cube must come from ProcessScene.
            return VoxelCubeToGameObject(cube, name, parent, _levelScaleForLevels[cube.levelId], _materialsForLevels[cube.levelId]);
        }
        static public GameObject VoxelCubeToGameObject(VoxelCube cube, string name, GameObject parent, float levelScale, Material mat)
        {
            // Vertices are local to the cube: unpacked steps times levelScale/500. The GameObject
            // sits at the cube's minimum corner inside parent.
            List<Vector3> pos = new List<Vector3>();
            List<Color32> color = new List<Color32>();

            pos.Capacity = cube.points.Count;
            color.Capacity = cube.points.Count;
            foreach (var p in cube.points)
            {
                uint x, y, z;
                UnpackUint(p.Key, GRID_ITEM_SIDE_N, out x, out y, out z);
                
                var vVec = new Vector3( levelScale * x / GRID_ITEM_SIDE_N,
                    levelScale * y / GRID_ITEM_SIDE_N,
                    levelScale * z / GRID_ITEM_SIDE_N);
                pos.Add(vVec);
                color.Add(p.Value);
            }
            
            GameObject cubeGO = new GameObject();
            cubeGO.name = name;
            // worldPositionStays false means the local position set below is taken in the parent's
            // space.
            cubeGO.transform.SetParent(parent.transform, worldPositionStays: false);

            MeshFilter mf = cubeGO.AddComponent<MeshFilter>();
            // Each call builds a new mesh for the cube.
            mf.sharedMesh = TeaCloud.MeshFromArrays(pos, color, "PointCloud");
            var meshRenderer = cubeGO.AddComponent<MeshRenderer>();

            meshRenderer.sharedMaterial = mat;
            cubeGO.transform.localPosition = new Vector3(cube.bound.x, cube.bound.y, cube.bound.z);

            return cubeGO;
        }

        void LevelToGameObjects(GameObject parent, Dictionary<Vector3Int, VoxelCube> level, int levelId, float levelScale0)
        {
            float lvlScale = Mathf.Pow(2.0f, levelId) * levelScale0;
            // Each call loads the shader and makes a fresh material for this level.
            Material mat = new Material(Resources.Load<Shader>("Shaders/CloudRender"));
            mat.SetFloat("_PointSize", lvlScale / 500f);
            GameObject outLevelObj = new GameObject();
            outLevelObj.transform.SetParent(parent.transform);
            outLevelObj.name = "Level" + levelId;
            foreach (KeyValuePair<Vector3Int, VoxelCube> keyValue in level)
            {
                var name = keyValue.Key.x + " " + keyValue.Key.y + " " + keyValue.Key.z;
                var cubeGO = VoxelCubeToGameObject(keyValue.Value, name, outLevelObj, lvlScale, mat);
            }
        }

        // max vCoord|uCoord closest even pos
        uint FindClosestEvenPos(uint pos, uint N)
        {
            // Clearing the low bit rounds each axis down to even, giving the first corner of the
            // 2x2x2 block that holds the point; (7,10,499) becomes (6,10,498).
            uint x, y, z;
            UnpackUint(pos, N, out x, out y, out z);

            x -= x & 1;
            y -= y & 1;
            z -= z & 1;
            
            return PackToUint(x, y, z, N);            
        }

        void DownFilterVoxelCubeAndWriteWithOffset(VoxelCube dst, Vector3Int offset, Dictionary<Vector3Int, VoxelCube> curLevel, Vector3Int srcPos)
        {
            // Merges one child cube into dst's octant at offset. Child positions 0..499 become
            // 0..249 and shift by 250 on each offset axis, so the eight children tile dst. A
            // missing child leaves its octant empty and is not linked.
            const uint N = GRID_ITEM_SIDE_N;
            const uint N2 = N / 2; // approach to original grid size
            const uint N_2 = (N) * (N);

            Vector3Int sPos = srcPos + offset;
            uint globalPosOffset = PackToUint((uint)offset.x * N2, (uint)offset.y * N2, (uint)offset.z * N2, N); // global
            if (curLevel.TryGetValue(sPos, out VoxelCube srcCube))
            {
                foreach (KeyValuePair<UInt32, Color32> pair in srcCube.points)
                {
                    // offsetPos = closestEven(pos)
                    // ptCube = offsetPos + globalPosOffset
                    uint offsetPos = FindClosestEvenPos(pair.Key, N);
                    // Example: point (7,10,499) in the child at offset (1,0,1) becomes even
                    // (6,10,498), then half (3,5,249), then plus (250,0,250) gives (253,5,499).
                    uint ptCubePos = Half_PackedUint(offsetPos, N);
                    ptCubePos += globalPosOffset;

                    // Each parent position is filled once, from the first child point that maps to
                    // it; later points of the same block are skipped because the block average
                    // already covers them.
                    if (!dst.points.ContainsKey(ptCubePos)) // first
                    {
                        // Suffix 01 adds one in x, 10 adds N (one in y), and N_2 adds N*N (one in
                        // z). The base is even and at most 498, so each +1 stays in its own axis
                        // with no carry.
                        uint offsetPos01 = offsetPos;
                        uint offsetPos10 = offsetPos;
                        uint offsetPos11 = offsetPos;
                        uint offsetPos00N_2 = offsetPos;
                        uint offsetPos01N_2 = offsetPos;
                        uint offsetPos10N_2 = offsetPos;
                        uint offsetPos11N_2 = offsetPos;
                        offsetPos01++;
                        offsetPos11++;
                        offsetPos01N_2++;
                        offsetPos11N_2++;
                        offsetPos10 += N;
                        offsetPos11 += N;
                        offsetPos10N_2 += N;
                        offsetPos11N_2 += N;
                        offsetPos00N_2 += N_2;
                        offsetPos01N_2 += N_2;
                        offsetPos10N_2 += N_2;
                        offsetPos11N_2 += N_2;

                        int contribCount = 0;
                        int r = 0;
                        int g = 0;
                        int b = 0;
                        contribCount += AccumulateRGB(srcCube, offsetPos, ref r, ref g, ref b);
                        contribCount += AccumulateRGB(srcCube, offsetPos01, ref r, ref g, ref b);
                        contribCount += AccumulateRGB(srcCube, offsetPos10, ref r, ref g, ref b);
                        contribCount += AccumulateRGB(srcCube, offsetPos11, ref r, ref g, ref b);
                        contribCount += AccumulateRGB(srcCube, offsetPos00N_2, ref r, ref g, ref b);
                        contribCount += AccumulateRGB(srcCube, offsetPos01N_2, ref r, ref g, ref b);
                        contribCount += AccumulateRGB(srcCube, offsetPos10N_2, ref r, ref g, ref b);
                        contribCount += AccumulateRGB(srcCube, offsetPos11N_2, ref r, ref g, ref b);

                        // contribCount is at least one because the point being processed is one of
                        // the eight corners. Alpha is forced to opaque.
                        dst.points.Add(ptCubePos, new Color32((byte) (r/contribCount), (byte)(g / contribCount), (byte)(b / contribCount), 255));
                    }
                }

                // subNode
                if (dst.subNodes == null)
                    dst.subNodes = new List<VoxelCube>();
                // Runs once per existing child, because each parent is built only once; every
                // child gets a single parent.
                dst.subNodes.Add(srcCube);
                srcCube.parent = dst;
            }
        }

        int AccumulateRGB(VoxelCube srcCube, UInt32 pos, ref int r, ref int g, ref int b)
        {
            // Returns 1 and adds the color when pos holds a point, else 0, so the caller can
            // divide by the number of hits.
            if (srcCube.points.TryGetValue(pos, out Color32 color))
            {
                r += color.r;
                g += color.g;
                b += color.b;
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Cubes whose GameObjects were switched on by the last CullAndCache; the next call
        /// switches them off first.
        /// </summary>
        public List<VoxelCube> _cacheTurnedOn = new List<VoxelCube>();
        void CullAndCacheRec(VoxelCube cube, int depth)
        {
            if (depth > 30)
            {
                Debug.LogError("CullAndCacheRec too deep!");
                return;
            }
            // Cubes without children, the level-0 cubes, are always drawn once reached.
            bool bChildRendering = false;
            if (cube.subNodes != null)
            {
                // child have items, small than threshold
                float minNodeDist = float.PositiveInfinity;
                // Below the base level the distance is measured from this cube's own center, the
                // same value for every child. At or above it, the distance is from the base cube's
                // center.
                if (cube.levelId < _baseLevelId) // level > rootLevel : try
                {
                    foreach (var child in cube.subNodes)
                    {
                        float distBoundSurface = ((cube.center - _cameraPosInPointCloudSpace).magnitude);
                        minNodeDist = Mathf.Min(minNodeDist, distBoundSurface);
                    }
                }
                else // level >= rootLevel render
                {
                    minNodeDist = (_baseLevelCube.center - _cameraPosInPointCloudSpace).magnitude;
                }
                
                // level + 1 = dataSize * 2 = unitGridSize
                bChildRendering = (1.0f / _quality) < Mathf.Pow(2.0f, (cube.levelId + 1)) * 1.0f / (minNodeDist * _sourceScaleMul);
            }

            if (bChildRendering)
            {
                foreach (var item in cube.subNodes)
                {
                    CullAndCacheRec(item, depth+1);
                }
            }
            else
            {
                // GameObjects are built on first use and only toggled afterwards; this code never
                // destroys them.
                if (cube.cached == null)
                {
                    if(CacheDestinationGO == null)
                    {
                        CacheDestinationGO = PointCloudTransformGO;
                    }
                    cube.cached = VoxelCubeToGameObject(cube, cube.debugName, CacheDestinationGO);
                }
                else
                {
                    cube.cached.SetActive(true);
                }
                _cacheTurnedOn.Add(cube);    
            }
        }
        
        public void CullAndCache(Vector3 cullCameraPosInWorldSpace, float quality = 1.0f)
        {
            // Needs PointCloudTransformGO and a processed scene. The camera is moved into the
            // cloud's local space, where the cubes live. lossyScale.x adds the cloud's scale to
            // quality, so a larger cloud refines farther; quality 1 at scale 2 gives _quality
            // 1.32.
            _cameraPosInPointCloudSpace = PointCloudTransformGO.transform.InverseTransformPoint(cullCameraPosInWorldSpace);
            _quality = quality * PointCloudTransformGO.transform.lossyScale.x;
            _quality *= 0.66f;
            foreach (var cube in _cacheTurnedOn)
            {
                cube.cached.SetActive(false);
            }
            _cacheTurnedOn.Clear();

            CullAndCacheRec(RootCube, 0);
        }
        
        public class accumPoints
        {
            public Color colorSum;
            public int count;

            public accumPoints(Color col)
            {
                colorSum = col;
                count = 1;
            }

            public void Accumulate(Color col)
            {
                colorSum += col;
                count++;
            }
        }
    
        public class VoxelCubeBuilder
        {
            public Dictionary<UInt32, accumPoints> points = new Dictionary<UInt32, accumPoints>();
        }
        /// GPU read-only, Memory efficient VoxelCubeBuilder
        public class VoxelCube
        {
            /// <summary>
            /// Colors keyed by packed sub-step position within this cube.
            /// </summary>
            public Dictionary<UInt32, Color32> points = new Dictionary<UInt32, Color32>();
            /// <summary>
            /// xyz is the minimum corner in point-cloud units; w is half the edge length.
            /// </summary>
            public Vector4 bound;
            public GameObject cached;
            public int levelId;
            public VoxelCube parent;
            public List<VoxelCube> subNodes;
            public string debugName;

            /// <summary>
            /// Minimum corner plus half the edge on each axis.
            /// </summary>
            public Vector3 center => new Vector3(bound.x+bound.w, bound.y+bound.w, bound.z+bound.w);
            public float boundRadius => bound.w;

            public VoxelCube(Vector3 minPos, float size, string _debugName)
            {
                bound = new Vector4(minPos.x, minPos.y, minPos.z, size*.5f);
                debugName = _debugName;
            }
        }
    }

    public static void LoadAndInstancePLYRaw(GameObject root, string filePath, bool center = false, float basePointSize = 0.01f)
    {
        // Puts the whole file into one mesh on root, reusing any existing MeshFilter and
        // MeshRenderer. An existing material is kept, so basePointSize applies only when none is
        // set. A null load logs an error and returns.
        var cloudData = PLYReader.LoadPLY(filePath);
        if (cloudData == null)
        {
            Debug.LogError("Could not load PLY " + filePath);
            return;
        }

        if (center)
        {
            TeaCloud.OffsetByAABoundCenter(cloudData.vertices);
        }

        var objmesh = TeaCloud.MeshFromArrays(cloudData.vertices, cloudData.colors, "PointCloud");

        MeshFilter mf = root.GetComponent<MeshFilter>();
        if (mf == null)
        {
            mf = root.AddComponent<MeshFilter>();
        }
        MeshRenderer mr = root.GetComponent<MeshRenderer>();
        if (mr == null)
        {
            mr = root.AddComponent<MeshRenderer>();
        }

        mf.sharedMesh = objmesh;
        if (mr.sharedMaterial == null)
        {
            mr.sharedMaterial = new Material(Resources.Load<Shader>("Shaders/CloudRender"));
            mr.sharedMaterial.SetFloat("_PointSize", basePointSize);
        }
    }
    public static void CalcAABound(List<Vector3> vertices, out Vector3 min, out Vector3 max)
    {
        int vertexCount = vertices.Count;
        // With an empty list, min stays at positive infinity and max at negative infinity.
        min = Vector3.positiveInfinity;
        max = Vector3.negativeInfinity;

        for (int i = 0; i < vertexCount; i++)
        {
            var v = vertices[i];
            min = Vector3.Min(min, v);
            max = Vector3.Max(max, v);
        }
    }

    public static void Offset(List<Vector3> vertices, Vector3 offset)
    {
        int vertexCount = vertices.Count;
        var vert = vertices;
        for (int i = 0; i < vertexCount; i++)
        {
            vert[i] += offset;
        }
    }

    public static void CalcAABound(List<Vector3> vertices, out Vector3 min, out Vector3 max, bool center)
    {
        CalcAABound(vertices, out min, out max);
        if(center)
        {
            // Shifts vertices in place so the bounds become symmetric about the origin. With an
            // empty list the center is NaN, and so are min and max.
            Vector3 curCenter = (min+max) * .5f;
            min -= curCenter;
            max -= curCenter;
            Offset(vertices, -curCenter);
        }
    }

    public static void OffsetByAABoundCenter(List<Vector3> vertices)
    {
        CalcAABound(vertices, out var min, out var max, center:true);
    }

    // Compose a Mesh from the given list of points
    public static Mesh MeshFromArrays(List<Vector3> pos, List<Color32> color, string debugName = "PointCloud")
    {
        var mesh = new Mesh { name = debugName };
        // 16-bit indices reach only 65535, so larger clouds switch to 32-bit.
        mesh.indexFormat = pos.Count > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;
        mesh.SetVertices(pos);
        mesh.SetColors(color);
        // One index per vertex with point topology, so each vertex draws as a single point.
        mesh.SetIndices(Enumerable.Range(0, pos.Count).ToArray(), MeshTopology.Points, 0);      
        // Passing true drops the CPU copy, so scripts can no longer read the mesh data.
        mesh.UploadMeshData(true);
        return mesh;
    }
}
