/*
 * Maps the space around this object onto a MapSize by MapSize grid by casting axis-aligned physics
 * rays from grid cells and flood-filling outward. Pending rays sit in a linked list in front of a
 * sentinel node, and "expand" actions that thicken solid cells sit behind it. Each frame Update
 * takes up to RayCountPerFrame actions from the front. Cells a ray crosses become Air, the hit
 * cell takes Glass, Door or Wall, and new perpendicular rays are queued into unknown neighbours.
 * Moving the object or changing Precision restarts the search. The grid is drawn into DebugTexture
 * on this object's MeshRenderer every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class Trace2DMap : MonoBehaviour
{
    public bool DebugSingle = false;
    public bool DebugMode = true;
    /// <summary>
    /// Number of queued actions processed per frame when DebugMode is off; each non-expand action
    /// costs one raycast.
    /// </summary>
    public int RayCountPerFrame = 1000;
    public bool ShowUnexploredAsGray = false;
    /// <summary>
    /// World units per grid cell; with MapSize 128 and Precision 0.1 the map covers 12.8 by 12.8
    /// units centred on the transform.
    /// </summary>
    public float Precision = 0.1f;
    public int MapSize = 128;
    [Range(0, 4)]
    public int Expand = 0;
    public bool ExploreDoors = true;
    public LayerMask Layer;

    #region DataStructures

    /// <summary>
    /// A node whose Next is the shared RemovedInstance has already been unlinked; Remove uses this
    /// mark to ignore a second removal.
    /// </summary>
    public class LinkedListNode<T> {
        public LinkedListNode<T> Previous { get; set; }
        public LinkedListNode<T> Next { get; set; }
        public T Value { get; set; }
    }

    /// <summary>
    /// Minimal doubly linked list, so that grid cells can hold node references and unlink pending
    /// rays in constant time.
    /// </summary>
    public class LinkedList<T> {
        public LinkedListNode<T> First { get; set; }
        public LinkedListNode<T> Last { get; set; }
        /// <summary>
        /// Static per element type T, so one marker instance is shared by every list of RayAction.
        /// </summary>
        static LinkedListNode<T> RemovedInstance = new LinkedListNode<T>();

        public LinkedList()
        {
            First = null;
            Last = null;
        }

        /// <summary>
        /// Rejects null and already-removed nodes, relinks the neighbours and moves First and Last
        /// if needed, then marks the node removed. It does not check that the node belongs to this
        /// list.
        /// </summary>
        public void Remove(LinkedListNode<T> node)
        {
            if (node == null)
            {
                Debug.Log("Warning! cannot remove null");
                return;
            }
            if (node.Next == RemovedInstance)
            {
                Debug.Log("Warning! already removed");
                return;
            }

            var prev = node.Previous;
            var next = node.Next;

            if (node == First)
                First = node.Next;

            if (node == Last)
                Last = node.Previous;

            if (prev != null)
                prev.Next = next;

            if (next != null)
                next.Previous = prev;

            node.Next = RemovedInstance;
            node.Previous = RemovedInstance;

        }

        /// <summary>
        /// Only drops the head and tail references; the old nodes keep their links and are not
        /// marked removed.
        /// </summary>
        public void Clear()
        {
            First = null;
            Last = null;
        }

        public LinkedListNode<T> AddFirst(T data)
        {
            if(First == null)
            {
                First = new LinkedListNode<T>() { Value = data, Previous = null, Next = null };
                Last = First;
            }
            else
            {
                var node = First;
                First = new LinkedListNode<T>() { Value = data, Previous = null, Next = node };
                node.Previous = First;
            }

            return First;
        }

        public LinkedListNode<T> AddLast(T data)
        {
            if (Last == null)
            {
                Last = new LinkedListNode<T>() { Value = data, Previous = null, Next = null };
                First = Last;
            }
            else
            {
                var node = Last;
                Last = new LinkedListNode<T>() { Value = data, Previous = node, Next = null };
                node.Next = Last;
            }

            return Last;

        }

        /// <summary>
        /// node must be non-null and linked into this list. Last never changes here because the new
        /// node always lands before node.
        /// </summary>
        public LinkedListNode<T> AddBefore(LinkedListNode<T> node, T data)
        {
            var newNode = new LinkedListNode<T>() { Value = data, Previous = null, Next = null };
            newNode.Previous = node.Previous;

            if (newNode.Previous == null)
            {
                if(First != node)
                {
                    Debug.Log("Fun times!");
                }
                First = newNode;
            }
            else
            {
                newNode.Previous.Next = newNode;
            }

            newNode.Next = node;
            node.Previous = newNode;
            return newNode;
        }


    }
    #endregion

    enum Direction
    {
        Right = 0,
        Down,
        Left,
        Up
    }
    /// <summary>
    /// The declaration order is a priority: material is only ever raised, so Door beats Wall, Wall
    /// beats Glass, and Glass beats Air.
    /// </summary>
    enum CellStatus
    {
        Unknown = 0,
        Air,
        Glass,
        Wall,
        Door
    };

    /// <summary>
    /// Grid y maps to world z, with Up pointing toward -z; this must agree with the delta signs
    /// decoded in Update.
    /// </summary>
    Vector3 DirToVec3(Direction dir)
    {
        if (dir == Direction.Up)
            return new Vector3(0, 0, -1);
        if (dir == Direction.Down)
            return new Vector3(0, 0, 1);
        if (dir == Direction.Left)
            return new Vector3(-1, 0, 0);
        if (dir == Direction.Right)
            return new Vector3(1, 0, 0);
        Debug.Log("should never happen...");
        return Vector3.zero;
    }

    Direction FlipDir(Direction dir)
    {
        if (dir == Direction.Up)
            return Direction.Down;
        if (dir == Direction.Down)
            return Direction.Up;
        if (dir == Direction.Left)
            return Direction.Right;
        if (dir == Direction.Right)
            return Direction.Left;
        Debug.Log("should never happen...");
        return Direction.Up;
    }

    string DebugDir(Direction dir)
    {
        if (dir == Direction.Up)
            return "up";
        if (dir == Direction.Down)
            return "down";
        if (dir == Direction.Left)
            return "left";
        if (dir == Direction.Right)
            return "right";
        return "error";
    }


    /// <summary>
    /// One queued action packed into an int, plus the material that expand actions carry.
    /// </summary>
    struct RayAction
    {
        // x is 14 bits
        // y is 14 bits
        // dir is 2 bits
        // expand is 2 bits
        public int data;        // blindly assuming map is less than 2^14, makes x,y usage very nice
                                // for nicer vector stuff like expands its kind of annoying, meh
        public CellStatus data2;

        public RayAction(int x, int y, Direction dir, int expand = 0, CellStatus mat = CellStatus.Unknown)
        {
            // Example: x=64, y=64, Up (3), expand 0 packs to 64 + 64*16384 + 3<<28 = 806355008.
            // Expand is only ever 0 or 1, so bit 31 stays clear and the value stays positive.
            data = x + (y << 14) + ((int)dir << 28) + (expand << 30);
            data2 = mat;
        }
    }

    [System.NonSerialized]
    LinkedList<RayAction> _actions = new LinkedList<RayAction>();
    Vector3 _prevPos = Vector3.zero;
    /// <summary>
    /// Starts at -1 so that the first Update always sees a change and calls Reset.
    /// </summary>
    float _prevPrecision = -1;

    const int XAxis = 0;
    const int YAxis = 1;
    const int Negative = 2;

    void AddExpandAction(int x, int y, Direction dir, CellStatus mat)
    {
        // Appended after the sentinel, so expand actions run only after every ray queued before
        // them.
        _actions.AddLast(new RayAction(x, y, dir, 1, mat));
    }

    /// <summary>
    /// Dummy node dividing the list into stages; its packed data is never decoded because Update
    /// skips it.
    /// </summary>
    LinkedListNode<RayAction> _secondStageStart = null;     // this is first optimization
                                                            // only need 1 ray action at most per grid per iteration Direction

    void AddRayAction(int x, int y, Direction dir)      
    {
        if (x < 0 || x >= MapSize || y < 0 || y >= MapSize)
        {
            return;
        }
        // Inserting just before the sentinel keeps rays first-in first-out, which makes the fill
        // breadth-first from the centre.
        var ptr = _actions.AddBefore(_secondStageStart, new RayAction(x, y, dir));

        // Records the node in the cell's slot for this direction so a later ray crossing the cell
        // can unlink it. A newer ray for the same cell and direction replaces the reference.
        if (dir == Direction.Down)
            _grid[x + y * MapSize].actionDown = ptr;
        else if (dir == Direction.Up)
            _grid[x + y * MapSize].actionUp = ptr;
        else if (dir == Direction.Left)
            _grid[x + y * MapSize].actionLeft = ptr;
        else if (dir == Direction.Right)
            _grid[x + y * MapSize].actionRight = ptr;
    }

    /// <summary>
    /// Per-cell state: the best material seen so far, plus the pending ray queued from this cell in
    /// each direction, or null.
    /// </summary>
    struct MapCell
    {
        public CellStatus cellStatus;
        public LinkedListNode<RayAction> actionUp;
        public LinkedListNode<RayAction> actionDown;
        public LinkedListNode<RayAction> actionLeft;
        public LinkedListNode<RayAction> actionRight;

        public void Reset()
        {
            cellStatus = CellStatus.Unknown;
            actionUp = null;
            actionDown = null;
            actionLeft = null;
            actionRight = null;
        }
    }

    /// <summary>
    /// Flat row-major array indexed x + y * MapSize, with y running along world z.
    /// </summary>
    MapCell[] _grid = null;
    
    public Texture2D DebugTexture;

    /// <summary>
    /// Restarts exploration without reallocating: recreates the sentinel, clears every cell, and
    /// seeds four rays from the centre cell.
    /// </summary>
    void Reset()
    {
        _actions.Clear();
        _secondStageStart = _actions.AddFirst(new RayAction());

        for (int i = 0; i < _grid.Length; i++)
        {
            _grid[i].Reset();
        }

        AddRayAction(MapSize / 2, MapSize / 2, Direction.Up);
        AddRayAction(MapSize / 2, MapSize / 2, Direction.Down);
        AddRayAction(MapSize / 2, MapSize / 2, Direction.Left);
        AddRayAction(MapSize / 2, MapSize / 2, Direction.Right);
    }

   /// <summary>
   /// Allocates the grid and texture for the current MapSize. The grid is only sized here, so a
   /// MapSize change takes effect on the next OnEnable.
   /// </summary>
   void Init()
    {

        Free();

        _actions.Clear();
        _secondStageStart = _actions.AddFirst(new RayAction());

        _grid = new MapCell[MapSize * MapSize];

        AddRayAction(MapSize / 2, MapSize / 2, Direction.Up);
        AddRayAction(MapSize / 2, MapSize / 2, Direction.Down);
        AddRayAction(MapSize / 2, MapSize / 2, Direction.Left);
        AddRayAction(MapSize / 2, MapSize / 2, Direction.Right);

        DebugTexture = new Texture2D(MapSize, MapSize, TextureFormat.ARGB32, false);
    }

    // only for complete removal, so when object is destroyed since opengl pointers must also be freed
    void Free()
    {
        if (DebugTexture != null)
        {
            Destroy(DebugTexture);
            DebugTexture = null;
        }
    }
    
    void OnEnable()
    {
        Init();
    }
    void OnDisable()
    {
        Free();
    }

    bool IsUnknown(int x, int y)
    {
        if (x < 0 || x >= MapSize || y < 0 || y >= MapSize)
            return false;

        return _grid[x + y * MapSize].cellStatus == CellStatus.Unknown;
    }

    /// <summary>
    /// Raises the cell's material only if mat ranks higher. When it does and mat is solid, it
    /// queues an expand action that continues along dir.
    /// </summary>
    void ApplyMaterialToCellIndex(int index, CellStatus mat, int x, int y, Direction dir)
    {
        if (mat > _grid[index].cellStatus)
        {
            _grid[index].cellStatus = mat;
            if (Expand > 0 && mat > CellStatus.Air)
            {
                AddExpandAction(x, y, dir, mat);
            }
        }
    }

    /// <summary>
    /// Same priority rule as ApplyMaterialToCellIndex, but bounds-checked and never queues further
    /// actions, so expansion cannot chain.
    /// </summary>
    void ApplyMaterialIfGreater(int x, int y, CellStatus mat)
    {
        if (x < 0 || x >= MapSize || y < 0 || y >= MapSize)
            return;

        int index = x + y * MapSize;

        if (mat > _grid[index].cellStatus)
        {
            _grid[index].cellStatus = mat;
        }
    }

    void Update()
    {
        // Any movement or Precision change makes the existing grid meaningless, so exploration
        // starts over from the centre.
        if (_prevPos != transform.position || _prevPrecision != Precision)
        {
            Reset();
            _prevPos = transform.position;
            _prevPrecision = Precision;
        }

        // In DebugMode one action runs per frame only while DebugSingle is set, and the flag is
        // cleared at once, so each inspector tick advances a single step.
        int singleSteps = DebugSingle ? 1 : 0;
        DebugSingle = false;
        int rayCount = DebugMode ? singleSteps : RayCountPerFrame;  // if in debug mode only mode next step

        // Nothing to do when the list holds only the sentinel.
        if(rayCount == 0 || (_actions.First == _secondStageStart && _actions.Last == _secondStageStart))
        {
            return;
        }

        int halfMapSize = MapSize / 2;
        Vector3 center = transform.position;

        for (int i = 0; i < rayCount; i++)
        {
            // Ray actions in front of the sentinel are taken first; once they run out, the node
            // after the sentinel, an expand action, is taken.
            var node = _actions.First;

            if (node == _secondStageStart)
            {
                node = _secondStageStart.Next;
            }

            if(node == null)
                break;

            // Unpacks the fields shifted in RayAction's constructor.
            int dx0 = node.Value.data &  ((1 << 12) - 1);
            int dy0 = (node.Value.data & (((1 << 12)-1) << 14)) >> 14;
            int dir = (node.Value.data & (((1 << 2)-1) << 28)) >> 28;
            bool expand = ((node.Value.data & (((1 << 2)-1) << 30)) >> 30) == 1;

            int index = dx0 + dy0 * MapSize;

            int xdelta = 0;
            int ydelta = 0;

            // Bit 1 (Negative) marks Left and Up, giving step -1; bit 0 (YAxis) marks Down and Up,
            // which step along y. Example: Up=3 gives ydelta -1, Right=0 gives xdelta +1.
            bool _yaxis = ((dir & Negative) == Negative);
            bool _xaxis = ((dir & YAxis) == YAxis);

            int sign = _yaxis ? -1 : 1;
            if (_xaxis) ydelta = sign; else xdelta = sign;


            if (!expand)
            {
                // remove -- note this does not remove these from being in teh _actions actionlist, tough it is has a range check so side effects should be minimal
                // it is actually needed on update when node is removed and different node was attached to the grid on add, this way we can track the proper nodes
                // for removal when adding new ones
                Direction enumdir = (Direction)dir;
                if (enumdir == Direction.Up)
                    _grid[index].actionUp = null;
                else if (enumdir == Direction.Down)
                    _grid[index].actionDown = null;
                else if (enumdir == Direction.Left)
                    _grid[index].actionLeft = null;
                else if (enumdir == Direction.Right)
                    _grid[index].actionRight = null;

                RaycastHit hit;
                // With no hit, the walk runs until it leaves the grid, and the cells it crosses
                // become Air.
                int raydist = 99999;
                CellStatus mat = CellStatus.Air;
                // Casts from the world position of the cell at (dx0, dy0), the map centre being at
                // the transform, with a range of 1000 units.
                if (RaycastWrapper.Raycast(center + new Vector3(dx0 - halfMapSize, 0.0f, dy0 - halfMapSize) * Precision, DirToVec3((Direction)dir), out hit, 1000f, Layer))
                {
                    // Example: Precision 0.1 and a hit at 0.35 give raydist 3, so the next two
                    // cells become Air and the third takes the hit material.
                    raydist = Mathf.FloorToInt(hit.distance / Precision);

                    // The material comes from the name of the hit collider's parent object;
                    // colliders without a parent count as Wall.
                    string objName = hit.collider.gameObject.transform.parent != null ? hit.collider.gameObject.transform.parent.gameObject.name : "";
                    if (objName == "Curtain Panels")
                    {
                        mat = CellStatus.Glass;
                    }
                    else if (objName == "Doors")
                    {
                        mat = CellStatus.Door;
                        // if hit a door expand - call and expand on a ray 0.5 units back in other direction
                        if (ExploreDoors)
                        {
                            // Steps half a world unit behind the hit surface, then converts that
                            // position to grid coordinates.
                            Vector3 v = ((hit.point - hit.normal*0.5f) - center) / Precision + new Vector3(halfMapSize, 0, halfMapSize);
                            int x = Mathf.FloorToInt(v.x);
                            int y = Mathf.FloorToInt(v.z);
                            if (x >= 0 && x < MapSize && y >= 0 && y < MapSize && _grid[x + y * MapSize].cellStatus == CellStatus.Unknown)
                            {
                                // Queues a ray from that cell in the reverse of the current
                                // direction, but only if the cell is still unexplored.
                                AddRayAction(x, y, FlipDir(enumdir));
                            }
                        }
                    }
                    else
                    {
                        mat = CellStatus.Wall;
                    }

                }

                if (DebugSingle)
                {
                    Debug.Log("ray dist, gridcells: " + raydist + " " + xdelta + " " + ydelta+ " " + DebugDir((Direction)dir) + " " + (center + new Vector3(dx0 - halfMapSize, 0.0f, dy0 - halfMapSize) * Precision));
                }

                 // A hit inside the starting cell marks the starting cell itself.
                 if(raydist == 0)
                {
                    ApplyMaterialToCellIndex(index, mat, dx0, dy0, enumdir);
                }

                // Walks one cell per step toward the hit, stopping early at the grid edge.
                for (int j = 0; j < raydist; j++)
                {
                    dx0 += xdelta;
                    dy0 += ydelta;
                    if (dx0 < 0 || dx0 >= MapSize || dy0 < 0 || dy0 >= MapSize)    // out of range check
                    {
                        break;
                    }

                    index = dx0 + dy0 * MapSize;

                    // completely unexplored cell
                    if (_grid[index].cellStatus == CellStatus.Unknown)
                    {
                        if (j == raydist - 1) // only update material on end
                        {
                            ApplyMaterialToCellIndex(index, mat, dx0, dy0, enumdir);
                        }
                        else
                        {
                            _grid[index].cellStatus = CellStatus.Air;
                        }
                        // For a vertical ray, side rays go left and right; for a horizontal one,
                        // up and down. Each is queued only toward an unknown neighbour.
                        if (_xaxis)
                        {
                            if (IsUnknown(dx0 - 1, dy0 + 0)) AddRayAction(dx0, dy0, Direction.Left);
                            if (IsUnknown(dx0 + 1, dy0 + 0)) AddRayAction(dx0, dy0, Direction.Right);
                        }
                        else
                        {
                            if (IsUnknown(dx0 + 0, dy0 - 1)) AddRayAction(dx0, dy0, Direction.Up);
                            if (IsUnknown(dx0 + 0, dy0 + 1)) AddRayAction(dx0, dy0, Direction.Down);

                        }
                    }
                    // hit wall, unhook all actions, remove from map
                    else
                    {
                        if (j == raydist - 1) // only update material on end
                        {
                            ApplyMaterialToCellIndex(index, mat, dx0, dy0, enumdir);
                        }

                        // The cell is already explored, so pending rays queued from it along this
                        // ray's own axis are unlinked, since this walk already covers that line.
                        // The current node is skipped because it is removed once processing ends.
                        if (_xaxis)
                        {
                            var left = _grid[index].actionUp;
                            var right = _grid[index].actionDown;

                            if (left != null && left != node)
                            {
                                _actions.Remove(left);
                                _grid[index].actionUp = null;
                            }
                            if (right != null && right != node)
                            {
                                _actions.Remove(right);
                                _grid[index].actionDown = null;
                            }
                        }
                        else
                        {
                            var up = _grid[index].actionLeft;
                            var down = _grid[index].actionRight;                            
                            if (up != null && up != node)
                            {
                                _actions.Remove(up);
                                _grid[index].actionLeft = null;
                            }
                            if (down != null && down != node)
                            {
                                _actions.Remove(down);
                                _grid[index].actionRight = null;
                            }
                        }
                    }
                }
            }
            else        // expand
            {
                // The stored material is applied one step past the hit cell, then spread by the
                // Expand level.
                CellStatus mat = node.Value.data2;

                dx0 += xdelta;      // start at expand index
                dy0 += ydelta;
                ApplyMaterialIfGreater(dx0, dy0, mat);

                if (Expand >= 2)
                {
                    ApplyMaterialIfGreater(dx0, dy0 + 1, mat);
                    ApplyMaterialIfGreater(dx0, dy0 - 1, mat);
                    ApplyMaterialIfGreater(dx0 + 1, dy0, mat);
                    ApplyMaterialIfGreater(dx0 - 1, dy0, mat);

                    if (Expand >= 3)
                    {
                        ApplyMaterialIfGreater(dx0, dy0 + 2, mat);
                        ApplyMaterialIfGreater(dx0, dy0 - 2, mat);
                        ApplyMaterialIfGreater(dx0 + 2, dy0, mat);
                        ApplyMaterialIfGreater(dx0 - 2, dy0, mat);

                        ApplyMaterialIfGreater(dx0 + 1, dy0 + 1, mat);
                        ApplyMaterialIfGreater(dx0 - 1, dy0 - 1, mat);

                        ApplyMaterialIfGreater(dx0 + 1, dy0 - 1, mat);
                        ApplyMaterialIfGreater(dx0 - 1, dy0 + 1, mat);

                        ApplyMaterialIfGreater(dx0 + 1, dy0 + 2, mat);
                        ApplyMaterialIfGreater(dx0 - 1, dy0 - 2, mat);

                        ApplyMaterialIfGreater(dx0 + 1, dy0 - 2, mat);
                        ApplyMaterialIfGreater(dx0 - 1, dy0 + 2, mat);

                        ApplyMaterialIfGreater(dx0 + 2, dy0 + 1, mat);
                        ApplyMaterialIfGreater(dx0 - 2, dy0 - 1, mat);

                        ApplyMaterialIfGreater(dx0 + 2, dy0 - 1, mat);
                        ApplyMaterialIfGreater(dx0 - 2, dy0 + 1, mat);

                        if (Expand >= 4)
                        {
                            ApplyMaterialIfGreater(dx0 + 2, dy0 + 2, mat);
                            ApplyMaterialIfGreater(dx0 - 2, dy0 - 2, mat);

                            ApplyMaterialIfGreater(dx0 + 2, dy0 - 2, mat);
                            ApplyMaterialIfGreater(dx0 - 2, dy0 + 2, mat);
                        }
                    }
                }
            }

            // Every processed action, ray or expand, leaves the queue here; its grid slot was
            // cleared earlier, so no cell keeps a reference to it.
            _actions.Remove(node);

        }       // actions loop

        // Rebuilds the whole texture every frame, even when no actions ran.
        Color32[] pixels = new Color32[MapSize * MapSize];

        Color32 doorColor = new Color(0.1f, 0.6f, 0.1f);
        Color32 glassColor = Color.yellow;
        Color32 airColor = Color.white;
        Color32 unexploredColor2 = ShowUnexploredAsGray ?  new Color(0.5f, 0.5f, 0.5f) : airColor;
        Color32 wallColor = Color.black;
        for (int i = 0; i < pixels.Length; i++)
        {
            switch (_grid[i].cellStatus)
            {
                case CellStatus.Door: pixels[i] = doorColor; break;
                case CellStatus.Wall: pixels[i] = wallColor; break;
                case CellStatus.Glass: pixels[i] = glassColor; break;
                case CellStatus.Air: pixels[i] = airColor; break;
                default: pixels[i] = unexploredColor2; break;
            }
        }

        // SetPixels32 fills rows from the bottom, so grid row y becomes texture row y.
        DebugTexture.SetPixels32(pixels);
        DebugTexture.Apply(false, false);
        // Changes the shared material, so every renderer using that material shows this map; this
        // object needs a MeshRenderer.
        GetComponent<MeshRenderer>().sharedMaterial.mainTexture = DebugTexture;

    }
}
