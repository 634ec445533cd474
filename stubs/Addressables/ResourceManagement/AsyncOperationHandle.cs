// Stand-in for the resource manager's AsyncOperationHandle: an operation that has completed (all content is local).
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle
    {
        private readonly bool valid;
        private readonly bool succeeded;

        public AsyncOperationHandle(bool succeeded) { valid = true; this.succeeded = succeeded; }

        public bool IsValid() => valid;
        public bool IsDone => valid;
        public float PercentComplete => valid ? 1f : 0f;
        public AsyncOperationStatus Status => !valid ? AsyncOperationStatus.None : succeeded ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;

        public DownloadStatus GetDownloadStatus() => new DownloadStatus { IsDone = valid };
    }
}
