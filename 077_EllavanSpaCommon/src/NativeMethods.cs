using System;
using System.Runtime.InteropServices;

namespace Ellavan.Spa.Common
{
	/// <summary>
	/// The Windows service manager (advapi32) and kernel32 calls the wrappers make, with the flags
	/// and records they pass.
	/// </summary>
	internal static class NativeMethods
	{
		private const string Advapi32 = "advapi32.dll";
		private const string Kernel32 = "kernel32.dll";

		[Flags]
		public enum ScmAccessRights : uint
		{
			Connect = 0x0001,
			CreateService = 0x0002,
			EnumerateService = 0x0004,
			AllAccess = 0xF003F
		}

		[Flags]
		public enum ServiceAccessRights : uint
		{
			QueryConfig = 0x0001,
			ChangeConfig = 0x0002,
			QueryStatus = 0x0004,
			Start = 0x0010,
			Stop = 0x0020,
			Delete = 0x10000,
			AllAccess = 0xF01FF
		}

		public enum ServiceType : uint
		{
			KernelDriver = 0x00000001,
			FileSystemDriver = 0x00000002,
			Adapter = 0x00000004,
			RecognizerDriver = 0x00000008,
			Win32OwnProcess = 0x00000010,
			Win32ShareProcess = 0x00000020,
			InteractiveProcess = 0x00000100
		}

		public enum ServiceStartMode : uint
		{
			BootStart = 0,
			SystemStart = 1,
			AutoStart = 2,
			DemandStart = 3,
			Disabled = 4
		}

		public enum ServiceErrorControl : uint
		{
			Normal = 1
		}

		public enum ServiceState : uint
		{
			Stopped = 1,
			StartPending = 2,
			StopPending = 3,
			Running = 4,
			ContinuePending = 5,
			PausePending = 6,
			Paused = 7
		}

		public enum ServiceControl : uint
		{
			Stop = 1
		}

		public enum EnumServiceStates : uint
		{
			All = 3
		}

		public enum ServiceConfigInfoLevel : uint
		{
			Description = 1
		}

		[Flags]
		public enum DuplicateHandleOptions : uint
		{
			DuplicateSameAccess = 0x00000002
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct ServiceStatus
		{
			public uint dwServiceType;
			public ServiceState dwCurrentState;
			public uint dwControlsAccepted;
			public uint dwWin32ExitCode;
			public uint dwServiceSpecificExitCode;
			public uint dwCheckPoint;
			public int dwWaitHint;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct EnumServiceStatus
		{
			public string ServiceName;
			public string DisplayName;
			public ServiceStatus ServiceStatus;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct ServiceDescription
		{
			public string Description;
		}

		/// <summary>
		/// QUERY_SERVICE_CONFIG as the service manager writes it; Dependencies points at a doubly
		/// null-terminated list inside the same buffer.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public sealed class ServiceConfiguration2
		{
			public ServiceType ServiceType;
			public ServiceStartMode StartType;
			public ServiceErrorControl ErrorControl;
			public string BinaryPathName;
			public string LoadOrderGroup;
			public uint TagID;
			public IntPtr Dependencies;
			public string ServiceStartName;
			public string DisplayName;
		}

		/// <summary>
		/// The managed copy of ServiceConfiguration2, with the dependencies read out.
		/// </summary>
		public sealed class ServiceConfiguration
		{
			public ServiceType ServiceType { get; set; }
			public ServiceStartMode StartType { get; set; }
			public ServiceErrorControl ErrorControl { get; set; }
			public string BinaryPathName { get; set; }
			public string LoadOrderGroup { get; set; }
			public uint TagID { get; set; }
			public string Dependencies { get; set; }
			public string ServiceStartName { get; set; }
			public string DisplayName { get; set; }
		}

		[DllImport(Advapi32, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "OpenSCManagerW")]
		public static extern IntPtr OpenSCManager(string machineName, string databaseName, uint desiredAccess);

		[DllImport(Advapi32, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CreateServiceW")]
		public static extern IntPtr CreateService(IntPtr scManager, string serviceName, string displayName,
			ServiceAccessRights desiredAccess, ServiceType serviceType, ServiceStartMode startType,
			ServiceErrorControl errorControl, string binaryPathName, string loadOrderGroup, IntPtr tagId,
			string dependencies, string serviceStartName, string password);

		[DllImport(Advapi32, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "OpenServiceW")]
		public static extern IntPtr OpenService(IntPtr scManager, string serviceName, uint desiredAccess);

		[DllImport(Advapi32, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool CloseServiceHandle(IntPtr handle);

		[DllImport(Advapi32, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool DeleteService(IntPtr service);

		[DllImport(Advapi32, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "EnumServicesStatusW")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool EnumServicesStatus(IntPtr scManager, ServiceType serviceType, EnumServiceStates serviceState,
			IntPtr services, uint bufSize, out uint bytesNeeded, out uint servicesReturned, ref int resumeHandle);

		[DllImport(Advapi32, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "StartServiceW")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool StartService(IntPtr service, int numServiceArgs, string[] serviceArgVectors);

		[DllImport(Advapi32, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool ControlService(IntPtr service, ServiceControl control, ref ServiceStatus status);

		[DllImport(Advapi32, SetLastError = true)]
		public static extern int QueryServiceStatus(IntPtr service, ref ServiceStatus status);

		[DllImport(Advapi32, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "ChangeServiceConfigW")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool ChangeServiceConfig(IntPtr service, uint serviceType, uint startType, uint errorControl,
			string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies,
			string serviceStartName, string password, string displayName);

		[DllImport(Advapi32, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "ChangeServiceConfig2W")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool ChangeServiceConfig2(IntPtr service, ServiceConfigInfoLevel infoLevel, IntPtr info);

		[DllImport(Advapi32, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "QueryServiceConfigW")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool QueryServiceConfig(IntPtr service, IntPtr serviceConfig, uint bufSize, out uint bytesNeeded);

		[DllImport(Kernel32, CharSet = CharSet.Unicode, EntryPoint = "OutputDebugStringW")]
		public static extern void OutputDebugString(string outputString);

		[DllImport(Kernel32, SetLastError = true)]
		public static extern uint WaitForMultipleObjects(uint count, IntPtr[] handles,
			[MarshalAs(UnmanagedType.Bool)] bool waitAll, uint milliseconds);

		[DllImport(Kernel32, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool DuplicateHandle(IntPtr sourceProcess, IntPtr sourceHandle, IntPtr targetProcess,
			out IntPtr targetHandle, uint desiredAccess, [MarshalAs(UnmanagedType.Bool)] bool inheritHandle,
			DuplicateHandleOptions options);

		[DllImport(Kernel32)]
		public static extern IntPtr GetCurrentProcess();

		[DllImport(Kernel32, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool CloseHandle(IntPtr handle);
	}

	/// <summary>
	/// The Win32 error codes the service wrappers tell apart.
	/// </summary>
	internal static class Win32ErrorCodes
	{
		public const int ERROR_INSUFFICIENT_BUFFER = 122;
		public const int ERROR_SERVICE_REQUEST_TIMEOUT = 1053;
		public const int ERROR_SERVICE_ALREADY_RUNNING = 1056;
		public const int ERROR_SERVICE_DOES_NOT_EXIST = 1060;
	}
}
