/*
 * Persists account tables as a one-entry zip archive of text lines, reads them back, finds the
 * accounts that differ between two tables, and caches ACL lists per node and owner. Writing first
 * adds missing member accounts to the table. It then numbers every account by enumeration order,
 * so MemberOf links can be stored as line indices. Reading rebuilds accounts line by line and
 * resolves those indices only after the whole file is read, because a line may refer to a later
 * one. The ACL cache keeps one buffer per node, bounded by a limit that weighs owner count against
 * ACL size.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore.Node;
using FSCRLib.ServerAnalysis;
using System.Data.SQLite;
using Ellavan.AuditCore.ConfigServer.Common;
using System.IO;
using System.Data.Common;
using FSCRLib.StaticReports;
using WinSCOM = Ellavan.Common.SCOMLib;
using System.Collections;
using System.DirectoryServices;
using System.Security.Principal;
using FSCRLib.Streams.Util;
using FSAudit;
using Ellavan.FSA.Filter;
using Ellavan.AuditCore.AuditArchive;
using Ellavan.Common;
using Ellavan.Common.Database;
using Ellavan.Common.Compression;
using File = System.IO.File;
using Ellavan.AuditCore.Common;
using sessioninterfaces.SRSConfigurationReporting;
using Ellavan.Common.Database.TableGateways;
using System.Text;
using SQLBulkCopy = FSCRLib.Streams.Util.SQLBulkCopy;
using Restriction = Ellavan.Common.Database.Restriction;

namespace FSCRLib.StaticReports
{
    using System.ComponentModel.Design;

    using FSAShared;
    using FSAudit.ActiveDirectory;
    using FSAudit.Domain;
    using FSCRLib.StaticReports;

    internal static class AccountTableIo
    {
        /// <summary>
        /// Throws ArgumentOutOfRangeException instead of overwriting when the target path already
        /// exists. The archive holds one entry named after the file itself.
        /// </summary>
        public static void WriteAccountTable(AccountTable obj, string file)
        {
            if (File.Exists(file))
            {
                throw new ArgumentOutOfRangeException(nameof(file), file, null);
            }

            ZipArchiveStream zipStream = null;
            StreamWriter sw = null;
            try
            {
                string entryName = Path.GetFileName(file);
                zipStream = new ZipArchiveStream(file, CompressionMode.Compress, true);
                var entry = new ZipArchiveEntry(ZipArchiveEntry.CleanEntryName(entryName), false);
                zipStream.PutNextEntry(entry);
                sw = new StreamWriter(zipStream);
                InternalWriteAccountTable(sw, obj);
                // Flush pushes the buffered text into the zip entry before disposal.
                sw.Flush();
            }
            finally
            {
                // Disposing the writer also disposes the zip stream it wraps, so the zip stream is
                // disposed directly only when the writer was never created.
                if (sw != null)
                {
                    sw.Dispose();
                }
                else if (zipStream != null)
                {
                    zipStream.Dispose();
                }
            }
        }

        /// <summary>
        /// Only the first archive entry is read; an empty archive or a directory entry raises
        /// ArgumentException.
        /// </summary>
        public static AccountTable ReadAccountTable(string file)
        {
            var result = new AccountTable();
            var accounts = new List<AccountData>();
            ZipArchiveStream zipStream = null;
            StreamReader sr = null;
            try
            {
                zipStream = new ZipArchiveStream(file, CompressionMode.Decompress, true);
                var entry = zipStream.GetNextEntry();
                if (entry == null || entry.IsDirectory)
                {
                    throw new ArgumentException();
                }
                
                // Passing true lets the reader detect the encoding from a byte order mark.
                sr = new StreamReader(zipStream, true);
                // Collects raw member indices per account; they can't be resolved during reading
                // because a line may point to an account on a later line.
                var memberOf = new Dictionary<AccountData, LinkedList<int>>();
                
                string line;
                // ReSharper disable once AssignNullToNotNullAttribute
                while ((line = sr.ReadLine()) != null)
                {
                    InternalReadAccountTableLine(accounts, memberOf, line);
                }

                // Indices refer to positions in accounts, which follow the order the lines were
                // read. For example, MemberOf~0;2 on the second line makes that account a member
                // of the first and third accounts.
                foreach (var ad in accounts)
                {
                    if (memberOf.ContainsKey(ad))
                    {
                        foreach (var index in memberOf[ad])
                        {
                            ad.PutMemberOf(accounts[index]);
                        }
                    }
                }

                result.Put(accounts);
            }
            finally
            {
                if (sr != null)
                {
                    sr.Dispose();
                }
                else if (zipStream != null)
                {
                    zipStream.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Each line is a '#'-separated list of key~value pairs, and pairs with an empty value are
        /// skipped, so an account without groups adds nothing for MemberOf.
        /// </summary>
        private static void InternalReadAccountTableLine(IList<AccountData> accounts, IDictionary<AccountData, LinkedList<int>> memberOf, string line)
        {
            if (string.IsNullOrEmpty(line))
            {
                return;
            }

            var params0 = line.Split(new[] { '#' });
            SecurityIdentifier sid = null;
            // ReSharper disable once RedundantAssignment
            SecurityIdentifier domainSid = null;
            AccountData ad = null;
            
            foreach (var s in params0)
            {
                var param = s.Split(new[] {'~'});
                if (string.IsNullOrEmpty(param[1]))
                {
                    continue;
                }

                switch (param[0])
                {
                    case "SID":
                        sid = new SecurityIdentifier(param[1].UnescapeString());
                        break;
                    // The account object is created only when DomainSID is seen, so SID must come
                    // before it and Name, Type and MemberOf after it; the writer emits the keys in
                    // that order.
                    case "DomainSID":
                        domainSid = new SecurityIdentifier(param[1].UnescapeString());
                        ad = new AccountData(sid, domainSid);
                        accounts.Add(ad);
                        break;
                    case "Name":
                        ad.DownLevelLogonName = param[1].UnescapeString();
                        break;
                    case "Type":
                        if (param[1] == "G")
                        {
                            ad.Type = AccountType.Group;
                        }
                        else if (param[1] == "U")
                        {
                            ad.Type = AccountType.User;
                        }
                        break;
                    case "MemberOf":
                        var splitted = param[1].Split(new[] {';'});
                        foreach (var s1 in splitted)
                        {
                            if (string.IsNullOrEmpty(s1))
                            {
                                continue;
                            }
                            if (!memberOf.ContainsKey(ad))
                            {
                                memberOf[ad] = new LinkedList<int>();
                            }

                            // Indices are parsed with the invariant culture, independent of the
                            // machine's locale.
                            memberOf[ad].AddLast(int.Parse(s1, System.Globalization.CultureInfo.InvariantCulture));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Returns accounts in left that are missing from right or whose direct group memberships
        /// differ, plus accounts present only in right together with the groups they belong to.
        /// </summary>
        public static AccountTable FindModifiedAccounts(AccountTable left, AccountTable right)
        {
            return InternalFmaWorker(left, right, true);
        }

        /// <summary>
        /// recurse limits the membership comparison to one level: the nested call compares the two
        /// MemberOfSet tables without looking at their own memberships, and any non-empty result
        /// from it marks the account as modified.
        /// </summary>
        private static AccountTable InternalFmaWorker(AccountTable left, AccountTable right, bool recurse)
        {
            var result = new AccountTable();
            
            foreach (var account in left.Keys)
            {
                var tx = right.Get(account);
                if (tx == null)
                {
                    result.Replace(account);
                    continue;
                }

                if (recurse && 
                    InternalFmaWorker(
                        new AccountTable(account.MemberOfSet), 
                        new AccountTable(tx.MemberOfSet),
                        false).Count > 0)
                {
                    result.Replace(account);
                }
            }

            // Accounts that exist only in right are added along with their MemberOfSet, so the
            // result also contains every group they belong to.
            foreach (var account in right.Keys)
            {
                if (left.Get(account) != null)
                {
                    continue;
                }

                result.Replace(account);
                result.Replace(account.MemberOfSet);
            }
            
            return result;
        }

        /// <summary>
        /// Normalizing changes tab itself, adding accounts that are referenced only as group
        /// memberships.
        /// </summary>
        private static void InternalWriteAccountTable(StreamWriter sw, AccountTable tab)
        {
            // normalize table content to avoid data losses due to missing member accounts
            InternalNormalizeTableForSave(tab);

            // list would never change afterwards
            var list = new List<AccountData>(tab.Count);
            var indices = new Dictionary<AccountData, int>();
            // Each index equals the line the account will occupy, which is what ReadAccountTable
            // relies on when it resolves MemberOf.
            var i = 0;
            foreach (var account in tab.Keys)
            {
                list.Add(account);
                indices.Add(account, i++);
            }

            foreach (var account in list)
            {
                InternalWriteAccountDesc(sw, indices, account);
            }
        }

        /// <summary>
        /// Writes one line in the form SID~…#DomainSID~…#Name~…#Type~n#MemberOf~i;j, with string
        /// values passed through EscapeString and read back via UnescapeString. A membership whose
        /// account has no index throws ArgumentOutOfRangeException.
        /// </summary>
        private static void InternalWriteAccountDesc(StreamWriter sw, IDictionary<AccountData, int> indices, AccountData account)
        {
            var builder = new StringBuilder();
            builder.AppendFormat("{0}~{1}#", "SID", account.Sid.ToString().EscapeString());
            builder.AppendFormat("{0}~{1}#", "DomainSID", account.DomainSid.ToString().EscapeString());
            builder.AppendFormat("{0}~{1}#", "Name", account.DownLevelLogonName.EscapeString());
            builder.AppendFormat("{0}~{1}#", "Type", (int)account.Type);
            builder.AppendFormat("{0}~", "MemberOf");
            foreach (var m in account.MemberOfSet)
            {
                int callbackIndex;
                if (!indices.TryGetValue(m, out callbackIndex))
                {
                    throw new ArgumentOutOfRangeException(Funcs.Formatter("MemberOf account does not exist: {0}", new object[] { m.Sid }));
                }

                builder.AppendFormat("{0};", callbackIndex);
            }

            if (account.MemberOfSet.Count > 0)
            {
                // Drops the trailing ';': indices 3 and 7 are appended as "3;7;" and stored as
                // "3;7".
                builder.Length -= 1;
            }
            sw.WriteLine(builder.ToString());
        }

        /// <summary>
        /// Adds the groups that accounts already in the table belong to directly. They are
        /// collected separately and added after the loop, so tab is not modified while its keys are
        /// enumerated.
        /// </summary>
        private static void InternalNormalizeTableForSave(AccountTable tab)
        {
            var toAdd = new AccountTable();
            foreach (var account in tab.Keys)
            {
                foreach (var subAccount in account.MemberOfSet)
                {
                    if (!tab.Contains(subAccount))
                    {
                        toAdd.Put(subAccount);
                        Tracer.TraceFormatInfo("Account {0} added to account table.", subAccount.DownLevelLogonName);
                    }
                }
            }
            
            tab.Put(toAdd.Keys);
        }
    }

    /// <summary>
    /// Caches ACL entry lists by node and owner name, with one HashedBuffer per node created on
    /// first use.
    /// </summary>
    internal class AclListCache
    {
        /// <summary>
        /// Serves both as each buffer's capacity and as the budget that Push checks against buffer
        /// size times ACL length.
        /// </summary>
        private readonly int m_capacity;
        private readonly Dictionary<BaseNode, HashedBuffer<string, List<IConfRepSecurityEntry>>> m_cache;

        public AclListCache(int capacity)
        {
            this.m_capacity = capacity;
            m_cache = new Dictionary<BaseNode, HashedBuffer<string, List<IConfRepSecurityEntry>>>();
        }

        public bool Contains(BaseNode node, string owner)
        {
            return m_cache.ContainsKey(node) && m_cache[node].Contains(owner);
        }

        public void Push(BaseNode node, string owner, List<IConfRepSecurityEntry> acl)
        {
            if (!m_cache.ContainsKey(node))
            {
                m_cache[node] = new HashedBuffer<string, List<IConfRepSecurityEntry>>(m_capacity);
            }

            m_cache[node].Push(owner, acl);
            // Trims at most one entry per push, measuring load as owners held times the size of
            // the ACL just pushed. With capacity 100, five owners and a 25-entry ACL, 125 exceeds
            // 100 and First is removed.
            if (m_cache[node].Size * acl.Count > m_capacity)
            {
                m_cache[node].Remove(m_cache[node].First);
            }
        }

        /// <summary>
        /// Returns null when the node or the owner isn't cached.
        /// </summary>
        public List<IConfRepSecurityEntry> Get(BaseNode node, string owner)
        {
            return Contains(node, owner) ? m_cache[node].Get(owner) : null;
        }

        /// <summary>
        /// Empties the node's buffer but keeps it in the dictionary, so a later Push reuses it;
        /// Clear drops all buffers.
        /// </summary>
        public void FreeNode(BaseNode node)
        {
            if (m_cache.ContainsKey(node))
            {
                m_cache[node].Clear();
            }
        }

        public void Clear()
        {
            m_cache.Clear();
        }
    }
}
