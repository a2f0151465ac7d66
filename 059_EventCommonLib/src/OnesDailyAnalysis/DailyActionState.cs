/*
 * Keeps a date and a list of file names between runs by saving them to and loading them from an
 * XML file.
 */
using System;
using System.Collections.Generic;
using System.IO;

using PrivaLio;

namespace EventCommonLib.OnesDailyAnalysis
{
	public class DailyActionState 
	{
		public DateTime DateTime;
		public List<string> LastAdevtFiles = new List<string>();

		public void Load(String path)
		{
			try
			{
				if (File.Exists(path))
				{
					// A missing file leaves the current values unchanged. Read or parse failures
					// are traced and swallowed, as are save failures.
					var loaded = XmlUtility.XmlStr2Obj<DailyActionState>(File.ReadAllText(path));
					this.LastAdevtFiles = loaded.LastAdevtFiles;
					this.DateTime = loaded.DateTime;
				}
			}
			catch (Exception)
			{
				System.Diagnostics.Trace.TraceWarning("Failed to load DailyActionState from {0}",path);
			}
		}

		public void Save(String path)
		{
			try
			{
				string contents = XmlUtility.Obj2XmlStr(this);
				XmlUtility.WriteToFile(contents, path);
			}
			catch (Exception)
			{
				System.Diagnostics.Trace.TraceWarning("Failed to save DailyActionState to {0}", path);				
			}
		}

	}
}
