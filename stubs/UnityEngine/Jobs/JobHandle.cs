// Stand-in for Unity.Jobs.JobHandle: jobs are done when scheduled in the stand-in.
namespace Unity.Jobs
{
    public struct JobHandle
    {
        public bool IsCompleted => true;
        public void Complete() { }
    }
}
