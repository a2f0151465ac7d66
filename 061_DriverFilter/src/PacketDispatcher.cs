/*
 * Turns one driver message into a record and audits it. CreateFileSyscall picks a handler type
 * from the header's syscall code. ProcessEntryImpl checks the record for errors and writes it
 * through Logger2 when FilterRegistry.ShouldAudit allows it. Process wraps both so that no
 * exception reaches the caller, and outcomes are tallied in PortStatistics counters.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;

using DriverFilter.CommonTypes;
using DriverMessageHeader = DriverProtocol.Structures.DriverMessageHeader;

internal static class PacketDispatcher
{
    static EventRecordBase CreateFileSyscall(MessageBuffer syscall)
    {
        // Get message header and payload.
        DriverMessageHeader header = syscall.GetHeader();
        IntPtr data = syscall.GetPayloadHandle();
        int size = syscall.GetPayloadLength();

        // Create entry.
        EventRecordBase entry = null;
        // Each handler gets the payload pointer and length; for example, code 101 builds a
        // FileEventHandler. Code 109 returns null without logging, while unknown codes are logged
        // before returning null.
        switch (header.mSyscall)
        {
            case 102:
                entry = new ProcessEventHandler(data, size);
                break;

            case 109:
                return null;

            case 101:
                entry = new FileEventHandler(data, size);
                break;

            case 105:
                entry = new QueryEaHandler(data, size);
                break;

            case 103:
                entry = new QueryInformationHandler(data, size);
                break;

            case 107:
                entry = new SecurityEventHandler(data, size);
                break;

            case 106:
                entry = new PortStatusListener(data, size);
                break;

            case 104:
                entry = new FileEventRecord(data, size);
                break;

            case 108:
                entry = new EventMessageHandler(data, size);
                break;

            default:
                Logger.Write(StringDecoder.ResolveString(-1547228403), StringDecoder.ResolveString(-1547228376));
                return null;
        }
        return entry;
    }

    static void ProcessEntryImpl(EventRecordBase entry)
    {
        // A null entry, from code 109 or an unknown code, is ignored with no counter change.
        if (entry != null)
        {
            // Check whether conversion is successfull.
            if (entry.HasError)
            {
                // Records that failed to parse are counted and logged but never audited, and that
                // includes the delete follow-up below.
                PortStatistics.IncrementCounter12();
                Logger.Write(StringDecoder.ResolveString(-1547228403), StringDecoder.ResolveString(-1547228221));
                return;
            }

            // Write the entry when it has to be audited.
            if (FilterRegistry.ShouldAudit(entry))
            {
                PortStatistics.IncrementCounter13();
                Logger2.AppendRecord(entry.BuildLogLine());
            }
            else
            {
                PortStatistics.IncrementCounter14();

            }

            // Check for delete operation.
            if (entry.GetEventType() == EventId.Delete)
            {
                // A Delete entry is audited first as Delete, then switched to Close and checked
                // again, so one message can yield two log lines.
                entry.SetEventType(EventId.Close);

                if (FilterRegistry.ShouldAudit(entry)) Logger2.AppendRecord(entry.BuildLogLine());
            }
        }
    }

    static internal void Process(MessageBuffer syscall)
    {
        // Create file syscall.
        try
        {
            // Create entry.
            var entry = CreateFileSyscall(syscall);

            // Path processing.
            ProcessEntryImpl(entry);
        }
        catch (Exception HR)
        {
            // Any failure in creating or processing an entry is counted and logged here, and the
            // exception is not rethrown.
            PortStatistics.IncrementCounter19();
            Logger.Write(StringDecoder.ResolveString(-1547228403), StringDecoder.ResolveString(-1547225083) + HR.ToString());
            return;
        }
    }
}
