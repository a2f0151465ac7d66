/*
 * Maps managed object names to security descriptors read from custom SACL lines. ReadFile reads
 * the lines through OmitReader and hands them to ReadLines, which turns each into a
 * CustomSaclEntry and reports a bad line to the listener instead of stopping. The resulting
 * collection is passed to the CustomSacl constructor, and TryGetSd then returns the descriptor of
 * the first entry whose pattern matches a name.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FSCRLib.Properties;
using FSCRLib.ServerAnalysis;

namespace FSCRLib.Omits
{
	#region Public class CustomSacl
	public class CustomSacl
	{
		public const string Fscr3xDefaultSacl = "*,S:ARAI(AU;OICISAFA;CCDCLCRPDTCRSDWDWO;;;WD)";

        public const string CustomSaclFileName = "customsacl.txt";

		public CustomSacl(ICollection<CustomSaclEntry> list)
		{
			m_CustomSaclList.AddRange(list);
		}
		/// <summary>
		/// Entries are tested in list order, so with overlapping patterns the earlier line wins;
		/// with no entries or no match sd is null and the result false. Matching ignores case and
		/// the pattern may match anywhere in the name unless it is anchored.
		/// </summary>
		public bool TryGetSd(string moName, out System.Security.AccessControl.RawSecurityDescriptor sd)
		{
			foreach (CustomSaclEntry entry in m_CustomSaclList)
			{
				if (Regex.IsMatch(moName, entry.ManagedObjectRegExp, RegexOptions.IgnoreCase))
				{
					sd = entry.Rsd;
					return true;
				}
			}
            sd = null;
			return false;
		}

		public static ICollection<CustomSaclEntry> ReadLines(ICollection<string> lines, IExceptionListener errListener)
		{
			List<CustomSaclEntry> list = new List<CustomSaclEntry>();
			string fileName = string.Empty;
			foreach (string sLine in lines)
			{
				// Despite its name, fileName holds the current line, so the error report names the
				// line that failed.
				fileName = sLine;
				try
				{
					CustomSaclEntry sCustomSaclEntry = new CustomSaclEntry();
					sCustomSaclEntry.Init(fileName);
					list.Add(sCustomSaclEntry);
				}
				catch (Exception ex)
				{
                    // The failed line is left out of the result and reading goes on with the next
                    // line.
                    errListener.OnError(new OmitLineException(fileName, ex));
				}
			}

			return list;
		}

		public static ICollection<CustomSaclEntry> ReadFile(string omitFileName, FSCRLib.ServerSessions.IErrorListener errListener)
		{
			// The listener is wrapped with the file name so errors from ReadLines can be tied to
			// this file.
			return ReadLines(OmitReader.ReadOmitFile(omitFileName), new ParseExceptionListener(omitFileName, errListener));
		}

		List<CustomSaclEntry> m_CustomSaclList = new List<CustomSaclEntry>();
	}
	#endregion

	#region Public class CustomSaclEntry
	public class CustomSaclEntry
	{
		public CustomSaclEntry()
		{
		}

		public string ManagedObjectRegExp { get { return m_regexpr; } }
		public System.Security.AccessControl.RawSecurityDescriptor Rsd { get { return m_rsd; } }

		public void Init(string line)
		{
			IList<string> columns = m_OmitParser.ParseInput(line, new _ColumnBehaviour());

			// Exactly two columns are accepted, a pattern and a descriptor string; one or three
			// columns throw.
			if (columns.Count != 2)
				throw new ArgumentException("Line contains wrong number of columns: " + line);

			m_regexpr = columns[0];
            string value = columns[1];

            // RawSecurityDescriptor parses the string in SDDL form; an invalid string throws here,
            // and ReadLines then drops the entry.
            m_rsd = new System.Security.AccessControl.RawSecurityDescriptor(value);
		}

		string			m_regexpr;
		System.Security.AccessControl.RawSecurityDescriptor m_rsd;

        readonly OmitParser m_OmitParser = new OmitParser();

		#region Private class _ColumnBehaviour
		private sealed class _ColumnBehaviour : IColumnBehavior
		{
			public bool SupportWildcards(int column)
			{
				if (column < 0)
					throw new ArgumentOutOfRangeException();
				// Only the pattern column, index 0, allows wildcards; the descriptor column never
				// does.
				return column == 0;
			}

			public bool ParseEmptyString(int column)
			{
				return false;
			}
		}
		#endregion
	}
	#endregion
}
