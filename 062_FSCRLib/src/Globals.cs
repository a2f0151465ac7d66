using System;
using System.Security.Permissions;
using System.ServiceProcess;
using System.Text;
using System.Web;
using Microsoft.Win32;
using FSCRLib.Properties;
using PrivaLio;

namespace FSCRLib
{
	/// <summary>
	/// Class Globals.
	/// </summary>
	public static class Globals
	{
		#region Public constants

		/// <summary>
		/// Specifies the profile argument name string
		/// </summary>
		public const string ArgProfile = "/profile";

		/// <summary>
		/// Passed into each LicenseHelper created below, so it must stay fixed while a helper
		/// exists.
		/// </summary>
		public static readonly string ProductCode = TechnicalResources.PRODUCT_CODE;

		public const string VolumesMapFileName = "VolumesMap.xml";

		public const string AuditMapFileName = "AuditMap.xml";

		/// <summary>
		/// A format string with one placeholder, filled by a caller to name a per-item volumes map.
		/// </summary>
		public const string VolumesMapPattern = "{0}_volumesmap.xml";

		/// <summary>
		/// Dump file delimiter string for separating properties in servers dump file
		/// </summary>
		public const char DumpDelimServerField = '|';

		/// <summary>
		/// Dump file delimiter string for separating properties
		/// </summary>
		public const char DumpDelimField = '#';

		/// <summary>
		/// Dump file delimiter string for identifying value of a field_name
		/// </summary>
		public const char DumpDelimFieldName = '~';

		/// <summary>
		/// Dump file delimiter string for separating multiple property
		/// </summary>
		public const char DumpDelimProps = ';';

		/// <summary>
		/// Dump file delimiter string for identifing SDDL string
		/// </summary>
		public const char DumpDelimSddl1 = '=';

		/// <summary>
		/// Dump file delimiter string for identifing SDDL string
		/// </summary>
		public const char DumpDelimSddl2 = '*';

		/// <summary>
		/// Specifies dump file extension
		/// </summary>
		public const string DumpFileExtNoSort = ".nsrt";

		/// <summary>
		/// Specifies temperory dump file extension
		/// </summary>
		public const string DumpFileExtTmpSort = ".srt";

		/// <summary>
		/// Specifies dump error file name suffix
		/// </summary>
		public const string DumpFileExtErr = "_errors.txt";

		public const string ArgSnapinReportRun = "/quiet";

		public const string AgentServiceName = "FscrAgent";

		public static readonly string AgentServiceDisplayName = TechnicalResources.CompressionService;

		public const string PrivaLio = "Ellavan.Common.PrivaLio.dll";

		public const string FscrLib = "Ellavan.FSA.Library.dll";

		public const string AgentFile = "Ellavan.FSA.AgentService.exe";

		public const string ShadowHelper = "Ellavan.FSA.ShadowHelper";

		public const string ShareRoot = "ADMIN$";

		public const string ReqValue = "port";

		/// <summary>
		/// Agent service port. It must match the port the agent listens on.
		/// </summary>
		public const int AgentPort = 12221;

		#endregion

		#region Constants

		/// <summary>
		/// Product identifier used in license checks. Changing it makes existing licenses stop
		/// matching.
		/// </summary>
		public const int ProductId = 4;                      // product ID in license
		public const int DBVersion = 20;
		public static readonly string DatabaseSettings = TechnicalResources.DatabaseSettings;

		#endregion

		#region Private fields

		/// <summary>
		/// Starts at int.MaxValue, so the user count has no limit until something assigns a real
		/// value.
		/// </summary>
		private static int licensedUsers = int.MaxValue;
		private static bool ediitionChecked = false;
		private static EditionType productEdition;
		private static ServerCounter collectedServers = new ServerCounter();
		private static bool isFreeVersionDisableControl = false;
		private static LicenseHelper ed_lh;
		private static LicenseHelper ed_debug;
		private static string traceLogpath;

		#endregion

		#region Public Properties

		public static readonly string ProductName = TechnicalResources.STR_LORVERA_FSCR;
		public static readonly string ProductNameAccessReporter = TechnicalResources.STR_LORVERA_FSAR;
		public static readonly string AgentRegistrySubKey = HiddenFuncs.mv(912375563);

		/// <summary>
		/// Returns character encoding used in dump file.
		/// </summary>
		public static Encoding EncodingDumpFile
		{
			get
			{
				return Encoding.Unicode;
			}
		}

		/// <summary>
		/// Returns character encoding used in dump file.
		/// </summary>
		public static Encoding EncodingDumpFileNosrt
		{
			get
			{
				return Encoding.Unicode;
			}
		}

		/// <summary>
		/// Returns character encoding used in dump error file.
		/// </summary>
		public static Encoding DumpErrorFileEncoding
		{
			get
			{
				return Encoding.Unicode;
			}
		}

		/// <summary>
		/// Gets ASP product code.
		/// </summary>
		/// <value>The asp product code.</value>
		public static string AspProductCode
		{
			get
			{
				return HiddenFuncs.mv(912375763);
			}
		}

		/// <summary>
		/// Represents the number of the servers collected. 
		/// </summary>
		internal static ServerCounter CollectedServers
		{
			get
			{
				return collectedServers;
			}
		}

		/// <summary>
		/// Number of licensed users.
		/// </summary>
		public static int LicensedUsers
		{
			get
			{
				return licensedUsers;
			}
			set
			{
				licensedUsers = value;
			}
		}

		/// <summary>
		/// Only FullEdition counts as full. Every other edition returns false.
		/// </summary>
		public static bool IsFullVersion(EditionType edType)
		{
			switch (edType)
			{
				case EditionType.FullEdition:
					return true;
			}

			return false;
		}

		public static bool IsFreeVersionDisableControl
		{
			set
			{
				isFreeVersionDisableControl = value;
			}
			get
			{
				return isFreeVersionDisableControl;
			}
		}

		/// <summary>
		/// Get Edition type define in registry.
		/// </summary>
		public static EditionType Edition
		{
			// The edition is read from the registry once and then cached for the life of the
			// process. The check is not synchronized.
			get
			{
				if (!ediitionChecked)
				{
					productEdition = Funcs.GetEditionFromRegistry();
					ediitionChecked = true;
				}

				return productEdition;
			}
		}


		/// <summary>
		/// Returns the snapshot file extension
		/// </summary>
		/// <returns>String snapshot file extension</returns>
		public static string SnapshotFileExtension(EditionType edition)
		{
			switch (edition)
			{
				case EditionType.FullEdition:
					return HiddenFuncs.mv(912375748);
				default:
					return HiddenFuncs.mv(912375748);
			}
		}

		/// <summary>
		/// Non-full editions get a different extension here, unlike SnapshotFileExtension, which
		/// returns the same value for every edition.
		/// </summary>
		internal static string SnapshotFileExtensionFscr32(EditionType edition)
		{
			switch (edition)
			{
				case EditionType.FullEdition:
					return HiddenFuncs.mv(912375748);
			}

			return HiddenFuncs.mv(912375752);
		}

		/// <summary>
		/// Returns the ADUserELF, ADUseGroupMembershipDump and ADUseSnapshot file extension
		/// </summary>
		/// <returns>String ADUserELF, ADUseGroupMembershipDump and ADUseSnapshot file extension</returns>
		public static string AdUserSnapshotFileExtension
		{
			get
			{
				return HiddenFuncs.mv(912375807);
			}
		}

		public static string SessionFileExtension
		{
			get
			{
				return HiddenFuncs.mv(912375789);
			}
		}

		/// <summary>
		/// Returns the Changes file extension
		/// </summary>
		/// <returns>String Changes file extension</returns>
		public static string ChangesFileExtension(EditionType edition)
		{
			// The edition argument is ignored, and every edition gets the same extension.
			return HiddenFuncs.mv(912375710);
		}

		/// <summary>
		/// Returns new LicenseHelper instance.
		/// </summary>
		/// <param name="showUI">It true then come UI with a message if license is not found</param>
		/// <returns>LicenseHelper</returns>
		[SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		public static LicenseHelper LicenseHelper(bool showUI)
		{
			// Two helpers are cached, one with UI and one without. Each is built on first use and
			// then reused, so later changes to the edition are not picked up.
			LicenseHelper lh;
			if (showUI)
			{
				if (ed_lh == null)
				{
					ed_lh = new LicenseHelper(ProductCode, ProductName, new string[] { TechnicalResources.FSCR },
						showUI, Edition == EditionType.FullEdition, Funcs.FileVersion.FileMajorPart, Funcs.FileVersion.FileMinorPart);
					if (Edition == EditionType.FullEdition)
					{
						// The UI helper only checks the license for the full edition. The helper
						// without UI always checks it.
						ed_lh.CheckLicense();
					}
				}
				lh = ed_lh;
			}
			else
			{
				if (ed_debug == null)
				{
					ed_debug = new LicenseHelper(ProductCode, ProductName, new string[] { TechnicalResources.FSCR },
							 showUI, Edition == EditionType.FullEdition, Funcs.FileVersion.FileMajorPart, Funcs.FileVersion.FileMinorPart);
					ed_debug.CheckLicense();
				}
				lh = ed_debug;
			}
			return lh;
		}

		public static string TraceLogPath
		{
			set
			{
				traceLogpath = value;
			}
			get
			{
				return traceLogpath;
			}
		}
		#endregion
	}
}
