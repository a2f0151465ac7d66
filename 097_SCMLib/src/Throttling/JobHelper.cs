namespace SCMLib.Throttling
{
    using System;
    using Ellavan.Win32Api;
    using System.Runtime.InteropServices;
    using System.ComponentModel;
    
    using SCMLib.Throttling.CpuLimiter;

    internal class JobHelper
    {
        /// <summary>
        /// Ограничение на использование процессора (в процентах).
        /// </summary>
        /// <param name="handle">Handle на job</param>
        /// <param name="percent">Процент использования</param>
        internal static void SetCpuRate(IntPtr handle, int percent)
        {
            JobObjectCpuRateControlInformation info = new JobObjectCpuRateControlInformation();
            if (percent < 100)
            { info.ControlFlags = JobObjectCpuRateControlFlags.Enable | JobObjectCpuRateControlFlags.HardCap; }

            // CpuRate is in hundredths of a percent, so 30 percent becomes 3000. Without Enable
            // and HardCap, as when percent is 100 or more, the call hands the job an unenabled
            // rate.
            info.CpuRate = percent * 100;

            // A default GCHandle is not allocated, so the finally block is safe if Alloc itself
            // throws.
            GCHandle gcHandle = new GCHandle();
            try
            {
                // The struct is boxed and pinned so the native call gets a fixed address; the
                // finally frees the pin even when the call throws.
                gcHandle = GCHandle.Alloc(info, GCHandleType.Pinned);

                if (!NativeMethods.SetInformationJobObject(
                    handle,
                    JobObjectInformation.CpuRateControl,
                    gcHandle.AddrOfPinnedObject(),
                    Marshal.SizeOf(info)))
                {
                    // Read the error code right after the failed call, before any other call can
                    // overwrite it.
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                if (gcHandle.IsAllocated)
                    gcHandle.Free();
            }
        }

        /// <summary>
        /// Создает Job.
        /// </summary>
        /// <param name="name">Имя объекта</param>
        /// <returns>Возвращает дескриптор объекта</returns>
        internal static IntPtr CreateJob(string name)
        {
            // An empty SECURITY_ATTRIBUTES is passed by reference because the native signature
            // needs one.
            Win32Unicode.SECURITY_ATTRIBUTES securityAttributes = new Win32Unicode.SECURITY_ATTRIBUTES();
            IntPtr handle = NativeMethods.CreateJobObject(ref securityAttributes, name);
            // A zero handle means failure; the returned handle is owned by the caller.
            if (handle == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return handle;
        }

        /// <summary>
        /// Открывает Job.
        /// </summary>
        /// <param name="name">Имя объекта</param>
        /// <param name="rights">Job Object Access Rights</param>
        /// <returns>Дескриптор объекта</returns>
        internal static IntPtr OpenJob(string name, CpuLimiter.JobObjectAccessRights rights)
        {
            // The false argument keeps the handle from being inherited by child processes.
            IntPtr handle = CpuLimiter.NativeMethods.OpenJobObject(rights, false, name);
            if (handle == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return handle;
        }

        /// <summary>
        /// Определяет, является ли операционная система достаточной для работы Job-объектов.
        /// </summary>
        internal static readonly Version MinimalSupportedVersion = new Version(6, 2);

        /// <summary>
        /// Определяет минимальную версию ОС, для которой не требуется использовать Job-объекты.
        /// </summary>
        internal static readonly Version MinimalUnsupportedVersion = new Version(10, 0);

        /// <summary>
        /// Fails with the last Win32 error if the process cannot join the job.
        /// </summary>
        internal static void AssignJobToProcess(IntPtr job, IntPtr process)
        {
            if (!NativeMethods.AssignProcessToJobObject(job, process))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }
    }
}
