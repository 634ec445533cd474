/*
 * Moves length-prefixed byte messages one way over a named pipe. PipeServer creates an outbound
 * pipe, blocks until a client connects, and writes each message as its Int32 length followed by
 * the bytes. PipeClient opens the same name inbound, reads a length and then that many bytes in a
 * loop, and hands each payload to Transport.ProcessReceivedMessage. PipeTransport owns one of each
 * under a single pipe name, so one side calls StartServer and Send while the other calls
 * ConnectAndReceive.
 */
using System;
using System.IO;
using System.IO.Pipes;

namespace WelmeTor.FileStream
{
    public class PipeClient
    {
        private NamedPipeClientStream pipeClient = null;
        private const int connectionTimeout = 2000;
        private const int readChunkSize = 81920;

        /// <summary>
        /// Blocks the calling thread for as long as the pipe stays connected. It returns only after
        /// disconnection, a truncated length prefix or a negative length.
        /// </summary>
        public void Connect(string addr, Transport transport)
        {
            // connect to server
            pipeClient = new NamedPipeClientStream(
                ".",
                addr,
                PipeDirection.In);
            while(!pipeClient.IsConnected)
            {
                pipeClient.Connect(connectionTimeout);
            }

            while(pipeClient.IsConnected)
            {
                // get the size in bytes
                byte[] toFill = new byte[sizeof(Int32)];
                int numRead = pipeClient.Read(toFill, 0, sizeof(Int32));
                // A zero-byte read means nothing arrived, so the outer loop simply tries again
                // while the pipe is still connected.
                if(numRead != 0)
                {
                    // Read may return fewer bytes than requested, so the prefix is completed by
                    // further reads. If the stream ends midway, the short prefix ends the receive
                    // loop.
                    while(numRead < sizeof(Int32))
                    {
                        int more = pipeClient.Read(toFill, numRead, sizeof(Int32) - numRead);
                        if(more == 0)
                        {
                            break;
                        }
                        numRead += more;
                    }
                    if(numRead < sizeof(Int32))
                    {
                        break;
                    }

                    int toRead = BitConverter.ToInt32(toFill, 0);
                    // A negative length cannot be a payload size, so receiving stops instead of
                    // trying to read.
                    if(toRead < 0)
                    {
                        break;
                    }

                    // get the data in bytes, growing the buffer as data arrives
                    using(MemoryStream received = new MemoryStream())
                    {
                        // The chunk size is capped at readChunkSize. For example, a 200000-byte
                        // message goes through an 81920-byte buffer in at least three reads. A
                        // 0-byte message makes an empty chunk, skips the loop and passes an empty
                        // array on.
                        byte[] chunk = new byte[Math.Min(toRead, readChunkSize)];
                        int offset = 0;
                        while(offset < toRead)
                        {
                            int read = pipeClient.Read(chunk, 0, Math.Min(chunk.Length, toRead - offset));
                            // If the pipe closes before toRead bytes arrive, the bytes gathered so
                            // far are still returned and processed.
                            if(read == 0)
                            {
                                break;
                            }
                            received.Write(chunk, 0, read);
                            offset += read;
                        }
                        toFill = received.ToArray();
                    }

                    // process the data
                    transport.ProcessReceivedMessage(toFill);
                }
            }


            
        }
    }

    public class PipeServer
    {
        public NamedPipeServerStream pipeServer;

        /// <summary>
        /// Any previous server stream is closed first, so a restart replaces it. WaitForConnection
        /// then blocks until a client opens the same name.
        /// </summary>
        public void Start(string addr, Transport transport)
        {
            if(pipeServer != null)
            {
                pipeServer.Close();
            }

            pipeServer = new NamedPipeServerStream(
                addr,
                PipeDirection.Out);

            pipeServer.WaitForConnection();
            
        }

        /// <summary>
        /// Returns false without writing when Start has not run or no client is connected. The
        /// length goes first so PipeClient knows how many bytes follow. The BinaryWriter is left
        /// undisposed because disposing it would close the pipe under it.
        /// </summary>
        public bool Send(byte[] data)
        {
            if(pipeServer == null || !pipeServer.IsConnected)
            {
                return false;
            }

            BinaryWriter bw = new BinaryWriter(pipeServer);
            bw.Write(data.Length);
            bw.Write(data);

            return true;
        }

        /// <summary>
        /// Only disconnects the client and keeps the stream object. Later Send calls then see
        /// IsConnected as false and return false until Start runs again.
        /// </summary>
        public void Close(Transport transport)
        {
            if(pipeServer == null)
            {
                return;
            }

            if(pipeServer.IsConnected)
            {
                pipeServer.Disconnect();
            }
        }
    }
    public class PipeTransport : Transport
    {
        public string pipeName { get; private set; }

        private PipeServer pipeServer;
        private PipeClient pipeClient;

        public PipeTransport(string pipeName)
        {
            this.pipeName = pipeName;
            pipeServer = new PipeServer();
            pipeClient = new PipeClient();
        }

        /// <summary>
        /// Requests by id are not served over the pipe: this returns false and never invokes the
        /// callback.
        /// </summary>
        protected override bool Request(Guid id, ResourceType type, Action<bool, byte[]> callback)
        {
            return false;
        }

        public override void StartServer()
        {
            pipeServer.Start(pipeName, this);
        }

        public override void CloseServer()
        {
            pipeServer.Close(this);
        }

        public override void ConnectAndReceive()
        {
            pipeClient.Connect(pipeName, this);
        }

        protected override bool Send(byte[] data)
        {
            return pipeServer.Send(data);
        }
    }
}
