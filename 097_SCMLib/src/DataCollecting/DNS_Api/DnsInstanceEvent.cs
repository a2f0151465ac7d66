using SCMLib.EventAnalysis.Events;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// A DNS server event about a zone, as parsed from the event log; its user and domain are the
    /// record's own.
    /// </summary>
    internal class DnsInstanceEvent : ParsedEventBase
    {
        protected override void SetKeys()
        {
        }
    }
}
