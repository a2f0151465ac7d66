/*
 * Decodes a payload whose remainder, after the bytes already consumed, is exactly one
 * MessageHeader. It appends four identifier strings to Details and picks Delete or Close as the
 * event type. A size mismatch or any exception sets HasError instead of throwing.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

using DriverFilter.CommonTypes;

internal sealed class FileEventHandler : EventRecordBase
{
    // Methods.

    // Message cracker.
    protected override void ParsePayload(IntPtr data, int size, int bytes)
    {
        try
        {
            PortStatistics.IncrementCounter02();

            // Check that payload size matches the header size.
            if ((size - bytes) != Marshal.SizeOf(typeof(MessageHeader)))
            {
                // For example, with size 64 and bytes 24 the header must be exactly 40 bytes. With
                // any other remainder nothing is parsed and the record is marked failed.
                HasError = true;
                Logger.Write(StringDecoder.ResolveString(-1547225711), string.Concat(new string[] {
                    StringDecoder.ResolveString(-1547225850), size.ToString(CultureInfo.InvariantCulture),
                    StringDecoder.ResolveString(-1547225824), bytes.ToString(CultureInfo.InvariantCulture),
                    StringDecoder.ResolveString(-1547225636), Marshal.SizeOf(typeof(MessageHeader)).ToString(CultureInfo.InvariantCulture) }));
                return;
            }

            var fmt = (MessageHeader)Marshal.PtrToStructure(data, typeof(MessageHeader));
            if (fmt.mFI.mVersion == 1)
            {
                Details.Add(fmt.mFI.mUserID.ToString(CultureInfo.InvariantCulture));
                Details.Add(fmt.mFI.mGroupID.ToString(CultureInfo.InvariantCulture));
                Details.Add(fmt.mFI.mDomainID.ToString(CultureInfo.InvariantCulture));
                Details.Add(fmt.mFI.mSecurityID.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                // Unknown versions still add four entries, all the same placeholder, so Details
                // has the same count and positions as for version 1.
                Logger.Write(StringDecoder.ResolveString(-1547225711), StringDecoder.ResolveString(-1547225610));
                Details.Add(StringDecoder.ResolveString(-1547223897));
                Details.Add(StringDecoder.ResolveString(-1547223897));
                Details.Add(StringDecoder.ResolveString(-1547223897));
                Details.Add(StringDecoder.ResolveString(-1547223897));
            }

            // Choose the event type.
            if (IsFlagged)
            {
                // IsFlagged alone decides the type. PacketDispatcher later audits a Delete entry a
                // second time as Close.
                eventType = EventId.Delete;
            }
            else
            {
                eventType = EventId.Close;
            }
        }
        catch (Exception e)
        {
            Logger.Write(StringDecoder.ResolveString(-1547225711), StringDecoder.ResolveString(-1547225083) + e.ToString());
            HasError = true;
        }
    }
}
