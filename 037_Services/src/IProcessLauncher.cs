/*
 * Starts a local process from start info, or runs a command line on a remote computer.
 */
using System.Diagnostics;
using Ellavan.ALE.DomainModel.Network;

internal interface IProcessLauncher
{
    IProcess LaunchProcess(ProcessStartInfo startInfo);

    IProcess StartRemoteProcess(string commandLine, Computer computer);
}
