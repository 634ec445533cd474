/*
 * Appends byte blocks to the end of one shared-access file and reads them back by offset. A local
 * lock guards the shared stream position for every call. A named mutex, whose name is computed
 * from the full path, also wraps appends and flushes.
 */
using System;
using System.IO;
using System.Threading;

namespace WelmeTor.FileStream
{
    public class BinaryArchive : IDisposable
    {
        public readonly string FilePath;
        readonly System.IO.FileStream _fileStream;
        readonly Mutex _writeMutex;
        readonly object _readLock;

        public BinaryArchive(string filePath)
        {
            FilePath = Path.GetFullPath(filePath);
            _fileStream = File.Open(FilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            _writeMutex = new Mutex(false, Utils.HashSha1Guid(FilePath).ToString());
            _readLock = new object();
        }

        void WaitOne()
        {
            try
            {
                _writeMutex.WaitOne();
            }
            catch{}
        }

        void ReleaseMutex()
        {
            try
            {
                _writeMutex.ReleaseMutex();
            }
            catch{}
        }

        public long AppendToEnd(byte[] data, bool flush = true)
        {
            lock(_readLock)
            {
                WaitOne();

                // Seeking to the end under both locks makes the returned position the offset where
                // this block starts, e.g. 100 for a 100-byte file, ready for SeekAndRead.
                _fileStream.Seek(0, SeekOrigin.End);
                var pos = _fileStream.Position;
                _fileStream.Write(data, 0, data.Length);

                if(flush)
                {
                    _fileStream.Flush();
                }

                ReleaseMutex();

                return pos;
            }
        }

        public int SeekAndRead(byte[] buffer, long pos)
        {
            lock(_readLock)
            {
                // Seek and Read share one lock because the stream position is shared; near end of
                // file fewer bytes than the buffer holds are read and returned as the count.
                _fileStream.Seek(pos, SeekOrigin.Begin);
                return _fileStream.Read(buffer, 0, buffer.Length);
            }
        }

        public void Flush()
        {
            lock(_readLock)
            {
                WaitOne();
                _fileStream.Flush();
                ReleaseMutex();
            }
        }

        public void Dispose()
        {
            _fileStream.Dispose();
            _writeMutex.Dispose();
        }
    }
}
