/*
 * Thin wrappers over the local Windows service control manager. Each public method opens the
 * manager with only the rights it needs, usually opens the service through GetServiceCore,
 * performs one query or change, and closes the handles with using blocks. Status, start mode,
 * dependencies, binary path and account are read or written one call at a time, so a sequence of
 * calls is not atomic.
 */
using Ellavan.Spa.Common.Wrappers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceProcess;


namespace Ellavan.Spa.Common
{

	public static class ServiceHelper
	{
		public const string LocalSystemAccount = "LocalSystem";

		private static string GetServiceDisplayName(IntPtr handle)
		{
			return WindowsService.GetServiceConfiguration(handle).DisplayName;
		}

		/// <summary>
		/// This overload passes an empty dependency array, so the new service gets an empty
		/// dependency list and runs under the default account with no arguments.
		/// </summary>
		public static void CreateService(string serviceName, string displayName, string description, string fileName)
		{
			CreateService(serviceName, displayName, description, fileName, null, null, null, EmptyArray<string>.Instance);
		}

		public static void CreateService(string serviceName, string displayName, string description, string fileName, string user, string password, string[] args, params string[] dependencies)
		{
			// The service runs in its own process and starts automatically. Quotes are added
			// around the path and the arguments so paths with spaces survive.
			ServiceCreateParameters parameters = new ServiceCreateParameters(serviceName, fileName, ServiceType.Win32OwnProcess)
			{
				DisplayName = displayName,
					UserName = user,
					Password = password,
					Arguments = args,
					AddQuotesToFileName = true,
					AddQuotesToArguments = true,
					StartMode = ServiceStartMode.Automatic,
					ErrorControl = NativeMethods.ServiceErrorControl.Normal,
					DesiredAccess = NativeMethods.ServiceAccessRights.AllAccess,
					Description = description
			};

			// A null array keeps whatever dependency list the parameters start with. A non-null
			// array replaces it, and an empty array clears it.
			if (dependencies != null)
			{
				parameters.Dependencies.Clear();
				parameters.Dependencies.AddRangeWithSafeCast(dependencies);
			}

			using (ScManager scManager = ScManager.OpenLocal(NativeMethods.ScmAccessRights.CreateService))
			{
				scManager.CreateService(parameters);
			}
		}

		public static void DeleteService(string serviceName)
		{
			using (ScManager scManager = ScManager.OpenLocal(NativeMethods.ScmAccessRights.AllAccess))
			{
				scManager.DeleteService(serviceName);
			}
		}

		/// <summary>
		/// Returns true when deletion succeeded and false only for the two error codes below; any
		/// other failure is rethrown.
		/// </summary>
		public static bool DeleteServiceIfExists(string serviceName)
		{
			using (ScManager scManager = ScManager.OpenLocal(NativeMethods.ScmAccessRights.AllAccess))
			{
				try
				{
					scManager.DeleteService(serviceName);
					return true;
				}
				catch (Win32Exception exc)
				{
					// ERROR_SERVICE_DOES_NOT_EXIST or ERROR_SERVICE_MARKED_FOR_DELETE
					if (exc.NativeErrorCode == 1060 || exc.NativeErrorCode == 1072)
					{
						return false;
					}
					else
					{
						throw;
					}
				}
			}
		}

		public static bool ServiceExists(string serviceName)
		{
			using (ScManager scManager = ScManager.OpenLocal(NativeMethods.ScmAccessRights.Connect))
			{
				return scManager.ServiceExists(serviceName);
			}
		}

		/// <summary>
		/// Only Running counts as started, so a service that is StartPending or PausePending yields
		/// false.
		/// </summary>
		public static bool ServiceIsStarted(string serviceName)
		{
			return GetServiceStatus(serviceName) == ServiceControllerStatus.Running;
		}

		public static void StartService(string serviceName, string[] args, int waitTimeout)
		{
			// QueryStatus is requested along with Start because WaitForStatus must read the
			// status.
			using (WindowsService service = GetServiceCore(serviceName, NativeMethods.ServiceAccessRights.Start, NativeMethods.ServiceAccessRights.QueryStatus))
			{
				// A null args array starts the service without arguments.
				if (args != null)
				{
					service.Start(args);
				}
				else
				{
					service.Start();
				}

				// A timeout of 0 returns right after the start request without waiting for
				// Running.
				if (waitTimeout != 0)
				{
					service.WaitForStatus(ServiceControllerStatus.Running, waitTimeout);
				}
			}
		}

		public static void StopService(string serviceName, int waitTimeout)
		{
			using (WindowsService service = GetServiceCore(serviceName, NativeMethods.ServiceAccessRights.Stop, NativeMethods.ServiceAccessRights.QueryStatus))
			{
				StopService(service, waitTimeout);
			}
		}

		public static void StopServiceIfStarted(string serviceName, int waitTimeout)
		{
			// The status check and the stop use separate handles, so the service can change state
			// in between.
			if (ServiceIsStarted(serviceName))
			{
				StopService(serviceName, waitTimeout);
			}
		}

		public static ServiceStartMode GetServiceStartMode(string serviceName)
		{
			using (WindowsService service = GetServiceCore(serviceName, NativeMethods.ServiceAccessRights.QueryConfig))
			{
				return service.StartMode;
			}
		}

		public static void SetServiceStartMode(string serviceName, ServiceStartMode startMode)
		{
			using (WindowsService service = GetServiceCore(serviceName, NativeMethods.ServiceAccessRights.ChangeConfig))
			{
				service.StartMode = startMode;
			}
		}

		public static void UpdateServiceCredentials(string serviceName, string account, string password)
		{
			using (WindowsService service = GetServiceCore(serviceName, NativeMethods.ServiceAccessRights.ChangeConfig))
			{
				service.ChangeCredentials(account, password);
			}
		}

		public static IEnumerable<string> GetServiceDependencies(string serviceName)
		{
			using (WindowsService service = GetServiceCore(serviceName, NativeMethods.ServiceAccessRights.QueryConfig))
			{
				return service.Dependencies;
			}
		}

		public static void SetServiceDependencies(string serviceName, IEnumerable<string> dependencies)
		{
			using (WindowsService service = GetServiceCore(serviceName, NativeMethods.ServiceAccessRights.ChangeConfig))
			{
				service.Dependencies = dependencies;
			}
		}

		/// <summary>
		/// As with starting, a waitTimeout of 0 sends the stop request without waiting for Stopped.
		/// </summary>
		private static void StopService(WindowsService service, int waitTimeout)
		{
			service.Stop();

			if (waitTimeout != 0)
			{
				service.WaitForStatus(ServiceControllerStatus.Stopped, waitTimeout);
			}
		}

		/// <summary>
		/// The manager is closed before returning, and the caller owns and must dispose the
		/// returned service handle.
		/// </summary>
		private static WindowsService GetServiceCore(string serviceName, NativeMethods.ServiceAccessRights desiredAccess, params NativeMethods.ServiceAccessRights[] otherDesiredAccess)
		{
			using (ScManager scManager = ScManager.OpenLocal(NativeMethods.ScmAccessRights.Connect))
			{
				return scManager.OpenService(serviceName, desiredAccess, otherDesiredAccess);
			}
		}

		public static ServiceControllerStatus GetServiceStatus(string serviceName)
		{
			using (WindowsService service = GetServiceCore(serviceName, NativeMethods.ServiceAccessRights.QueryStatus))
			{
				return service.Status;
			}
		}

		/// <summary>
		/// Services in every state are listed, not only running ones.
		/// </summary>
		public static IEnumerable<ServiceStatusInfo> GetServices(ServiceType serviceType = ServiceType.Win32OwnProcess)
		{
			using (ScManager scManager = ScManager.OpenLocal(NativeMethods.ScmAccessRights.EnumerateService))
			{
				return scManager.GetServices(serviceType, NativeMethods.EnumServiceStates.All);
			}
		}

		public static string GetServiceBinaryPath(string serviceName)
		{
			using (WindowsService service = GetServiceCore(serviceName, NativeMethods.ServiceAccessRights.QueryConfig))
			{
				return service.BinaryPath;
			}
		}

		public static string GetServiceAccountName(string serviceName)
		{
			using (WindowsService service = GetServiceCore(serviceName, NativeMethods.ServiceAccessRights.QueryConfig))
			{
				return service.Account;
			}
		}
	}

	public class ServiceStatusInfo
	{
		public string ServiceName { get; set; }
		public string DisplayName { get; set; }
	}
}
