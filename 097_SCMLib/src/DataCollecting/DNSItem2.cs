using System.Collections.Generic;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// An item of a DNS server's configuration (the server, a zone, a domain, a record) as the
    /// snapshot stores it: its snapshot record and the records to mark failed when it can't be read.
    /// </summary>
    internal abstract class DNSItem2
    {
        protected string host;

        /// <summary>
        /// Receives the errors met while reading the item.
        /// </summary>
        internal ErrorHandlerWithPredefinedProvider handler;

        /// <summary>
        /// Set when the omit list leaves the item out; its record is then marked failed.
        /// </summary>
        internal bool isOmitted;

        protected DNSItem2(string host)
        {
            this.host = host;
        }

        public string Host
        {
            get { return host; }
        }

        public abstract string Name { get; }

        public abstract string ClassName { get; }

        public abstract string Path { get; }

        public abstract RecordBuilder GetSnapshotRecord();

        public virtual RecordBuilder[] FailedRelatives
        {
            get { return new RecordBuilder[0]; }
        }
    }

    /// <summary>
    /// A DNS item that holds other items.
    /// </summary>
    internal abstract class DNSContainer2 : DNSItem2
    {
        protected string containerName;
        protected string zoneName;

        protected DNSContainer2(string host) : base(host)
        {
        }

        /// <summary>
        /// The name the container is listed under in its parent.
        /// </summary>
        public string ContainerName
        {
            get { return containerName; }
        }

        /// <summary>
        /// The zone the container belongs to.
        /// </summary>
        public string ZoneName
        {
            get { return zoneName; }
        }

        /// <summary>
        /// The items below the container: its records of every type, read from the DNS server.
        /// </summary>
        public override RecordBuilder GetSnapshotRecord()
        {
            var result = new RecordBuilder(Host, @"ROOT\MicrosoftDNS", ClassName, isOmitted);
            result.SetKeyProperty(@"DNS Server Object", Path);
            return result;
        }

        public virtual IEnumerable<DNSItem2> ChildItems
        {
            get { return DNS_Api.DnsRecord.GetRecords(this, DNS_Api.DnsType.None, DNS_Api.RecordSelectFlag.AuthorityData); }
        }
    }
}
