/*
 * Runs a .NET Remoting server in a child process. Main reads a channel name and parent process id,
 * opens an IPC channel under that name, registers a single-call service, writes one line to
 * standard output, and stays alive until the parent exits. Any setup failure is written to
 * standard error.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Serialization.Formatters;
using System.Windows.Forms;
using remotinghost.Internal;

internal sealed class HostLauncher
{
	private static void Main(string[] args)
	{
		string channelName;
		int parentProcessId;
		try
		{
			HostLauncher.ParseArguments(args, out channelName, out parentProcessId);
			HostLauncher.StartRemotingServer(channelName);
			HostLauncher.AnnounceReady();
			HostLauncher.ExitWithParent(parentProcessId);
			// With no form, this loop blocks indefinitely; only the parent's Exited handler ends
			// the process.
			Application.Run();
		}
		catch (Exception exception)
		{
			HostLauncher.ReportError(exception);
		}
	}

	private static void ParseArguments(string[] args, out string channelName, out int parentProcessId)
	{
		if (args.Length < 2)
		{
			throw new ArgumentException(string.Format(p.be(-676885612), args.Length));
		}
		channelName = args[0];
		// Invariant culture keeps the parse independent of locale; non-numeric input throws, and
		// Main reports it.
		parentProcessId = int.Parse(args[1], CultureInfo.InvariantCulture);
	}

	private static void StartRemotingServer(string channelName)
	{
		// A zero lease time gives remoted objects an unlimited lifetime.
		LifetimeServices.LeaseTime = TimeSpan.Zero;
		IpcChannel channel = new IpcChannel(new Hashtable
		{
			{
				p.be(-676885544),
				channelName
			}
		}, new BinaryClientFormatterSinkProvider(), new BinaryServerFormatterSinkProvider
		{
			TypeFilterLevel = TypeFilterLevel.Full
		});
		ChannelServices.RegisterChannel(channel, false);
		// In SingleCall mode, each call gets a fresh RemoteActivatorServer instance.
		RemotingConfiguration.RegisterWellKnownServiceType(typeof(RemoteActivatorServer), p.be(-676885561), WellKnownObjectMode.SingleCall);
	}

	private static void AnnounceReady()
	{
		Console.WriteLine(p.be(-676885529));
	}

	private static void ExitWithParent(int parentProcessId)
	{
		// This throws if the parent has already exited.
		Process process = Process.GetProcessById(parentProcessId);
		process.EnableRaisingEvents = true;
		process.Exited += (sender, e) => Environment.Exit(0);
	}

	private static void ReportError(Exception exception)
	{
		Console.Error.WriteLine(p.be(-676885707), exception);
	}
}
