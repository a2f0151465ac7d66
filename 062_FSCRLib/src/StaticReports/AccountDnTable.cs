/*
 * Keeps a case-insensitive map from a distinguished name to the set of DNs recorded for it, and
 * answers which DNs a given DN points at. AddDn stores a node for the subject DN and links it to
 * one node per listed DN, reusing any node already in the table so that links point at shared
 * nodes. GetMemberOf looks the DN up and returns its linked DNs, or an empty list for an unknown
 * DN. Both public paths lock the same table.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using FSCRLib.Streams.Util;

namespace FSCRLib.StaticReports
{
    internal class AccountDnTable
    {
        /// <summary>
        /// Equality and hashing use ordinal case-insensitive comparison of the DN, so "CN=A" and
        /// "cn=a" find the same node.
        /// </summary>
        private sealed class DnNode
        {
            private string dn;
            private HashSet20<AccountDnTable.DnNode> memberAccts = new HashSet20<AccountDnTable.DnNode>(); // not normalized

            internal DnNode(string dn)
            {
                this.dn = dn;
            }

            public string Canonical { get { return dn; } }
            internal ICollection<string> EnumMemberDn()
            {
                // Copies the linked DNs into a new list, so the caller gets a snapshot.
                return new List<DnNode>(this.memberAccts.Keys).ConvertAll<string>(b => b.Canonical);
            }
            internal void PutMember( DnNode b )
            { 
                this.memberAccts.Put(b);
            }
            public override bool Equals(object obj)
            {
                DnNode cmp = obj as DnNode;
                return  cmp != null && StringComparer.OrdinalIgnoreCase.Equals(this.dn, cmp.dn); 
            }
            public override int GetHashCode()
            {
                return StringComparer.OrdinalIgnoreCase.GetHashCode(this.dn);
            }
        }
        //maintains pairwise DN-to-member-DN lookup which is used to implement ADAccessor.NativeGetMemberOf
        HashSet20<AccountDnTable.DnNode> dn2memberdns = new HashSet20<DnNode>(); //hash of HashSet

        /// <summary>
        /// Example: after AddDn("CN=U", {"CN=G"}), GetMemberOf("cn=u") yields "CN=G".
        /// GetMemberOf("CN=G") yields nothing until G is itself added with its own list.
        /// </summary>
        internal IEnumerable<string> GetMemberOf(string dn)
        {
            lock (dn2memberdns)
            {
                DnNode key = new DnNode(dn);
                if (dn2memberdns.Contains(key))
                    return dn2memberdns.Get(key).EnumMemberDn();
            }
            return new List<string>();
        }

        internal void AddDn(string dn, IEnumerable<string> memberdns)
        {
            lock (dn2memberdns)
            {
                NoLockAdd(dn, memberdns);
            }
        }

        /// <summary>
        /// Callers must already hold the lock on dn2memberdns.
        /// </summary>
        private void NoLockAdd(string dn, IEnumerable<string> memberdns)
        {
            DnNode memberof; //cached instance, could be partial (without member DN's)
            DnNode subject = new DnNode(dn);
            dn2memberdns.Put(subject);
            //enum memberdns, get corresponding HashSet
            foreach (string memberDn in memberdns)
            {
                DnNode memberDnKey = new DnNode(memberDn);
                if (dn2memberdns.Contains(memberDnKey))
                    memberof = dn2memberdns.Get(memberDnKey);
                else
                    dn2memberdns.Put(memberof = memberDnKey);
                //point another subject to the memberof
                subject.PutMember(memberof);
            }
        }
    }
}
