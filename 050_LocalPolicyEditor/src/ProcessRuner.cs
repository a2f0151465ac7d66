namespace LocalPolicyEditor
{
    using System;
    using System.Management;

    /// <summary>
    /// Runs a program on a server through WMI Win32_Process and waits for its exit code.
    /// </summary>
    internal class ProcessRuner : IDisposable
    {
        private readonly ManagementScope scope;

        public ProcessRuner(string server)
            : this(server, null, null)
        {
        }

        public ProcessRuner(string server, string userName, string password)
        {
            ConnectionOptions options = new ConnectionOptions();
            if (userName != null)
            {
                options.Username = userName;
                options.Password = password;
            }
            scope = new ManagementScope(string.Format(@"\\{0}\root\cimv2", server), options);
            scope.Connect();
        }

        /// <summary>
        /// Starts the program with the arguments and returns its exit code; a failed start throws.
        /// </summary>
        public int RunWithoutOutput(string program, string arguments)
        {
            using (ManagementClass process = new ManagementClass(scope, new ManagementPath("Win32_Process"), null))
            using (ManagementBaseObject inParams = process.GetMethodParameters("Create"))
            {
                inParams["CommandLine"] = program + " " + arguments;
                using (ManagementEventWatcher watcher = new ManagementEventWatcher(scope,
                    new WqlEventQuery("SELECT * FROM Win32_ProcessStopTrace")))
                {
                    watcher.Start();
                    try
                    {
                        ManagementBaseObject outParams = process.InvokeMethod("Create", inParams, null);
                        int ret = Convert.ToInt32(outParams["ReturnValue"]);
                        if (ret != 0)
                        {
                            throw new Win32_ProcessStartupException(ret, null);
                        }
                        uint pid = Convert.ToUInt32(outParams["ProcessId"]);
                        while (true)
                        {
                            ManagementBaseObject stop = watcher.WaitForNextEvent();
                            if (Convert.ToUInt32(stop["ProcessID"]) == pid)
                            {
                                return Convert.ToInt32(stop["ExitStatus"]);
                            }
                        }
                    }
                    finally
                    {
                        watcher.Stop();
                    }
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
