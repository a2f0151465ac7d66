using System;
using System.Runtime.InteropServices;

namespace PrivaLio.ProcessCreator
{
    /// <summary>
    /// dwLogonFlags of CreateProcessWithLogonW.
    /// </summary>
    [Flags]
    public enum LogonFlags
    {
        WithProfile = 0x00000001,
        NetCredentialsOnly = 0x00000002
    }

    /// <summary>
    /// dwCreationFlags of CreateProcessWithLogonW.
    /// </summary>
    [Flags]
    public enum CreationFlags
    {
        DefaultErrorMode = 0x04000000,
        NewConsole = 0x00000010,
        NewProcessGroup = 0x00000200,
        SeparateWOWVDM = 0x00000800,
        Suspended = 0x00000004,
        UnicodeEnvironment = 0x00000400,
        ExtendedStartupInfoPresent = 0x00080000
    }

    /// <summary>
    /// The Win32 STARTUPINFO.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct StartupInfo
    {
        public int cb;
        public string reserved;
        public string desktop;
        public string title;
        public int x;
        public int y;
        public int xSize;
        public int ySize;
        public int xCountChars;
        public int yCountChars;
        public int fillAttribute;
        public int flags;
        public short showWindow;
        public short reserved2;
        public IntPtr reserved3;
        public IntPtr stdInput;
        public IntPtr stdOutput;
        public IntPtr stdError;
    }

    /// <summary>
    /// The Win32 PROCESS_INFORMATION.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ProcessInfo
    {
        public IntPtr process;
        public IntPtr thread;
        public int processId;
        public int threadId;
    }
}
