/*
 * Declares Win32 entry points for starting a process under another user's credentials through
 * CreateProcessWithLogonW, waiting for a handle, reading a process exit code, getting standard
 * handles and closing handles, plus constants for those calls. SetLastError on each import lets
 * callers read the failure code through Marshal.GetLastWin32Error after a false or invalid result.
 */
using System;
using System.Runtime.InteropServices;

namespace PrivaLio.ProcessCreator
{

    public class ProcessCreator
    {
        /// <summary>
        /// Value of INFINITE, passed to WaitForSingleObject to wait with no timeout.
        /// </summary>
        public static uint Infinite = 0xFFFFFFFF;

        /// <summary>
        /// ExactSpelling with CharSet.Unicode binds directly to the wide-character W entry point,
        /// marshaling the strings as UTF-16.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CreateProcessWithLogonW",
          
            ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool CreateProcessWithLogonW(
            String principal,
                      String authority,
                      String password,
                      LogonFlags logonFlags,
                      String appName,
                      String cmdLine,
                      CreationFlags creationFlags,
                      IntPtr environmentBlock,
                      String currentDirectory,
                      ref StartupInfo startupInfo,
                      out ProcessInfo processInfo
        );

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetExitCodeProcess(IntPtr process, ref UInt32 exitCode);


        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern UInt32 WaitForSingleObject(IntPtr handle, uint milliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GetStdHandle(IntPtr handle);


        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern Boolean CloseHandle(IntPtr h);

        // WinBase.h
        public static int Startf_UseStdHandles = 0x00000100;
        /// <summary>
        /// STD_OUTPUT_HANDLE and STD_ERROR_HANDLE; GetStdHandle takes an IntPtr, so these are
        /// converted before the call.
        /// </summary>
        public static int StdOutputHandle = -11;
        public static int StdErrorHandle = -12;
    }
}
