/*
 * Translates between the System.ServiceProcess service enums and the native service enums in
 * Methods, and wraps a service-control-manager handle to create, probe, delete and open services.
 * CmdLineParser builds a single -profile="…" argument and reads it back from a task's parameter
 * string into a TaskInfo. Computer and CompAndEvents carry per-machine log status, error text and
 * event counts. AccountInfo reads a managed object's account node from the configuration server,
 * or the default account node when the object says to use it.
 */
using Ellavan.AuditCore;
using sessioninterfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
namespace Ellavan.Elm.Common
{
	internal static class DriverHelper
	{
		/// <summary>
		/// Maps each managed start mode to exactly one native start type; any other value throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static Methods.ServiceStartType GetServiceStartMode(ServiceStartMode mode)
		{
			switch (mode)
			{
			case ServiceStartMode.Automatic:
				return Methods.ServiceStartType.AutoStart;
			case ServiceStartMode.Manual:
				return Methods.ServiceStartType.DemandStart;
			case ServiceStartMode.Disabled:
				return Methods.ServiceStartType.Disabled;
			default:
				throw new ArgumentOutOfRangeException("mode", Resources.UnknownStartMode());
			}
		}

		/// <summary>
		/// BootStart and SystemStart both collapse to Automatic, so the round trip is lossy:
		/// BootStart becomes Automatic here and AutoStart on the way back.
		/// </summary>
		public static ServiceStartMode GetServiceStartMode(Methods.ServiceStartType type)
		{
			switch (type)
			{
			case Methods.ServiceStartType.BootStart:
			case Methods.ServiceStartType.SystemStart:
			case Methods.ServiceStartType.AutoStart:
				return ServiceStartMode.Automatic;
			case Methods.ServiceStartType.DemandStart:
				return ServiceStartMode.Manual;
			case Methods.ServiceStartType.Disabled:
				return ServiceStartMode.Disabled;
			default:
				throw new ArgumentOutOfRangeException("type", Resources.UnknownStartMode());
			}
		}

		/// <summary>
		/// The switch matches exact values only, so a combined value such as Win32OwnProcess
		/// together with InteractiveProcess reaches the default branch and throws.
		/// </summary>
		public static Methods.ServiceHostingType GetServiceHostingType(ServiceType type)
		{
			switch (type)
			{
			case ServiceType.KernelDriver:
				return Methods.ServiceHostingType.KernelDriver;
			case ServiceType.FileSystemDriver:
				return Methods.ServiceHostingType.FileSystemDriver;
			case ServiceType.Adapter:
				return Methods.ServiceHostingType.Adapter;
			case ServiceType.RecognizerDriver:
				return Methods.ServiceHostingType.RecognizerDriver;
			case ServiceType.Win32OwnProcess:
				return Methods.ServiceHostingType.Win32OwnProcess;
			case ServiceType.Win32ShareProcess:
				return Methods.ServiceHostingType.Win32ShareProcess;
			case ServiceType.InteractiveProcess:
				return Methods.ServiceHostingType.InteractiveProcess;
			default:
				throw new ArgumentOutOfRangeException("type", Resources.UnknownServiceType());
			}
		}

		public static Methods.ServiceControllerStatusEx GetServiceControllerStatus(ServiceControllerStatus status)
		{
			switch (status)
			{
			case ServiceControllerStatus.Stopped:
				return Methods.ServiceControllerStatusEx.SERVICE_STOPPED;
			case ServiceControllerStatus.StartPending:
				return Methods.ServiceControllerStatusEx.SERVICE_START_PENDING;
			case ServiceControllerStatus.StopPending:
				return Methods.ServiceControllerStatusEx.SERVICE_STOP_PENDING;
			case ServiceControllerStatus.Running:
				return Methods.ServiceControllerStatusEx.SERVICE_RUNNING;
			case ServiceControllerStatus.ContinuePending:
				return Methods.ServiceControllerStatusEx.SERVICE_CONTINUE_PENDING;
			case ServiceControllerStatus.PausePending:
				return Methods.ServiceControllerStatusEx.SERVICE_PAUSE_PENDING;
			case ServiceControllerStatus.Paused:
				return Methods.ServiceControllerStatusEx.SERVICE_PAUSED;
			default:
				throw new ArgumentOutOfRangeException("status", Resources.UnknownStatus());
			}
		}

		public static ServiceControllerStatus GetServiceControllerStatus(Methods.ServiceControllerStatusEx status)
		{
			switch (status)
			{
			case Methods.ServiceControllerStatusEx.SERVICE_STOPPED:
				return ServiceControllerStatus.Stopped;
			case Methods.ServiceControllerStatusEx.SERVICE_START_PENDING:
				return ServiceControllerStatus.StartPending;
			case Methods.ServiceControllerStatusEx.SERVICE_STOP_PENDING:
				return ServiceControllerStatus.StopPending;
			case Methods.ServiceControllerStatusEx.SERVICE_RUNNING:
				return ServiceControllerStatus.Running;
			case Methods.ServiceControllerStatusEx.SERVICE_CONTINUE_PENDING:
				return ServiceControllerStatus.ContinuePending;
			case Methods.ServiceControllerStatusEx.SERVICE_PAUSE_PENDING:
				return ServiceControllerStatus.PausePending;
			case Methods.ServiceControllerStatusEx.SERVICE_PAUSED:
				return ServiceControllerStatus.Paused;
			default:
				throw new ArgumentOutOfRangeException("status", Resources.UnknownStatus());
			}
		}

		/// <summary>
		/// Each item is followed by a NUL and the whole list by one more NUL: ["a","b"] gives
		/// "a\0b\0\0". An empty sequence returns null rather than an empty string. A null sequence
		/// throws in the foreach.
		/// </summary>
		public static string ConcatAsMultiString(IEnumerable<string> enumerable)
		{
			string result = null;
			StringBuilder stringBuilder = null;
			foreach (string item in enumerable)
			{
				if (stringBuilder == null)
				{
					stringBuilder = new StringBuilder();
				}
				stringBuilder.Append(item);
				stringBuilder.Append('\0');
			}
			if (stringBuilder != null)
			{
				stringBuilder.Append('\0');
				result = stringBuilder.ToString();
			}
			return result;
		}
	}
	/// <summary>
	/// Holds one manager handle for its lifetime; every service operation opens its service through
	/// that handle.
	/// </summary>
	internal sealed class ServiceControlManager : IDisposable
	{
		/// <summary>
		/// Narrowest right that still lets OpenService succeed, so an existence probe needs no more
		/// access than querying status.
		/// </summary>
		private const uint SERVICE_QUERY_STATUS = 4u;

		/// <summary>
		/// The only open failure that ServiceExists treats as a plain "no" instead of an error.
		/// </summary>
		private const int ERROR_SERVICE_DOES_NOT_EXIST = 1060;

		private readonly string m_machineName;

		private readonly ServiceHandle m_handle;

		/// <summary>
		/// A null machine name opens the manager on the local machine. When no additional rights
		/// are given, params supplies an empty array, so the rights are just the first value.
		/// </summary>
		public ServiceControlManager(string machineName, Methods.ServiceAccessRights serviceAccessRights, params Methods.ServiceAccessRights[] additionalServiceAccessRights)
		{
			m_machineName = machineName;
			m_handle = new ServiceHandle(OpenSCManager(machineName, serviceAccessRights, additionalServiceAccessRights), true);
		}

		/// <summary>
		/// The second array must not be null, because ConcatAccessRights throws
		/// ArgumentNullException.
		/// </summary>
		public static ServiceControlManager OpenLocal(Methods.ServiceAccessRights serviceAccessRights, Methods.ServiceAccessRights[] serviceAccessRights2)
		{
			return new ServiceControlManager(null, serviceAccessRights, serviceAccessRights2);
		}

		/// <summary>
		/// Builds the binary path first, then passes null for the load-order group and IntPtr.Zero
		/// for the tag. The description can only be set after the service exists, so it is applied
		/// through a temporary ServiceInstance that is disposed at the end of the using block.
		/// </summary>
		public void CreateService(CServiceParams serviceParams)
		{
			string binaryPath = TransformExePath(serviceParams.ExePath, serviceParams.Arguments, serviceParams.QuoteArguments);
			IntPtr newService = Methods.CreateService(m_handle.GetHandle(), serviceParams.Name, serviceParams.DisplayName, serviceParams.DesiredAccess, DriverHelper.GetServiceHostingType(serviceParams.ServiceType), DriverHelper.GetServiceStartMode(serviceParams.StartMode), serviceParams.ErrorControl, binaryPath, null, IntPtr.Zero, DriverHelper.ConcatAsMultiString(serviceParams.Dependencies), serviceParams.StartName, serviceParams.Password);
			if (newService == IntPtr.Zero)
			{
				// The parameterless Win32Exception reads the last Win32 error left by
				// CreateService.
				throw new Win32Exception();
			}
			using (ServiceInstance service = new ServiceInstance(newService, serviceParams.Name, m_machineName))
			{
				if (!string.IsNullOrEmpty(serviceParams.Description))
				{
					service.SetDescription(serviceParams.Description);
				}
			}
		}

		/// <summary>
		/// Returns false only for error 1060; access denial and any other open failure are rethrown
		/// as Win32Exception.
		/// </summary>
		public bool ServiceExists(string serviceName)
		{
			IntPtr service = Methods.OpenService(m_handle.GetHandle(), serviceName, SERVICE_QUERY_STATUS);
			try
			{
				if (service == IntPtr.Zero)
				{
					int error = Marshal.GetLastWin32Error();
					if (error != ERROR_SERVICE_DOES_NOT_EXIST)
					{
						throw new Win32Exception(error);
					}
					return false;
				}
				return true;
			}
			finally
			{
				// Runs on every path, including the throw, so a successfully opened handle is
				// always closed before returning.
				if (service != IntPtr.Zero)
				{
					Methods.CloseServiceHandle(service);
				}
			}
		}

		public void DeleteService(string serviceName)
		{
			// Opens with only the Delete right; the ServiceHandle wrapper releases it whether or
			// not DeleteService succeeds.
			using (ServiceHandle service = new ServiceHandle(OpenServiceHandle(serviceName, Methods.ServiceAccessRightsEx.Delete, Array.Empty<Methods.ServiceAccessRightsEx>()), true))
			{
				if (!Methods.DeleteService(service.GetHandle()))
				{
					throw new Win32Exception();
				}
			}
		}

		/// <summary>
		/// Throws Win32Exception if the service cannot be opened, so the returned ServiceInstance
		/// always wraps a non-zero handle.
		/// </summary>
		public ServiceInstance OpenService(string serviceName, Methods.ServiceAccessRightsEx serviceAccessRights, Methods.ServiceAccessRightsEx[] serviceAccessRights2)
		{
			return new ServiceInstance(OpenServiceHandle(serviceName, serviceAccessRights, serviceAccessRights2), serviceName, m_machineName);
		}

		public void Close()
		{
			m_handle.Close();
		}

		public void Dispose()
		{
			m_handle.Dispose();
		}

		private IntPtr OpenServiceHandle(string serviceName, Methods.ServiceAccessRightsEx serviceAccessRights, Methods.ServiceAccessRightsEx[] serviceAccessRights2)
		{
			uint num = ConcatAccessRights(serviceAccessRights, serviceAccessRights2);
			IntPtr intPtr = Methods.OpenService(m_handle.GetHandle(), serviceName, num);
			if (intPtr == IntPtr.Zero)
			{
				throw new Win32Exception();
			}
			return intPtr;
		}

		private static IntPtr OpenSCManager(string machineName, Methods.ServiceAccessRights serviceAccessRights, Methods.ServiceAccessRights[] serviceAccessRights2)
		{
			uint num = ConcatAccessRights(serviceAccessRights, serviceAccessRights2);
			IntPtr intPtr = Methods.OpenSCManager(machineName, null, num);
			if (intPtr == IntPtr.Zero)
			{
				throw new Win32Exception();
			}
			return intPtr;
		}

		/// <summary>
		/// With transform set, each argument is wrapped in double quotes: "svc.exe" with ["a","b"]
		/// gives svc.exe "a" "b". Arguments are not escaped. Null args returns the path unchanged,
		/// while an empty list also returns it unchanged.
		/// </summary>
		private static string TransformExePath(string exePath, IEnumerable<string> args, bool transform)
		{
			if (args != null)
			{
				StringBuilder stringBuilder = new StringBuilder(exePath);
				foreach (string item in args)
				{
					stringBuilder.Append(' ');
					if (transform)
					{
						stringBuilder.Append('"');
					}
					stringBuilder.Append(item);
					if (transform)
					{
						stringBuilder.Append('"');
					}
				}
				return stringBuilder.ToString();
			}
			return exePath;
		}

		/// <summary>
		/// ORs the first value with each array element as unsigned bits, for example 1 and [4] give
		/// 5. An empty array yields the first value alone.
		/// </summary>
		private static uint ConcatAccessRights<T>(T serviceAccessRights, T[] serviceAccessRights2) where T : IConvertible
		{
			if (serviceAccessRights2 == null)
			{
				throw new ArgumentNullException("serviceAccessRights2");
			}
			uint seed = serviceAccessRights.ToUInt32(null);
			return serviceAccessRights2.Aggregate(seed, (rights, item) => rights | item.ToUInt32(null));
		}
	}
}
namespace ELMLib
{
	public class CmdLineParser
	{
		public static string ProductCode = "ELM";
		public static string SEPARATOR = "\n";

		protected static string OPTION_PROFILE_NAME = "profile";

		/// <summary>
		/// A profile of Daily produces -profile="Daily", with the quotes included.
		/// </summary>
		public static string GenerateCmdLine(TaskInfo ti)
		{
			return string.Format(
				"-{0}=\"{1}\"",
				OPTION_PROFILE_NAME,
				ti.Profile
			);
		}

		public static string GetProfileName(string strParams)
		{
			// Takes the shortest text between -profile=" and the next quote. With no match,
			// Match.Value is an empty string, not null.
			return Regex.Match(strParams, "(?<=-profile=\").*?(?=\")").Value;
		}

		public static bool ParseParams(string strParams, TaskInfo ti)
		{
			// Splitting on single spaces turns a doubled space into an empty entry, which has no
			// '=' and makes parsing fail. A quoted profile that contains a space is also split
			// apart.
			return ParseParams(strParams.Split(" ".ToCharArray()), ti);
		}

		/// <summary>
		/// Stops at the first bad entry and returns false. Every entry must start with '-' and
		/// contain '='. The name is the text between the dash and the first '=', and the value is
		/// everything after it; -profile= gives an empty value. Quotes are kept, so
		/// -profile="Daily" yields "Daily" with its quotes.
		/// </summary>
		public static bool ParseParams(string[] arrParams, TaskInfo ti)
		{
			int num;
			bool result = true;
			foreach (string strParam in arrParams)
			{
				if (strParam.Length > 0 && strParam[0] != '-')
				{
					result = false;
					break;
				}
				num = strParam.IndexOf('=');
				if (num == -1 || num == 0)
				{
					result = false;
					break;
				}
				string text = strParam.Substring(1, num - 1);
				string strParamValue = string.Empty;
				if (strParam.Length - num - 1 > 0)
				{
					strParamValue = strParam.Substring(num + 1, strParam.Length - num - 1);
				}
				result = SetParam(text, strParamValue, ti);
				if (!result)
				{
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// The name comparison is exact and case-sensitive, and only "profile" is accepted; any
		/// other name returns false and leaves ti unchanged.
		/// </summary>
		protected static bool SetParam(string strParamName, string strParamValue, TaskInfo ti)
		{
			bool result = true;
			if (OPTION_PROFILE_NAME == strParamName)
			{
				ti.Profile = strParamValue;
			}
			else
			{
				result = false;
			}
			return result;
		}
	}
	[Serializable]
	public class CompAndEvents
	{
		public string CompName = string.Empty;

		public int EventsCount;

		/// <summary>
		/// Parameterless constructor leaves the name empty and the count at zero.
		/// </summary>
		public CompAndEvents() { }
		public CompAndEvents(string name, int count)
		{
			CompName = name;
			EventsCount = count;
		}
	}
	public class Computer
	{
		private SessionStatus status;

		private string description = string.Empty;

		private string errorText = string.Empty;

		private List<LogStatusString> eventLogs = new List<LogStatusString>();

		private string name = string.Empty;

		public Computer() { }

		public List<LogStatusString> LogsList
		{
			get
			{
				return eventLogs;
			}
			set
			{
				eventLogs = value;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				description = value;
			}
		}

		public SessionStatus Status
		{
			get
			{
				return status;
			}
			set
			{
				status = value;
			}
		}

		public string ErrorText
		{
			get
			{
				return errorText;
			}
			set
			{
				errorText = value;
			}
		}

		/// <summary>
		/// Compares ordinally and ignores case. It throws if Name has been set to null.
		/// </summary>
		public bool Equals(string other)
		{
			return Name.Equals(other, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Identity is the name alone, compared ignoring case, so two instances with different
		/// status or logs but the same name are equal.
		/// </summary>
		public bool Equals(object o)
		{
			if (o == null)
			{
				return false;
			}
			Computer comp = o as Computer;
			if (comp == null)
			{
				return false;
			}
			if (comp == this)
			{
				return true;
			}
			return name.Equals(comp.name, StringComparison.OrdinalIgnoreCase);
		}
	}
}
namespace ELMLib.Configuration
{
	public class AccountInfo : IDisposable
	{
		private IACNode acNode;

		public AccountInfo(IACNode moNode, IACNode defaultAccountNode)
		{
			InitNode(moNode, defaultAccountNode);
		}

		/// <summary>
		/// When the instance node has Use_Default_Account set, the default account node is cloned;
		/// otherwise the instance node is cloned. Both input nodes are disposed right after, so the
		/// caller must not use them again, and only the clone stays alive until Dispose.
		/// </summary>
		private void InitNode(IACNode nodeInstance, IACNode nodeDefaultAccount)
		{
			acNode = (nodeInstance.GetAttributeBool("Use_Default_Account") ? nodeDefaultAccount.CloneNode(bRecursive: true) : nodeInstance.CloneNode(bRecursive: true));
			nodeInstance.Dispose();
			nodeDefaultAccount.Dispose();
		}

		public string Password => acNode.GetAttributeString("pa_ssword");

		public string UserName => acNode.GetAttributeString("elem_username");

		/// <summary>
		/// The GUID is placed inside the path predicate that matches a Criterion Value. The default
		/// account node is always fetched, even when the managed object's own account data is used.
		/// </summary>
		public static AccountInfo GetAccountInfoSettings(string managedObjectGuid)
		{
			IConfigServer instance = ConfigServerFactory.GetInstance();
			IACNode moNode = instance.RetrieveByPath("/ELM/Managed_Objects/Managed_Object[Storage/Criteria/Criterion/@Value='" + managedObjectGuid + "']/Default_Account_Data");
			IACNode defaultAccountNode = instance.RetrieveByPath("/ELM/Accounts/Default_Account_Data");
			return new AccountInfo(moNode, defaultAccountNode);
		}

		public void Dispose()
		{
			acNode?.Dispose();
		}
	}
}
