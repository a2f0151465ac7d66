/*
 * Holds the pending user and reason that are carried between shutdown events.
 */
namespace SCMLib.EventAnalysis.AuditTypes.ComputerState
{
    internal struct EventData
    {
        public string Who { get; set; }
        public string Reason { get; set; }
        public uint? ReasonCode { get; set; }
    }
}
