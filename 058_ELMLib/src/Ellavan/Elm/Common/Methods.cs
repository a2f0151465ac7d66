using System;
using System.Runtime.InteropServices;

namespace Ellavan.Elm.Common
{
	/// <summary>
	/// The service control manager calls of advapi32 that ServiceControlManager and ServiceInstance make.
	/// </summary>
	internal static class Methods
	{
		public enum ServiceAccessRights : uint
		{
			Connect = 0x0001,
			CreateService = 0x0002,
			AllAccess = 0xF003F
		}

		public enum ServiceAccessRightsEx : uint
		{
			ChangeConfig = 0x0002,
			QueryStatus = 0x0004,
			Delete = 0x10000
		}

		public enum ServiceHostingType : uint
		{
			KernelDriver = 0x01,
			FileSystemDriver = 0x02,
			Adapter = 0x04,
			RecognizerDriver = 0x08,
			Win32OwnProcess = 0x10,
			Win32ShareProcess = 0x20,
			InteractiveProcess = 0x100
		}

		public enum ServiceStartType : uint
		{
			BootStart = 0,
			SystemStart = 1,
			AutoStart = 2,
			DemandStart = 3,
			Disabled = 4
		}

		public enum ServiceControllerStatusEx : uint
		{
			SERVICE_STOPPED = 1,
			SERVICE_START_PENDING = 2,
			SERVICE_STOP_PENDING = 3,
			SERVICE_RUNNING = 4,
			SERVICE_CONTINUE_PENDING = 5,
			SERVICE_PAUSE_PENDING = 6,
			SERVICE_PAUSED = 7
		}

		public const uint SERVICE_CONFIG_DESCRIPTION = 1;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct SERVICE_DESCRIPTION
		{
			public string lpDescription;
		}

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr OpenSCManager(string machineName, string databaseName, uint desiredAccess);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr OpenService(IntPtr scManager, string serviceName, uint desiredAccess);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr CreateService(IntPtr scManager, string serviceName, string displayName, uint desiredAccess,
			ServiceHostingType serviceType, ServiceStartType startType, uint errorControl, string binaryPathName,
			string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password);

		[DllImport("advapi32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool DeleteService(IntPtr service);

		[DllImport("advapi32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool CloseServiceHandle(IntPtr scObject);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool ChangeServiceConfig2(IntPtr service, uint infoLevel, ref SERVICE_DESCRIPTION info);
	}

	internal static class NativeMethods
	{
		public static bool CloseServiceHandle(IntPtr scObject)
		{
			return Methods.CloseServiceHandle(scObject);
		}
	}

	/// <summary>
	/// An open service: owns its handle.
	/// </summary>
	internal sealed class ServiceInstance : IDisposable
	{
		private readonly ServiceHandle m_handle;
		private readonly string m_serviceName;
		private readonly string m_machineName;

		public ServiceInstance(IntPtr handle, string serviceName, string machineName)
		{
			m_handle = new ServiceHandle(handle, true);
			m_serviceName = serviceName;
			m_machineName = machineName;
		}

		public void SetDescription(string description)
		{
			var info = new Methods.SERVICE_DESCRIPTION { lpDescription = description };
			if (!Methods.ChangeServiceConfig2(m_handle.GetHandle(), Methods.SERVICE_CONFIG_DESCRIPTION, ref info))
				throw new System.ComponentModel.Win32Exception();
		}

		public void Dispose()
		{
			m_handle.Dispose();
		}
	}

	/// <summary>
	/// What ServiceControlManager.CreateService registers.
	/// </summary>
	internal sealed class CServiceParams
	{
		public string Name;
		public string DisplayName;
		public string Description;
		public uint DesiredAccess;
		public System.ServiceProcess.ServiceType ServiceType;
		public System.ServiceProcess.ServiceStartMode StartMode;
		public uint ErrorControl;
		public string ExePath;
		public System.Collections.Generic.IEnumerable<string> Arguments;
		public bool QuoteArguments;
		public System.Collections.Generic.IEnumerable<string> Dependencies = new string[0];
		public string StartName;
		public string Password;
	}

	internal static class Resources
	{
		internal static string UnknownStartMode()
		{
			return "Unknown start mode.";
		}

		internal static string UnknownServiceType()
		{
			return "Unknown service type.";
		}

		internal static string UnknownStatus()
		{
			return "Unknown service status.";
		}
	}

	internal static class ExceptionMessages
	{
		internal const string MemoryCannotBeNegative = "Memory size cannot be negative.";
	}
}
