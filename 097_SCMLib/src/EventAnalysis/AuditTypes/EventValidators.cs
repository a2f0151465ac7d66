using SCMLib.EventAnalysis.Events;

namespace SCMLib.EventAnalysis.AuditTypes
{
    /// <summary>
    /// The local user and group events W2k8LugEvent reads its fields for.
    /// </summary>
    internal sealed class LugEventValidator : EventValidator
    {
        public LugEventValidator()
        {
            foreach (int eventId in new[] { 4720, 4723, 4724, 4726, 4731, 4732, 4733, 4734, 4735, 4738, 4781 })
                ValidEvents.Add(new QualifiedEvent(eventId, "Security"));
        }
    }

    /// <summary>
    /// The share added, changed and deleted events.
    /// </summary>
    internal sealed class FileSharePermissionValidator : EventValidator
    {
        public FileSharePermissionValidator()
        {
            foreach (int eventId in new[] { 5142, 5143, 5144 })
                ValidEvents.Add(new QualifiedEvent(eventId, "Security"));
        }
    }

    /// <summary>
    /// The system, object-level and per-account audit policy change events.
    /// </summary>
    internal sealed class AuditPolicyEventValidator : EventValidator
    {
        public AuditPolicyEventValidator()
        {
            foreach (int eventId in new[] { 4719, 4817, 4912 })
                ValidEvents.Add(new QualifiedEvent(eventId, "Security"));
        }
    }

    /// <summary>
    /// The DNS server's audit events that AnalyzedDnsEvent turns into changes.
    /// </summary>
    internal sealed class DnsEventValidator : EventValidator
    {
        public DnsEventValidator()
        {
            foreach (int eventId in new[] { 512, 513, 514, 515, 516, 518, 519, 520, 537, 541, 557, 559, 560, 561, 562, 563, 567, 573 })
                ValidEvents.Add(new QualifiedEvent(eventId, "Microsoft-Windows-DNSServer"));
        }
    }
}

namespace SCMLib.EventAnalysis.AuditTypes.Services
{
    using SCMLib.EventAnalysis.Events;

    /// <summary>
    /// The service control manager events ServicesEvent reads its fields for.
    /// </summary>
    internal sealed class VHandler : EventValidator
    {
        public VHandler()
        {
            foreach (int eventId in new[] { 7000, 7003, 7022, 7023, 7024, 7031, 7034, 7035, 7036, 7038, 7040, 7041, 7045 })
                ValidEvents.Add(new QualifiedEvent(eventId, "Service Control Manager"));
        }
    }
}
