/*
 * Connects a transport to one named pipe whose name comes from the resource folder, so callers
 * that open the same folder path reach the same pipe. Server calls are forwarded to a PipeServer
 * and client calls to a PipeClient, which also receives this transport.
 */
using System;
using System.IO;
using System.IO.Pipes;
using WelmeTor.BIM;

namespace WelmeTor.FileStream
{
    public class PipeTransport : Transport
    {
        private readonly PipeServer _pipeServer;
        private readonly PipeClient _pipeClient;

        public PipeTransport(string directoryPath, EventHandler<Batch> onReceiveBatchJob = null) : base(new Resources(directoryPath), onReceiveBatchJob)
        {
            // - use sha1 hash of absolute folder path to compute pipeName
            var directory = new DirectoryInfo(directoryPath);
            // FullName makes relative and absolute spellings of the same folder produce one pipe
            // name.
            string pipeName = Utils.HashSha1Guid(directory.FullName).ToString();

            _pipeServer = new PipeServer(pipeName);
            _pipeClient = new PipeClient(pipeName, this);
        }

        public override void StartServer()
        {
            _pipeServer.Start();
        }
        public override void CloseServer()
        {
            _pipeServer.Close();
            // Closing the server also disposes the shared Resources, while closing the client
            // leaves them open.
            Resources.Dispose();
        }
        public override void EnqueueBatch(Batch batch)
        {
            _pipeServer.EnqueueBatch(batch);
        }
        public override void StartClient()
        {
            _pipeClient.Start();
        }
        public override void CloseClient()
        {
            _pipeClient.Close();
        }
    }
}
