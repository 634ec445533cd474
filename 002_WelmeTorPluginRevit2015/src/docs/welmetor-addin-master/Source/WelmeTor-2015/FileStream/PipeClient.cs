/*
 * Receives length-prefixed batches over a named pipe on a background thread and hands each one to
 * the Transport. Start opens a client stream and starts the thread, and does nothing while a
 * connection is live. The thread connects, waiting up to ConnectionTimeout milliseconds, then
 * loops reading a 4-byte length and that many bytes until the pipe disconnects or a negative
 * length arrives. Close disposes the stream and aborts the thread.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace WelmeTor.FileStream
{
    public class PipeClient
    {
        public const int ConnectionTimeout = 2000;
        public readonly string PipeName;

        private readonly Transport _transport;
        private NamedPipeClientStream _pipeClientStream;
        private Thread _receiveThread;

        public PipeClient(string pipeName, Transport transport)
        {
            PipeName = pipeName;
            _transport = transport;
        }

        public void Start()
        {
            if (_pipeClientStream != null && _pipeClientStream.IsConnected) return;
            _pipeClientStream = new NamedPipeClientStream(PipeName);
            
            _receiveThread = new Thread(ReceiveBatch) { IsBackground = true };
            _receiveThread.Start();

        }

        public void Close()
        {
            _pipeClientStream?.Close();
            _pipeClientStream?.Dispose();
            _receiveThread?.Abort();
            _receiveThread = null;
        }

        private void ReceiveBatch()
        {
            try { _pipeClientStream.Connect(ConnectionTimeout); }
            catch (TimeoutException) { return; }
            while (_pipeClientStream != null && _pipeClientStream.IsConnected)
            {
                var data = new byte[4];
                if (_pipeClientStream.Read(data, 0, 4) == 0) continue;

                var len = BitConverter.ToInt32(data, 0);
                if (len < 0) break;
                using (var ms = new MemoryStream())
                {
                    // Reads in chunks of at most 81920 bytes: a length of 200000 arrives as 81920,
                    // 81920 and 36160 bytes, and a length of 0 passes an empty Batch on.
                    var chunk = new byte[Math.Min(len, 81920)];
                    while (ms.Length < len)
                    {
                        var n = _pipeClientStream.Read(chunk, 0, (int)Math.Min(chunk.Length, len - ms.Length));
                        if (n == 0) break;
                        ms.Write(chunk, 0, n);
                    }
                    _transport.ProcessBatchJob(new Batch(ms.ToArray()));
                }
            }
        }
    }

}
