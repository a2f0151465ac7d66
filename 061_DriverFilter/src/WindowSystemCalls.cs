/*
 * Two records for driver messages that carry nothing beyond what the base class already consumed.
 * Each counts the message and rejects any leftover payload bytes with HasError and a log entry.
 * Otherwise it sets a fixed event type, QueryEA or QueryInformation.
 */
using System;
using System.Globalization;
using System.ServiceProcess;

using DriverFilter.CommonTypes;

internal sealed class QueryEaHandler : EventRecordBase
{
    internal QueryEaHandler(IntPtr data, int size) : base(data, size) { }

    // Methods.

    // Message cracker.
    protected override void ParsePayload(IntPtr data, int size, int bytes)
    {
        try
        {
            PortStatistics.IncrementCounter04();

            // Check that size is equal.
            if ((size - bytes) != 0)
            {
                // Here bytes must account for the whole payload; with size 48 and bytes 40, the 8
                // leftover bytes fail the record.
                HasError = true;
                Logger.Write(StringDecoder.ResolveString(-1547225556), StringDecoder.ResolveString(-1547225850) + size.ToString(CultureInfo.InvariantCulture) +
                    StringDecoder.ResolveString(-1547225824) + bytes.ToString(CultureInfo.InvariantCulture) +
                    StringDecoder.ResolveString(-1547225399));
                return;
            }
            // Reached only when the payload is fully consumed; a rejected or failed record leaves
            // eventType unchanged.
            eventType = EventId.QueryEA;
        }
        catch (Exception e)
        {
            Logger.Write(StringDecoder.ResolveString(-1547225556), StringDecoder.ResolveString(-1547225083) + e.ToString());
            // Exceptions are logged and turned into HasError, so the dispatcher skips auditing
            // this record.
            HasError = true;
        }
    }
}

internal sealed class QueryInformationHandler : EventRecordBase
{
    internal QueryInformationHandler(IntPtr data, int size) : base(data, size) { }

    // Methods.

    // Message cracker.
    protected override void ParsePayload(IntPtr data, int size, int bytes)
    {
        try
        {
            PortStatistics.IncrementCounter05();

            // Check that size is equal.
            if ((size - bytes) != 0)
            {
                // Same rule as QueryEaHandler, but with its own counter and log source.
                HasError = true;
                Logger.Write(StringDecoder.ResolveString(-1547225364), StringDecoder.ResolveString(-1547225850) + size.ToString(CultureInfo.InvariantCulture) +
                    StringDecoder.ResolveString(-1547225824) + bytes.ToString(CultureInfo.InvariantCulture) +
                    StringDecoder.ResolveString(-1547225399));
                return;
            }
            eventType = EventId.QueryInformation;
        }
        catch (Exception e)
        {
            Logger.Write(StringDecoder.ResolveString(-1547225364), StringDecoder.ResolveString(-1547225083) + e.ToString());
            HasError = true;
        }
    }
}
