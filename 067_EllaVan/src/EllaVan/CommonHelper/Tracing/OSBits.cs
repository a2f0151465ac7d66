using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace EllaVan.CommonHelper.Tracing
{
    /// <summary>
    /// Detects the processor architecture of the operating system
    /// </summary>
    public class OSBits
    {
        private const ushort PROCESSOR_ARCHITECTURE_INTEL = 0;
        private const ushort PROCESSOR_ARCHITECTURE_AMD64 = 9;

        /// <summary>
        /// Architecture type of CPU
        /// This type is different from System or .NET architecture types because ot can identify types of x86 and x64 CPU
        /// </summary>
        public enum Platform
        {
            X86,
            X64,
            Unknown,
        };

        /// <summary>
        /// GetPlatform gets type of architecture for current OS
        /// </summary>
        /// <returns>Architecture type</returns>
        public Platform GetPlatform()
        {
            // GetNativeSystemInfo is queried only on OS version 5.1 or later. Anything older is
            // reported as X86 without asking.
            if ((OSInfo.MajorVersion == 5 && OSInfo.MinorVersion > 0)
                 || (OSInfo.MajorVersion > 5))
            {
                SystemInfo info = new SystemInfo();
                // GetNativeSystemInfo reports the OS architecture, not the process's. A 32-bit
                // process on a 64-bit OS therefore gets X64.
                GetNativeSystemInfo(ref info);
                switch (info.ProcessorArchitecture)
                {
                    case PROCESSOR_ARCHITECTURE_AMD64: return Platform.X64;
                    case PROCESSOR_ARCHITECTURE_INTEL: return Platform.X86;
                    // Any other architecture value maps to Unknown.
                    default: return Platform.Unknown;
                }
            }
            return Platform.X86;
        }

        [DllImport("kernel32.dll")]
        private static extern void GetNativeSystemInfo(ref SystemInfo p0);

        /// <summary>
        /// Field order and sizes must match the native SYSTEM_INFO layout. The IntPtr and UIntPtr
        /// fields make the struct size follow process bitness.
        /// </summary>
        internal struct SystemInfo
        {
            public ushort ProcessorArchitecture;
            public ushort Reserved;
            public uint PageSize;
            public IntPtr MinimumApplicationAddress;
            public IntPtr MaximumApplicationAddress;
            public UIntPtr ActiveProcessorMask;
            public uint NumberOfProcessors;
            public uint ProcessorType;
            public uint AllocationGranularity;
            public ushort ProcessorLevel;
            public ushort ProcessorRevision;
        }
    }
}
