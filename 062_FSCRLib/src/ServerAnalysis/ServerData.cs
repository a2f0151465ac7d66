/*
 * Serializable record of a server's names and three SIDs. Each SID is kept as a string, the form
 * that XML serialization writes. The SecurityIdentifier properties are XmlIgnore views that
 * convert on every access.
 */
using System;
using System.Security.Principal;
using System.Xml.Serialization;
using FSCRLib.Impl;

namespace FSCRLib.ServerAnalysis
{
    [Serializable]
    public class ServerData
    {
        /// <summary>
        /// These string fields are the only stored state; the SID properties below read and write
        /// the three SID strings.
        /// </summary>
        private string serverName;
        private string netBiosName;
        private string domainDnsName;
        private string serverSidString;
        private string accountDomainSidString;
        private string primaryDomainSidString;

        public string ServerName
        {
            get { return serverName; }
            set { this.serverName = value; }
        }

        public string NetBiosName
        {
            get { return netBiosName; }
            set { this.netBiosName = value; }
        }

        public string DomainDnsName
        {
            get { return domainDnsName; }
            set { this.domainDnsName = value; }
        }

        public string ServerSidString
        {
            get { return serverSidString; }
            set { this.serverSidString = value; }
        }

        public string AccountDomainSidString
        {
            get { return accountDomainSidString; }
            set { this.accountDomainSidString = value; }
        }

        public string PrimaryDomainSidString
        {
            get { return primaryDomainSidString; }
            set { this.primaryDomainSidString = value; }
        }


        /// <summary>
        /// Each read builds a new SecurityIdentifier from the string, so a malformed stored string
        /// throws on read. A set stores value.Value, the string form, and null clears it.
        /// </summary>
        [XmlIgnore]
        public SecurityIdentifier ServerSid
        {
            get
            {
                if (serverSidString != null)
                    return new SecurityIdentifier(serverSidString);

                return null;
            }
            set
            {
                if (value != null)
                    serverSidString = value.Value;
                else
                    serverSidString = null;
            }
        }

        /// <summary>
        /// Because each read returns a new object, NodeComparer2 relies on Object.Equals using
        /// SecurityIdentifier value equality, not reference equality.
        /// </summary>
        [XmlIgnore]
        public SecurityIdentifier AccountDomainSid
        {
            get
            {
                if (accountDomainSidString != null)
                    return new SecurityIdentifier(accountDomainSidString);

                return null;
            }
            set
            {
                if (value != null)
                    accountDomainSidString = value.Value;
                else
                    accountDomainSidString = null;
            }
        }

        /// <summary>
        /// Same string-backed pattern as ServerSid and AccountDomainSid.
        /// </summary>
        [XmlIgnore]
        public SecurityIdentifier PrimaryDomainSid
        {
            get
            {
                if (primaryDomainSidString != null)
                    return new SecurityIdentifier(primaryDomainSidString);

                return null;
            }
            set
            {
                if (value != null)
                    primaryDomainSidString = value.Value;
                else
                    primaryDomainSidString = null;
            }
        }
    }
}
