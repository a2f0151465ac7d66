/*
 * Gets a working agent session on a remote Windows server, installing, starting or reinstalling
 * the agent service as needed. ConnectAgent first runs Check for .NET 4.5 and the storage share on
 * the target. It then calls PrepareAgent, which tries to bring an existing service up through
 * StartWithDevpkgMode, falls back to InstallAgent, and opens a ClientSession whose agent version
 * and edition UpdateAgent must accept. Failures are traced, added to the IErrorListener and raised
 * as AgentException. The shared _clientInfo carries the managed object and the current target
 * server into the install and version queries.
 */
using System;
using System.Net;
using System.ServiceProcess;
using System.Threading;
using FSCRLib.ObjectsModel.Impl;
using FSCRLib.Properties;
using FSCRLib.ServerSessions;
using FSCRLib.TaskInfo;
using PrivaLio.AgentsUpgrade;
using PrivaLio.DotNetChecker;

namespace FSCRLib.Agent
{
	/// <exclude/>	
	internal class AgentDeploy
	{
		/// <summary>
		/// Set at construction with this machine as product server; PrepareAgent overwrites
		/// TargetServer on every call, so calls for different targets through one instance share
		/// it.
		/// </summary>
		private readonly FSCRLib.Agent.Operations.ClientInfo _clientInfo = new FSCRLib.Agent.Operations.ClientInfo();
		
		private readonly SupportedAgentVersions _supportedVersions;
		private readonly NetworkCredential _startupUserCredential;		
		/// <summary>
		/// Base timeout: 120 gives 120 * 1000 = 120000 for the service existence and status
		/// queries, 2 * 120 = 240 to start the service and 7 * 120 = 840 for setup.
		/// </summary>
		private uint _dependencyTimeout = 120;
		
		public AgentDeploy(string managedObject, NetworkCredential startupUserCredential,
						   SupportedAgentVersions supportedVersions)
		{
			_clientInfo.ProductServer = FSCRLib.Funcs.MachineName;
			_clientInfo.ManagedObject = managedObject;

			_startupUserCredential = startupUserCredential;
			_supportedVersions = supportedVersions;
		}

		public ClientSession PrepareAgent(string serverName)
		{
			_clientInfo.TargetServer = serverName;

            // Assumes the agent is already installed. Any failure leads to an install attempt
            // whose own failure is only traced, because the update loop below installs again on
            // failure.
            try
			{
				StartWithDevpkgMode(serverName);
			}
			catch (Exception ex)
			{
                // An absent service is the expected case for a target without the agent, so only
                // other errors are traced here.
                if (!(ex is AgentServiceNotFoundException))
					Tracer.TraceFormatInfo(Resources.FindAgentOnTarget, serverName, ex);

				try
				{
					InstallAgent(serverName, 7 * _dependencyTimeout);
				}
				catch
				{
					Tracer.TraceFormatInfo(Resources.TryToInstallAgent, serverName, ex);
				}
			}
			ClientSession session = null;
			try
			{
				// Each round checks version and edition; on failure the agent is reinstalled and
				// the session reopened. An install failure rethrows and ends the loop at once;
				// four failed checks leave operationIsCompleted false.
				const int MaxUpdateTryings = 4;
				bool operationIsCompleted = false;
				session = new ClientSession(serverName);
				for (int i = 1; i <= MaxUpdateTryings; ++i)
				{
					try
					{
						UpdateAgent(session);
						operationIsCompleted = true;
						break;
					}
					catch
					{
						Tracer.TraceFormatInfo(Resources.TryingToUpdateAgent, serverName, i, MaxUpdateTryings);
						try
						{
							InstallAgent(serverName, 7 * _dependencyTimeout);
							session.Dispose();
							// Cleared first so that, if the new ClientSession throws, the outer
							// catch does not dispose the old session a second time.
							session = null;
							session = new ClientSession(serverName);
						}
						catch (Exception ex)
						{
							Tracer.TraceFormatInfo(Resources.FailedToUpdateAgent, serverName, ex);
							throw;
						}
					}
				}
				if (!operationIsCompleted)
				{
					Tracer.TraceFormatInfo(Resources.UpdateAgentFailed, serverName);
					throw new AgentException(Properties.Resources.FailedToUpdateAgent);
				}
			}
			catch
			{
				// Any failure, including the final AgentException, disposes the session, so only a
				// session that passed UpdateAgent is returned.
				if (session != null)
					session.Dispose();
				throw;
			}
			return session;
		}

		public static bool CheckServerTypeStub(ServerType serverType)
		{
			return serverType == ServerType.Windows;
		}

		/// <summary>
		/// Stops at the first failed prerequisite. A null name is only traced, while a failed or
		/// negative .NET 4.5 registry lookup and a missing share each also add an error.
		/// </summary>
		private static bool Check(string serverName, NetworkCredential networkCredential, IErrorListener errors)
		{
			if (serverName == null)
			{
				Tracer.TraceFormatInfo(Resources.STR_TRC_VALIDATE_COMPUTER_FAILED, new ArgumentNullException("serverName"));
				return false;
			}
		    bool ret = false;
		     try
		    {
		        ret = (DotNetChecker.DetectDotNet45ViaRegistry(serverName));
		    }
            catch (Exception ex)
		    {
                Tracer.TraceFormatInfo(Resources.STR_TRC_VALIDATE_DOT_NET_FAILED, serverName, ex);
                errors.Add(new FSCRLib.ServerSessions.Error(FSCRLib.ServerSessions.SeverityLevel.Error, serverName,
                                       Funcs.CultureFormatter(System.Globalization.CultureInfo.CurrentCulture,
                                       Resources.STR_ERR_AGENT_INSTALL, ex.Message)));
                return false;
		    }
            
			if (!ret)
            {
                Tracer.TraceFormatInfo(Resources.FailedToGetDotNet45VersionViaRemoteRegistry, serverName);

                errors.Add(new FSCRLib.ServerSessions.Error(FSCRLib.ServerSessions.SeverityLevel.Error, serverName, Resources.CannotFindNetFramework45TargetComputer));
				return false;
			}
		    
			// The share is probed as \\ plus the server name combined with
			// Globals.StorageDirectoryName.
			if (!System.IO.Directory.Exists(Funcs.Combine(@"\\" + serverName, Globals.StorageDirectoryName)))
			{
				string error = Funcs.Formatter(Resources.DeploymentFileShareNotExist, Globals.StorageDirectoryName);
				Tracer.TraceFormatInfo(error);
				errors.Add(new FSCRLib.ServerSessions.Error(FSCRLib.ServerSessions.SeverityLevel.Error, serverName, error));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Failed prerequisites and failed preparation both end in AgentException after the details
		/// go to errors. A failed trace-level push is only recorded, and the session is still
		/// returned.
		/// </summary>
		public ClientSession ConnectAgent(string serverName, IErrorListener errors)
		{
			AgentHelper proxy;

			if (!Check(serverName, _startupUserCredential, errors))
			{
				Tracer.TraceFormatInfo(Resources.STR_ERR_AGENT_KB, serverName);
				throw new AgentException(Resources.STR_ERR_AGENT_KB);
			}
			ClientSession session;
			try
			{
				session = PrepareAgent(serverName);
				proxy = new AgentHelper(session);
			}
			catch (Exception ex)
			{
				Tracer.TraceFormatInfo(Resources.STR_ERR_PREPARE_AGENT, serverName, ex);
				if (ex is AgentException)
				{
					errors.Add(new FSCRLib.ServerSessions.Error(FSCRLib.ServerSessions.SeverityLevel.Error, serverName, ex.Message));
				}
				else
				{
					errors.Add(new FSCRLib.ServerSessions.Error(FSCRLib.ServerSessions.SeverityLevel.Error, serverName,
									Funcs.Formatter(Resources.STR_ERR_AGENT_OPERATION, ex.Message)));
				}
				throw new AgentException(Resources.STR_ERR_AGENT_KB);
			}

			uint traceLevel = Tracer.Level;
			try
			{
				proxy.SetTraceLevel(traceLevel);
			}
			catch (Exception ex)
			{
				Tracer.TraceFormatInfo(Resources.STR_TRC_SETLOGLEVEL_FAILED, traceLevel, serverName, ex);
				errors.Add(new FSCRLib.ServerSessions.Error(FSCRLib.ServerSessions.SeverityLevel.Error,
								Funcs.CultureFormatter(System.Globalization.CultureInfo.CurrentCulture,
								Resources.STR_ERR_AGENT_OPERATION, ex.Message)));
			}
			return session;
		}

		private void InstallAgent(string serverName, uint setupTimeout)
		{
			Tracer.TraceFormatInfo(Resources.TryingToInstallAgent, serverName);
			InstallHelper.InstallAgent(InstallHelper.GetSetupPackageFile(), serverName, _startupUserCredential, setupTimeout, _clientInfo.ManagedObject, Globals.StorageDirectoryName);
			Tracer.TraceFormatInfo(Resources.AgentInstalled, serverName);
			StartWithDevpkgMode(serverName);
		}

		/// <summary>
		/// Throws AgentServiceNotFoundException when the service is absent. Otherwise it sets
		/// automatic start, tolerating failure, and starts the service only if the status read
		/// beforehand is not Running. After a start, the calling thread sleeps a fixed 60 seconds.
		/// </summary>
		private void StartWithDevpkgMode(string serverName)
		{
			if (!InstallHelper.CheckServiceExistence(serverName, _dependencyTimeout * 1000))
			{
				Tracer.TraceFormatInfo(Resources.AgentServiceIsAbsent, serverName);
				throw new AgentServiceNotFoundException();
			}

			ServiceControllerStatus serverControllerStatus = InstallHelper.GetAgentServiceStatus(serverName, _dependencyTimeout * 1000);

			try
			{
				InstallHelper.SetAgentServiceStartMode(serverName, _startupUserCredential, ServiceStartMode.Automatic);
			}
            catch (Exception ex)
			{
				Tracer.TraceFormatInfo(Resources.UnableToSetManualStartModeForService, serverName, ex);
			}

			try
			{
				if (serverControllerStatus != ServiceControllerStatus.Running)
				{
					InstallHelper.StartAgentService(serverName, 2 * _dependencyTimeout);
					Thread.Sleep(60000);
				}
            }
			catch (Exception ex)
			{
				Tracer.TraceFormatInfo(Resources.CannotStartAgentServiceInDevMode, serverName, ex);
				throw;
			}
		}

		/// <summary>
		/// Changes nothing on the agent: it throws AgentException for an unacceptable version or
		/// edition, and PrepareAgent reacts by reinstalling. A failed version query leaves
		/// agentVersion null, which is treated as unsupported.
		/// </summary>
		private void UpdateAgent(ClientSession session)
		{
			AgentHelper proxy = new AgentHelper(session);

			string agentVersion = null;
			string serverName = session.ServerName;
			try
			{
				Tracer.TraceFormatInfo(Resources.EstablishAgentVersion, serverName);
				agentVersion = proxy.GetAgentVersion(_clientInfo);
				Tracer.TraceFormatInfo(Resources.AgentIsPresentVersion, serverName, agentVersion);
			}
			catch (Exception ex)
			{
				Tracer.TraceFormatInfo(Resources.AgentIsNotPresent, serverName, ex);
			}

			foreach(AgentVersionRange range in _supportedVersions.Versions)
			{
				Tracer.TraceFormatInfo(Resources.NumSupportedVersions, _supportedVersions.Versions.Count, range.MinVersion, range.MaxVersion);
			}

			if (agentVersion == null || !AgentVersionSupported(new Version(agentVersion), new Version(Funcs.FileVersion.FileVersion)))
			{
				if (agentVersion != null)
					Tracer.TraceFormatInfo(Resources.UpdateAgent, session.ServerName, agentVersion, Funcs.FileVersion);
				else
					Tracer.TraceFormatInfo(Resources.InstallAgent, session.ServerName, Funcs.FileVersion);
				throw new AgentException("Target agent version does not match server assembly version.");
			}
			else
				Tracer.TraceFormatInfo(Resources.AgentVersionOk, agentVersion, Funcs.FileVersion.FileVersion);
			
			EditionType agentEdition = EditionType.FullEdition;
			bool bAgentEditionIsDefined = false;
			try
			{
				Tracer.TraceFormatInfo(Resources.EstablishAgentLicense, serverName);
				agentEdition = proxy.GetAgentEdition();
				Tracer.TraceFormatInfo(Resources.AgentLicenseIsPresent, serverName, agentEdition);
				bAgentEditionIsDefined = true;
			}
			catch (Exception ex)
			{
				Tracer.TraceFormatInfo(Resources.AgentLicenseIsNotPresent, serverName, ex);
			}

			// Rejected when the edition could not be read, or when this server is FullEdition and
			// the agent is FreeEdition; every other pairing passes.
			if (!bAgentEditionIsDefined || Globals.Edition == EditionType.FullEdition && agentEdition == EditionType.FreeEdition)
			{
				Tracer.TraceFormatInfo(Resources.CannotRunSolutionWDifEdition, serverName, agentEdition, Globals.Edition);
				throw new AgentException("Agent license does not match server solution edition.");
			}
		}

		private static ClientSession RecreateSession(ClientSession session)
		{
			try
			{
				session.Dispose();
			}
			catch
			{
			}			
			return new ClientSession(session.ServerName);
		}
		
		private bool AgentVersionSupported(Version currentAgentVersion, Version currentServerVersion)
		{
			if (currentAgentVersion == currentServerVersion)
				return true;

			foreach (AgentVersionRange range in _supportedVersions.Versions)
			{
				var min = ((range.MinVersion != null) ? range.MinVersion : currentServerVersion);
				var max = ((range.MaxVersion != null) ? range.MaxVersion : currentServerVersion);

				if (currentAgentVersion >= min && currentAgentVersion <= max)
					return true;
			}
			return false;
		}

		/// <summary>
		/// One range with both bounds at the server file version, so only an exact match is
		/// accepted.
		/// </summary>
		internal static SupportedAgentVersions CreateDefaultSupportedAgentVersions()
		{
			AgentVersionRange range;
			SupportedAgentVersions agentVersions = new SupportedAgentVersions();
			range = new AgentVersionRange();
			range.MaxVersion = new Version(Funcs.FileVersion.FileVersion);
			range.MinVersion = new Version(Funcs.FileVersion.FileVersion);
			agentVersions.Versions.Add(range);
			return agentVersions;
		}
	}
}
