/*
 * Defines the abstract base for analysed nodes, each holding one ServerData, plus two equality
 * comparers for de-duplicating nodes by their SIDs. One comparer requires both the account-domain
 * SID and the server SID to match. The other matches by server SID when either node has one, and
 * otherwise by case-insensitive server name.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Xml.Serialization;

namespace SCMLib.ServerAnalysis
{
    [Serializable]
    [XmlInclude(typeof(ServerNode))]
    [XmlInclude(typeof(BaseNode))]
    public abstract class Node
    {
        ServerData m_serverData;


        /// <summary>
        /// Starts every node with an empty ServerData, so ServerData is non-null right after
        /// construction.
        /// </summary>
        public Node()
        {
            ServerData.InitServerData(this);
        }

        /// <summary>
        /// Takes its ServerData from Funcs.DeepCopy of the source node's ServerData. A null node
        /// throws NullReferenceException.
        /// </summary>
        public Node(Node node)
        {
            ServerData = Funcs.DeepCopy<ServerData>(node.ServerData);
        }

        public ServerData ServerData
        {
            get { return m_serverData; }
            set { m_serverData = value; }
        }
    }

    public class NodeComparerByAccountDomainSidAndServerSid<T> : System.Collections.Generic.IEqualityComparer<T> where T : Node
    {
        /// <summary>
        /// Two distinct nodes are equal only if x has both SIDs and both SIDs match y's. Nodes
        /// missing a SID compare unequal to everything except themselves.
        /// </summary>
        public bool Equals(T x, T y)
        {
            if (x == null || y == null)
                return false;

            if (ReferenceEquals(x, y))
                return true;

            return (x.ServerData.AccountDomainSid != null)
                && (x.ServerData.ServerSid != null)
                && Equals(x.ServerData.AccountDomainSid, y.ServerData.AccountDomainSid)
                && Equals(x.ServerData.ServerSid, y.ServerData.ServerSid);
        }

        /// <summary>
        /// A node without an AccountDomainSid throws AccountDomainSidException, so such nodes
        /// cannot be hashed with this comparer. The ServerSid hash is XORed in only when that SID
        /// is present.
        /// </summary>
        public int GetHashCode(T obj)
        {
            if (obj.ServerData.AccountDomainSid == null)
                throw new AccountDomainSidException();
            var serverKey = obj.ServerData.AccountDomainSid.GetHashCode();

            if (obj.ServerData.ServerSid != null)
                serverKey ^= obj.ServerData.ServerSid.GetHashCode();

            return serverKey;
        }
    }

    /// <summary>
    /// Matches nodes by SID where one is known, and falls back to the server name otherwise.
    /// </summary>
    public class NodeComparerByServerSidOrServerName<T> : IEqualityComparer<T> where T : Node
    {
        public bool Equals(T x, T y)
        {
            if (x == null || y == null)
                return false;

            if (ReferenceEquals(x, y))
                return true;

            // The name comparison applies only when neither node has a SID. If just one has a SID,
            // the SID comparison below returns false.
            if (x.ServerData.ServerSid == null && y.ServerData.ServerSid == null)
            {
                return StringComparer.OrdinalIgnoreCase.Equals(x.ServerData.ServerName, y.ServerData.ServerName);
            }
            else
            {
                return Equals(x.ServerData.ServerSid, y.ServerData.ServerSid);
            }
        }

        public int GetHashCode(T obj)
        {
            // A null name hashes like the empty string. The hash follows the same SID-first choice
            // as Equals, so nodes that compare equal get the same hash.
            var name = obj.ServerData.ServerName ?? string.Empty;

            if (obj.ServerData.ServerSid != null)
            {
                return obj.ServerData.ServerSid.GetHashCode();
            }
            else
            {
                return StringComparer.OrdinalIgnoreCase.GetHashCode(name);
            }
        }
    }
}
