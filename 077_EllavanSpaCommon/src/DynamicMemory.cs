/*
 * Owns one block of unmanaged memory obtained from a TAllocator instance and resizes it by
 * allocating a new block before freeing the old one. Setting Size is the only path that allocates.
 * Dispose and the finalizer both release the block through FreeMemory, and Dispose suppresses the
 * finalizer.
 */
#region Usings

using System;
using Ellavan.Spa.Common.Properties;

#endregion

namespace Ellavan.Spa.Common
{
    public sealed class DynamicMemory<TAllocator> : IDisposable where TAllocator : IMemoryAllocator, new()
    {
        #region Fields

        private int size;
        private readonly TAllocator allocator = new TAllocator();

        #endregion

        #region Constructors

        public DynamicMemory()
            : this(0)
        {
        }


        public DynamicMemory(int size)
        {
            this.Handle = IntPtr.Zero;
            // Goes through the Size setter, so a positive size allocates at once; with 0 the
            // setter sees no change and Handle stays IntPtr.Zero.
            this.Size = size;
        }

        #endregion

        #region Interface

        public IntPtr Handle { get; private set; }

        public int Size
        {
            get
            {
                return size;
            }

            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(
                        "value",
                        Resources.DynamicMemorySizeConstraints);
                }

                if (size != value)
                {
                    SetSize(value);
                }
            }
        }


        public void Dispose()
        {
            FreeMemory();
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Implementation

        private void SetSize(int value)
        {
            // Contents are not copied: a resize from 16 to 32 bytes yields a fresh 32-byte block.
            // If allocation fails, the exception leaves the old Handle and size untouched; if
            // freeing the old block fails, the new block is freed and Handle and size keep their
            // old values.
            IntPtr newMemory = value > 0 ? Allocate(value) : IntPtr.Zero;

            try
            {
                Deallocate(Handle);
            }
            catch
            {
                Deallocate(newMemory);
                throw;
            }

            Handle = newMemory;
            size = value;
        }


        private IntPtr Allocate(int bytes)
        {
            TAllocator allocator = this.allocator;
            IntPtr handle = allocator.Allocate(bytes);

            if (handle == IntPtr.Zero)
            {
                throw new InsufficientMemoryException();
            }

            return handle;
        }


        private void Deallocate(IntPtr pointer)
        {
            if (pointer != IntPtr.Zero)
            {
                TAllocator allocator = this.allocator;
                allocator.Deallocate(pointer);
            }
        }


        private void FreeMemory()
        {
            if (Handle != IntPtr.Zero)
            {
                Deallocate(Handle);
                Handle = IntPtr.Zero;
            }

            size = 0;
        }

        #endregion

        #region Destructor

        ~DynamicMemory()
        {
            FreeMemory();
        }

        #endregion
    }
}
