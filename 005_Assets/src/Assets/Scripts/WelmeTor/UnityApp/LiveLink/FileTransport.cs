using System;
using System.Linq;
using System.Threading.Tasks;

namespace WelmeTor.FileStream
{
    /// <summary>
    /// The transport of an exported folder read from disk (no exporter on the other end): starting the client hands
    /// every mesh instance of the folder's resources to the receiver in one batch; batches enqueued go straight to
    /// the receiver.
    /// </summary>
    public class FileTransport : Transport
    {
        public FileTransport(string directoryPath, EventHandler<Batch> onReceiveBatchJob = null) : base(new Resources(directoryPath), onReceiveBatchJob)
        {
        }

        public override void StartServer() { }

        public override void CloseServer() => Resources.Dispose();

        public override void EnqueueBatch(Batch batch) => ProcessBatchJob(batch);

        public override void StartClient()
        {
            Task.Run(() =>
            {
                Resources.TryGetAll(out System.Collections.Generic.IEnumerable<TriangleMeshInstance> instances);
                var ids = instances.Select(x => x.Id).ToArray();
                if (ids.Length > 0) ProcessBatchJob(new Batch(BatchAction.AddTriangleMeshInstance, ids));
            });
        }

        public override void CloseClient() { }
    }
}
