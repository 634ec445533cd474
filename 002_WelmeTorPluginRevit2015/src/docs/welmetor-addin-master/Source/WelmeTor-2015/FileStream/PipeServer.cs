/*
 * Sends queued batches to one named-pipe client from a background thread. EnqueueBatch may be
 * called from any thread, and batches wait in the queue until a client connects. The thread then
 * dequeues them one at a time and writes each as a 4-byte length followed by its bytes, the
 * framing that PipeClient reads. Close disconnects and disposes the stream, ignoring errors, and
 * aborts the thread.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Collections.Concurrent;
using System.Threading;

namespace WelmeTor.FileStream
{
    public class PipeServer
    {
        public readonly string PipeName;

        private NamedPipeServerStream _pipeServerStream;
        private readonly ConcurrentQueue<Batch> _batches;
        private Thread _sendThread;

        public PipeServer(string pipeName)
        {
            PipeName = pipeName;
            _batches = new ConcurrentQueue<Batch>();
        }

        public void Start()
        {
            if (_pipeServerStream != null && _pipeServerStream.IsConnected) return;

            _pipeServerStream = new NamedPipeServerStream(PipeName, PipeDirection.InOut);
            _sendThread = new Thread(SendBatch) {IsBackground = true};
            _sendThread.Start();
        }

        public void Close()
        {
            try
            {
                if(_pipeServerStream != null && _pipeServerStream.IsConnected)
                    _pipeServerStream?.Disconnect();

                _pipeServerStream?.Close();
            }
            catch (Exception)
            {
                // ignored
            }

            _pipeServerStream?.Dispose();
            _sendThread?.Abort();
            _sendThread = null;
        }

        public void EnqueueBatch(Batch batch)
        {
            _batches.Enqueue(batch);
        }

        private void SendBatch()
        {
            _pipeServerStream.WaitForConnection();
            while (_pipeServerStream != null && _pipeServerStream.IsConnected)
            {
                try
                {
                    // With an empty queue the thread polls once a second, so a new batch can wait
                    // up to a second before it is sent.
                    if (!_batches.TryDequeue(out var b))
                    {
                        Thread.Sleep(1000);
                        continue;
                    }
                    // The writer is never disposed, because disposing it would also close the pipe
                    // stream.
                    var bw = new BinaryWriter(_pipeServerStream);
                    var data = b.ToByteArray();
                    bw.Write(data.Length);
                    bw.Write(data);
                }
                catch (Exception e)
                {
                    // Any failure while writing, such as the client going away, ends the send
                    // loop.
                    Console.WriteLine($"[Pipe/SendBatch] Exception: {e}");
                    break;
                }
            }
        }
    }
}
