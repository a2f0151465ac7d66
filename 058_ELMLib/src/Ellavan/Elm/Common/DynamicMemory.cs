/*
 * Owns one unmanaged block whose byte count is set through Size, using an allocator created from
 * the type parameter. Every resize allocates the new block before freeing the old one, and
 * contents are not copied across. The constructor starts from a zero handle and passes the
 * requested size through the Size setter, so a size of zero allocates nothing and a negative size
 * throws. Dispose frees the block and resets both handle and size to zero.
 */
using System;
using Ellavan.Spa.Common;

namespace Ellavan.Elm.Common
{
    public sealed class DynamicMemory<TAllocator> : IDisposable
        where TAllocator : IMemoryAllocator, new()
    {
        private IntPtr handle;
        private int size;
        private readonly TAllocator allocator = new TAllocator();

        public DynamicMemory(int size)
        {
            SetHandle(IntPtr.Zero);
            Size = size;
        }

        public IntPtr Handle { get { return handle; } }

        private void SetHandle(IntPtr source)
        {
            handle = source;
        }

        public int Size
        {
            get { return size; }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("value", ExceptionMessages.MemoryCannotBeNegative);

                // Equal sizes skip reallocation, so setting 64 on a 64-byte block keeps the same
                // handle.
                if (size != value)
                    DoResize(value);
            }
        }

        public void Dispose()
        {
            DoDispose();
            GC.SuppressFinalize(this);
        }

        private void DoResize(int newSize)
        {
            // A zero size asks for no block; a failed allocation throws before the old block is
            // touched.
            IntPtr newMemory = (newSize > 0) ? AllocateMemoryFromHeap(newSize) : IntPtr.Zero;
            try
            {
                DeallocateMemoryFromHeap(Handle); 
            }
            catch
            {
                // If freeing the old block throws, the new block is released and the handle and
                // size keep their previous values.
                DeallocateMemoryFromHeap(newMemory);
                throw;
            }
            SetHandle(newMemory);
            size = newSize;
        }

        private IntPtr AllocateMemoryFromHeap(int size)
        {
            IntPtr result = allocator.Allocate(size);
            if (result == IntPtr.Zero)
                throw new InsufficientMemoryException();
            return result;
        }

        private void DeallocateMemoryFromHeap(IntPtr source)
        {
            if (source != IntPtr.Zero)
                allocator.Deallocate(source);
        }

        private void DoDispose()
        {
            if (Handle != IntPtr.Zero)
            {
                DeallocateMemoryFromHeap(Handle);
                SetHandle(IntPtr.Zero);
            }
            this.size = 0;
        }
    }
}
