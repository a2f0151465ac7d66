/*
 * Installs or uninstalls the agent's Windows service, depending on the first command-line
 * argument, and writes each step to the trace log. Install runs in order. It scans every
 * registered service and removes matching ones, except one whose name equals ExecutablePath, which
 * is kept for an in-place update. It then updates that service or registers a new one, restarts
 * the service named ExecutablePath, copies exported data out of the storage folders and deletes
 * those folders. AgentStorages, filled once by the static constructor, is shared by the copy and
 * delete steps. Uninstall removes only the service named ExecutablePath.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using SCMLib;
using SCMLib.Agent;
using System.ServiceProcess;
using SCMLib.ServiceManagement;
using ServiceController = System.ServiceProcess.ServiceController;

public static partial class AgentServiceSetup
{
	/// <summary>
	/// Folders that the post-install copy reads from and the cleanup then deletes. Only the static
	/// constructor adds to it, so both passes see the same single entry.
	/// </summary>
	private static List<string> AgentStorages = new List<string>();

	/// <summary>
	/// Wait limit for the restart step: 30000 ms is 30 seconds. This is separate from the 60
	/// seconds passed to _StopAndUnregisterExistingService.
	/// </summary>
	private static TimeSpan _serviceWaitTimeMilliseconds = TimeSpan.FromMilliseconds(30000d);

	static AgentServiceSetup()
	{
		// Builds the single storage path from the ProgramData environment variable plus the vendor
		// and data folder names.
		AgentStorages.Add(
			Funcs.Combine(Environment.GetEnvironmentVariable(AppConst.ProgramData),
										Globals.VendorProductPath,
										Globals.AgentDataFolderName));
	}

	[STAThread]
	internal static int Main(string[] args)
	{
		// The listener is added before the try, so traces from every branch, including the
		// exception catch, are recorded.
		Ellavan.Common.Logger.Client.Logger.AddDirectoryListener();
		try
		{
			// Only args[0] selects the mode, and the match is exact and case-sensitive, so
			// "Install" falls to the unsupported branch.
			if (args.Length > 0)
			{
				Tracer.TraceFormatInfo("Called with {0} argument.", args);

				if (args[0] == "install")
				{
					DoInstall();

					Tracer.TraceFormatInfo("All done.");
				}
				else if (args[0] == "uninstall")
				{
					DoUninstall();

					Tracer.TraceFormatInfo("All done.");
				}
				else
					Tracer.TraceFormatInfo("Unsupported mode of operation: {0}.", new object[] { args[0] });
			}
			else
			{
				Tracer.TraceFormatInfo("No arguments were passed.");
			}
		}
		catch (Exception ex)
		{
			Tracer.TraceFormatInfo("EXCEPTION: {0}", new object[] { ex });
		}

		// Every path, including a caught exception, returns 0.
		return 0;
	}

	private static void DoInstall()
	{
		// Holds at most one service whose name equals ExecutablePath. If several match, the last
		// one wins. It is not removed, so it can be updated in place below.
		ServiceController existingService = null;

		// minunistall any existing SCCR service instance regardless of its corresponding instance id
		List<ServiceController> services = new List<ServiceController>(ServiceController.GetServices());

		// The first branch uses continue, so a service matched by ExecutablePath never reaches the
		// removal branches. Each branch catches its own errors, so one failing service does not
		// stop the scan.
		foreach (var service in services)
		{
			if (string.Equals(service.ServiceName, ExecutablePath, StringComparison.OrdinalIgnoreCase))
			{
				Tracer.TraceFormatInfo("Found existing service '{0}' with known physical path: uninstalling service...", new object[] { service.ServiceName });
				existingService = service;
				continue;
			}

			if (string.Equals(service.ServiceName, Globals.AgentServiceDisplayName, StringComparison.OrdinalIgnoreCase))
			{
				Tracer.TraceFormatInfo("Found existing service '{0}' with known service display name: uninstalling service...", new object[] { service.ServiceName });
				try
				{
					_StopAndUnregisterExistingService(service, 60);
					service.Dispose();

					Tracer.TraceFormatInfo("Uninstalled existing service '{0}'.", new object[] { service.ServiceName });
				}
				catch (Exception ex)
				{
					Tracer.TraceFormatInfo("Failed to uninstall service '{0}'. Exception: {1}", new object[] { service.ServiceName, ex });
				}
			}
			else if (string.Equals(service.DisplayName, Globals.AgentServiceDisplayName, StringComparison.OrdinalIgnoreCase))
			{
				// The rename happens before removal. Prefixing the display name means this service
				// no longer holds the configured display name, even if the unregister below fails.
				try
				{
					Tracer.TraceFormatInfo("Found existing service '{0}' with known service display name: updating service name...", new object[] { service.ServiceName });
					using (Service serviceObj = new Service(null, service.ServiceName))
						serviceObj.SetDisplayName(AppConst.OldService + service.DisplayName);
				}
				catch (Exception ex)
				{
					Tracer.TraceFormatInfo("Failed to update service display name (rename). Exception: {0}", new object[] { ex });
				}

				Tracer.TraceFormatInfo("Found existing service '{0}' with known service display name: uninstalling service...", new object[] { service.ServiceName });
				try
				{
					_StopAndUnregisterExistingService(service, 60);
					service.Dispose();

					Tracer.TraceFormatInfo("Uninstalled existing service '{0}'.", new object[] { service.ServiceName });
				}
				catch (Exception ex)
				{
					Tracer.TraceFormatInfo("Failed to uninstall service '{0}'. Exception: {1}", new object[] { service.ServiceName, ex });
				}
			}
			else if (InstallHelper.SccrPre40ServiceNames.Contains(service.ServiceName))
			{
				Tracer.TraceFormatInfo("Found existing service '{0}' with known service display name: uninstalling service...", new object[] { service.ServiceName });
				try
				{
					_StopAndUnregisterExistingService(service, 60);
					service.Dispose();

					Tracer.TraceFormatInfo("Uninstalled existing service '{0}'.", new object[] { service.ServiceName });
				}
				catch (Exception ex)
				{
					Tracer.TraceFormatInfo("Failed to uninstall service '{0}'. Exception: {1}", new object[] { service.ServiceName, ex });
				}
			}
		}

		// The new Ellavan service should only allow one service with the same display name to run, this method will update 
		// the Auditor Agent service if it exists and has the same physical path as this executable
		string agentServiceName = Globals.AgentServiceDisplayName + " " + Guid.NewGuid().ToString();
		// With a kept service, its entry is updated to point at the service executable beside this
		// process. Otherwise a new entry is registered.
		if (existingService != null)
		{
			Tracer.TraceFormatInfo("Updating service with agent service information");
			// The path is wrapped in quotes so a directory containing spaces is read as one
			// executable path.
			string updatedPath = Funcs.CurrentCultureFormatter("\"{0}\"", new object[] { Funcs.Combine(Funcs.GetProcessDirectory(), AppConst.DefServiceExeFileName) });
			try
			{
				using (Service serviceObj = new Service(null, existingService.ServiceName))
					InstallHelper.UpdateService(serviceObj, updatedPath);

				Tracer.TraceFormatInfo("Updated service.");
			}
			catch (Win32Exception ex)
			{
				// Only the two name-conflict error codes lead to a retry with the GUID-suffixed
				// name.
				if (ex.ErrorCode == ServiceHelper.ErrorServiceExists || ex.ErrorCode == ServiceHelper.ErrorDuplicateServiceName)
				{
					Tracer.TraceFormatInfo("Cannot update service name. Reason: {0}. Updating with built name", new object[] { ex });
					try
					{
						using (Service serviceObj = new Service(null, existingService.ServiceName))
							InstallHelper.UpdateService(serviceObj, updatedPath, agentServiceName);
						Tracer.TraceFormatInfo("Updated service.");
					}
					catch (Exception ex1)
					{
						Tracer.TraceFormatInfo("Failed to update service with known path. Exception: {0}", new object[] { ex1 });
					}
				}
			}
			catch (Exception ex)
			{
				Tracer.TraceFormatInfo("Failed to update service with known path. Exception: {0}", new object[] { ex });
			}
		}
		else
		{
			Tracer.TraceFormatInfo("Registering service with new name");
			string serviceExePath = Funcs.CurrentCultureFormatter("\"{0}\"", new object[] { Funcs.Combine(Funcs.GetProcessDirectory(), AppConst.DefServiceExeFileName) });
			try
			{
				InstallHelper.RegisterService(serviceExePath);
				Tracer.TraceFormatInfo("Registered service.");
			}
			catch (Win32Exception ex)
			{
				// As in the update branch, only a name conflict leads to a second registration
				// attempt with the GUID-suffixed name.
				if (ex.ErrorCode == ServiceHelper.ErrorServiceExists || ex.ErrorCode == ServiceHelper.ErrorDuplicateServiceName)
				{
					Tracer.TraceFormatInfo("Cannot insert service name. Reason: {0}. Install with built name", new object[] { ex });
					try
					{
						InstallHelper.RegisterService(serviceExePath, agentServiceName);
						Tracer.TraceFormatInfo("Registered service.");
					}
					catch (Exception ex1)
					{
						Tracer.TraceFormatInfo("Failed to register service. Exception: {0}", new object[] { ex1 });
					}
				}
			}
			catch (Exception ex)
			{
				Tracer.TraceFormatInfo("Failed to register service. Exception: {0}", new object[] { ex });
			}
		}

		try
		{
			// The service list is read again because entries were removed, renamed or added above.
			List<ServiceController> allServices = new List<ServiceController>(ServiceController.GetServices());
			foreach (var service in allServices)
			{
				if (string.Equals(service.ServiceName, ExecutablePath, StringComparison.OrdinalIgnoreCase))
				{
					Tracer.TraceFormatInfo("Stopping service with path '{0}'", new object[] { service.ServiceName });

					// A running service is stopped first, so the start below launches the newly
					// configured executable.
					if (service.Status == ServiceControllerStatus.Running)
					{
						try
						{
							Tracer.TraceFormatInfo("Stopping service " + service.ServiceName + "...");
							service.Stop();
							service.WaitForStatus(ServiceControllerStatus.Stopped, _serviceWaitTimeMilliseconds);
							Tracer.TraceFormatInfo("Stopping service " + service.ServiceName + ".");
						}
						catch (Exception ex)
						{
							Tracer.TraceFormatInfo(string.Format("Failed to stop service '{0}'. Error: {1}", service.ServiceName, ex));
						}
					}

					// This is reached after a successful stop and when the service was not
					// running. If the stop failed, the service is not started.
					if (service.Status != ServiceControllerStatus.Running)
					{
						Tracer.TraceFormatInfo("Starting service " + service.ServiceName + "...");
						service.Start();
					}
				}
			}
		}
		catch (Exception ex)
		{
			Tracer.TraceFormatInfo("Failed to register service. Exception: {0}", new object[] { ex });
		}

		// The copy must run before the cleanup, because the cleanup deletes the same storage
		// folders the copy reads from.
		Tracer.TraceFormatInfo("Installing Auditor Agent");
		_PerformSccr20PostInstallDataMigration();
		Tracer.TraceFormatInfo("Installing SCCR");
		_DoSccrAcPostInstall();
	}

	private static void _PerformSccr20PostInstallDataMigration()
	{
		foreach (var sccrV20Storage in AgentStorages)
		{
			try
			{
				// The source is the per-machine export folder, for example
				// storage\DBExport\machine name.
				string dbExportTemp = Funcs.Combine(sccrV20Storage, "DBExport", Environment.MachineName);
				if (Directory.Exists(dbExportTemp))
				{
					Tracer.TraceFormatInfo("Found AuditorAgent temp folder {0}", new object[] { dbExportTemp });

					// The target folder is created when missing, so the copy has a destination.
					var sccrV30Storage = Funcs.Combine(AgentConfigurator.PersistentDataPath, InstallHelper.Sccr30AgentStorage.ToString());
					if (!Directory.Exists(sccrV30Storage))
						Funcs.CreateDirectory(sccrV30Storage);

					Funcs.CopyDirectoryContent(dbExportTemp, sccrV30Storage);
				}
				else
					Tracer.TraceFormatInfo("No source AuditorAgent temp folder {0}", new object[] { dbExportTemp });
			}
			catch (Exception ex)
			{
				// Errors are caught per folder, so one failing storage folder does not skip the
				// others.
				Tracer.TraceFormatInfo("_PerformSccr20PostInstallDataMigration finished with exception: {0}", new object[] { ex });
			}
		}
	}

	private static void _DoSccrAcPostInstall()
	{
		foreach (var sccrV20Storage in AgentStorages)
		{
			try
			{
				if (Directory.Exists(sccrV20Storage))
				{
					Tracer.TraceFormatInfo("Cleaning {0}", new object[] { sccrV20Storage });
					// The recursive delete removes the whole storage tree, including the export
					// that was copied above.
					Directory.Delete(sccrV20Storage, true);
				}
				else
					Tracer.TraceFormatInfo("No source AuditorAgent temp folder {0}", new object[] { sccrV20Storage });
			}
			catch (Exception ex)
			{
				Tracer.TraceFormatInfo("_DoSccrAcPostInstall finished with exception: {0}", new object[] { ex });
			}
		}
	}

	private static void DoUninstall()
	{
		// Only a service whose name equals ExecutablePath, ignoring case, is removed. Services
		// matched by display name or by the name set are left alone, unlike in install.
		foreach (var service in new List<ServiceController>(ServiceController.GetServices()))
		{
			if (!StringComparer.OrdinalIgnoreCase.Equals(service.ServiceName, ExecutablePath))        // uninstall installed service
				continue;

			Tracer.TraceFormatInfo("Found existing service '{0}' with known service display name: uninstalling service...", new object[] { service.ServiceName });
			try
			{
				_StopAndUnregisterExistingService(service, 60);
				service.Dispose();
				Tracer.TraceFormatInfo("Uninstalled existing service '{0}'.", new object[] { service.ServiceName });
			}
			catch (Exception ex)
			{
				Tracer.TraceFormatInfo("Failed to uninstall service '{0}'. Exception: {1}", new object[] { service.ServiceName, ex });
			}
		}
	}

	private static void _StopAndUnregisterExistingService(ServiceController service, int timeoutToStop)
	{
		// The service handle opened here is released by the using block after the unregister call.
		using (Service serviceObject = new Service(null, service.ServiceName))
		{
			// A stop is sent only when the service is not already stopped. The wait runs either
			// way and returns at once if the service is already stopped.
			if (service.Status != ServiceControllerStatus.Stopped)
			{
				Tracer.TraceFormatInfo("Stopping existing service '{0}'.", new object[] { service.ServiceName });
				service.Stop();
			}

			Tracer.TraceFormatInfo("Start waiting for service '{0}' to stop.", new object[] { service.ServiceName });
			// timeoutToStop is in seconds, so 60 gives a one-minute limit. On timeout,
			// WaitForStatus throws System.ServiceProcess.TimeoutException, the unregister is
			// skipped, and the caller logs the failure.
			service.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, timeoutToStop));
			Tracer.TraceFormatInfo("Finished waiting for service '{0}' to stop.", new object[] { service.ServiceName });

			InstallHelper.UnregisterService(serviceObject);
		}
	}
}
