/*
 * Wraps COM objects for data collector sets and uses them to find, configure, start, stop and
 * rotate one named event trace session on a local or remote machine. PlaComObject creates the COM
 * instance through PlaComWrapper.Connect, enables cloaking when a server name is given, and fully
 * releases the instance in Dispose. PlaHelper runs the workflow. It enumerates collector sets into
 * DataCollectorSetConfig objects and picks one by qualified-name prefix, status and trace session
 * name. Before a session is restarted, it moves old log files into timestamped subfolders.
 * TraceDataCollectorConfig and TraceDataProviderConfig parse their XML once and then read each
 * setting from it whenever a property is read.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using SCMLib.ComSec;
using SCMLib.StateInTime.Library.Common.Retry;
using SCMLib.EventLogManagement.EventTracing.PLA.Interop;

namespace SCMLib.EventLogManagement.EventTracing.PLA
{
	/// <summary>
	/// Holds one COM instance created on the given server, where null means the local machine, and
	/// releases it completely in Dispose; subclasses reach the instance through cobj.
	/// </summary>
	internal abstract class PlaComObject: IDisposable
	{
		private object cobj_ = null;
		private bool isLocal_ = false;
		
		/// <summary>
		/// The instance is created first so the trace and the cloaking calls both see it; for a
		/// remote server, cloaking is set on IUnknown as well as on the requested interface iid.
		/// </summary>
		protected PlaComObject(string strServerName, Guid clsid, Guid iid)
		{
			cobj = PlaComWrapper.Connect(strServerName, clsid);
			// Traces only at level 100 or higher; the null-conditional calls keep a null instance
			// from throwing here.
			if (Tracer.TraceLevel >= 100)
			{
				Tracer.TraceFormatInfo(Tracer.Level.Level100, String.Format(@"PlaComObject of CLSID={0} and IID={1} 
created at ({2}, {3})", clsid, iid, cobj?.GetHashCode(), cobj?.GetType()));
			}
			// Only a null server name counts as local, so an empty string or the machine's own
			// name takes the remote path and gets cloaking.
			isLocal_ = strServerName == null;
			if (!IsLocal)
			{
				ComHelper.EnableCloaking(cobj, ComHelper.IUnknownGuid);
				ComHelper.EnableCloaking(cobj, iid);
			}
		}
		
		protected object cobj
		{
			get { return cobj_; }
			private set { cobj_ = value; }
		}

        /// <summary>Shows whether object references local or remote computer</summary>
        public bool IsLocal
        {
            get { return isLocal_; }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases only when the held object is a COM wrapper. FinalReleaseComObject drops every
        /// reference the wrapper holds at once and returns the new count. The disposing flag only
        /// appears in the trace; both paths release the same way.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (cobj != null && cobj.GetType().IsCOMObject)
            {
                string message = String.Empty;
                if (Tracer.TraceLevel >= 100)
                {
                    message = String.Format(@"Disposing {0} PlaComObject at ({1}, {2}). ", disposing, cobj.GetHashCode(), cobj.GetType());
                }
                int refCounter = Marshal.FinalReleaseComObject(cobj);
                if (Tracer.TraceLevel >= 100)
                {
                    Tracer.TraceFormatInfo(Tracer.Level.Level100, message + String.Format(@"Internal reference counter: {0}", refCounter));
                }
            }
        }

        #endregion
	}
	
	/// <summary>
	/// Constants and helpers shared by the PLA wrappers: COM creation, retry settings and the list
	/// of kernel logger session names.
	/// </summary>
	internal static class PlaComWrapper
	{
		internal const int PLA_E_DCS_NOT_FOUND = unchecked((int)0x80300002);
		internal static readonly Guid IDataCollectorSetCollectionClSid = new Guid("{03837519-098B-11D8-9414-505054503030}");
		internal static readonly Guid IDataCollectorSetClSid = new Guid("{03837518-098B-11D8-9414-505054503030}");

		private static string[] namespaces_ = new string[] {
			"NT Kernel Logger",
			"Global Logger",
			"Circular Kernel Context Logger",
			"PerfSvcCircularKernelSessionProvider",
			"PerfDiagCircularKernelSessionProvider"
		};

		internal static readonly MultiplyingRetrySettings ComOperationRetrySettings = 
			new MultiplyingRetrySettings{InitialTimeout = 100, TimeoutMultiplier = 1.5, TotalTimeout = 30000};

		/// <summary>
		/// Returns a fresh copy on each read, so callers can change the list without touching the
		/// shared array.
		/// </summary>
		public static System.Collections.Generic.ICollection<string> NamespaceList
		{
			get { return new System.Collections.Generic.List<string>(namespaces_); }
		}

		/// <summary>
		/// Passes the server name straight through; a null name here is what PlaComObject treats as
		/// local.
		/// </summary>
		internal static object Connect(string strServerName, Guid clsid)
		{
			return ComHelper.CreateInstance(clsid, strServerName, null);
		}
		
		/// <summary>
		/// Only COMExceptions with one of the two WMI not-found codes count as retryable; any other
		/// COMException, any non-COM exception and null return false.
		/// </summary>
		internal static bool IsComOperationExceptionSuitableForRetrying(Exception ex)
		{
			COMException comEx = ex as COMException;

			if (comEx != null && 
                (comEx.ErrorCode == HRESULT.ERROR_WMI_GUID_NOT_FOUND ||
                comEx.ErrorCode == HRESULT.ERROR_WMI_INSTANCE_NOT_FOUND))
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Instance methods work against the server name given at construction, where null means local;
	/// the static finders and RotateLogs take what they need as arguments.
	/// </summary>
	internal class PlaHelper
	{
		internal const string WsaEventTraceSessionName = "EllavanAuditorForWindowsServer";
		
		private string serverName_;

		public PlaHelper(string strServerName)
		{
			serverName_ = strServerName;
		}
		
		/// <summary>
		/// The whole list is built before the collection wrapper is disposed, so the returned
		/// configs are plain objects. Each pair's value is passed as the first constructor argument
		/// and its key as the second.
		/// </summary>
		internal System.Collections.Generic.ICollection<DataCollectorSetConfig> EnumerateDataCollectorSets()
		{
			System.Collections.Generic.List<DataCollectorSetConfig> result = 
				new System.Collections.Generic.List<DataCollectorSetConfig>();
            using (var dcsc = new DataCollectorSetCollection(serverName_))
            {
                foreach (System.Collections.Generic.KeyValuePair<string, string> idNamePair in
                    dcsc.EnumerateDataCollectorSets())
                {
                    result.Add(new DataCollectorSetConfig(idNamePair.Value, idNamePair.Key));
                }
            }

            return result;
        }
		
		/// <summary>
		/// Enumerates every collector set on this server and returns the first running one that
		/// holds the session, or null.
		/// </summary>
		internal DataCollectorSetConfig FindWsaRunningSession()
		{
			return FindWsaRunningSession(EnumerateDataCollectorSets());
		}
		
		/// <summary>
		/// Stops the session, saves its new configuration and creates its output directory;
		/// unless the session is overwritten, archives old log files and starts the session when requested.
		/// </summary>
		/// <param name="overwriteEtwSession">whether an existing session is overwritten</param>
		/// <param name="sessionName">name for trace session owned by PLA</param>
		/// <param name="startEtwSession">whether the session is started after saving</param>
		internal void OverwriteWsaSession(
			bool overwriteEtwSession, 
			string sessionName, 
			bool startEtwSession)
		{
			// The query name picks one of two provider prefixes, e.g.
			// "PerfSvcCircularKernelSessionProvider_Autologger_EllavanAuditorForWindowsServer"
			// when not overwriting.
			string queryString = String.Format(@"{0}_Autologger_{1}", 
				overwriteEtwSession ? "PerfDiagCircularKernelSessionProvider" : "PerfSvcCircularKernelSessionProvider", 
				PlaHelper.WsaEventTraceSessionName);
			
			// Order matters. The set is stopped before its configuration is saved. The output
			// directory must exist before old files are archived, because Directory.GetFiles
			// throws on a missing folder.
			using (DataCollectorSet session = new DataCollectorSet(serverName_))
			{
				session.Stop(queryString);
				DataCollectorSetConfig sessionConfig = session.Save(queryString, sessionName);
				
				CreateOutputDirectory(sessionConfig.OutputLocation);

				if (startEtwSession && !overwriteEtwSession)
				{
					// For a remote server, the saved output location is mapped through
					// EtlLogGrabber.GetLogDir before any file system call; CreateOutputDirectory
					// and RotateLogs use the same mapping.
					if (serverName_ == null)
					{
						DeleteOutputDirectory(sessionConfig.OutputLocation);
					}
					else
					{
                        DeleteOutputDirectory(EtlLogGrabber.GetLogDir(serverName_, sessionConfig.OutputLocation));
                    }
					
					session.StartSession(sessionConfig);
				}
			}
		}
		
		/// <summary>
		/// Creates the folder only when it is missing; Directory.CreateDirectory also creates any
		/// missing parent folders.
		/// </summary>
		private void CreateOutputDirectory(string outputDirectory)
		{
			string dirPath = serverName_ == null ? outputDirectory : EtlLogGrabber.GetLogDir(serverName_, outputDirectory);
			if (!System.IO.Directory.Exists(dirPath))
				System.IO.Directory.CreateDirectory(dirPath);
		}
		
		/// <summary>
		/// Sums only the files directly in the folder, not subfolders, so files already archived
		/// into timestamp subfolders don't count. It returns true while the total is below the
		/// limit, meaning no rotation is needed. Example: with a limit of 100 and files of 60 and
		/// 50 bytes, 110 is not below 100, so the result is false.
		/// </summary>
		private static bool PerformRotation(string outputDirectory, long maxFilesSize)
		{
			long total = 0;

			foreach (var fileName in System.IO.Directory.GetFiles(outputDirectory))
				total += new System.IO.FileInfo(fileName).Length;

			return total < maxFilesSize;
		}

		/// <summary>
		/// Returns false without touching the session while the logs are under the limit. Otherwise
		/// the configuration is read before the stop, because it is needed to start the set again
		/// after its files are moved aside. Returns true once the set is restarted.
		/// </summary>
		internal static bool RotateLogs(string serverName, string sessionName, string outputDirectory, long maxFilesSize)
		{
			string dirPath = serverName == null ? outputDirectory : EtlLogGrabber.GetLogDir(serverName, outputDirectory);
            if (PerformRotation(dirPath, maxFilesSize)) 
				return false;

            using (var session = new DataCollectorSet(serverName))
            {
                DataCollectorSetConfig sc = session.ReadConfig(sessionName);
                session.Stop(sessionName);
                DeleteOutputDirectory(dirPath);
                session.StartSession(sc);
            }
            
			return true;
		}

		/// <summary>
		/// Deletes no files. Each file directly in the folder is moved into a subfolder named from
		/// the current UTC time in the pattern yyyyMMdd_HHmmss. The subfolder is created only when
		/// at least one file exists, so an empty folder stays as it is.
		/// </summary>
		private static void DeleteOutputDirectory(string outputDirectory)
		{
			//rotate old files and create new subdirectory
            string strTimestampArchivePath = String.Format(@"{0}", DateTime.UtcNow.ToString(@"yyyyMMdd_HHmmss"));
            string archiveNewPath = Funcs.Combine(outputDirectory, strTimestampArchivePath);

			foreach (string fileName in System.IO.Directory.GetFiles(outputDirectory))
			{
				if (!System.IO.Directory.Exists(archiveNewPath))
				{
					System.IO.Directory.CreateDirectory(archiveNewPath);
				}
				// Two calls within the same second share one subfolder, and File.Move throws if a
				// file of that name is already there.
				System.IO.File.Move(fileName,
                    Funcs.Combine(outputDirectory, new[] { strTimestampArchivePath, System.IO.Path.GetFileName(fileName) })
					);
			}
		}

		/// <summary>
		/// Returns the first collector whose session name equals the constant exactly (ordinal and
		/// case-sensitive), or null. Every collector checked before a match must be of trace type,
		/// otherwise InvalidOperationException is thrown; collectors after the match are not
		/// checked.
		/// </summary>
		internal static TraceDataCollectorConfig FindWsaSession(System.Collections.Generic.ICollection<TraceDataCollectorConfig> TraceDataCollectorCollection)
		{
			TraceDataCollectorConfig result = null;
			
			foreach (TraceDataCollectorConfig tdc in TraceDataCollectorCollection)
			{
				if (tdc.CollectorType != DataCollectorType.plaTrace)
                    throw new InvalidOperationException();

                if (String.Equals(tdc.SessionName, PlaHelper.WsaEventTraceSessionName))
				{
					result = tdc;
					break;
				}
			}

			return result;
		}
		
		/// <summary>
		/// Only sets under the first qualified-name prefix are examined, and each of those must
		/// have exactly one collector or InvalidOperationException is thrown. The first set holding
		/// the session is returned, whatever its status.
		/// </summary>
		internal static DataCollectorSetConfig FindWsaAutologgerSession(System.Collections.Generic.ICollection<DataCollectorSetConfig> sessions)
		{
			DataCollectorSetConfig result = null;
			
			foreach (DataCollectorSetConfig session in sessions)
			{
				if (!session.QualifiedName.StartsWith(@"\Microsoft\Windows\PLA\Ellavan Auditor for File Servers")) 
					continue;

                if (session.TraceDataCollectorCollection.Count != 1)
                    throw new InvalidOperationException();

                if (FindWsaSession(session.TraceDataCollectorCollection) != null)
				{
					result = session;
					break;
				}
			}
			
			return result;
		}

		/// <summary>
		/// Accepts sets under either of two qualified-name prefixes, and the exactly-one-collector
		/// check applies only to the second prefix. A set is returned only if it is running and its
		/// collectors include the session; otherwise the result is null.
		/// </summary>
		internal static DataCollectorSetConfig FindWsaRunningSession(System.Collections.Generic.ICollection<DataCollectorSetConfig> sessions)
		{
			DataCollectorSetConfig result = null;

			foreach (DataCollectorSetConfig sc in sessions)
			{
				if (!sc.QualifiedName.StartsWith(@"\Microsoft\Windows\PLA\Ellavan Auditor for File Servers"))
				{
					if (!sc.QualifiedName.StartsWith(@"\Microsoft\Windows\PLA\System\Ellavan Auditor for Windows Server"))
						continue;

					if (sc.TraceDataCollectorCollection.Count != 1)
						throw new InvalidOperationException();
				}

                if (sc.Status == DataCollectorSetStatus.plaRunning
                    &&
                    FindWsaSession(sc.TraceDataCollectorCollection) != null)
				{
					result = sc;
					break;
				}
			}

			return result;
		}

        public string GetSessionRootPath(DataCollectorSetConfig dcScollectorSet)
		{
			return dcScollectorSet.RootPath;
		}
		
		public string GetSessionOutputLocation(DataCollectorSetConfig dcScollectorSet)
		{
			return dcScollectorSet.OutputLocation;
		}

		public bool ValidateEventTraceSession(DataCollectorSetConfig dataCollectorSet)
		{
			return true;
		}
	}
	
	/// <summary>constructed out of trace configuration XML</summary>
	internal class TraceDataCollectorConfig
	{
		private System.Xml.XmlDocument xdocument_;
		/// <summary>
		/// Parses the XML once; with XmlResolver null, no external DTDs or entities are fetched
		/// while loading. Malformed XML throws here rather than on a later property read.
		/// </summary>
		public TraceDataCollectorConfig(string strConfigXml)
		{
			xdocument_ = new System.Xml.XmlDocument();
			xdocument_.XmlResolver = null; // http://msdn.microsoft.com/en-us/library/aa302295.aspx
			xdocument_.LoadXml(strConfigXml);
		}

		internal string RawXml
		{
			get { return xdocument_.OuterXml; }
		}
		
		/// <summary>
		/// Each property queries the root DataCollector element on every read; if the child element
		/// is missing, the indexer yields null and the read throws NullReferenceException.
		/// </summary>
		public string Name
		{
			get { return xdocument_.SelectSingleNode("DataCollector")[@"Name"].InnerText; }
		}

		public string SessionName
		{
			get { return xdocument_.SelectSingleNode("DataCollector")[@"SessionName"].InnerText; }
		}

		public string FileName
		{
			get { return xdocument_.SelectSingleNode("DataCollector")[@"FileName"].InnerText; }
		}

		/// <summary>
		/// Any text other than exactly "0" counts as true, for example "1" or an empty element.
		/// </summary>
		public bool LogAppend
		{
			get { return xdocument_.SelectSingleNode("DataCollector")[@"LogAppend"].InnerText != @"0"; }
		}
		
		public bool LogCircular
		{
			get { return xdocument_.SelectSingleNode("DataCollector")[@"LogCircular"].InnerText != @"0"; }
		}

		public bool LogOverWrite
		{
			get { return xdocument_.SelectSingleNode("DataCollector")[@"LogOverWrite"].InnerText != @"0"; }
		}

		/// <summary>
		/// Enum.Parse accepts either a member name or its numeric text, matched case-sensitively.
		/// </summary>
		public ClockType ClockType
		{
			get
			{
				Type t = typeof(ClockType);
                return (ClockType)Enum.Parse(t, xdocument_.SelectSingleNode("DataCollector")[@"ClockType"].InnerText);
			}
		}

		/// <summary>
		/// Unlike ClockType, this needs decimal integer text, and the parsed number is cast to the
		/// enum directly.
		/// </summary>
		public DataCollectorType CollectorType
		{
			get 
			{
				return (DataCollectorType)int.Parse(xdocument_.SelectSingleNode("DataCollector")[@"CollectorType"].InnerText);
			}
		}
		
		/// <summary>
		/// Builds a new list on every read; each Provider node is re-parsed from its outer XML into
		/// its own TraceDataProviderConfig.
		/// </summary>
		public System.Collections.Generic.ICollection<TraceDataProviderConfig> ProviderCollection
		{
			get 
			{ 
				System.Collections.Generic.List<TraceDataProviderConfig> result = 
					new System.Collections.Generic.List<TraceDataProviderConfig>();
				
				foreach (System.Xml.XmlNode xnode in xdocument_.SelectNodes(@"/DataCollector/TraceDataProvider/Provider"))
					result.Add(new TraceDataProviderConfig(xnode.OuterXml));

				return result;
			}
		}
	}
	
	/// <summary>constructed out of provider configuration XML</summary>
	internal class TraceDataProviderConfig
	{
		private System.Xml.XmlDocument xdocument_;
		public TraceDataProviderConfig(string strConfigXml)
		{
			xdocument_ = new System.Xml.XmlDocument();
			xdocument_.XmlResolver = null; // http://msdn.microsoft.com/en-us/library/aa302295.aspx
			xdocument_.LoadXml(strConfigXml);
		}
		
		public Guid ProviderId
		{
			get { return new Guid(xdocument_.SelectSingleNode("Provider")[@"ProviderId"].InnerText); }
		}

		/// <summary>
		/// Read as a decimal byte from Filter/Mask, so hex text or values above 255 throw.
		/// </summary>
		public byte Level
		{
			get { return byte.Parse(xdocument_.SelectSingleNode("Provider").SelectSingleNode(@"Filter")[@"Mask"].InnerText); }
		}
		
		/// <summary>
		/// AllowHexSpecifier rejects a 0x prefix, so the prefix is stripped first: "0x10" becomes
		/// "10" and parses to 16.
		/// </summary>
		public ulong KeywordsAny
		{
			get { return ulong.Parse(xdocument_.SelectSingleNode("Provider").SelectSingleNode(@"Keywords")[@"Mask"].InnerText.Replace(@"0x", String.Empty), System.Globalization.NumberStyles.AllowHexSpecifier); }
		}
		
		/// <summary>
		/// Parses hex the same way as KeywordsAny, but from the KeywordsAll element.
		/// </summary>
		public ulong KeywordsAll
		{
			get { return ulong.Parse(xdocument_.SelectSingleNode("Provider").SelectSingleNode(@"KeywordsAll")[@"Mask"].InnerText.Replace(@"0x", String.Empty), System.Globalization.NumberStyles.AllowHexSpecifier); }
		}

		public bool FilterEnabled
		{
			get { return xdocument_.SelectSingleNode("Provider")[@"FilterEnabled"].InnerText != @"0"; }
		}
	}
}
