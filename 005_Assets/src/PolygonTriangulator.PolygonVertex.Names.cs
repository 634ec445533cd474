// The triangulator's vertex node: its fields, read and written by its fragments but declared in none of them, and its
// methods under the other names its callers use.
public partial class PolygonTriangulator
{
    private partial class PolygonVertex
    {
        /// <summary>
        /// Next and Previous form the ring. Area is the sort key, and Index must always equal the
        /// node's current slot in the sorted array, because the reinsert methods start from it.
        /// </summary>
        public int Id;
        public float X;
        public float Y;
        public PolygonVertex Next;
        public PolygonVertex Previous;
        public float Area;
        public int Index;
        public bool IsConvex;

        /// <summary>
        /// These forward unchanged. TestEarValidity returns IsDiagonalBlocked, so true means the
        /// diagonal is blocked.
        /// </summary>
        public void WriteFaceIndices2(int[] indices, ref int offset) { WriteRingIndices(indices, ref offset); }
        public void WriteCornerIndices(int[] indices, ref int offset) { WriteRingIndices(indices, ref offset); }
        public void Unlink2() { Unlink(); }
        public bool TestEarValidity() { return IsDiagonalBlocked(); }
        public bool ClassifySide(bool clockwise) { return EvaluateEdgeSideMid(clockwise); }
        /// <summary>
        /// All five area names run ComputeHeronAreaBasic, which sets Area.
        /// </summary>
        public void ScoreTriangleArea() { ComputeHeronAreaBasic(); }
        public void RecalculateTriangleArea() { ComputeHeronAreaBasic(); }
        public void ComputeHeronAreaFast() { ComputeHeronAreaBasic(); }
        public void ComputeArea() { ComputeHeronAreaBasic(); }
        public void CalculateTriangleArea() { ComputeHeronAreaBasic(); }
    }
}
