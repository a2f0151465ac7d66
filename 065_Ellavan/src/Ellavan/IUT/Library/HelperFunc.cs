using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace Ellavan.IUT.Library
{
	/// <summary>
	/// Task names, files and registry values of the inactive user tracker.
	/// </summary>
	public static class HelperFunc
	{
		private const string ProductRegistryKey = @"SOFTWARE\Ellavan\Inactive User Tracker";

		/// <summary>
		/// The OU for an OU task, else the domain.
		/// </summary>
		public static string GetManagedObjectName(CTaskInfo ti)
		{
			return ti.bIsOU ? ti.strOU : ti.strDomainName;
		}

		public static string GetExcutingDirectory()
		{
			return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		}

		/// <summary>
		/// The profile file that "-xmlcfg=&lt;Profile&gt;" loads back.
		/// </summary>
		public static string GetTaskinfoFilePath(CTaskInfo ti)
		{
			return Path.Combine(SharedFuncs.GetDataPath(true), ti.Profile + ".discovery_iut.profile");
		}

		public static string GetScheduledTaskName(Guid moGuid)
		{
			return moGuid.ToString() + "_Task";
		}

		/// <summary>
		/// Deletes the profile's file and its scheduled task.
		/// </summary>
		public static void RemoveTaskInfo(CTaskInfo ti)
		{
			File.Delete(GetTaskinfoFilePath(ti));
			ScheduledTasksWraper.RemoveTask(ti.moGuid.ToString());
		}

		public static string GetLocalFqdn()
		{
			return Ellavan.PEA.Library.HelperFunc.GetLocalFqdn();
		}

		/// <summary>
		/// Opens the product key under HKLM for reading; null when it is missing.
		/// </summary>
		public static RegistryKey GetProductRegistryKey()
		{
			return Registry.LocalMachine.OpenSubKey(ProductRegistryKey);
		}

		/// <summary>
		/// Reads "value" or "subkey\value" below the product key; null when either is missing.
		/// </summary>
		public static object GetRegistryValue(string name)
		{
			int split = name.LastIndexOf('\\');
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(split < 0 ? ProductRegistryKey : ProductRegistryKey + "\\" + name.Substring(0, split)))
			{
				return key?.GetValue(name.Substring(split + 1));
			}
		}
	}

	/// <summary>
	/// Process-wide settings of the inactive user tracker.
	/// </summary>
	public static class Globals
	{
		public static License.ILicenseManager License;

		public static bool MbFullVersion = false;

		public static int TraceLevel;

		public static readonly string EngineModuleName = "AEProc.exe";

		public static readonly string DaysAgo = " days ago";

		/// <summary>
		/// The product's folder under the data path (the registry's, else the default one).
		/// </summary>
		public static string ProductDataFolder
		{
			get
			{
				string folder = null;
				CollectorPathsProviderHelper.ExecuteAction(provider => folder = provider.ResolveDataPath("Inactive User Tracker"));
				return folder;
			}
		}

		public static string ProductDataPath
		{
			get { return ProductDataFolder; }
		}
	}
}
