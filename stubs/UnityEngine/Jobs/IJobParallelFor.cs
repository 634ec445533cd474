// Stand-in for Unity.Jobs.IJobParallelFor: Schedule runs Execute for each index on the calling thread
// (the stand-in has no job worker threads), so JobHandle.Complete has nothing left to wait for.
namespace Unity.Jobs
{
    public interface IJobParallelFor
    {
        void Execute(int index);
    }

    public static class IJobParallelForExtensions
    {
        /// <summary>
        /// Unlike Unity, ignores batch count and dependsOn.
        /// </summary>
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
        {
            Run(jobData, arrayLength);
            return new JobHandle();
        }

        public static void Run<T>(this T jobData, int arrayLength) where T : struct, IJobParallelFor
        {
            for (var i = 0; i < arrayLength; i++) jobData.Execute(i);
        }
    }
}
