/*
 * Obtains a working named-pipe session to the agent on one server, repairing the agent when
 * needed. PrepareAgent opens a ClientSession and asks the agent for its version. If that fails or
 * the version is unsupported, it checks that the service exists, sets it to automatic start,
 * starts it and asks again; as a last step it installs the MSI and reopens the session.
 * Installation runs only after CanInstallAgent finds .NET Framework 4.8 or later on the server,
 * and any refusal is reported through the error listener.
 */
#region

using System;
using System.ServiceProcess;
using System.Threading;
using PrivaLio.AgentsUpgrade;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Listeners;
using SCMLib.Impl;
using System.Net;
using SCMLib.Impersonation;

#endregion

namespace SCMLib.Agent.NamedPipe
{
    /// <summary>
    /// Deploy of agent.
    /// </summary>
    class AgentDeploy
    {
        public const string FullSetupPackageName = @"Ellavan.WSA.CompressionService.Setup.msi";

        /// <summary>
        /// Base timeout: multiplied by 1000 for the existence and status checks, by 7 for
        /// installation, and passed unchanged to StartAgentService, which also uses it as seconds.
        /// </summary>
        private uint operationTimeout = 120;

        private string serverName;
        private ServerProcessorOptions serverOptions;
        private NetworkCredential wmiCred;

        private SupportedAgentVersions sav;

        private IErrorListener errorListener;

        /// <summary>
        /// Initializes a new instance of the <see cref="AgentDeploy"/> class.
        /// </summary>
        /// <param name="serverName">The server name.</param>
        /// <param name="wmiCred">The WMI credentials.</param>
        /// <param name="serverOptions">The server options.</param>
        /// <param name="sav">Supported agent versions</param>
        /// <param name="errorListener">Error listener</param>
        public AgentDeploy(string serverName, NetworkCredential wmiCred, ServerProcessorOptions serverOptions, SupportedAgentVersions sav, IErrorListener errorListener)
        {
            this.serverName = serverName;
            this.serverOptions = serverOptions;
            this.wmiCred = wmiCred;
            this.sav = sav;
            this.errorListener = errorListener;
        }

        /// <summary>
        /// Prepares the agent.
        /// </summary>
        ///
        /// <returns>
        /// The agent.
        /// </returns>
        public ClientSession PrepareAgent()
        {
            // With retriesCount 1 the loop makes at most two passes. A failed install ends the
            // method at once with AgentException, while a successful install moves to the next
            // pass so the version is checked on the new session. Example for an outdated agent:
            // pass 0 fails the check, prepares the service, fails again, installs and reopens the
            // session; pass 1 passes the check and returns. An install that succeeds on the last
            // pass has no pass left to verify it, so the method throws.
            bool result = false;
            int retriesCount = 1;
            ClientSession session = new ClientSession(serverName, Globals.AgentPipeName);
            for (int i = 0; i <= retriesCount; i++)
            {
                try
                {
                    UpdateServerAgent(session);
                    result = true;
                    break;
                }
                catch (Exception exception1)
                {
                    Tracer.TraceFormatInfo("Could prepare Ellavan Compression Service on '{0}'. Retries = {1} out of {2}. Error: {3}", this.serverName, i, retriesCount, exception1);

                    try
                    {
                        // The first failure may only mean the service is stopped or missing, so
                        // the service is checked and started before the version query is retried;
                        // AgentServiceNotFoundException from this step leads on to installation.
                        try
                        {
                            EnsureAgentServiceInstalled(serverName);
                        }
                        catch (Exception exception)
                        {
                            Tracer.TraceFormatInfo("Ellavan Compression Service is not ready on '{0}'. Error: {1}", this.serverName, exception);
                            throw;
                        }
                        UpdateServerAgent(session);
                        result = true;
                        break;
                    }
                    catch (Exception exception2)
                    {
                        Tracer.TraceFormatInfo("Could not install Ellavan Compression Service on '{0}'. Error: {1}", this.serverName, exception2);

                        try
                        {
                            Tracer.TraceFormatInfo("Trying to update Ellavan Compression Service '{0}' to version '{1}'", serverName, Funcs.FileVersion.FileVersion);
                            UpdateServerAgentVersion(serverName, operationTimeout * 7);
                            // The session is replaced after reinstalling, and the caller receives
                            // whichever session was current on the pass that succeeded.
                            session = ReaquireSession(session);
                        }
                        catch (Exception exception3)
                        {
                            Tracer.TraceFormatInfo("Could not update Ellavan Compression Service '{0}'. Error: {1}", serverName, exception3);
                            throw new AgentException(string.Format(Properties.Resources.FailedToUpdateAgentOn, serverName));
                        }
                    }
                }
            }

            if (!result)
            {
                Tracer.TraceFormatInfo("Could not prepare Ellavan Compression Service '{0}'. No more retries. Inform user", this.serverName);
                throw new System.Exception(string.Format(Properties.Resources.FailedToUpdateAgentOn, this.serverName));
            }
            return session;
        }

        /// <summary>
        /// The operationTimeout parameter hides the field and sizes only the install;
        /// EnsureAgentServiceInstalled afterwards still uses the field. The MSI is taken from the
        /// running process's directory.
        /// </summary>
        private void UpdateServerAgentVersion(string serverName, uint operationTimeout)
        {
            if (!CanInstallAgent(errorListener))
            {
                throw new AgentException("Failed to continue with Ellavan Compression Service installation");
            }

            Tracer.TraceFormatInfo("Installing Ellavan Compression Service on '{0}'", serverName);

            InstallHelper.InstallAgent(Funcs.Combine(Funcs.GetProcessDirectory(), FullSetupPackageName), serverName, wmiCred, operationTimeout, serverOptions.MonitoringPlanId);

            Tracer.TraceFormatInfo("Ellavan Compression Service was successfuly updated on '{0}'", serverName);
            EnsureAgentServiceInstalled(serverName);
        }

        /// <summary>
        /// Ensure that agent service installed and agent service is running
        /// </summary>
        /// <param name="serverName">server to process</param>
        private void EnsureAgentServiceInstalled(string serverName)
        {
            // Ensure service exists
            if (!InstallHelper.CheckServiceExistence(serverName, operationTimeout * 1000))
            {
                Tracer.TraceFormatInfo("Ellavan Compression Service is not found on '{0}'", serverName);
                throw new AgentServiceNotFoundException();
            }

            // Read before the start-mode change; an exception here is not caught and goes to the
            // caller.
            ServiceControllerStatus status = InstallHelper.GetAgentServiceStatus(serverName, operationTimeout * 1000);

            try
            {
                // A failure to set automatic start is only traced, so a service that can still be
                // started lets the method proceed.
                InstallHelper.SetAgentServiceStartMode(serverName, wmiCred, ServiceStartMode.Automatic);
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("Failed to change start mode for Ellavan Compression Service on '{0}'. Error: {1}", serverName, e);
            }

            // Ensure serivce state
            try
            {
                if (status != ServiceControllerStatus.Running)
                {
                    InstallHelper.StartAgentService(serverName, operationTimeout);
                    // Wait for a horrible race condition in S2008 CertMgr service to resolve before accessing pipes.
                    // https://support.microsoft.com/en-us/help/941126/cryptographic-services-may-stop-responding-when-an-application-accesse
                    Thread.Sleep(new TimeSpan(0, 1, 0));
                }
            }
            catch (Exception exception)
            {
                Tracer.TraceFormatInfo("Failed to start Ellavan Compression Service on '{0}'. Error: {1}", serverName, exception);
                throw;
            }
        }

        /// <summary>
        /// Updates the server agent if needed.
        /// </summary>
        /// <param name="session">The session.</param>
        private void UpdateServerAgent(ClientSession session)
        {
            // Returns normally only when the agent on this session reports a version that
            // IsVersionSupported accepts. If the query fails, version stays null and
            // IsVersionSupported throws ArgumentOutOfRangeException; PrepareAgent treats that
            // exception, like the explicit one below, as a reason to repair.
            AgentHelper helper = new AgentHelper(session);
            string version = null;
            try
            {
                Tracer.TraceFormatInfo("Requesting Ellavan Compression Service version for '{0}'", serverName);
                version = helper.GetAgentVersion();
                Tracer.TraceFormatInfo("Ellavan Compression Service version for '" + serverName + "' is '" + version, Array.Empty<object>());
            }
            catch (Exception exception)
            {
                Tracer.TraceFormatInfo("Failed to query Ellavan Compression Service version from '{0}'. Error: {1}", serverName, exception);
                // continue regardless of error
            }

            if (!InstallHelper.IsVersionSupported(version, sav))
            {
                if (version != null)
                    Tracer.TraceFormatInfo("Ellavan Compression Service version for '{0}' is '{1}' and needs to be updated to '{2}'.", serverName, version, Funcs.FileVersion.FileVersion);
                else
                    Tracer.TraceFormatInfo("Cannot detect Ellavan Compression Service version for '{0}' and needs to be updated to '{1}'.", serverName, Funcs.FileVersion.FileVersion);
                throw new System.Exception("Ellavan Compression Service needs to be updated.");
            }
        }

        /// <summary>
        /// Disposes the old session, ignoring any error, and opens a new one to the same server
        /// name, which is read from the disposed object.
        /// </summary>
        private ClientSession ReaquireSession(ClientSession session)
        {
            try
            {
                session.Dispose();
            }
            catch
            {
                // skip errors
            }

            return new ClientSession(session.ServerName, Globals.AgentPipeName);
        }

        /// <summary>
        /// Returns true only when the remote registry shows .NET Framework 4.8 or later. A registry
        /// failure records an error that carries the exception message, while a missing or older
        /// framework records the framework-not-installed error. The errorListener parameter hides
        /// the field of the same name.
        /// </summary>
        private bool CanInstallAgent(IErrorListener errorListener)
        {
            try
            {
                // check for the required .NET Framework version
                if (InstallHelper.DetectDotNetViaRegistry(serverName))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("Could not install Ellavan Compression Service on '{0}'. Error: {1}", serverName, e);
                errorListener.Add(new Error(SeverityLevel.Error, serverName, string.Format(Properties.Resources.STR_ERR_AGENT_INSTALL, e.Message)));
                return false; // skip server
            }

            errorListener.Add(new Error(SeverityLevel.Error, serverName, Properties.Resources.STR_ERR_FRAMEWORK_NOT_INSTALLED));

            return false;
        }

        /// <summary>
        /// Calls Stop on the agent service inside HangingMethodWrapper; nothing in this method
        /// waits for a Stopped status.
        /// </summary>
        public static void StopAgentService(string serverName, uint operationTimeout)
        {
            HangingMethodWrapper wmp = new HangingMethodWrapper(
                delegate
                {
                    const string serviceName = Globals.AgentServiceName;

                    var sc = new ServiceController(serviceName, serverName);

                    sc.Stop();
                }
                , operationTimeout);
            wmp.Execute();
        }
    }
}
