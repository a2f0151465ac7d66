namespace SCMLib.Throttling
{
    /// <summary>
    /// How the CPU use of the collection is capped: by the job object's CPU rate control (Windows 8 and
    /// Server 2012 up to before 10), by pausing the job's processes, or whichever the system supports.
    /// </summary>
    public enum CpuLimitEngine
    {
        Auto,
        JobCpuRateControl,
        ThreadPause
    }
}
