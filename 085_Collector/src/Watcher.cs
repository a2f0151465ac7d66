using System;
using System.Diagnostics;
using System.Threading;

/// <summary>
/// Traces the process's memory, handles and threads once a period while the collector runs.
/// </summary>
internal sealed class Watcher
{
    private readonly int period;
    private readonly ManualResetEvent stopped = new ManualResetEvent(false);
    private Thread thread;

    public Watcher(int period)
    {
        this.period = period;
    }

    public void Start()
    {
        thread = new Thread(Watch) { IsBackground = true, Name = "Process watcher" };
        thread.Start();
    }

    public void Stop()
    {
        stopped.Set();
        thread?.Join();
    }

    private void Watch()
    {
        do
        {
            try
            {
                using (var process = Process.GetCurrentProcess())
                {
                    Trace.TraceInformation("PROCESS: working set {0}, private {1}, handles {2}, threads {3}",
                        process.WorkingSet64, process.PrivateMemorySize64, process.HandleCount, process.Threads.Count);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("PROCESS: {0}", ex);
            }
        } while (!stopped.WaitOne(period));
    }
}

/// <summary>
/// The name an omit rule gives to match every managed object.
/// </summary>
internal static class MANAGING_OBJECTS
{
    public const string AllMOName = "*";
}
