/*
 * Parses one event record on top of EventRecordBase. Every parse is counted with counter07, and
 * the record becomes a SetEA event only when the two length arguments match; otherwise, or on an
 * exception, HasError is set and a message is logged.
 */
using System;
using System.Globalization;
using DriverFilter.CommonTypes;

#nullable enable

internal sealed class PortStatusListener : EventRecordBase
{
    internal PortStatusListener(IntPtr data, int size) : base(data, size) { }

    protected override void ParsePayload(IntPtr OldFilePath, int i_FPLen, int i_FNLen)
    {
        try
        {
            PortStatistics.IncrementCounter07();

            // Lengths 10 and 10 set SetEA; 12 and 10 log both numbers and leave eventType
            // unchanged.
            if (i_FPLen - i_FNLen != 0)
            {
                HasError = true;
                Logger.QuickLog(
                    StringDecoder.ResolveString(-1547225275),
                    StringDecoder.ResolveString(-1547225850) + i_FPLen.ToString(CultureInfo.InvariantCulture) +
                    StringDecoder.ResolveString(-1547225824) + i_FNLen.ToString(CultureInfo.InvariantCulture) +
                    StringDecoder.ResolveString(-1547225399));
            }
            else
                eventType = EventId.SetEA;
        }
        catch (Exception ex)
        {
            Logger.QuickLog(StringDecoder.ResolveString(-1547225275), StringDecoder.ResolveString(-1547225083) + ex);
            HasError = true;
        }
    }
}
