/*
 * Rewrites SID references found in SDDL text, turning two-letter short names into full SID strings
 * built from the current domain. TryReplaceSidStrings scans the input with one regex and routes
 * each hit by its type to TranslateMemberSids or TryGetSID. Both of those end in TryGetGroupSID,
 * which looks the name up in three RID tables and asks the NameResolver for the base domain SID. A
 * failed lookup or an unhandled type makes the whole call return false with a null result.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;

namespace SCMLib.EventAnalysis.Filters
{
    internal class SddlParser
    {
        // ace = (ace_type;ace_flags;rights;object_guid;inherit_object_guid;account_sid), <account_sid> here is not a negotiate name but a short name from this table
        // http://msdn.microsoft.com/en-us/library/aa379602(VS.85).aspx

        // i.e.:
        // O:SY - owner is SYSTEM
        // G:SY - primary group is SYSTEM

        private static readonly Regex s_RegexSidReplacer = new Regex(@"(AN|AO|BA|BG|RO|PS|RS|AU|BU|CO|CA|WD|S-1-\d+-(\d+-)*\d+|OW|DA|DU|DG|DC|DD|CG|NO|EA|PA|SY|LA|LG|IU|NS|LG|MU|NU|AC|SO|PO|NO|ED|DD|DG|DC|DT|SS|SY)(?=\))", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Group 1 matches the first set of two-letter prefixes when a semicolon follows. Group 2
        /// matches the second set when a p follows, in either case because IgnoreCase is set.
        /// </summary>
        private static readonly Regex s_RegexCleaner = new Regex(@"(ML|SI|LW|HI|ME|LS);|(DC|DA|CO|AC)p", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        #region short sid name placeholders

        /// <summary>
        /// These short-name-to-RID tables are case-insensitive. TryGetGroupSID checks the group
        /// table first, then this one, then the accounts table. A name that appears in more than
        /// one table, such as DA, therefore yields RID 512 rather than 500.
        /// </summary>
        private static Dictionary<string, int> m_userRids = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
            {
                { "DA", 500 },  // Administrator
                { "DU", 501 },  // Guest
            };

        /// <summary>
        /// Names found only here take their domain from the resolved Domain Controllers account
        /// rather than from Domain Admins.
        /// </summary>
        private static Dictionary<string, int> m_accountsRids = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
            {
                { "PA", 518 },  // Schema Admins
                { "CA", 519 },  // Enterprise Admins
                { "CP", 521 },  // Read-only domain controllers
            };

        /// <summary>
        /// Names found here take the domain part of the resolved Domain Admins account.
        /// </summary>
        private static Dictionary<string, int> m_groupRids = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
            {
                { "DA", 512 },  // Domain Admins
                { "DU", 513 },  // Domain Users
                { "DD", 514 },  // Domain Guests
                { "DC", 515 },  // Domain Computers
                { "DD", 516 },  // Domain Controllers
                { "CD", 517 },  // Cert Publishers
                { "CP", 520 },  // Group Policy Creator Owners
                { "CA", 522 },  // Cloneable Domain Controllers
                { "CU", 553 },  // RAS and IAS Servers
            };
        #endregion

        /// <summary>
        /// Shared with the caller. Its cache stores failures as well as successes, so each account
        /// name string is looked up at most once across all parse calls that use it.
        /// </summary>
        private NameResolver m_nameResolver;

        /// <summary>
        /// Creates new instance of the <see cref="SddlParser"/> class.
        /// </summary>
        /// <param name="resolver">Instance of the <see cref="NameResolver"/>, that will be used to resolve names to SID.</param>
        public SddlParser(NameResolver resolver)
        {
            m_nameResolver = resolver;
        }

        /// <summary>
        /// Replaces SDDL short names (like "DA") with SID strings.
        /// </summary>
        /// <param name="sddl">SDDL to be converted.</param>
        /// <param name="result">Converted SDDL.</param>
        /// <returns>True if convertion was succeded, otherwise - false.</returns>
        internal bool TryReplaceSidStrings(string sddl, out string result)
        {
            // Set up front so every false return leaves result null.
            result = null;

            // Match finds only the first occurrence in the string. Later references are not
            // visited.
            Match sddlMatch = s_RegexSidReplacer.Match(sddl);

            if (!sddlMatch.Success)
                return false;

            StringBuilder sb = new StringBuilder();

            int i = -1;
            // The loop runs once per capture of the inner repeated group (\d+-)*, which only a
            // numeric S-1-... reference produces. When the first match is a short name such as SY,
            // there are no such captures, the body never runs, and the method returns true with an
            // empty result.
            foreach (Capture group in sddlMatch.Groups[2].Captures)
            {
                i++;
                // Index i pairs each group 2 capture with the group 1 capture at the same
                // position.
                string type = sddlMatch.Groups[1].Captures[i].Value;
                string item = sddlMatch.Groups[2].Captures[i].Value;

                // The comparison is done in upper case because the regex ignores case, so au and
                // AU take the same path.
                switch (type.ToUpperInvariant())
                {
                    case "AU":
                    case "OW":
                        {
                            if (!TranslateMemberSids(item, out string sid))
                                return false;

                            // The output keeps the original type text and puts the translated SID
                            // after a semicolon, wrapped in parentheses.
                            sb.AppendFormat("({0};{1})", type, sid);
                            break;
                        }
                    case "S-1-1-0":
                    case "S-1-3-1":
                        {
                            if (!TryGetSID(item, out string ntSid))
                                return false;

                            sb.AppendFormat("({0};{1})", type, ntSid);
                            break;
                        }
                    // Any other type aborts the whole conversion.
                    default:
                        return false;
                }
            }

            result = sb.ToString();
            return true;
        }

        #region helpers

        /// <summary>
        /// Values longer than two characters are treated as SID strings already and returned
        /// unchanged. Shorter ones go through TryGetGroupSID, and its failure is passed on.
        /// </summary>
        private bool TranslateMemberSids(string item, out string newSid)
        {
            if (item.Length > 2)
            {
                newSid = item;
                return true;
            }

            if (TryGetGroupSID(item, out string translatedItem))
            {
                newSid = translatedItem;
                return true;
            }

            newSid = null;
            return false;
        }

        /// <summary>
        /// Walks the cleaner regex match and writes the group 1 text first. For each capture it
        /// either copies the text unchanged when it is longer than two characters, or writes the
        /// command value, a p and the translated prefix SID. A failed match or a failed translation
        /// returns false and leaves translatedItem null.
        /// </summary>
        private bool TryGetSID(string item, out string translatedItem)
        {
            translatedItem = null;

            Match match = s_RegexCleaner.Match(item);
            if (!match.Success)
                return false;

            StringBuilder sb = new StringBuilder();
            int i = -1;

            sb.Append(match.Groups[1]);

            foreach (Capture group in match.Groups[2].Captures)
            {
                i++;
                string prefixValue = group.Value;
                string prefixCommandValue = match.Groups[3].Captures[i].Value;
                string prefixType = match.Groups[1].Captures[i].Value;
                if (prefixType.Length > 2)
                {
                    sb.AppendFormat(prefixValue);
                    continue;
                }
                else
                {
                    if (TryGetGroupSID(prefixType, out string prefixValueTranslated))
                        sb.AppendFormat("{0}p{1}", prefixCommandValue, prefixValueTranslated);
                    else
                        return false;
                }
            }

            translatedItem = sb.ToString();

            return true;
        }
        /// <summary>
        /// Anything longer than two characters, and any two-character name missing from all tables,
        /// is passed through with true. Only a known name whose domain cannot be resolved returns
        /// false.
        /// </summary>
        private bool TryGetGroupSID(string item, out string translatedItem)
        {
            translatedItem = null;

            if (item.Length > 2)
            {
                translatedItem = item;
                return true;
            }

            SecurityIdentifier domainAdminsSid;
            int rid;
            bool ret = false;
            if (m_groupRids.TryGetValue(item, out rid))
            {
                ret = TryGetCurrentDomainAdminsSID(out domainAdminsSid);
            }
            else if (m_userRids.TryGetValue(item, out rid))
            {
                ret = TryGetCurrentDomainSID(out domainAdminsSid);
            }
            else if (m_accountsRids.TryGetValue(item, out rid))
            {
                ret = TryGetCurrentDomainControllersSID(out domainAdminsSid);
            }
            else
            {
                translatedItem = item;
                return true;
            }

            if (ret)
            {
                // Builds the Domain Admins SID for the resolved domain and passes it, with the
                // table RID, to ServerHelper.SetRidToSid. The Value of the returned SID is the
                // string result. For DC this means RID 515 combined with the domain taken from the
                // resolved Domain Admins account.
                translatedItem = SCMLib.ServerAnalysis.ServerHelper.SetRidToSid(new SecurityIdentifier(WellKnownSidType.AccountDomainAdminsSid, domainAdminsSid), rid).Value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resolves a fixed account string. The domain part of its SID is the base for names from
        /// the user table.
        /// </summary>
        private bool TryGetCurrentDomainSID(out SecurityIdentifier sid)
        {
            return TryGetCurrentDomainSID(@"S-1-5-21-44576623-894354799-2560881230-933548", out sid);
        }
        private bool TryGetCurrentDomainAdminsSID(out SecurityIdentifier sid)
        {
            return TryGetCurrentDomainSID(@"AN\Domain Admins", out sid);
        }

        private bool TryGetCurrentDomainControllersSID(out SecurityIdentifier sid)
        {
            return TryGetCurrentDomainSID(@"AN\Domain Controllers", out sid);
        }

        /// <summary>
        /// Reduces a resolved account SID to its domain part, so the account that was named serves
        /// only to identify the domain. A failed resolution leaves sid null and returns false.
        /// </summary>
        private bool TryGetCurrentDomainSID(string name, out SecurityIdentifier sid)
        {
            sid = null;
            if (!m_nameResolver.TryResolve(name, out SecurityIdentifier user))
                return false;

            sid = user.AccountDomainSid;
            return true;
        }
        #endregion
    }
}
