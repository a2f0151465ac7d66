/*
 * Starts and stops a separate child process, 32-bit or 64-bit, that serves a remoting activator
 * over IPC named pipes. StartHost first launches the child with a fresh pipe name. It then
 * registers a local IPC channel, builds a proxy to the child's "RemoteActivator" endpoint, and
 * caches the child's handle and id. Last, it blocks until the child writes its first output line.
 * StopHost undoes these steps in roughly reverse order. Both methods return at once if the host is
 * already in the requested state, and the handle and activator proxy are exposed for callers to
 * share.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security.Principal;

namespace remotinghost.Internal
{
    internal class RemoteHostManager
    {
        /// <summary>
        /// Only StartHost and StopHost change this flag, so repeated calls to either are no-ops.
        /// </summary>
        private bool hostIsStarted;
        /// <summary>
        /// Stays IntPtr.Zero while no host runs. Clients use it as the target process in
        /// DuplicateHandle.
        /// </summary>
        private IntPtr hostProcessHandle;
        private RemoteActivatorServer hostActivator;
        private int hostProcessId;
        private Process hostProcess;
        private IpcChannel hostChannel;
        /// <summary>
        /// Chooses which executable ServerProcessFileName returns.
        /// </summary>
        private readonly HostProcessPlatform platform;

        public RemoteHostManager(HostProcessPlatform platform)
        {
            this.platform = platform;
        }

        public bool HostIsStarted => this.hostIsStarted;

        private void SetHostIsStarted(bool value) => this.hostIsStarted = value;

        public IntPtr HostProcessHandle => this.hostProcessHandle;

        private void SetHostProcessHandle(IntPtr value) => this.hostProcessHandle = value;

        public RemoteActivatorServer HostActivator => this.hostActivator;

        private void SetHostActivator(RemoteActivatorServer value) => this.hostActivator = value;

        public void StartHost()
        {
            if (this.HostIsStarted)
            {
                return;
            }

            // Each start uses new GUID names, so a restarted host never reuses the pipes of an
            // earlier run.
            string serverPipeId = CreatePipeId();
            string clientPipeId = CreatePipeId();

            //start server process
            StartServerProcess(serverPipeId, Process.GetCurrentProcess().Id);

            //start remoting channel for activator
            StartHostChannel(clientPipeId);

            //get Activator instance
            GetRemoteActivator(serverPipeId);

            //cache process handle because it becomes unavailable when process is stopped
            SetHostProcessHandle();

            //cache process id because it becomes unavailable when process is stopped
            SetHostProcessId();

            //wait until remote process is started
            WaitUntilHostProcessIsStarted();

            SetHostIsStarted(true);
        }

        /// <summary>
        /// Kills the child before unregistering the channel. The cached id is cleared last, because
        /// StopServerProcess still uses it in its trace messages.
        /// </summary>
        public void StopHost()
        {
            if (!this.HostIsStarted)
            {
                return;
            }

            //stop remoting process
            StopServerProcess();
            
            //close remoting channel
            StopHostChannel();

            //release Activator instance
            ReleaseRemoteActivator();

            //release cached process handle
            ReleaseHostProcessHandle();

            //release cached process id
            ReleaseHostProcessId();

            SetHostIsStarted(false);
        }

        /// <summary>
        /// Gives a GUID string such as "3f2c…-…", which serves as the IPC port and pipe name.
        /// </summary>
        private static string CreatePipeId()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Despite its name, the second parameter carries the caller's process id. The child gets
        /// two space-separated arguments: the pipe name it should listen on, then that id formatted
        /// with the invariant culture.
        /// </summary>
        private void StartServerProcess(string serverPipeId, int clientPipeId)
        {
            // UseShellExecute must be false for the output redirection to work. The redirected
            // standard output is what WaitUntilHostProcessIsStarted reads.
            ProcessStartInfo processInfo = new ProcessStartInfo()
            {
                Arguments = string.Join(" ", serverPipeId, clientPipeId.ToString(CultureInfo.InvariantCulture)),
                FileName = ServerProcessFileName,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            this.hostProcess = Process.Start(processInfo);

            Trace.TraceInformation(
                "{0} remote process (#{1}) is started and listens {2} pipe",
                ServerProcessFileName,
                this.hostProcess.Id,
                serverPipeId);
        }

        /// <summary>
        /// Waits up to 10,000 ms after Kill and only logs a warning if the child is still alive.
        /// The Process object is disposed and cleared in every case.
        /// </summary>
        private void StopServerProcess()
        {
            if (!this.hostProcess.HasExited)
            {
                this.hostProcess.Kill();
                this.hostProcess.WaitForExit(10 * 1000);
                if (!this.hostProcess.HasExited)
                {
                    Trace.TraceWarning(
                        "{0} remote process (#{1}) was killed, but still not exited after {2} ms",
                        ServerProcessFileName,
                        this.hostProcessId,
                        10 * 1000);
                }
                else
                {
                    Trace.TraceInformation("{0} remote process (#{1}) is killed", ServerProcessFileName, this.hostProcessId);
                }
            }
            else
            {
                Trace.TraceInformation("{0} remote process (#{1}) has been exited", ServerProcessFileName, this.hostProcessId);
            }

            this.hostProcess.Dispose();
            this.hostProcess = null;
        }

        /// <summary>
        /// ReadLine blocks until the child writes a line or closes its output, so any output line
        /// at all counts as the ready signal.
        /// </summary>
        private void WaitUntilHostProcessIsStarted()
        {
            //wait until remote process is loaded
            this.hostProcess.StandardOutput.ReadLine();
        }

        /// <summary>
        /// Registers a named IPC server channel that only the current Windows account may connect
        /// to. The binary server formatter uses TypeFilterLevel.Full so that full object graphs,
        /// including MarshalByRefObject arguments, can be deserialized.
        /// </summary>
        private void StartHostChannel(string pipeId)
        {
            string authorizedAccount;
            // Only the account name is kept. The identity is disposed right after the name is
            // read.
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                authorizedAccount = identity.Name;
            }

            IpcChannel channel = new IpcChannel(
                new Hashtable { { "name", "ipc" + pipeId }, { "portName", pipeId }, { "authorizedGroup", authorizedAccount } },
                new BinaryClientFormatterSinkProvider(),
                new BinaryServerFormatterSinkProvider() { TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full }
                );
            this.hostChannel = channel;
            // The second argument false turns off channel security, so the channel relies on the
            // authorizedGroup setting. Registering two channels with the same name throws, which
            // the per-start GUID prevents.
            ChannelServices.RegisterChannel(this.hostChannel, false);
        }

        private void StopHostChannel()
        {
            // Must get the same channel instance that was registered, so the field is cleared only
            // after unregistering.
            ChannelServices.UnregisterChannel(this.hostChannel);
            this.hostChannel = null;
        }

        private void GetRemoteActivator(string serverPipeId)
        {
            this.SetHostActivator((RemoteActivatorServer)Activator.GetObject(typeof(RemoteActivatorServer), "ipc://" + serverPipeId + "/RemoteActivator"));
        }

        private void ReleaseRemoteActivator()
        {
            this.SetHostActivator(null);
        }

        private void SetHostProcessHandle()
        {
            this.SetHostProcessHandle(this.hostProcess.Handle);
        }

        private void ReleaseHostProcessHandle()
        {
            this.SetHostProcessHandle(IntPtr.Zero);
        }

        private void SetHostProcessId()
        {
            this.hostProcessId = this.hostProcess.Id;
        }

        private void ReleaseHostProcessId()
        {
            this.hostProcessId = 0;
        }

        /// <summary>
        /// Any platform value other than x86 or x64 throws when the host is started.
        /// </summary>
        private string ServerProcessFileName
        {
            get
            {
                switch (this.platform)
                {
                    case HostProcessPlatform.x86: return "RemotingProcess32.exe";
                    case HostProcessPlatform.x64: return "RemotingProcess64.exe";
                    default: throw new NotImplementedException();
                }
            }
        }
    }
}
