/*
 * Matches event dump file names ending in .adevt against several regular-expression layouts and
 * returns their captured fields as strings. Each TryParse method returns the capture groups in
 * order, or null when the name does not match; matching is case-insensitive and anchored only at
 * the end, so text before the name is tolerated. ParseEventFileName uses the server-specific
 * layout to pull out the log name, then rebuilds a dash-joined name that
 * Repository.ParseEventFileName decodes into record numbers and timestamps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RepositoryLib;

namespace ELMLib
{
	public static class SafeRepository
	{
		public static string[] TryParse1(string adevtFileName)
		{
			Match m = Regex.Match(adevtFileName, @"[0-9]-[0-9]-([0-9,\s,\.,\,,\-]*)-([0-9,\s,\.,\,,\-]*)-([^\s])-([0-9]*)_([0-9]*).adevt$", RegexOptions.IgnoreCase);
			if (m.Success)
			{
				return GetMatchGroup(m.Groups);
			}
			return null;
		}

		public static string[] TryParse2(string adevtFileName, string server)
		{
			// The server name goes through Regex.Escape before being placed in the pattern, so
			// characters such as dots in it match literally; six groups come back.
			Match m = Regex.Match(adevtFileName, string.Format(@"([0-9]*)_([0-9,\s,\.,\,,\-]*)-([0-9,\s,\.,\,,\-]*)-{0}-([0-9]*)-([0-9]*)_([0-9]*).adevt$", Regex.Escape(server)), RegexOptions.IgnoreCase);
			if (m.Success)
			{
				return GetMatchGroup(m.Groups);
			}
			return null;
		}

		public static string[] TryParse3(string adevtFileName)
		{
			Match m = Regex.Match(adevtFileName, @"([0-9]*)_([0-9,\s,\.,\,,\-]*)-([0-9,\s,\.,\,,\-]*)-([^\s])-([0-9]*)-([0-9]*)_([0-9]*).adevt$", RegexOptions.IgnoreCase);
			if (m.Success)
			{
				return GetMatchGroup(m.Groups);
			}
			return null;
		}
		public static string[] TryParse4(string adevtFileName)
		{
			Match m = Regex.Match(adevtFileName, @"([0-9]*)-([0-9]*)-([0-9]*)-([0-9]*)-([^\s])-([0-9]*)-([^\s])\.([^\s])-([0-9]*)_([0-9]*).adevt$", RegexOptions.IgnoreCase);
			if (m.Success)
			{
				return GetMatchGroup(m.Groups);
			}
			return null;
		}

		/// <summary>
		/// Skips group 0, the whole match, and returns each numbered group's value in order.
		/// </summary>
		private static string[] GetMatchGroup(GroupCollection groups)
		{
			return groups.OfType<Group>().Skip(1).ToList().ConvertAll(s => s.Value).ToArray();
		}

		public static bool ParseEventFileName(string fileName, string server, out string logName, out uint startRn, out DateTime startDt, out uint endRn, out DateTime endDt)
		{
			// Only the text up to and including the first backslash is removed; a name with
			// several backslashes keeps the later ones.
			int index = fileName.IndexOf('\\');
			if (index != -1)
				fileName = fileName.Remove(0, index + 1);
			string[] parts = SafeRepository.TryParse2(fileName, server);
			if (parts != null)
			{
				logName = parts[1];
				parts[0] = "111111111"; // make server name fake for further parsing
				string _server;
				string _logname;
				// Joining all six groups with dashes leaves out the server segment and turns both
				// underscore separators into dashes; the server and log name Repository returns
				// are discarded, and only the record numbers and dates are kept.
				Repository.ParseEventFileName(string.Join("-", parts) + ".adevt", out _server, out _logname, out startRn, out startDt, out endRn, out endDt);
				return true;
			}
			else
			{
				// With no match, every out value gets a default: a null log name, zero record
				// numbers and DateTime.MinValue dates.
				logName = null;
				startRn = 0;
				endRn = 0;
				startDt = DateTime.MinValue;
				endDt = DateTime.MinValue;
				return false;
			}
		}
	}
}
