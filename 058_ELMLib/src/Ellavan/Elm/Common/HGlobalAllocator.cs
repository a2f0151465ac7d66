/*
 * Implements the allocator interface with Marshal.AllocHGlobal and Marshal.FreeHGlobal, so its
 * blocks must be released through Deallocate.
 */
using System;
using System.Runtime.InteropServices; 
using Ellavan.Spa.Common;

namespace Ellavan.Elm.Common
{
    public class HGlobalAllocator :IMemoryAllocator
    {
        public IntPtr Allocate(int bytes)
        {
            return Marshal.AllocHGlobal(bytes);
        }

        public void Deallocate(IntPtr handle)
        {
            Marshal.FreeHGlobal(handle);
        }
    }
}
