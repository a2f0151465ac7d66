/*
 * Starts the agent's background workers, waits for a stop request, then shuts them down. Startup
 * loads or creates the agent config and initialises tracing from it. It then clears temporary
 * folders, makes sure the local repository exists, applies an optional CPU rate limit and picks
 * the logger mode from the disk space state. It also installs certificate thumbprint checking for
 * outgoing HTTPS. The two uploaders are built first because the task monitor and the memory
 * watcher take them. Shutdown stops every worker, then waits up to three seconds for each one
 * except the memory watcher and logs whether it stopped.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;
using System.Threading;
using SCMLib.ServerAnalysis;
using IO = System.IO;
using SCMLib.Agent.Http.Impl;
using SCMLib.Throttling;
using SCMLib.Agent.Config.Version0;

namespace SCMLib.Agent.Impl
{
	//Main agent working thread
	public class AgentMainThread : ThreadWrapper
	{
        /// <summary>
        /// Created in ThreadImpl and shared with the task monitor and memory watcher; stopped,
        /// joined and disposed at the end of ThreadImpl.
        /// </summary>
        private HttpUploaderManager _httpUploaderManager;
        private SitUploader _sitUploader;
        private NamedPipe.Impl.MessageHandler _namedPipeHandler;
		private DiskSpaceWatcher _spaceWatcher;

        protected override void ThreadImpl()
        {
	        InitAgentConfig();//Need to call before Logger is initiated, since constrained mode will affect logging level
	        var config = AgentConfigurator.Instance;
	        Tracer.Init(config.CurrentAgentConfig.TraceLevel);
	        ServerHelper.SetErrorMode(ServerHelper.ErrorModes.SEM_FAILCRITICALERRORS);
            Tracer.TraceFormatInfo("AgentMainThread started");
            // Start is called only when the watcher is not already alive; the same check guards
            // its Stop during shutdown.
            var watcher = new Watcher();
            if( !watcher.IsAlive )
            {
                watcher.Start();
                Tracer.TraceFormatInfo( string.Format( "Watcher started. ThreadId={0}", watcher.ThreadId ));    
            }
			// Runs before the repository check, and a failure here is only traced, so startup
			// always continues past it.
			CleanUpAgentTempFolders();
            Tracer.TraceFormatInfo("Post data to path: ");
			
			// Stays at its default unless a positive CPU rate is configured and SetCpuRate returns
			// without throwing.
			CpuLimitEngine appliedCpuRateLimitEngine = default;
			try
            {
                CreateNecessaryDirectories();
			} catch (Exception e)
			{
				Tracer.TraceFormatInfo("Cannot create agent local repository directory. Error occured with exception {0}", e);
				// Returning here ends the thread before any uploader, pipe handler or space
				// watcher exists; only the Watcher has been started at this point.
				return;
			}

            var agentConfig = AgentConfigurator.Instance.CurrentAgentConfig;

			try
			{
				// A rate of zero or less leaves throttling untouched. For example, a CpuRate of 30
				// asks the throttler for 30% with the configured engine.
				if (agentConfig.CpuRate > 0)
				{
					// Recorded before SetCpuRate, so the requested engine is kept even if that
					// call throws.
					AgentConfigurator.Instance.RequestedCpuRateLimitEngine = agentConfig.CpuRateLimitEngine;
					appliedCpuRateLimitEngine = AgentConfigurator.Instance.CpuThrottlerInstance.SetCpuRate(agentConfig.CpuRate, agentConfig.CpuRateLimitEngine);
					Tracer.TraceFormatInfo("Applied CPU rate limiting {0}% using {1} CpuLimitEngine", agentConfig.CpuRate, agentConfig.CpuRateLimitEngine, appliedCpuRateLimitEngine);
				}
			}
			catch (Exception e)
			{
				// A throttling failure is only traced, and startup carries on.
				Tracer.TraceFormatInfo("Trying to apply agent config CPU rate limiting resieved error try set rate {0} with engine {1}, cause error: {2}", agentConfig.CpuRate, agentConfig.CpuRateLimitEngine, e);
			}

			// The logger mode is chosen once here from the low disk space flag.
			if (AgentConfigurator.Instance.LowDiskSpaceMode)
			{
				AgentConfigurator.SetLoggerToConstrainedMode();
				Tracer.TraceFormatInfo("Free space is less then {0} MB. Agent is about to execute in constrained mode.", AgentConfigurator.Instance.CurrentAgentConfig.FreeSpaceLowLimitMB);
			}
			else
			{
				AgentConfigurator.SetLoggerToDefaultMode();
			}

			// Validate server certificates by the thumbprint from agent config
			ServicePointManager.ServerCertificateValidationCallback = AgentMainThread.CertificationHelper.ValidateServerCertificate;

			_httpUploaderManager = new HttpUploaderManager();
			Tracer.TraceFormatInfo("Agent HTTP write agent created");

			_sitUploader = new SitUploader();
			_sitUploader.Start();
			Tracer.TraceFormatInfo("Situation data sender created. ThreadId={0}", _sitUploader.ThreadId);

			Tracer.TraceFormatInfo("Cleaning up network agent requests directory");
			// Built after both uploaders because it takes them, and published through the static
			// TaskMonitorInstance once started.
			var taskMonitor = new TaskMonitor(_httpUploaderManager, _sitUploader);
			taskMonitor.Start();
			TaskMonitor.TaskMonitorInstance = taskMonitor;
			Tracer.TraceFormatInfo("Task monitor created. ThreadId={0}", taskMonitor.ThreadId);

			Tracer.TraceFormatInfo("Agent named pipe handler starting ...");
			var agentNamedPipe = "EllavanNWAgentUL";
			// Thread and pipe counts for the named pipe server come from the agent config.
			_namedPipeHandler = new NamedPipe.Impl.MessageHandler(agentNamedPipe, agentConfig.NpServerThreadCount, agentConfig.NpServerPipeCount);
			_namedPipeHandler.Start();
			Tracer.TraceFormatInfo("Agent named pipe handler started. ThreadId={0}", _namedPipeHandler.ThreadId);
			Tracer.TraceFormatInfo("Disc space watcher started ...");
			_spaceWatcher = new DiskSpaceWatcher(config);
			_spaceWatcher.Start();
			Tracer.TraceFormatInfo("Disc space watcher started. Thread id: {0}", _spaceWatcher.ThreadId);
			// The watchdog policy is set on the class before the memory watcher instance is
			// created and started.
			AgentMemoryWatcher.ChangePolicy(agentConfig.WatchdogPolicy);
            var memoryWatcher = new AgentMemoryWatcher( taskMonitor, _httpUploaderManager, _sitUploader, _namedPipeHandler );
            memoryWatcher.Start();
			 
			//Wait for stop request
			while (!this.IsStopRequested)
			{
				//Let other threads work
				Thread.CurrentThread.Join(3000);
			}

			//Perform agent threads shutdown
			memoryWatcher.Stop();

			// Reached only after a stop request. The memory watcher is stopped first, ahead of the
			// workers it was given.
			Tracer.TraceFormatInfo("Agent task monitor stopping..");
			taskMonitor.Stop();

			Tracer.TraceFormatInfo("Agent named pipe handler stopping...");
			_namedPipeHandler.Stop();

			Tracer.TraceFormatInfo("Agent send situation worker stopping..");
			_sitUploader.Stop();
			
			// Stopped after the task monitor and situation uploader that were built around it.
			_httpUploaderManager.Stop();
			
			Tracer.TraceFormatInfo("Disc space watcher stoping..");
			_spaceWatcher.Stop();
			
			Tracer.TraceFormatInfo("Agent HTTP upload worker stopping..");

			// Stop is sent only while the watcher is alive, but it is joined below in either case.
			if (watcher.IsAlive)
			{
				watcher.Stop();
			}

			// Each of the six joins waits up to three seconds in turn, so if none stops, shutdown
			// takes about 6 × 3 = 18 seconds. A timeout is only logged, and disposal still goes
			// ahead.
			if (taskMonitor.Join(3000))
			{
				Tracer.TraceFormatInfo("Task monitor stopped..");
			}
			else Tracer.TraceFormatInfo("Task monitor was not stopped..");

			taskMonitor.Dispose();

			if (_namedPipeHandler.Join(3000))
			{
				Tracer.TraceFormatInfo("Named pipe handler stopped..");
			}
			else Tracer.TraceFormatInfo("Named pipe handler was not stopped..");

			_namedPipeHandler.Dispose();
			
			if (_sitUploader.Join(3000))
			{
				Tracer.TraceFormatInfo("Send situation worker stopped..");
			}
			else Tracer.TraceFormatInfo("Send situation worker was not stopped..");

			_sitUploader.Dispose();

			if (_httpUploaderManager.Join(3000))
			{
				Tracer.TraceFormatInfo("Agent HTTP upload worker stopped..");
			}
			else Tracer.TraceFormatInfo("Agent HTTP upload worker was not stopped..");

			_httpUploaderManager.Dispose();

			if (_spaceWatcher.Join(3000))
			{
				Tracer.TraceFormatInfo("Disc space watcher stopped..");
			}
			else Tracer.TraceFormatInfo("Disc space watcher was not stopped..");
			
			if (watcher.Join(3000))
			{
				Tracer.TraceFormatInfo("Watcher was stopped..");
			}
            else Tracer.TraceFormatInfo("Watcher was not stopped..");		
		}

		/// <summary>
		/// The directory is created only when it is missing. An exception from here makes
		/// ThreadImpl trace and return.
		/// </summary>
		private void CreateNecessaryDirectories()
		{
			if (!IO.Directory.Exists(AgentConfigurator.AgentLocalRepository))
			{
				Funcs.CreateDirectory(AgentConfigurator.AgentLocalRepository);
			}
		}

		/// <summary>
		/// Recursively deletes the messages directory, the operation data path and the temp
		/// directory. Each delete has its own try, so a folder that cannot be removed is traced and
		/// the others are still deleted.
		/// </summary>
		private void CleanUpAgentTempFolders()
		{
			try
			{
				if (IO.Directory.Exists(AgentConfigurator.AgentLocalMessagesDirectory))
				{
					IO.Directory.Delete(AgentConfigurator.AgentLocalMessagesDirectory, true);
				}
			}
			catch (Exception e)
			{
				Tracer.TraceFormatInfo("Cannot clean agent temp directory on startup {0} with exception {1}", AgentConfigurator.AgentLocalMessagesDirectory, e);
			}
			try
			{
				if (IO.Directory.Exists(AgentConfigurator.OperationDataPath))
				{
					IO.Directory.Delete(AgentConfigurator.OperationDataPath, true);
				}
			}
			catch (Exception e)
			{
				Tracer.TraceFormatInfo("Cannot clean agent temp directory on startup {0} with exception {1}", AgentConfigurator.OperationDataPath, e);
			}
			try
            {
                if (IO.Directory.Exists(AgentConfigurator.TempDir))
                {
                    IO.Directory.Delete(AgentConfigurator.TempDir, true);
                }
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("Cannot clean agent temp directory on startup {0} with exception {1}", AgentConfigurator.TempDir, e);
            }
			
		}

		// Validates the server certificate thumbprint against the agent config for the request host
		private static class CertificationHelper
		{
			/// <summary>
			/// Installed as the process-wide ServicePointManager callback. It takes the request's
			/// host name and checks it with the certificate thumbprint against the agent config.
			/// The result depends only on those two values, because chain and sslPolicyErrors are
			/// not read. A sender that is not a WebRequest always gets false.
			/// </summary>
			public static bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
			{
				if(sender is WebRequest webRequest)
				{
					// Host name only, without scheme, port or path, in escaped form.
					var host = webRequest.RequestUri.GetComponents(UriComponents.Host, UriFormat.UriEscaped);
					var currentCertificate = new X509Certificate2(certificate);
					return AgentConfigurator.ValidateThumbprint(host, currentCertificate.Thumbprint);
				}
				return false;
			}
		}

		/// <summary>
		/// When LoadAgentConfig returns null, the defaults become current, and SaveAgentConfig then
		/// writes whichever config is current, so tracing has a config to read right after this
		/// call.
		/// </summary>
		private void InitAgentConfig()
		{
			var agentConfig = AgentConfigurator.Instance;

			//Try to load current config
			var currentConfig = AgentConfigurator.LoadAgentConfig(AgentConfigurator.AgentConfigPath);

			//Set current config as current to load it properly
			agentConfig.CurrentAgentConfig = currentConfig ?? AgentConfigurator.GetDefaultAgentConfig();
			agentConfig.SaveAgentConfig();
		}
    }
}
