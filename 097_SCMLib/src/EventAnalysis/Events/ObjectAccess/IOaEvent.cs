/*
 * A read-write view of one audited object-access event that pairs the handle, the access masks and
 * the object identity with timing and the account. Implementers define what ValidObjectType
 * accepts.
 */
using System;
using SCMLib.DatabaseManagement;

namespace SCMLib.EventAnalysis.Events.ObjectAccess {
    public interface IOaEvent {
	    long HandleId { get; set; }

        int EventId { get; set; }

        EventType EtValue { get; set; }

        int RequestedMask { get; set; }

        int UsedMask { get; set; }

        string ObjectType { get; set; }

        string ObjectName { get; set; }

        DateTime Closed { get; set; }

        DateTime Time { get; set; }

        string User { get; set; }

        string Domain { get; set; }

        bool ValidObjectType();
    }
}
