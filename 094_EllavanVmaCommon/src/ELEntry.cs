/*
 * Splits a string on tab, newline or semicolon into name=value pairs held in a Hashtable. Pieces
 * that do not split into exactly two parts are dropped, a later duplicate name wins, and
 * GetStringProperty returns an empty string for missing names.
 */
using System;
using System.Collections;

namespace Ellavan.Vma.Common
{
	internal partial class ELEntry
	{
		public string m_str;
		public Hashtable m_props;

		public ELEntry(string str)
		{
			m_str = str;
			string[] entries = m_str.Split("\t\n;".ToCharArray());
			m_props = new Hashtable();
			
			foreach (string entry in entries)
			{
				if (entry.Length > 0)
				{
					string[] item = entry.Split("=".ToCharArray());
					
					if (item.Length == 2)
						m_props[item[0]] = item[1];
				}
			}
		}
		public string GetStringProperty(string name)
		{
			object o = m_props[name];
			
			string retval = (o == null) ? null : o.ToString();
			
			if (retval == null)
				retval = string.Empty;
			
			return retval;
		}
	}
}
