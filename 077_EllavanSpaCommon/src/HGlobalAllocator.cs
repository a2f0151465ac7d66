/*
 * Implements IMemoryAllocator on top of Marshal.AllocHGlobal and Marshal.FreeHGlobal, so it can
 * serve as the TAllocator of DynamicMemory.
 */
#region Usings

using System;
using System.Runtime.InteropServices;

#endregion

namespace Ellavan.Spa.Common
{
    public class HGlobalAllocator : IMemoryAllocator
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
