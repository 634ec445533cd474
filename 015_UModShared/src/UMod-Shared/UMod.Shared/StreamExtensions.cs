using System;
using System.Collections;
using System.IO;
using System.Threading;
using UnityEngine;

namespace UMod.Shared
{
    public static class StreamExtensions
    {
        public const int defaultBufferSize = 4096;
        private static volatile Exception threadException = null;

        public static byte[] ToByteArray(this Stream stream, Action<float> onProgress = null)
        {
            // A MemoryStream returns its whole contents regardless of Position. Other streams are
            // read from their current position into a buffer sized by Length, so they must support
            // Length.
            if (stream is MemoryStream)
                return (stream as MemoryStream).ToArray();

            var buffer = new byte[stream.Length];

            int read = 0;
            int offset = 0;
            // The loop ends when Read returns 0, which also happens once the buffer is full
            // because the requested count is then 0.
            while((read = stream.Read (buffer, offset, buffer.Length - offset)) > 0)
            {
                offset += read;
                // Example: with Length 100, reading 50 bytes reports InverseLerp(0, 99, 50), about
                // 0.505. Progress reaches 1 at offset 99.
                if (onProgress != null)
                    onProgress(Mathf.InverseLerp(0, buffer.Length - 1, offset));
            }

            return buffer;
        }

        /// <summary>
        /// Because instance methods take precedence over extension methods, a call passing only a
        /// destination binds to Stream.CopyTo wherever Stream defines it. Passing onProgress
        /// selects this version.
        /// </summary>
        public static void CopyTo(this Stream stream, Stream destination, Action<long> onProgress = null)
        {
            if (destination == null)
                throw new ArgumentNullException("destination");

            bool continueCopy = true;
            int total = 0;

            byte[] buffer = new byte[40960];
            while (continueCopy)
            {
                int bytesRead = stream.Read(buffer, 0, buffer.Length);
                if(bytesRead > 0)
                {
                    // Progress reports the cumulative bytes written, not the size of each chunk.
                    total += bytesRead;
                    destination.Write(buffer, 0, bytesRead);
                    
                    if (onProgress != null)
                        onProgress(total);
                }
                else
                {
                    // Flush the remaining data to the destination 
                    destination.Flush();
                    continueCopy = false;
                }
            }
        }

        /// <summary>
        /// Coroutine copy that yields to Unity so a single frame is not held much longer than
        /// yieldAfterMilliseconds. Example: 16 ms is about one frame at 60 FPS.
        /// </summary>
        public static IEnumerator CopyToAsync(this Stream stream, Stream destination, Action<long> onProgress = null, int yieldAfterMilliseconds = 16/*60 FPS*/)
        {
            // reset any thread exceptions
            threadException = null;

            // internal class/struct that will hold the states of the copy operation
            bool copying = true;
            int copiedBytesOffset = 0;
            byte[] copyBuffer = new byte[defaultBufferSize];

            // timestamp the yield as to not freeze the game
            DateTime lastTime = DateTime.Now;
            while (copying)
            {
                // start reading from the from stream, asynchronously
                var result = stream.BeginRead(copyBuffer, 0, copyBuffer.Length, null, null);
                // Between yields this loop spins without pausing until the time budget runs out.
                while (!result.IsCompleted)
                {
                    if ((DateTime.Now - lastTime).TotalMilliseconds >= yieldAfterMilliseconds)
                    {
                        lastTime = DateTime.Now;
                        yield return null;
                    }
                }

                // Each BeginRead needs a matching EndRead, which also rethrows read errors inside
                // the coroutine.
                int bytesRead = stream.EndRead(result);
                // check if we need to terminate because no more bytes are read
                if(bytesRead > 0)
                {
                    copiedBytesOffset += bytesRead;
                    // begin async writing of data
                    result = destination.BeginWrite(copyBuffer, 0, bytesRead, null, null);
                    // Unlike the read wait, this wait yields on every iteration, with no time
                    // budget.
                    while (!result.IsCompleted)
                        yield return null;

                    destination.EndWrite(result);

                    // call progress callabck if registered
                    if (onProgress != null)
                        onProgress(copiedBytesOffset);
                }
                else
                {
                    // Flush the remaining data to the destination 
                    destination.Flush();

                    copying = false;
                }
            }
        }

        /// <summary>
        /// Copies a stream to another destination stream on a background thread.
        /// </summary>
        /// <param name="stream">The source stream.</param>
        /// <param name="destination">The destination stream.</param>
        /// <param name="onProgress">Progress callback.</param>
        /// <param name="onException">Callback receiving any exception thrown by the copy thread.</param>
        /// <returns>Yield instruction after thread has completed.</returns>
        public static IEnumerator CopyToTrueAsync(this Stream stream, Stream destination, Action<long> onProgress = null, Action<Exception> onException = null)
        {
            threadException = null;

            // The lambdas capture these locals and set them from the pool thread. The coroutine
            // checks copyComplete once per resume.
            bool copyComplete = false;
            Exception copyException = null;
            StreamThreadCopyContext context = new StreamThreadCopyContext()
            {
                // the stream to read data from
                fromStream = stream,
                // the destination stream to write data to
                toStream = destination,

                // notify progress callback
                updateCallback = onProgress,
                // store the exception of this copy operation
                exceptionCallback = (ex) =>
                {
                    copyException = ex;
                },
                // mark the copy complete
                completeCallback = () =>
                {
                    copyComplete = true;
                }
            };

            // The copy runs on a ThreadPool thread using the synchronous CopyTo. onProgress is
            // therefore called on that thread, not on Unity's main thread.
            ThreadPool.QueueUserWorkItem(CopyStreamThread, context);

            // wait for the copy to complete
            while(!copyComplete)
                yield return null;

            // pass any thread exceptions to the upper level exception handler
            if (copyException != null && onException != null)
                onException(copyException);
        }

        private static void CopyStreamThread(object state)
        {
            var context = (StreamThreadCopyContext)state;
            try
            {
                CopyTo(context.fromStream, context.toStream, context.updateCallback);
            }
            catch(Exception ex)
            {
                // pass the thread exception to the upper level handler
                threadException = ex;
                context.exceptionCallback(ex);
            }
            // Runs after both success and a caught exception, so the waiting coroutine finishes
            // either way.
            context.completeCallback();
        }

        // container for the stream copy states
        private struct StreamThreadCopyContext
        {
            public int id;
            public Stream fromStream;
            public Stream toStream;
            public Action<long> updateCallback;
            public Action completeCallback;
            public Action<Exception> exceptionCallback;
        }
    }
}
