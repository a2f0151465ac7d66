using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace Ellavan.Common.UsageStatistics
{
	/// <summary>
	/// REUSE CAUTION!
	/// Hardcode in Ellavan.Common.UsageStatistics.ResourceFilesChangesTracker.CalculateCRC method usage
	///  System.IO.Compression.ZipArchive.crc32c() internal method. The hardcoding was made for compatibility
	///  with .net 4.8, 481, 471, 461 and assumes that in case of upgrading, only lower-level base will be used. 
	/// 
	/// </summary>

	public class ResourceFilesChangesTracker
	{
		/// <summary>
		/// Only Added and Removed are produced by GetChanges.
		/// </summary>
		public enum Change
		{
			Added,
			Removed,
			Mofified
		}

		public delegate void OnException(Exception exception);

		/// <summary>
		/// A line added to or removed from a resource file.
		/// </summary>
		public class LineChange
		{
			public LineChange(Change change, string line)
			{
				Change = change;
				Line = line;
			}

			public Change Change { get; }

			public string Line { get; }
		}

		private Assembly _resourcesHolderAssembly;
		private string _resourcesNamespace;
		private string _resourcesWorkingFolder;
		private string _dataFolder;
		/// <summary>
		/// Static, so the reflection lookup is shared by all trackers and CalculateCRC can use it
		/// without an instance.
		/// </summary>
		private static System.Reflection.MethodInfo _CalculateCRCMethod;
		private OnException _onException;

		public const string BACKED_RESOURCE_FILE_EXTENTION = ".bkp";

		public ResourceFilesChangesTracker(Assembly resourcesHolderAssembly, string resourcesNamespace, string resourcesWorkingFolder, string dataFolder, OnException onException = null)
		{
			_resourcesHolderAssembly = resourcesHolderAssembly;
			_resourcesNamespace = resourcesNamespace;
			_resourcesWorkingFolder = resourcesWorkingFolder;
			_dataFolder = dataFolder;
			if(onException != null)
			{
				OnExceptionEvent += onException;
			}
			// Swapping null for null leaves the field as it is and returns its current value, so
			// the lookup below runs only while no method has been found.
			if (System.Threading.Interlocked.CompareExchange(ref _CalculateCRCMethod, _CalculateCRCMethod, null) == null)
			{
				// Looks up a non-public helper inside the compression assembly by name. If it is
				// not there, the field stays null and every CRC is 0.
				_CalculateCRCMethod = typeof(System.IO.Compression.ZipArchive).Assembly.GetType("System.IO.Compression.Crc32Helper")?.GetMethod("UpdateCrc32", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
				if (_CalculateCRCMethod == null)
				{
					// This runs in the constructor, so only a handler passed in as onException
					// receives the report.
					_onException?.Invoke(new Exception("Reuse CAUTION: System.IO.Compression.ZipArchive::crc32c() is not implemented in ZipArchive!"));
				}
			}
		}

		/// <summary>
		/// CRC of the UTF-8 bytes of text, continued from prevValue. It returns 0 when text is null
		/// or the helper was not found.
		/// </summary>
		public static uint CalculateCRC( string text, uint prevValue = 0u)
		{			
			if (_CalculateCRCMethod != null && text != null)
			{
				var data = System.Text.Encoding.UTF8.GetBytes(text);
				return (uint)_CalculateCRCMethod.Invoke(null, new object[] { prevValue, data, 0, data.Length });
			}

			return 0;
		}

		public event OnException OnExceptionEvent
		{
			// The lock-free add and remove retry until no other thread has replaced the delegate
			// between read and swap.
			add
			{
				var comparand = _onException;
				OnException value2;
				do
				{
					value2 = comparand;
					OnException value3 = (OnException)Delegate.Combine(value2, value);
					comparand = Interlocked.CompareExchange(ref _onException, value3, value2);
				}
				while ((object)comparand != value2);
			}
			remove
			{
				var comparand = _onException;
				OnException value2;
				do
				{
					value2 = comparand;
					OnException value3 = (OnException)Delegate.Remove(value2, value);
					comparand = Interlocked.CompareExchange(ref _onException, value3, value2);
				}
				while ((object)comparand != value2);
			}
		}

		/// <summary>
		/// Gets changes in a specified resource file, that is backed.
		/// The <paramref name="recourceName"/> file should exist in a folder collecting resources 
		/// while a backup copy of the <paramref name="recourceName"/> should exist in the specified _dataFolder(NOT recursively)
		/// with the specified .bkp extention.
		/// </summary>
		/// <param name="recourceName"></param>
		/// <returns></returns>
		public IEnumerable<LineChange> GetChanges(string recourceName)
		{
			Dictionary<UInt32, (int, string)> newCRCs = null, oldCRCs = null;
			string backupResorceFile = null;
			var changes = new List<LineChange>();
			var recourceFile = Path.Combine(_resourcesWorkingFolder, recourceName);

			if (!File.Exists(recourceFile))
			{
				_onException?.Invoke(new Exception("Resource file \"" + recourceFile + "\" to be used for change tracking does not exist!"));

				return changes;
			}
			
			try
			{
				// Lines are matched only by CRC, so moving a line is not a change, while editing
				// one shows up as one Removed plus one Added.
				newCRCs = ExtractEntriesCRC(File.OpenRead(recourceFile));
				backupResorceFile = Path.Combine(_dataFolder, recourceName + BACKED_RESOURCE_FILE_EXTENTION);
				
				//	Use collected CRCs of new and old resource files to find out which are changes.
				//	Line number has no difference for ediot anyway, 
				//	if CRC is not equal, it means a line has been changed!


				if (File.Exists(backupResorceFile))
				{
					try
					{
						// A failure to read the backup is reported, and the embedded resource is
						// then used as the baseline.
						oldCRCs = ExtractEntriesCRC(File.OpenRead(backupResorceFile), newCRCs);
					}
					catch (Exception ex)
					{
						_onException?.Invoke(ex);
					}
				}
				//	in case there is not the old resource file in _dataFolder,
				//	get old CRCs from the .part.. dll with an assumption that the resources have
				//	not been updated yet.
				if (oldCRCs == null)
				{
					// A missing embedded resource returns a null stream, which makes StreamReader
					// throw, and the outer catch reports it with no changes.
					Stream oldResourceStream = _resourcesHolderAssembly.GetManifestResourceStream(_resourcesNamespace + ".Resources." + recourceName);
					oldCRCs = ExtractEntriesCRC(oldResourceStream, newCRCs);
				}

				if (oldCRCs != null)
				{
					foreach (var crc in newCRCs)
					{
						if (!string.IsNullOrEmpty(crc.Value.Item2) && !oldCRCs.ContainsKey(crc.Key))
						{
							changes.Add(new LineChange(Change.Added, crc.Value.Item2));
						}
					}

					foreach (var crc in oldCRCs)
					{
						if (!string.IsNullOrEmpty(crc.Value.Item2) && !newCRCs.ContainsKey(crc.Key))
						{
							changes.Add(new LineChange(Change.Removed, crc.Value.Item2));
						}
					}

					// The backup is refreshed only when changes were found, so each difference is
					// reported once and later runs compare against this copy.
					if (changes.Count > 0)
					{
						try
						{
							//	backup new resource file to _dataFolder to be used for the nexr calculations
							File.Copy(recourceFile, backupResorceFile, true);
						}
						catch (Exception ex)
						{
							_onException?.Invoke(ex);
						}
					}
				}
			}
			catch (Exception ex)
			{
				_onException?.Invoke(ex);
			}
			return changes;
		}

		/// <summary>
		/// Calculates CRCs of each non-empty string in the given Stream.
		/// </summary>
		/// <param name="inStream">An input stream to get data from</param>
		/// <param name="defaultCRCStore"></param>
		/// <returns></returns>
		private Dictionary<UInt32, (int, string)> ExtractEntriesCRC(Stream inStream, Dictionary<UInt32, (int, string)> defaultCRCStore= null)
		{
			int lineNNumber = 1;
			Dictionary<UInt32, (int, string)> crcStore = new Dictionary<UInt32, (int, string)>();

			// Disposing the reader also closes the stream passed in.
			using (var streamReader = new StreamReader(inStream, Encoding.UTF8))
			{
				while (!streamReader.EndOfStream)
				{
					var line = streamReader.ReadLine()?.Trim();
					if (!string.IsNullOrEmpty(line))
					{
						// Equal lines share a CRC, and the last occurrence's line number wins,
						// e.g. "a" on lines 2 and 7 is stored as (7, "a").
						crcStore[CalculateCRC(line)] = (lineNNumber, line);

					}
					lineNNumber++;
				}
			}

			return crcStore;
		}
	}
}
