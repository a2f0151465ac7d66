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
        // Kept as IDisposable, so that releasing them (which every run does) needs no PowerShell
        // where none is installed.
        private readonly Dictionary<string, IDisposable> sessions = new Dictionary<string, IDisposable>(StringComparer.OrdinalIgnoreCase);

        public Runspace GetSession(string serverName)
        {
            lock (sessions)
            {
                IDisposable session;
                if (sessions.TryGetValue(serverName, out session))
                {
                    return (Runspace)session;
                }

                var connection = new WSManConnectionInfo(new Uri("http://" + serverName + "/PowerShell/"), ExchangeShellUri, (System.Management.Automation.PSCredential)null);
                connection.AuthenticationMechanism = AuthenticationMechanism.Kerberos;
                Runspace runspace = RunspaceFactory.CreateRunspace(connection);
                runspace.Open();
                sessions.Add(serverName, runspace);
                Trace.TraceInformation("Remote PowerShell session to [{0}] opened", serverName);
                return runspace;
            }
        }

        public void ReleaseAllConnections()
        {
            lock (sessions)
            {
                foreach (KeyValuePair<string, IDisposable> session in sessions)
                {
                    session.Value.Dispose();
                    Trace.TraceInformation("Remote PowerShell session to [{0}] closed", session.Key);
                }
                sessions.Clear();
            }
        }
    }
}
