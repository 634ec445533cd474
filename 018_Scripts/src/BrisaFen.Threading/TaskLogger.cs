namespace BrisaFen.Threading
{
    /// <summary>
    /// Where a task reports what it did; the default logger reports nothing.
    /// </summary>
    public struct TaskLogger
    {
    }
}
