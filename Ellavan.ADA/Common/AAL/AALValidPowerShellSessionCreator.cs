using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management.Automation.Runspaces;

namespace Ellavan.ADA.Common.AAL
{
    /// <summary>
    /// Opens Exchange's remote PowerShell (http://{server}/PowerShell/, the Microsoft.Exchange
    /// configuration, Kerberos as the process's account) once per server and keeps the sessions
    /// until they are released.
    /// </summary>
    public class AALValidPowerShellSessionCreator
    {
        private const string ExchangeShellUri = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";
        private readonly Dictionary<string, Runspace> sessions = new Dictionary<string, Runspace>(StringComparer.OrdinalIgnoreCase);

        public Runspace GetSession(string serverName)
        {
            lock (sessions)
            {
                Runspace runspace;
                if (!sessions.TryGetValue(serverName, out runspace))
                {
                    var connection = new WSManConnectionInfo(new Uri("http://" + serverName + "/PowerShell/"), ExchangeShellUri, (System.Management.Automation.PSCredential)null);
                    connection.AuthenticationMechanism = AuthenticationMechanism.Kerberos;
                    runspace = RunspaceFactory.CreateRunspace(connection);
                    runspace.Open();
                    sessions.Add(serverName, runspace);
                    Trace.TraceInformation("Remote PowerShell session to [{0}] opened", serverName);
                }
                return runspace;
            }
        }

        public void ReleaseAllConnections()
        {
            lock (sessions)
            {
                foreach (KeyValuePair<string, Runspace> session in sessions)
                {
                    session.Value.Dispose();
                    Trace.TraceInformation("Remote PowerShell session to [{0}] closed", session.Key);
                }
                sessions.Clear();
            }
        }
    }
}
