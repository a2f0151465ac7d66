using System;
using System.Security.Principal;
using System.Xml.Serialization;

namespace SCMLib.ServerAnalysis
{
    /// <summary>
    /// The SIDs are held as strings because SecurityIdentifier cannot be XML-serialized; the string
    /// properties are the serialized form, and the SecurityIdentifier properties are views over
    /// them.
    /// </summary>
    [Serializable]
    public class ServerData
    {
        #region member variables

        private string m_serverName;
        private string m_netBiosName;
        private string m_domainDnsName;
        private string m_serverSidString;
        private string m_accountDomainSidString;
        private string m_primaryDomainSidString;

        #endregion

        #region constructor/destructor

        /// <summary>
        /// Initializes the server data.
        /// </summary>
        /// <param name="node">The node.</param>
        public static void InitServerData(Node node)
        {
            node.ServerData = new ServerData();
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the name of the server.
        /// </summary>
        /// <value>The name of the server.</value>
        public string ServerName
        {
            get { return m_serverName; }
            set { m_serverName = value; }
        }

        /// <summary>
        /// Gets or sets the name of the net bios.
        /// </summary>
        /// <value>The name of the net bios.</value>
        public string NetBiosName
        {
            get { return m_netBiosName; }
            set { m_netBiosName = value; }
        }


        /// <summary>
        /// Gets or sets the name of the domain DNS.
        /// </summary>
        /// <value>The name of the domain DNS.</value>
        public string DomainDnsName
        {
            get { return m_domainDnsName; }
            set { m_domainDnsName = value; }
        }


        /// <summary>
        /// Gets or sets the server SID string.
        /// </summary>
        /// <value>The server SID string.</value>
        public string ServerSidString
        {
            get { return m_serverSidString; }
            set { m_serverSidString = value; }
        }

        /// <summary>
        /// Serialized form of AccountDomainSid; a malformed value is accepted here and only fails
        /// later, when AccountDomainSid is read.
        /// </summary>
        public string AccountDomainSidString
        {
            get { return m_accountDomainSidString; }
            set { m_accountDomainSidString = value; }
        }

        /// <summary>
        /// Gets or sets the server SID.
        /// </summary>
        /// <value>The server SID.</value>
        [XmlIgnore]
        public SecurityIdentifier ServerSid
        {
            // Assigning null clears the stored string, so both the string property and the SID
            // property read as null afterwards.
            set
            {
                m_serverSidString = value != null ? value.Value : null;
            }
            get
            {
                // Each read builds a new SecurityIdentifier, so two reads return distinct but
                // equal instances; the constructor throws if the stored string is not a valid SID.
                return
                    m_serverSidString != null
                        ? new SecurityIdentifier(m_serverSidString)
                        : null;
            }
        }


        /// <summary>
        /// Gets or sets the account domain sid.
        /// </summary>
        /// <value>The account domain sid.</value>
        [XmlIgnore]
        public SecurityIdentifier AccountDomainSid
        {
            set
            {
                m_accountDomainSidString = value != null ? value.Value : null;
            }
            get
            {
                return
                    m_accountDomainSidString != null
                        ? new SecurityIdentifier(m_accountDomainSidString)
                        : null;
            }
        }

        /// <summary>
        /// Gets or sets the primary domain SID.
        /// </summary>
        /// <value>The primary domain SID.</value>
        [XmlIgnore]
        public SecurityIdentifier PrimaryDomainSid
        {
            set
            {
                m_primaryDomainSidString = value != null ? value.Value : null;
            }
            get
            {
                return
                    m_primaryDomainSidString != null
                        ? new SecurityIdentifier(m_primaryDomainSidString)
                        : null;
            }
        }

        /// <summary>
        /// Serialized form of PrimaryDomainSid; setting this property and setting PrimaryDomainSid
        /// write the same field.
        /// </summary>
        public string PrimaryDomainSidString
        {
            get { return m_primaryDomainSidString; }
            set { m_primaryDomainSidString = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is domain controller.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is domain controller; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public bool IsDomainController
        {
            get
            {
                // SecurityIdentifier overloads ==, so this compares SID values rather than
                // references. A server with no account domain SID is never reported as a domain
                // controller.
                return
                    AccountDomainSid != null
                        ? AccountDomainSid == PrimaryDomainSid
                        : false;
            }
        }

        #endregion
    }
}
