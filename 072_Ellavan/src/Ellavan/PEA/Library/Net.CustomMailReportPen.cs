/*
 * Parses a plain-text report template into a subject, a header, a footer and a map of custom
 * property keys to display names. The constructor picks one of two parsers by the adminEmail flag.
 * When that parser returns false, it parses a localized resource template with the email parser
 * instead. Parsing writes straight into the private fields, which the read-only properties then
 * expose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.PEA.Library
{
	/// <summary>
	/// Represents user-friendly interface for CustomMailReportPen
	/// </summary>
	public class CustomMailReportPen
	{
		/// <summary>
		/// Stays null until the email parser reaches its pairing step; while it is null,
		/// CustomProperties hands out a fresh empty dictionary.
		/// </summary>
		private Dictionary<string,string> m_customProperties;

		private string m_footer = string.Empty;

		private string m_header = string.Empty;

		private string m_subject = string.Empty;

		/// <summary>
		/// Initializes a new instance of the <see cref="CustomMailReportPen"/> class
		/// </summary>
		/// <param name="template">Plain text template</param>
		/// <param name="adminEmail">Indicates whether this is administrator or user report</param>
		public CustomMailReportPen(string template, bool adminEmail)
		{
			if (adminEmail)
			{
				if (ParseEmailTemplate(template)) return;
			}
			else
			{
				// The user parser returns false only for null or empty text, so on this branch the
				// resource fallback runs only in that case.
				if (ParseUserSmsTemplate(template)) return;
			}

			ParseEmailTemplate(ResourceStrings.GetLocalizedString02());
		}

		public Dictionary<string, string> CustomProperties
		{
			get 
			{
				// The empty dictionary is new on each call, so adding entries to it does not
				// change this object.
				return m_customProperties ?? (new Dictionary<string, string>());
			}
		}

		public string Subject
		{
			get 
			{ 
				return m_subject;
			}
		}

		public string Header
		{
			get 
			{ 
				return m_header;
			}
		}

		public string Footer
		{
			get 
			{ 
				return m_footer;
			}
		}

		/// <summary>
		/// Splits on commas without dropping empty entries, so "a,,b" gives three items. With
		/// prepareXpp set, three resource strings are first removed from the whole text.
		/// </summary>
		private static string[] SplitEnumValues(string str, bool prepareXpp)
		{
			if (prepareXpp)
			{
				str = str.Replace(ResourceStringLoader.GetString(1030556978), string.Empty);
				str = str.Replace(ResourceStringLoader.GetString(1030563612), string.Empty);
				str = str.Replace(ResourceStringLoader.GetString(1030563604), string.Empty);
			}
			return str.Split(new char[]{','});
		}

		/// <summary>
		/// Sorts each trimmed line. Lines starting with one resource marker are skipped, and a
		/// subject line sets m_subject. The two list lines set the keys and the display names. Any
		/// other line is appended with a resource separator to the header until a list line has
		/// been seen, and to the footer after that.
		/// </summary>
		private bool ParseEmailTemplate(string content)
		{
			if (string.IsNullOrEmpty(content)) return false;

			string line;
			int i;

			bool isHead = true;

			string[] lines = content.Split(new string[]{Environment.NewLine}, StringSplitOptions.None);

			string[] customProps = null, customPropsDisplayName = null;

			foreach (string inputLine in lines)
			{
				line = inputLine.Trim();

				if (!line.StartsWith(ResourceStringLoader.GetString(1030562680)))
				{
					if (line.StartsWith(ResourceStringLoader.GetString(1030556568)))
					{
						// Drops the first 8 characters of the line; the two list lines below drop
						// 14 and 13.
						m_subject   = line.Substring(8); continue;
					}
					if (line.StartsWith(ResourceStringLoader.GetString(1030556521)))
					{
						customPropsDisplayName = SplitEnumValues(line.Substring(14), false); isHead = false; continue;
					}
					if (line.StartsWith(ResourceStringLoader.GetString(1030556532)))
					{
						customProps = SplitEnumValues(line.Substring(13), true); isHead = false; continue;
					}

					if (isHead)
						m_header += line + ResourceStringLoader.GetString(1030569522);
					else
						m_footer += line + ResourceStringLoader.GetString(1030569522);
				}
			}


			// Both lists are required; without either one, the header and footer are kept but the
			// call reports failure.
			if ((customProps == null) || (customPropsDisplayName == null)) return false;

			// Pairs only as many entries as the shorter list has: 3 keys and 2 names give 2 pairs,
			// and the third key is dropped.
			int capacity = (customProps.Length > customPropsDisplayName.Length) ? (customPropsDisplayName.Length) : (customProps.Length);
			m_customProperties = new Dictionary<string, string>(capacity);

			try
			{
				// Pairing is by index, so an empty key also skips its display name, and for a
				// repeated key the first name wins. For example, keys "a,,a" with names "A,B,C"
				// yield only a→A.
				for (i = 0; i < capacity; i++)
					if ((!string.IsNullOrEmpty(customProps[i])) && (!m_customProperties.ContainsKey(customProps[i]))) m_customProperties.Add(customProps[i], customPropsDisplayName[i]);
			}
			catch (ArgumentException ex)
			{
				Trace.TraceError(ResourceStringLoader.GetString(1030556480) + ex);
				return false;
			}

			// Lists that produce no pair count as failure, which in the constructor triggers the
			// resource fallback.
			return m_customProperties.Count != 0;
		}

		/// <summary>
		/// Treats every non-skipped line other than the subject as header text and never fills the
		/// footer or the custom properties; any non-empty content returns true.
		/// </summary>
		private bool ParseUserSmsTemplate(string content)
		{
			if (string.IsNullOrEmpty(content)) return false;

			string[] lines = content.Split(new string[]{Environment.NewLine}, StringSplitOptions.None);

			foreach (string l in lines)
			{
				string line = l.Trim();

				if (!line.StartsWith(ResourceStringLoader.GetString(1030562680)))
				{
					if (line.StartsWith(ResourceStringLoader.GetString(1030556568)))
						m_subject = line.Substring(8);
					else
						m_header = m_header + line + ResourceStringLoader.GetString(1030569522);
				}
			}

			return true;
		}
	}
}
