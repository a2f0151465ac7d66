/*
 * Exports an event log file to the .evtx format through the native Windows event log API. It also
 * records how a log should be opened: as a named log on a server or as a backup file path.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace SCMLib.EventLogManagement
{
	[SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
	internal static class EvtFunctions
	{
		public const uint ErrorInsufficientBuffer = 122;
		public const int ErrorEventlogFileCorrupt = 1500;

		/// <summary>
		/// The zero session handle targets the local machine, the null query selects all events,
		/// and the flag marks logPath as a file rather than a channel name. A failure is raised as
		/// a Win32Exception carrying the last native error.
		/// </summary>
		public static void ConvertToEvtx(string logPath, string exportEvtxPath)
		{
            IntPtr emptyWriteChannelConfigHandle = default(IntPtr); // http://msdn.microsoft.com/en-us/library/dd391583.aspx
			if (!NativeMethods.EvtExportLog(emptyWriteChannelConfigHandle, logPath, null, exportEvtxPath, EvtExportFlags.EvtExportLogFilePath))
				throw new Win32Exception(Marshal.GetLastWin32Error());
		}
	}
	
	internal class OpenHandleInfo
	{
		private readonly string serverName_;
		private readonly string logName_;
		private readonly bool backup_;

		public OpenHandleInfo(string serverName, string logName)
		{
			serverName_ = serverName;
			logName_ = logName;
			backup_ = false;
		}
		
		/// <summary>
		/// A backup file leaves ServerName null and keeps its path as LogName.
		/// </summary>
		public OpenHandleInfo(string filePath)
		{
			logName_ = filePath;
			backup_ = true;
		}

		public string ServerName
		{
			get { return serverName_; }
		}
		
		public string LogName
		{
			get { return logName_; }
		}

		public bool OpenBackup
		{
			get { return backup_; }
		}
	}
}
