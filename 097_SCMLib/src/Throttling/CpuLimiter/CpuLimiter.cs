using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using Ellavan.WSA.Common;
using Ellavan.Win32Api;

namespace SCMLib.Throttling.CpuLimiter
{
    [Flags]
    public enum JobObjectAccessRights : uint
    {
        AssignProcess = 0x0001,
        SetAttributes = 0x0002,
        Query = 0x0004,
        Terminate = 0x0008,
        SetSecurityAttributes = 0x0010,
        AllAccess = 0x1F001F
    }

    internal enum JobObjectInformation
    {
        BasicAccountingInformation = 1,
        BasicProcessIdList = 3,
        CpuRateControl = 15
    }

    [Flags]
    internal enum JobObjectCpuRateControlFlags : uint
    {
        Enable = 0x1,
        WeightBased = 0x2,
        HardCap = 0x4,
        Notify = 0x8
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct JobObjectCpuRateControlInformation
    {
        public JobObjectCpuRateControlFlags ControlFlags;
        public int CpuRate;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct JobObjectBasicAccountingInformation
    {
        public long TotalUserTime;
        public long TotalKernelTime;
        public long ThisPeriodTotalUserTime;
        public long ThisPeriodTotalKernelTime;
        public uint TotalPageFaultCount;
        public uint TotalProcesses;
        public uint ActiveProcesses;
        public uint TotalTerminatedProcesses;
    }

    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr CreateJobObject(ref Win32Unicode.SECURITY_ATTRIBUTES jobAttributes, string name);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr OpenJobObject(JobObjectAccessRights desiredAccess, bool inheritHandles, string name);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetInformationJobObject(IntPtr job, JobObjectInformation infoClass, IntPtr info, int length);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool QueryInformationJobObject(IntPtr job, JobObjectInformation infoClass, IntPtr info, int length, IntPtr returnLength);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool AssignProcessToJobObject(IntPtr job, IntPtr process);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CloseHandle(IntPtr handle);

        [DllImport("ntdll.dll")]
        internal static extern int NtSuspendProcess(IntPtr process);

        [DllImport("ntdll.dll")]
        internal static extern int NtResumeProcess(IntPtr process);
    }

    /// <summary>
    /// Caps the CPU use of the processes of a job by pausing them: every period it measures the CPU
    /// time the job used and, above the limit (percent of all processors), suspends the job's
    /// processes for the time that brings it back under the limit (at least the minimal pause).
    /// </summary>
    public class CpuLimiter
    {
        private readonly int periodMs;
        private readonly int minPauseMs;

        public CpuLimiter(int limit, int periodMs, int minPauseMs)
        {
            Limit = limit;
            this.periodMs = periodMs;
            this.minPauseMs = minPauseMs;
        }

        /// <summary>
        /// The CPU share (percent) the job may use.
        /// </summary>
        public int Limit { get; set; }

        /// <summary>
        /// Runs until the token is cancelled, on the job of that name (opened, or created when
        /// createIfMissing and it does not exist).
        /// </summary>
        public void Start(string jobName, bool createIfMissing, ICancellationToken token)
        {
            IntPtr job = NativeMethods.OpenJobObject(JobObjectAccessRights.Query, false, jobName);
            if (job == IntPtr.Zero && createIfMissing)
            {
                var attributes = new Win32Unicode.SECURITY_ATTRIBUTES { nLength = Marshal.SizeOf(typeof(Win32Unicode.SECURITY_ATTRIBUTES)) };
                job = NativeMethods.CreateJobObject(ref attributes, jobName);
            }
            if (job == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error());

            try
            {
                long lastCpu = QueryCpuTime(job);
                var clock = Stopwatch.StartNew();
                while (!token.WaitHandle.WaitOne(periodMs))
                {
                    long cpu = QueryCpuTime(job);
                    double wallTicks = clock.Elapsed.Ticks * (double)Environment.ProcessorCount;
                    clock.Restart();
                    double used = wallTicks > 0 ? (cpu - lastCpu) * 100.0 / wallTicks : 0;
                    lastCpu = cpu;
                    if (used <= Limit || Limit <= 0)
                        continue;

                    int pause = Math.Max(minPauseMs, (int)(periodMs * (used - Limit) / used));
                    PauseProcesses(job, pause, token);
                }
            }
            finally
            {
                NativeMethods.CloseHandle(job);
            }
        }

        private static long QueryCpuTime(IntPtr job)
        {
            int size = Marshal.SizeOf(typeof(JobObjectBasicAccountingInformation));
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                if (!NativeMethods.QueryInformationJobObject(job, JobObjectInformation.BasicAccountingInformation, buffer, size, IntPtr.Zero))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                var info = (JobObjectBasicAccountingInformation)Marshal.PtrToStructure(buffer, typeof(JobObjectBasicAccountingInformation));
                return info.TotalUserTime + info.TotalKernelTime;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        private static void PauseProcesses(IntPtr job, int pauseMs, ICancellationToken token)
        {
            const int maxIds = 1024;
            int size = 8 + IntPtr.Size * maxIds;
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                if (!NativeMethods.QueryInformationJobObject(job, JobObjectInformation.BasicProcessIdList, buffer, size, IntPtr.Zero))
                    return;
                int count = Marshal.ReadInt32(buffer, 4);
                var processes = new Process[count];
                for (int i = 0; i < count; i++)
                {
                    try
                    {
                        processes[i] = Process.GetProcessById((int)Marshal.ReadIntPtr(buffer, 8 + i * IntPtr.Size));
                        NativeMethods.NtSuspendProcess(processes[i].Handle);
                    }
                    catch (ArgumentException)
                    {
                        processes[i] = null;
                    }
                }
                token.WaitHandle.WaitOne(pauseMs);
                foreach (var process in processes)
                {
                    if (process == null)
                        continue;
                    NativeMethods.NtResumeProcess(process.Handle);
                    process.Dispose();
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
