/*
 * Holds the Version0 description of a server: names, volume map, path links and three SIDs. The
 * SIDs are persisted as strings. The XmlIgnore'd SecurityIdentifier properties convert to and from
 * those strings on every access, so the XML carries only the string forms. PathLinks is get-only
 * and recreated when null, so XmlSerializer fills it by adding to the existing list.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Xml.Serialization;
using FSCRLib.ServerSessions.Version1.VolumeManagement;
using FSCRLib.ServerSessions.Version1.ShareAnalysis;

namespace FSCRLib.ServerSessions.Version0.ServerAnalysis
{
    [Serializable]
    public class ServerData
    {
        private String serverName;
        private String netBiosName;
        private String domainDnsName;
        private VolumesMap volumesMap;
        /// <summary>
        /// ServerSidString and ServerSid share this backing field, as do the other two string/SID
        /// pairs below with theirs.
        /// </summary>
        private String serverSidString;
        private String accountDomainSidString;
        private String primaryDomainSidString;
        private List<PathLink> pathLinks = new List<PathLink>();

        public ServerData()
        { }

        public String ServerName
        {
            get { return this.serverName; }
            set { this.serverName = value; }
        }
        public String NetBiosName
        {
            get { return this.netBiosName; }
            set { this.netBiosName = value; }
        }
        public String DomainDnsName
        {
            get { return this.domainDnsName; }
            set { this.domainDnsName = value; }
        }
        public VolumesMap VolumesMap
        {
            get { return this.volumesMap; }
            set { this.volumesMap = value; }
        }
        public List<PathLink> PathLinks
        {
            get
            {
                // The list is recreated when the field is null, so callers never receive null.
                if (pathLinks == null)
                    pathLinks = new List<PathLink>();
                return pathLinks;
            }
        }
        public String ServerSidString
        {
            get { return serverSidString; }
            set { this.serverSidString = value; }
        }
        public String AccountDomainSidString
        {
            get { return accountDomainSidString; }
            set { this.accountDomainSidString = value; }
        }
        public String PrimaryDomainSidString
        {
            get { return primaryDomainSidString; }
            set { this.primaryDomainSidString = value; }
        }

        [XmlIgnore]
        public SecurityIdentifier ServerSid
        {
            // Each get builds a new SecurityIdentifier, so two reads return distinct objects. An
            // unparsable stored string makes the constructor throw here rather than at load time.
            get { return serverSidString == null ? null : new SecurityIdentifier(serverSidString); }
            // Setting null clears the string; otherwise the SID's string form from Value is
            // stored.
            set { serverSidString = value == null ? null : value.Value; }
        }
        [XmlIgnore]
        public SecurityIdentifier AccountDomainSid
        {
            get { return accountDomainSidString == null ? null : new SecurityIdentifier(accountDomainSidString); }
            set { accountDomainSidString = value == null ? null : value.Value; }
        }
        [XmlIgnore]
        public SecurityIdentifier PrimaryDomainSid
        {
            get { return primaryDomainSidString == null ? null : new SecurityIdentifier(primaryDomainSidString); }
            set { primaryDomainSidString = value == null ? null : value.Value; }
        }
    }
}
