/*
 * Console host that either writes a sample filter configuration or starts the driver from a
 * configuration file and then serves console commands. In START mode, Main validates the arguments
 * and prints the marshalled sizes of the protocol structures. It then runs ConfigurationLoad on a
 * separate thread, which maps the product argument to a ProductType, deserializes the file and
 * calls DriverManager.Start. Meanwhile ProgramInput reads commands on the main thread. Both
 * threads share the static _filterConfiguration and _configPath fields, and STOP ends the loop and
 * calls DriverManager.Stop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;

using DriverFilter;
using DriverFilter.CommonTypes;


internal static class DriverLauncher
{
	/// <summary>
	/// Main sets the path and product name before starting the loader thread, which makes them
	/// visible to that thread. The configuration is then written both by the loader and by each
	/// console reload.
	/// </summary>
	private static FilterConfiguration _filterConfiguration;
	private static String _productName;
	private static String _configPath;

	internal static void Main(String[] args)
	{
		if (args.Length == 0)
		{
			Console.WriteLine("Command Syntax:");

			return;
		}

		// The third argument true makes this comparison case-insensitive, so "writecfg" also
		// selects sample-writing mode.
		if (args.Length == 1 && String.Compare(args[0], "WRITECFG", true) == 0)
		{
			Console.WriteLine("Writing sample config...");

			// Distinct small numbers make each numeric setting easy to locate in the serialized
			// output.
			var filterConfiguration = new FilterConfiguration
			{
				AuditBufferSize = 1,
				AuditFileSize = 2,
				AuditPath = "AuditPath",
				ErrorLog = true,
				ErrorLogBackupsCount = 3,
				ErrorLogSize = 5,
				KernelErrorLog = true,
				MessagesQueueSize = 6,
				ProcessesCacheSize = 7,
				ProcessesCacheUpdateInterval = 0x8,
				UsersCacheSize = 9,
				UsersCacheUpdateInterval = 10,
				VolumesCacheUpdateInterval = 11,
				WritePartialRecords = true,

				FilterEntries = new List<FilterEntry>
				{
					new FilterEntry
					{
						Actions = new List<FilterType>
						{
							FilterType.Audit,
							FilterType.AuditBlocked,
							FilterType.AuditPassed,
							FilterType.Block,
							FilterType.SkipAudit,
							FilterType.SkipBlock
						},
						DeviceTypes = new List<DeviceType>
						{
							DeviceType.All,
							DeviceType.Local,
							DeviceType.Network,
							DeviceType.Optical,
							DeviceType.Removable,
							DeviceType.Unknown
						},
						DeviceTypesExclusive = false,
						Events = new List<EventId>
						{
							EventId.Close,
							EventId.CreateIfNotExists,
							EventId.CreateIfNotExistsDenied,
							EventId.CreateLink,
							EventId.Delete,
							EventId.DeleteDenied,
							EventId.OpenExisting,
							EventId.OpenExistingDenied,
							EventId.QueryEA,
							EventId.QueryInformation,
							EventId.QuerySecurity,
							EventId.ReadBlocked,
							EventId.ReadPassed,
							EventId.ReadWriteBlocked,
							EventId.ReadWritePassed,
							EventId.Rename,
							EventId.SetBasicInformation,
							EventId.SetDispositionInformation,
							EventId.SetEA,
							EventId.SetOtherInformation,
							EventId.SetSecurity,
							EventId.WriteBlocked,
							EventId.WritePassed
						},
						EventsExclusive = true,
						ImagePaths = new List<String>
						{
							@"\Device\"
						},
						ImagePathsExclusive = false,
						Masks = new List<String>
						{
							@"\Device\"
						},
						MasksExclusive = true,
						ProcessNames = new List<String>
						{
							"AuditPath"
						},
						ProcessNamesExclusive = false,
						UserNames = new List<String>
						{
							"AuditPath"
						},
						UserNamesExclusive = true,
						Users = new List<SecurityIdentifier>
						{
							new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null)
						}
					}
				}
			};

			String errorMessage;
			// The returned string is treated as the error text and only printed. The out value is
			// what gets written to the fixed path.
			var result = ConfigSerializer.SerializeConfig(out errorMessage, filterConfiguration);

			if (!String.IsNullOrEmpty(result))
				Console.WriteLine("Error during config serialization: " + result);

			File.WriteAllText(@"C:\Custom\FSA-UsbBlocker\filter.cfg", errorMessage);

			return;
		}

		// START needs exactly three arguments: the keyword, the configuration file path and the
		// product name.
		if (args.Length != 3 || String.Compare(args[0], "START", StringComparison.OrdinalIgnoreCase) != 0)
		{
			Console.WriteLine("Command Syntax: START [path to configuration file] [AD | DL | UB]");
			Logger.Error(StringDecoder.ResolveString(-1547227667), "Command Syntax: START [path to configuration file] [AD | DL | UB]");
			return;
		}

		// The product name is stored verbatim; ConfigurationLoad decides which values are
		// accepted.
		_productName = args[2];

		// The printed sizes let the managed layouts be compared with the driver's. A mismatch
		// would make size checks such as the one in EventMessageHandler reject every message.
		Console.WriteLine(0);
		Console.WriteLine("Size of data structure is...");

		Console.WriteLine("CONNECTION_DATA = {0}", 0x29b);

		Console.WriteLine("MESSAGE_SEND_DATA = {0}", DriverProtocol.MessageBufferSize);
		Console.WriteLine("KEYFILE::Data = {0}", DriverProtocol.DataBufferSize);
		Console.WriteLine("KEYFOLDER::Data = {0}", Marshal.SizeOf(typeof(DriverProtocol.Structures.DriverMessageHeader)));

		Console.WriteLine("REPLY_DATA = {0}", Marshal.SizeOf(typeof(DriverProtocol.Structures.ReplyData)));
		Console.WriteLine("REPLY_DATA::Header = {0}", Marshal.SizeOf(typeof(DriverProtocol.Structures.MessageHeader2)));

		Console.WriteLine("SCANNER_REPLY = {0}", Marshal.SizeOf(typeof(DriverProtocol.Structures.ScannerReply)));
		Console.WriteLine("STRING_DATA_BUFFER = {0}", Marshal.SizeOf(typeof(DriverProtocol.Structures.StringDataBuffer)));
		Console.WriteLine("SCANRESULT_DATA = {0}", Marshal.SizeOf(typeof(DriverProtocol.Structures.EventHeader)));
		Console.WriteLine(StringDecoder.ResolveString(-1547227483), Marshal.SizeOf(typeof(DriverProtocol.Structures.OperationRecord)));
		Console.WriteLine(StringDecoder.ResolveString(-1547227324), Marshal.SizeOf(typeof(DriverProtocol.Structures.DriverConfig)));
		Console.WriteLine(StringDecoder.ResolveString(-1547227268), Marshal.SizeOf(typeof(DriverProtocol.Structures.MessageHeader)));
		Console.WriteLine(StringDecoder.ResolveString(-1547227287), Marshal.SizeOf(typeof(DriverProtocol.Structures.StatusRecord)));
		Console.WriteLine(StringDecoder.ResolveString(-1547227392), Marshal.SizeOf(typeof(NativeMethods.NativeBuffer)));
		Console.WriteLine(StringDecoder.ResolveString(-1547227347), Marshal.SizeOf(typeof(NativeMethods.ControlRecord)));

		Console.WriteLine("Size of data structure is...");

		_configPath = args[1];
		// Loading runs on its own thread, so ProgramInput can accept commands before
		// DriverManager.Start has run.
		var configurationLoadThread = new System.Threading.Thread(ConfigurationLoad);
		configurationLoadThread.Start();

		ProgramInput();
	}

	private static void ConfigurationLoad()
	{
		Console.WriteLine("Filter configuration is loading...");

		ProductType productType;

		// The comparison is case-insensitive, so "fsaub" also maps to UsbBlocker.
		if (String.Compare(_productName, "FSAUB", true) == 0)
		{
			productType = ProductType.UsbBlocker;
		}
		else if (String.Compare(_productName, "NTAFRAMEWORK", true) == 0)
		{
			productType = ProductType.FileServerChangeReporter;
		}
		else
		{
			// An unrecognised name returns without starting the driver, but the main thread keeps
			// reading commands and STOP still calls DriverManager.Stop.
			Console.WriteLine("Unexpected product name");
			return;
		}

		// File.ReadAllText throws if the file cannot be read. An unhandled exception on this
		// thread ends the process.
		var messageText = ConfigSerializer.DeserializeConfig(out _filterConfiguration, File.ReadAllText(_configPath));

		if (!String.IsNullOrEmpty(messageText))
		{
			Console.WriteLine("Filter configuration loading failed with errors: " + messageText);
			Logger.Error(StringDecoder.ResolveString(-1547227667), messageText);
			return;
		}

		DriverManager.Start(productType, _filterConfiguration);
	}

	private static void ProgramInput()
	{
		var input = Console.ReadLine();

		while (true)
		{
			// Commands are matched case-insensitively with the invariant culture. Lines that match
			// no command are ignored and the next line is read.
			if (String.Compare(input, "STOP", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				break;
			}

			if (String.Compare(input, "LCC", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				PortStatistics.ReportCounters();
			}

			// At the console this command reloads the same file rather than writing a sample. A
			// successful load is pushed to the running driver through UpdateConfiguration.
			if (String.Compare(input, "WRITECFG", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				var messageText = ConfigSerializer.DeserializeConfig(out _filterConfiguration, File.ReadAllText(_configPath));

				if (!String.IsNullOrEmpty(messageText))
				{
					Console.WriteLine("Filter configuration loading failed with errors: " + messageText);
					Logger.Error(StringDecoder.ResolveString(-1547227667), messageText);
					return;
				}

				DriverManager.UpdateConfiguration(_filterConfiguration);
			}

			input = Console.ReadLine();
		}

		DriverManager.Stop();
	}
}
