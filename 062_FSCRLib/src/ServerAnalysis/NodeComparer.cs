/*
 * Three equality comparers for nodes, each keyed on different ServerData fields. The first uses
 * the server name, the second the account domain SID plus server SID, and the third the server SID
 * with a name fallback. In every one, a null argument makes Equals false, even when both arguments
 * are null.
 */
using System;
using System.Collections.Generic;

namespace FSCRLib.ServerAnalysis
{
    // Comparers used by the task
    // Any changes in the comparison methods may lead to the errors
    // in the entities dependencies
    public class NodeComparer1<T> : IEqualityComparer<T> where T : Node
    {
        public bool Equals(T x, T y)
        {
            if (x == null || y == null)
                return false;

            if (ReferenceEquals(x, y))
                return true;

            return StringComparer.OrdinalIgnoreCase.Equals(x.ServerData.ServerName, y.ServerData.ServerName);
        }

        /// <summary>
        /// Hashes with the same case-insensitive comparer as Equals, so "FS01" and "fs01" hash
        /// alike and compare equal.
        /// </summary>
        public int GetHashCode(T obj)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ServerData.ServerName);
        }
    }

    public class NodeComparer2<T> : IEqualityComparer<T> where T : Node
    {
        public bool Equals(T x, T y)
        {
            if (x == null || y == null)
                return false;

            if (ReferenceEquals(x, y))
                return true;

            // Equal only when x has both SIDs and each matches y's. Two distinct nodes with no
            // SIDs are never equal.
            return x.ServerData.AccountDomainSid != null && x.ServerData.ServerSid != null &&
                   Object.Equals(x.ServerData.AccountDomainSid, y.ServerData.AccountDomainSid) &&
                   Object.Equals(x.ServerData.ServerSid, y.ServerData.ServerSid);
        }

        public int GetHashCode(T obj)
        {
            int result = obj.ServerData.AccountDomainSid.GetHashCode();
            // The server SID is mixed into the hash only when present.
            if (obj.ServerData.ServerSid != null)
            {
                result ^= obj.ServerData.ServerSid.GetHashCode();
            }

            return result;
        }
    }

    public class NodeComparer3<T> : IEqualityComparer<T>
        where T : Node
    {
        public bool Equals(T x, T y)
        {
            if (x == null || y == null)
                return false;

            if (ReferenceEquals(x, y))
                return true;

            // Names are compared only when neither node has a server SID. If just one has a SID,
            // Object.Equals against null gives false.
            if (ReferenceEquals(x.ServerData.ServerSid, null)
                && ReferenceEquals(y.ServerData.ServerSid, null)
                )
                return StringComparer.OrdinalIgnoreCase.
                    Equals(x.ServerData.ServerName, y.ServerData.ServerName);
            return Object.Equals(
                x.ServerData.ServerSid, y.ServerData.ServerSid);
        }

        public int GetHashCode(T obj)
        {
            // Follows the same split as Equals; a null name hashes as an empty string.
            var serverName = obj.ServerData.ServerName ?? string.Empty;
            return obj.ServerData.ServerSid != null ?
                obj.ServerData.ServerSid.GetHashCode() :
                StringComparer.OrdinalIgnoreCase.GetHashCode(serverName);
        }
    }
}
