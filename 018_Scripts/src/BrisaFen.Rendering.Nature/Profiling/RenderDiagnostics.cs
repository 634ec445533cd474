namespace BrisaFen.Rendering.Nature.Profiling
{
    /// <summary>
    /// What one camera's last render did: draw batches, instances drawn and culled, cells, renderers, times in milliseconds.
    /// </summary>
    public struct RenderDiagnostics
    {
        public int Batches;
        public int Instances;
        public int Culled;
        public int CulledCells;
        public int BuiltCells;
        public int OutOfRangeCells;
        public int RenderersCpu;
        public int RenderersGpu;
        public double FillTime;
        public double RenderTime;
        public long Memory;

        public override string ToString() =>
            string.Format("{0} batches, {1} instances, {2} culled, {3} CPU renderers, {4} GPU renderers", Batches, Instances, Culled, RenderersCpu, RenderersGpu);
    }
}
