using System;
using System.Collections.Generic;
using System.Net;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// Collects the DNS server's configuration as a tree: the server, its zones, their domains and
    /// records, the root hints and the cache. An item the omit list names is stored marked failed,
    /// and an item that cannot be read gives its failed placeholders.
    /// </summary>
    internal class DNSDataProvider2 : ServerInfoProvider
    {
        private readonly NetworkCredential _credential;
        private readonly WMISnapShot.SnapshotOptions _options;

        public DNSDataProvider2(string serverName, NetworkCredential credential, ErrorHandler handler, Omits.OmitCollectList omits,
            WMISnapShot.SnapshotOptions options, Ellavan.WSA.Common.ICancellationToken cancellationToken)
            : base(serverName, handler, omits, cancellationToken)
        {
            _credential = credential;
            _options = options;
        }

        /// <summary>
        /// A server is a DNS server when its DNS management class has an instance.
        /// </summary>
        public static bool IsDnsServer2(string computerName, NetworkCredential credentials, bool isLocal)
        {
            try
            {
                new DNSServer2(computerName, isLocal ? null : credentials, (message, code) => false);
                return true;
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("{0} is not a DNS server: {1}", computerName, ex.Message);
                return false;
            }
        }

        public override string[] WMIClassList
        {
            get { return new[] { DNSServer2.BaseClassName, "MicrosoftDNS_Zone", DNSDomain2.BaseClassName, DNSRecord2.BaseClassName, "MicrosoftDNS_RootHints", "MicrosoftDNS_Cache" }; }
        }

        public override string NameSpace
        {
            get { return @"ROOT\MicrosoftDNS"; }
        }

        public override void Init()
        {
        }

        public override string ToString()
        {
            return "DNS server provider";
        }

        private bool HandleError(string message, int errorCode)
        {
            return _errorHandler(message, errorCode, null, ToString());
        }

        public override IEnumerable<RecordBuilder> GetData()
        {
            DNSServer2 server;
            try
            {
                server = new DNSServer2(_serverName, _credential, HandleError);
            }
            catch (Exception ex)
            {
                HandleError(ex.Message, GetVaildErrorCodeFromException(ex));
                return DNSServer2.FullFailedRelatives(_serverName);
            }
            return Walk(server);
        }

        private IEnumerable<RecordBuilder> Walk(DNSItem2 item)
        {
            if (_cancel != null && _cancel.IsCancellationRequested)
                yield break;
            item.isOmitted = IsObjMatchToOmit(item.Path);
            var records = new List<RecordBuilder>();
            IEnumerable<DNSItem2> children = null;
            try
            {
                records.Add(item.GetSnapshotRecord());
                if (!item.isOmitted && item is DNSContainer2 container)
                    children = new List<DNSItem2>(container.ChildItems);
            }
            catch (Exception ex)
            {
                HandleError(ex.Message, GetVaildErrorCodeFromException(ex));
                records.AddRange(item.FailedRelatives);
            }
            foreach (var record in records)
                yield return record;
            if (children == null)
                yield break;
            foreach (var child in children)
                foreach (var record in Walk(child))
                    yield return record;
        }
    }
}
