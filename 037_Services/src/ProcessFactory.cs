/*
 * Wraps processes from System.Diagnostics behind IProcess: it builds one from start info, or finds
 * a running process by name on another computer.
 */
using System.Diagnostics;
using System.Linq;
using Ellavan.ALE.Infrastructure.API.Helpers;
using Ellavan.ALE.Services.Remoting;
using Ellavan.ALE.DomainModel.Network;

sealed class ProcessFactory : IProcessLauncher
{

    public IProcess LaunchProcess(ProcessStartInfo processStartInfo)
    {
        // The Process only gets its StartInfo here and is not started.
        var process = new Process
        {
            StartInfo = processStartInfo
        };

        return new ProcessWrapper(process);
    }

    public IProcess StartRemoteProcess(string processName, Computer computer)
    {
        // Lists the processes with this name on the computer's host, takes the first and wraps it,
        // or returns null when none match.
        var processes = Process.GetProcessesByName(processName, computer.HostName);
        if (processes.IsNotEmpty())
        {
            return new ProcessWrapper(processes.FirstOrDefault());
        }

        return null;
    }
}
