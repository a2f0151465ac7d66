/*
 * Holds a managed copy of the LSA audit-events policy: whether auditing is on, and one option per
 * audit event type. The marshaller builds it from native data and writes it back, and any entry a
 * caller doesn't set stays Unchanged.
 */
using System;
using System.Collections.Generic;

namespace LocalPolicyEditor
{
    internal class PolicyAuditEventsInfo
    {
        private Dictionary<AuditEventType, AuditEventOption> eventAuditingOptions;
        private bool auditingMode;

        public PolicyAuditEventsInfo()
        {
            int eventsCount = Enum.GetValues(typeof(AuditEventType)).Length;
            EventAuditingOptions(new Dictionary<AuditEventType, AuditEventOption>());
            // Keys are the integers from 0 to count-1 cast to the enum. The marshaller reads
            // entries by that same index, so the keys must be contiguous from zero.
            for (int i = 0; i < eventsCount; ++i) AuditEventTypeInformation[(AuditEventType)i] = AuditEventOption.Unchanged;
        }

        public Dictionary<AuditEventType, AuditEventOption> AuditEventTypeInformation
        {
            get
            {
                return eventAuditingOptions;
            }
        }
        private void EventAuditingOptions(Dictionary<AuditEventType, AuditEventOption> p)
        {
            eventAuditingOptions = p;
        }
        public bool AuditingMode
        {
            get
            {
                return auditingMode;
            }
            set
            {
                auditingMode = value;
            }
        }
    }
}
