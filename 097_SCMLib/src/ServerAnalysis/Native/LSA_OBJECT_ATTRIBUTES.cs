using System;
using System.Runtime.InteropServices;

namespace SCMLib.ServerAnalysis.Native
{
    /// <summary>
    /// The object attributes LsaOpenPolicy takes (all members unused by LSA but the length).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LSA_OBJECT_ATTRIBUTES
    {
        public int Length;
        public IntPtr RootDirectory;
        public IntPtr ObjectName;
        public uint Attributes;
        public IntPtr SecurityDescriptor;
        public IntPtr SecurityQualityOfService;
    }
}
