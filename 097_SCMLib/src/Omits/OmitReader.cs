/*
 * Reads an omit file as UTF-8 lines, dropping everything from the first '#' onward and any line
 * left blank by that. A missing file gives an empty list, and the lines that are kept are not
 * trimmed.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using SCMLib.ServerSessions.Listeners;

namespace SCMLib.Omits
{
	public static class OmitReader
	{
		public static IList<string> ReadOmitFile(string filePath)
		{
			var retVal = new List<string>();
			if (File.Exists(filePath))
			{
				using (var sr = new StreamReader(filePath, Encoding.UTF8))
				{
					string line;
					while ((line = sr.ReadLine()) != null)
					{
						if (line.Contains("#"))
						{
							line = line.Substring(0, line.IndexOf("#"));
						}

						if (!string.IsNullOrEmpty(Funcs.TrimEmptyChars(line)))
							retVal.Add(line);
					}
				}
			}

			return retVal;
		}
	}
}
