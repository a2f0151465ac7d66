using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.DirectoryServices;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Sit.GroupMembers.Helpers;

namespace Ellavan.Spa.Sit.GroupMembers
{
    /// <summary>
    /// Resolves group members in Active Directory: each search reads one range of the group's
    /// member attribute on the given server (null: the machine's own domain), inside runAs.
    /// </summary>
    public class GroupMembersPagedAsyncLookup : IGroupMembersPagedAsyncLookup
    {
        private readonly string _server;
        private readonly Action<Action> _runAs;
        private readonly ConcurrentDictionary<IAsyncResult, CancellationTokenSource> _pending = new ConcurrentDictionary<IAsyncResult, CancellationTokenSource>();

        public GroupMembersPagedAsyncLookup(string server, Action<Action> runAs)
        {
            _server = server;
            _runAs = runAs;
        }

        public IAsyncResult BeginSearch(MemberSearchRequest searchRequest, AsyncCallback callback, object asyncState)
        {
            var cts = new CancellationTokenSource();
            var task = new Task<MemberSearchResult>(state => Search(searchRequest, cts.Token), asyncState, cts.Token);
            _pending[task] = cts;
            if (callback != null)
            {
                task.ContinueWith(t => callback(t));
            }
            task.Start();
            return task;
        }

        public MemberSearchResult EndSearch(IAsyncResult asyncResult)
        {
            CancellationTokenSource cts;
            _pending.TryRemove(asyncResult, out cts);
            return ((Task<MemberSearchResult>)asyncResult).GetAwaiter().GetResult();
        }

        public void Abort(IAsyncResult asyncResult)
        {
            CancellationTokenSource cts;
            if (_pending.TryRemove(asyncResult, out cts))
            {
                cts.Cancel();
            }
        }

        public void Dispose()
        {
            foreach (var cts in _pending.Values)
            {
                cts.Cancel();
            }
            _pending.Clear();
        }

        private MemberSearchResult Search(MemberSearchRequest request, CancellationToken token)
        {
            MemberSearchResult result = null;
            _runAs(() =>
            {
                int first = ContinuationMark.ToIndex(request.ContinuationMark);
                int last = first + request.PageSize - 1;
                string attribute = string.Format("member;range={0}-{1}", first, last);
                using (var group = new DirectoryEntry(GetPath(GetGroupKey(request.Principal))))
                using (var searcher = new DirectorySearcher(group, "(objectClass=*)", new[] { attribute }, SearchScope.Base))
                {
                    SearchResult found = searcher.FindOne();
                    var members = new List<PrincipalInfo>();
                    byte[] next = null;
                    if (found != null)
                    {
                        // The server answers "member;range=first-last", or "first-*" for the last range.
                        string name = found.Properties.PropertyNames.Cast<string>().FirstOrDefault(n => n.StartsWith("member;range=", StringComparison.OrdinalIgnoreCase));
                        if (name != null)
                        {
                            foreach (string dn in found.Properties[name])
                            {
                                token.ThrowIfCancellationRequested();
                                members.Add(GetPrincipal(dn));
                            }
                            if (!name.EndsWith("*", StringComparison.Ordinal))
                            {
                                next = ContinuationMark.FromIndex(first + members.Count);
                            }
                        }
                    }
                    result = new MemberSearchResult(request.Principal, members, next);
                }
            });
            return result;
        }

        private PrincipalInfo GetPrincipal(string distinguishedName)
        {
            using (var entry = new DirectoryEntry(GetPath(distinguishedName)))
            {
                var sid = (byte[])entry.Properties["objectSid"].Value;
                var classes = entry.Properties["objectClass"].Cast<object>().Select(c => c.ToString());
                return new PrincipalInfo
                {
                    DistinguishedName = distinguishedName,
                    BinarySid = sid,
                    LogonName = (string)entry.Properties["sAMAccountName"].Value,
                    IsGroup = classes.Contains("group", StringComparer.OrdinalIgnoreCase)
                };
            }
        }

        private static string GetGroupKey(PrincipalInfo principal)
        {
            if (!string.IsNullOrEmpty(principal.DistinguishedName))
            {
                return principal.DistinguishedName;
            }
            return string.Format("<SID={0}>", new SecurityIdentifier(principal.BinarySid, 0).Value);
        }

        private string GetPath(string key)
        {
            return string.IsNullOrEmpty(_server) ? "LDAP://" + key : string.Format("LDAP://{0}/{1}", _server, key);
        }
    }
}
