/*
 * Owns a block of native memory from Unity's persistent allocator, holding T elements in one flat
 * row-major buffer that can be read as 1, 2 or 3 dimensions. The 1D constructor does the
 * allocation, and the 2D and 3D constructors chain into it with the product of their sizes before
 * recording the shape. GetUnsafePtr, Clear, Compare, CopyFrom and Print refuse to run after
 * disposal. Dispose or the finalizer frees the buffer once.
 */
using System;
using System.Text;
using Unity.Collections.LowLevel.Unsafe;

namespace BrisaFen.Memory
{
    public partial class UnmanagedArray<T> : IDisposable, IUnmanagedArray where T : unmanaged
    {
        /// <summary>
        /// Shape of the array, 1, 2 or 3, set by the last constructor in the chain; the 2D and 3D
        /// indexers and CopyFrom require a matching value.
        /// </summary>
        private readonly int _dimensions;

        /// <summary>
        /// Total element count, the product of the per-axis lengths for 2D and 3D arrays.
        /// </summary>
        private readonly int _length;

        private readonly int _lengthX;

        private readonly int _lengthY;

        private readonly int _lengthZ;

        /// <summary>
        /// Size of one T in bytes; every byte offset and every MemClear or MemCmp length is an
        /// element count times this.
        /// </summary>
        private readonly int _stride;

        private unsafe T* _bufferPtr;

        private bool _isDisposed;

        public ref T this[int x, int y]
        {
            get
            {
                if (_dimensions != 2)
                    throw new InvalidOperationException();

                // Row-major: rows are LengthX long, so (3, 2) with LengthX 10 maps to flat index
                // 23.
                return ref this[y * _lengthX + x];
            }
        }

        public ref T this[int x, int y, int z]
        {
            get
            {
                if (_dimensions != 3)
                    throw new InvalidOperationException();

                // Each z slice holds LengthX * LengthY elements; with LengthX 4 and LengthY 3, (1,
                // 2, 1) maps to 2*4 + 1 + 12 = 21.
                return ref this[y * _lengthX + x + z * _lengthX * _lengthY];
            }
        }

        public int Stride => _stride;
        public int Length => _length;
        public int LengthX => _lengthX;
        public int LengthY => _lengthY;
        public int LengthZ => _lengthZ;
        public bool IsDisposed => _isDisposed;

        public unsafe UnmanagedArray(int length, bool clear = true)
        {
            if (length < 0)
                throw new ArgumentOutOfRangeException();

            _dimensions = 1;

            _lengthX = length;
            _length = length;
            _stride = UnsafeUtility.SizeOf<T>();

            // Computed in long so the product cannot wrap, because Malloc and MemClear take the
            // int product; 200,000,000 elements of 16 bytes is rejected.
            if ((long)Length * _stride >= int.MaxValue)
                throw new ArgumentOutOfRangeException();

            // Memory comes from the Persistent allocator and must be released with that same
            // allocator in Dispose(bool).
            _bufferPtr = (T*)UnsafeUtility.Malloc(length * _stride, UnsafeUtility.AlignOf<T>(), Unity.Collections.Allocator.Persistent);

            if (clear)
                UnsafeUtility.MemClear(_bufferPtr, length * Stride);
        }

        /// <summary>
        /// Runs the 1D constructor first, so its overflow check and clearing cover lengthX *
        /// lengthY elements, then replaces the shape fields.
        /// </summary>
        public UnmanagedArray(int lengthX, int lengthY, bool clear = true)
            : this(lengthX * lengthY, clear)
        {
            _dimensions = 2;

            _lengthX = lengthX;
            _lengthY = lengthY;
        }

        public UnmanagedArray(int lengthX, int lengthY, int lengthZ, bool clear = true)
            : this(lengthX * lengthY * lengthZ, clear)
        {
            _dimensions = 3;

            _lengthX = lengthX;
            _lengthY = lengthY;
            _lengthZ = lengthZ;
        }

        /// <summary>
        /// Frees native memory if Dispose was never called; passing true keeps it from suppressing
        /// finalization.
        /// </summary>
        ~UnmanagedArray()
        {
            Dispose(true);
        }

        public unsafe void* GetUnsafePtr()
        {
            ThrowIfDisposed();
            return _bufferPtr;
        }

        public void Dispose() {
            Dispose(false);
        }

        /// <summary>
        /// Zeroes a width by height rectangle with one MemClear per row, since the rows of the
        /// rectangle are not contiguous in the buffer.
        /// </summary>
        public unsafe void Clear(int x, int y, int width, int height)
        {
            ThrowIfDisposed();

            if (x < 0 || y < 0)
                throw new IndexOutOfRangeException();

            var sizeY = y + height;
            var sizeX = x + width;

            if (sizeY > LengthY || sizeX > LengthX)
                throw new IndexOutOfRangeException();

            for (int yy = 0; yy < height; yy++)
            {
                // Byte offset of the row start: x 2, y 1, yy 0, LengthX 10 and stride 4 give ((0 +
                // 1) * 10 + 2) * 4 = 48.
                UnsafeUtility.MemClear(IntPtr.Add(new IntPtr(_bufferPtr), ((yy + y) * _lengthX + x) * Stride).ToPointer(), width * Stride);
            }
        }

        /// <summary>
        /// Compares only the bytes of the shared prefix and returns MemCmp's result, zero when they
        /// match; extra elements in the longer array are ignored.
        /// </summary>
        public unsafe int Compare(UnmanagedArray<T> other)
        {
            ThrowIfDisposed();

            int min = Math.Min(Length, other.Length) * Stride;

            return UnsafeUtility.MemCmp(_bufferPtr, other._bufferPtr, (long)min);
        }

        public unsafe int Compare(UnmanagedArray<T> other, int y)
        {
            ThrowIfDisposed();

            // Each row offset uses its own array's LengthX, so arrays of different widths are
            // compared at the same row index over the shorter width.
            var ptr1 = IntPtr.Add(new IntPtr(_bufferPtr), y * LengthX * Stride);
            var ptr2 = IntPtr.Add(new IntPtr((void*)other._bufferPtr), y * other.LengthX * Stride);

            var min = Math.Min(LengthX, other.LengthX) * Stride;

            return UnsafeUtility.MemCmp(ptr1.ToPointer(), ptr2.ToPointer(), (long)min);
        }

        /// <summary>
        /// Copies a width by height block from a managed 2D array into this buffer at
        /// (destinationX, destinationY). Start points are checked against the source's real bounds,
        /// while the block's extent is checked against the caller-supplied sourceLengthX and
        /// sourceLengthY.
        /// </summary>
        public unsafe void CopyFrom(T[,] source, int sourceX, int sourceY, int sourceLengthX, int sourceLengthY, int destinationX, int destinationY, int width, int height, bool flipSourceLayout)
        {
            ThrowIfDisposed();

            if (_dimensions != 2)
                throw new InvalidOperationException();

            if(sourceX < 0)
                throw new IndexOutOfRangeException();

            if(sourceX >= source.GetLength(0))
                throw new IndexOutOfRangeException();

            if(destinationX < 0)
                throw new IndexOutOfRangeException();

            if(destinationX >= LengthX)
                throw new IndexOutOfRangeException();

            if (sourceY < 0)
                throw new IndexOutOfRangeException();

            if (sourceY >= source.GetLength(1))
                throw new IndexOutOfRangeException();

            if (destinationY < 0)
                throw new IndexOutOfRangeException();

            if (destinationY >= LengthY)
                throw new IndexOutOfRangeException();

            if (sourceX + width > sourceLengthX)
                throw new IndexOutOfRangeException();

            if (sourceY + height > sourceLengthY)
                throw new IndexOutOfRangeException();
            
            if (destinationX + width > LengthX)
                throw new IndexOutOfRangeException();

            if (destinationY + height > LengthY)
                throw new IndexOutOfRangeException();

            int index;

            // With the flag the source is read as [row, column], source[sourceY + y, sourceX + x];
            // without it, as [column, row].
            if (flipSourceLayout)
            {
                for (int y = 0; y < height; y++)
                {                    
                    for (int x = 0; x < width; x++)
                    {
                        index = (destinationY + y) * _lengthX + destinationX + x;
                        _bufferPtr[index] = source[sourceY + y, sourceX + x];
                    }
                }
            }
            else
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        index = (destinationY + y) * _lengthX + destinationX + x;
                        _bufferPtr[index] = source[sourceX + x, sourceY + y];
                    }
                }
            }
        }

        public unsafe string Print(int length = 0)
        {
            ThrowIfDisposed();

            StringBuilder sb = new StringBuilder();

            // Zero, negative or too large lengths print every element; length 3 gives the first
            // three values joined by ", ".
            if (length <= 0 || length > _length)
                length = _length;

            for (int l = 0; l < length; l++)
            {
                sb.Append(_bufferPtr[l]);

                if(l < length - 1)
                    sb.Append(", ");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Guarded by _isDisposed, so calls after the first do nothing. Finalization is suppressed
        /// only on the explicit Dispose path.
        /// </summary>
        private unsafe void Dispose(bool isFinalizer)
        {
            if (_isDisposed == true)
                return;

            UnsafeUtility.Free(_bufferPtr, Unity.Collections.Allocator.Persistent);
            _bufferPtr = null;

            if (!isFinalizer)
                GC.SuppressFinalize(this);

            _isDisposed = true;
        }

        /// <summary>
        /// Accepts only 0 to _length - 1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void VerifyIndexIsInRange(int index)
        {
            if (index < 0 || index >= _length)
                throw new IndexOutOfRangeException();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void ThrowIfDisposed()
        {
            if (_isDisposed)
                throw new ObjectDisposedException("Unmanaged Array");
        }
    }
}
