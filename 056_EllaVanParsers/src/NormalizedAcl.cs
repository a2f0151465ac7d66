/*
 * Holds the normalized ACEs of one DACL or SACL in order, prints them one per line, and subtracts
 * one list from another ACE by ACE. Its static translator serves every SID-to-name lookup.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using EllaVan.Parsers;
using EllaVan.Parsers.Properties;
using System.Text;

namespace EllaVan.Parsers
{
	/// <summary>
	/// Represents normalized version of DACL or SACL
	/// </summary>
	[Serializable]
	class NormalizedAcl
	{
		public static IIdentityTranslator translator = new DefaultIdentityTranslator();
		private List<NormalizedAce> normAcl = new List<NormalizedAce>();

		/// <summary>
		/// Normalized version of DACL or SACL
		/// </summary>
		public NormalizedAcl(RawAcl rawAcl)
		{
			foreach (GenericAce genAce in rawAcl)
				normAcl.Add(new NormalizedAce(genAce as CommonAce));
		}

		/// <summary>
		/// Checks if the ACL contains aces
		/// </summary>
		public bool IsEmpty
		{
			get { return normAcl.Count == 0; }
		}

		private NormalizedAcl()
		{ }

		// This is copy constructor
		protected NormalizedAcl(NormalizedAcl obj)
		{
			// Entries are cloned so the copy's ACEs are separate objects; null entries stay null.
			normAcl = obj.normAcl.ConvertAll(ace => ace != null ? ace.Clone() : null);
		}

		/// <summary>
		/// Each ACE of a pairs with the first unused ACE of b that has an equal SID, kind,
		/// no-propagate bit and flags, and a non-empty difference is kept. Unpaired ACEs of a are
		/// kept whole and unpaired ones of b are ignored. Returns null when nothing remains.
		/// </summary>
		public static NormalizedAcl operator -(NormalizedAcl a, NormalizedAcl b)
		{
			NormalizedAcl result = new NormalizedAcl();
			List<NormalizedAce> aAcl = new List<NormalizedAce>(a.normAcl);
			List<NormalizedAce> bAcl = new List<NormalizedAce>(b.normAcl);
			for (int i = 0; i < aAcl.Count; i++)
			{
				int j;
				NormalizedAce iAce = aAcl[i];
				for (j = 0; j < bAcl.Count; j++)
					if(bAcl[j].SecurityIdentifier == iAce.SecurityIdentifier &&
						bAcl[j].AceType == iAce.AceType &&
						bAcl[j].DoNotPropagate == iAce.DoNotPropagate &&
						bAcl[j].Flags == iAce.Flags)
					{
						NormalizedAce resultAce = iAce - bAcl[j];
						if (!resultAce.IsEmpty())
							result.normAcl.Add(resultAce);
						// The post-decrements keep i on the next ACE and leave j below the shrunk
						// count, so the not-found check below fails.
						bAcl.RemoveAt(j--);
						aAcl.RemoveAt(i--);
						break;
					}
				if (j >= bAcl.Count) // add ACE if not founded
					result.normAcl.Add(iAce);
			}
			return result.normAcl.Count != 0 ? result : null;
		}

		public string ToString(ISDLocalizedStringsProvider stringsProvider)
	    {
			StringBuilder sb = new StringBuilder();
			foreach (NormalizedAce ace in normAcl)
				sb.Append(ace.ToString(stringsProvider) + "\n");
			return sb.ToString();
		}
	}
}
