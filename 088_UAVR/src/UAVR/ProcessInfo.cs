/*
 * Interop structs: one holds a linked token handle; the other, laid out sequentially, receives
 * process and thread handles and their ids from native code.
 */
#nullable enable
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace UAVR
{
    public struct TOKEN_LINKED_TOKEN
    {
        public IntPtr LinkedToken;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ProcessInformation
    {
        public readonly IntPtr Process;
        public readonly IntPtr Thread;
        public readonly int ProcessId;
        public readonly int ThreadId;
    }
}
