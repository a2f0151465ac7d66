/*
 * Rewrites the SID fields of access-control entries in an SDDL string, replacing two-letter
 * aliases that need a resolved domain with full SID strings. TryReplaceSidStrings splits the input
 * with one regex and sends plain entries through TryParseDoublePart and object entries through
 * TryParseTriplePart. Both of those end in TryParseSid. TryParseSid looks the alias up in three
 * static tables, resolves the machine or domain SID through the NameResolver, and combines it with
 * the number from the table. Any alias that fails to resolve makes the whole conversion fail.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using FSCRLib.Properties;
using FSCRLib.ServerAnalysis;

namespace FSCRLib.EventAnalysis.Filters
{
    internal class SddlParser
    {
        /// <summary>
        /// Case-insensitive compiled patterns read from resources; m_r1 splits a full descriptor
        /// into entries, and m_r2 splits one object entry's field text.
        /// </summary>
        private static readonly Regex m_r1;
        private static readonly Regex m_r2;

        /// <summary>
        /// Alias-to-number tables, keyed ignoring case; the table that holds an alias decides
        /// whether "SERVER" or "DOMAIN" is resolved for it.
        /// </summary>
        private static Dictionary<string, int> m_wkSids = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private static Dictionary<string, int> m_wkSids50x = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private static Dictionary<string, int> m_wkSidsX1F = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> parseCache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Resolves the names "SERVER" and "DOMAIN" to SIDs whose account-domain part becomes the
        /// base of rebuilt SIDs.
        /// </summary>
        private NameResolver m_resolver;

        static SddlParser()
        {
            m_r1 = new Regex(Resources.SDDL_SID_R1, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            m_r2 = new Regex(Resources.SDDL_SID_R2, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            m_wkSids.Add("DA", 500);
            m_wkSids.Add("DU", 501);
            m_wkSidsX1F.Add("CA", 518);
            m_wkSidsX1F.Add("RO", 519);
            m_wkSidsX1F.Add("SA", 521);
            m_wkSids50x.Add("AO", 512);
            m_wkSids50x.Add("AC", 513);
            m_wkSids50x.Add("SO", 514);
            m_wkSids50x.Add("LA", 515);
            m_wkSids50x.Add("AU", 516);
            m_wkSids50x.Add("BA", 517);
            m_wkSids50x.Add("LU", 520);
            m_wkSids50x.Add("BG", 522);
            m_wkSids50x.Add("RD", 553);
        }

        public SddlParser(NameResolver nr)
        {
            m_resolver = nr;
        }

        /// <summary>
        /// Reads the groups AEA5, ace3 and acesid1 in parallel by capture index. Each converted
        /// entry is formatted with Resources.SDDL_R1 and the entries are concatenated.
        /// convertedSddl stays null whenever false is returned.
        /// </summary>
        internal bool TryReplaceSidStrings(string sddl, out string convertedSddl)
        {
            convertedSddl = null;

            Match m = m_r1.Match(sddl);

            if (!m.Success)
                return false;

            int i = -1;

            StringBuilder sb = new StringBuilder();

            foreach (Capture c in m.Groups["AEA5"].Captures)
            {
                i++;

                string all = c.Value;
                string aceType = m.Groups["ace3"].Captures[i].Value;
                string val = m.Groups["acesid1"].Captures[i].Value;

                string tt;

                // Type matching ignores case, so "oa" is handled like "OA"; any type other than A,
                // D, OA and OD aborts with false.
                switch (aceType.ToUpperInvariant())
                {
                    case "A":
                    case "D":
                        {
                            if (TryParseDoublePart(val, out tt))
                                sb.AppendFormat(Resources.SDDL_R1, aceType, tt);
                            else
                                return false;
                        }
                        break;
                    case "OA":
                    case "OD":
                        {
                            if (TryParseTriplePart(val, out tt))
                                sb.AppendFormat(Resources.SDDL_R1, aceType, tt);
                            else
                                return false;
                        }
                        break;
                    default:
                        return false;
                }
            }

            convertedSddl = sb.ToString();

            return true;
        }

        private bool TryParseDoublePart(string item, out string ret)
        {
            ret = null;

            // A field longer than two characters is taken to be a SID string already and is copied
            // unchanged.
            if (item.Length > 2)
            {
                ret = item;
                return true;
            }

            string sid;

            if (TryParseSid(item, out sid))
            {
                ret = sid;
                return true;
            }

            return false;
        }

        private bool TryParseTriplePart(string item, out string ret)
        {
            ret = null;

            Match m = m_r2.Match(item);

            if (!m.Success)
                return false;

            StringBuilder sb = new StringBuilder();

            int i = -1;

            // The head text is written first, then each ace capture in order, keeping the layout
            // of the field.
            sb.Append(m.Groups["head"].Value);

            foreach (Capture c in m.Groups["ace"].Captures)
            {
                i++;

                string all = c.Value;
                string aceHead = m.Groups["acehead"].Captures[i].Value;
                string aceSid = m.Groups["acesid"].Captures[i].Value;

                // Long SIDs keep the whole capture as matched; short aliases are rewritten as
                // acehead followed by the resolved SID.
                if (aceSid.Length > 2)
                {
                    sb.AppendFormat(all);
                }
                else
                {
                    string tt;

                    if (TryParseSid(aceSid, out tt))
                        sb.AppendFormat("{0}{1}", aceHead, tt);
                    else
                        return false;
                }
            }

            ret = sb.ToString();

            return true;
        }

        private bool TryParseSid(string item, out string ret)
        {
            ret = null;

            // 1. — проверяем идентификатор SID
            if (item.Length > 2)
            {
                ret = item;
                return true;
            }

            int rid;
            SecurityIdentifier ntDomain;

            // The tables are checked in a fixed order. An alias found in none of them comes back
            // unchanged with success, so only aliases listed in the tables can make the conversion
            // fail.
            bool success = false;

            // 2. - проверяем dictionary дл¤ всех 3-х типов:
            if (m_wkSids50x.TryGetValue(item, out rid))
            {
                // 2.1 - из 500-го набора
                success = parseAsWellKnownServer(out ntDomain);
            }
            else if (m_wkSids.TryGetValue(item, out rid))
            {
                // 2.2 - х.з. какого набора
                success = parseAsWellKnownDomain(out ntDomain);
            }
            else if (m_wkSidsX1F.TryGetValue(item, out rid))
            {
                // 2.3 - из X1F набора
                success = parseAsWellKnownIndependent(out ntDomain);
            }
            else
            {
                // 2.4 - неопознано. возвращаем как есть.
                ret = item;
                return true;
            }

            // 3. - успешно ли мы опознали SID?
            if (success)
            {
                // The SID is first built as the domain admins SID of the resolved domain and then
                // passed with rid to ServerHelper.SetRidToSid. For "DA", the number 500 is applied
                // to the domain returned for "DOMAIN".
                SecurityIdentifier fullSid = new SecurityIdentifier(WellKnownSidType.AccountDomainAdminsSid, ntDomain);
                SecurityIdentifier stdSid = ServerHelper.SetRidToSid(fullSid, rid);
                ret = stdSid.Value;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Both this method and parseAsWellKnownServer resolve "SERVER"; only
        /// parseAsWellKnownDomain resolves "DOMAIN".
        /// </summary>
        private bool parseAsWellKnownIndependent(out SecurityIdentifier domainSid)
        {
            const string LOCAL = "SERVER";
            return parseDomain(LOCAL, out domainSid);
        }

        private bool parseAsWellKnownDomain(out SecurityIdentifier domainSid)
        {
            const string RELATIVE = "DOMAIN";
            return parseDomain(RELATIVE, out domainSid);
        }

        private bool parseAsWellKnownServer(out SecurityIdentifier domainSid)
        {
            const string LOCAL = "SERVER";
            return parseDomain(LOCAL, out domainSid);
        }

        /// <summary>
        /// On success, hands back the account-domain part of the resolved SID; a failed lookup
        /// leaves domainSid null and returns false.
        /// </summary>
        private bool parseDomain(string item, out SecurityIdentifier domainSid)
        {
            domainSid = null;

            SecurityIdentifier sid;

            if (m_resolver.TryResolve(item, out sid))
            {
                domainSid = sid.AccountDomainSid;
                return true;
            }
            else
                return false;
        }
    }
}
