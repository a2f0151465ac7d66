/*
 * Runs a remoting server in a child process. It reads a channel name and a parent process id from
 * the command line, opens an IPC channel under that name and publishes RemoteActivatorServer as a
 * single-call service. It then keeps a message loop running until the parent process exits. Any
 * startup failure is written to standard error.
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

internal sealed class Program
{
    private static void Main(string[] args)
    {
        try
        {
            // Fewer than two arguments, or a non-numeric second one, throws here before any
            // channel is opened.
            Parse(args, out var text, out var item);
            InitChannel(text);
            ServerInitDebug();
            WaitParent(item);
            // With no form, this blocks until Environment.Exit is called, which keeps the channel
            // open.
            Application.Run();
        }
        catch (Exception ex)
        {
            WriteException(ex);
        }
    }

    private static void Parse(string[] args, out string processIdName, out int parentProcessId)
    {
        if (args.Length < 2)
        {
            throw new ArgumentException(string.Format(ResourceStrings.al(-867483740), args.Length));
        }
        processIdName = args[0];
        // Invariant culture parses the id the same way under any locale.
        parentProcessId = int.Parse(args[1], CultureInfo.InvariantCulture);
    }

    private static void InitChannel(string processIdName)
    {
        // A zero lease time makes leases on remoted objects never expire.
        LifetimeServices.LeaseTime = TimeSpan.Zero;
        IpcChannel chnl = new IpcChannel(new Hashtable { { ResourceStrings.al(-867483672), processIdName } }, new BinaryClientFormatterSinkProvider(), new BinaryServerFormatterSinkProvider
        {
            TypeFilterLevel = TypeFilterLevel.Full
        });
        ChannelServices.RegisterChannel(chnl, ensureSecurity: false);
        // SingleCall builds a new server object for each incoming call.
        RemotingConfiguration.RegisterWellKnownServiceType(typeof(RemoteActivatorServer), ResourceStrings.al(-867483657), WellKnownObjectMode.SingleCall);
    }

    private static void ServerInitDebug()
    {
        Console.WriteLine(ResourceStrings.al(-867483689));
    }

    private static void WaitParent(int parentProcessId)
    {
        // This throws if no process with that id is running, and the exception is reported by
        // Main.
        Process processById = Process.GetProcessById(parentProcessId);
        // The Exited event is raised only when this is set.
        processById.EnableRaisingEvents = true;
        processById.Exited += delegate
        {
            Environment.Exit(0);
        };
    }

    private static void WriteException(Exception ex)
    {
        Console.Error.WriteLine(ResourceStrings.al(-867483899), ex);
    }
}
