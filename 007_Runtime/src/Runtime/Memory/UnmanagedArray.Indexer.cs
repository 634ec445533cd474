using System;

namespace BrisaFen.Memory
{
    public partial class UnmanagedArray<T>
    {
        public unsafe ref T this[int index]
        {
            get
            {
                ThrowIfDisposed();
                VerifyIndexIsInRange(index);

                return ref _bufferPtr[index];
            }
        }
    }
}
