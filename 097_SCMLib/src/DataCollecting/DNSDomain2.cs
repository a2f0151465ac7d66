using System.Collections.Generic;
using SCMLib.DataCollecting.DNS_Api;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// A node below a zone that holds other nodes; its records and child nodes are read from the
    /// DNS server.
    /// </summary>
    internal class DNSDomain2 : DNSContainer2
    {
        public const string BaseClassName = "MicrosoftDNS_Domain";
        private readonly DNSContainer2 parent;

        public DNSDomain2(DNSContainer2 parent, string nodeName) : base(parent.Host)
        {
            this.parent = parent;
            this.zoneName = parent.ZoneName;
            this.containerName = nodeName;
            this.handler = parent.handler;
        }

        public static IEnumerable<RecordBuilder> FullFailedRelatives(string Host)
        {
            return new List<RecordBuilder>
            {
                new RecordBuilder(Host, @"ROOT\MicrosoftDNS", BaseClassName, true),
                new RecordBuilder(Host, @"ROOT\MicrosoftDNS", DNSRecord2.BaseClassName, true)
            };
        }

        public override string Name
        {
            get { return containerName; }
        }

        public override string ClassName
        {
            get { return BaseClassName; }
        }

        public override string Path
        {
            get { return Funcs.Combine(parent.Path, containerName); }
        }
    }

    /// <summary>
    /// The root hints or the cache of a DNS server: a pseudo zone whose records are read with
    /// their own selection flag.
    /// </summary>
    internal abstract class DNSPseudoZone2 : DNSContainer2
    {
        private readonly DNSServer2 server;
        private readonly RecordSelectFlag selectFlag;

        protected DNSPseudoZone2(DNSServer2 server, string zone, RecordSelectFlag selectFlag) : base(server.Host)
        {
            this.server = server;
            this.zoneName = zone;
            this.containerName = zone;
            this.selectFlag = selectFlag;
            this.handler = server.handler;
        }

        public override string Name
        {
            get { return containerName; }
        }

        public override string Path
        {
            get { return Funcs.Combine(server.Path, containerName); }
        }

        public override IEnumerable<DNSItem2> ChildItems
        {
            get { return DnsRecord.GetRecords(this, DnsType.None, selectFlag); }
        }
    }

    internal class RootHints : DNSPseudoZone2
    {
        public RootHints(DNSServer2 server) : base(server, "..RootHints", RecordSelectFlag.RootHintData)
        {
        }

        public override string ClassName
        {
            get { return "MicrosoftDNS_RootHints"; }
        }
    }

    internal class Cache : DNSPseudoZone2
    {
        public Cache(DNSServer2 server) : base(server, "..Cache", RecordSelectFlag.CacheData)
        {
        }

        public override string ClassName
        {
            get { return "MicrosoftDNS_Cache"; }
        }
    }

    /// <summary>
    /// One resource record of a node, stored with every value the record's data holds.
    /// </summary>
    internal class DNSRecord2 : DNSItem2
    {
        public const string BaseClassName = "MicrosoftDNS_ResourceRecord";
        private readonly DNSContainer2 container;
        private readonly DnsRecord record;

        public DNSRecord2(DNSContainer2 container, DnsRecord record) : base(container.Host)
        {
            this.container = container;
            this.record = record;
        }

        public override string Name
        {
            get { return record.ToString(); }
        }

        public override string ClassName
        {
            get { return BaseClassName; }
        }

        public override string Path
        {
            get { return Funcs.Combine(container.Path, Name); }
        }

        public override RecordBuilder GetSnapshotRecord()
        {
            var result = new RecordBuilder(Host, @"ROOT\MicrosoftDNS", ClassName, isOmitted);
            result.SetKeyProperty(@"DNS Server Object", Path);
            result.AddProperty(@"DNS Zone Name", container.ZoneName);
            foreach (string key in record.Keys)
                result.AddProperty(key, record[key]);
            return result;
        }
    }
}
