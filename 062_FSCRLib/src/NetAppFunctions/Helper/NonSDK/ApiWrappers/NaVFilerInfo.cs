/*
 * Holds one vfiler's name, UUID, etc path, IP addresses and DNS domains.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers
{
    public class NaVFilerInfo
    {
        private string name;
        /// <summary>
        /// Both lists start empty and are exposed only through getters. They are never null, and
        /// they are filled by adding to the returned collection rather than by assignment.
        /// </summary>
        private List<IPAddress> ipList = new List<IPAddress>();
        private string uuid;
        private List<String> dnsDomainList = new List<String>();
        private String etcPath;

        public NaVFilerInfo()
        {
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public ICollection<IPAddress> IPList
        {
            get { return ipList; }
        }

        public ICollection<string> DnsDomainList
        {
            get { return this.dnsDomainList; }
        }

        public string Uuid
        {
            get { return this.uuid; }
            set { this.uuid = value; }
        }

        public string EtcPath
        {
            get { return this.etcPath; }
            set { this.etcPath = value; }
        }
    }
}
