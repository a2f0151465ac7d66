/*
 * Parses the body of a driver message for EventRecordBase. It checks that the bytes after the
 * header have exactly the size of FilterCreateMessageBody, copies that structure out of unmanaged
 * memory, adds four header values to Details, and then picks the event type from IsFlagged.
 */
using System;
using System.Runtime.InteropServices;
using DriverDefinitions;
using DriverFilter.CommonTypes;
using System.Globalization;

sealed class ProcessEventHandler : EventRecordBase
{
    internal ProcessEventHandler(IntPtr data, int size) : base(data, size) { }

    /// <summary>
    /// Trying to process message body
    /// </summary>
    protected override void ParsePayload(IntPtr ptrMessageContent, int worderLength, int fullLength)
    {
        #region Read body

        try
        {
            PortStatistics.IncrementCounter01();

            // The body length is the total length minus the header length; e.g. 72 bytes in all
            // with a 40-byte header passes only if the structure is 32 bytes. Any mismatch marks
            // the record as failed and returns without setting eventType.
            if (worderLength - fullLength != Marshal.SizeOf(typeof(FilterCreateMessageBody)))
            {
                HasError = true;
                Logger.Write("log_CreateMessageTransitionTypeNull", "log_CreateMessageTransitionBufferSizeDoesNotCorrespond" + worderLength.ToString(CultureInfo.InvariantCulture) + "log_CreateMessageTransitionHeaderSize" + fullLength.ToString(CultureInfo.InvariantCulture) + "log_CreateMessageTransitionStructureSize" + Marshal.SizeOf(typeof(FilterCreateMessageBody)).ToString(CultureInfo.InvariantCulture));
                return;
            }

            FilterCreateMessageBody readBody = (FilterCreateMessageBody)
            Marshal.PtrToStructure((IntPtr)ptrMessageContent, typeof(FilterCreateMessageBody));

            // Details always receives four entries: pid, action count, sequence number and thread
            // id in that order, or four identical placeholders for any other structure version.
            // The count and positions of the entries therefore do not depend on the version.
            if (readBody.filterMessageHeader.structureVersion == 1)
            {
                // FilterMessageHeader
                Details.Add(readBody.filterMessageHeader.pid.ToString(CultureInfo.InvariantCulture));
                Details.Add(readBody.filterMessageHeader.actionCount.ToString(CultureInfo.InvariantCulture));
                Details.Add(readBody.filterMessageHeader.sequenceNumber.ToString(CultureInfo.InvariantCulture));
                Details.Add(readBody.filterMessageHeader.threadId.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                Logger.Write("log_CreateMessageTransitionTypeNull", "log_CreateMessageTransitionVersionsNotEqual");

                Details.Add(StringDecoder.ResolveString(-1547223897));
                Details.Add(StringDecoder.ResolveString(-1547223897));
                Details.Add(StringDecoder.ResolveString(-1547223897));
                Details.Add(StringDecoder.ResolveString(-1547223897));
            }

            // IsFlagged comes from the base record: when set the event is Delete, otherwise Close.
            if (IsFlagged) // Send event
                eventType = EventId.Delete;
            else
                eventType = EventId.Close;
        }
        catch (Exception e)
        {
            Logger.Write("log_CreateMessageTransitionTypeNull", "log_CreateMessageTransitionTypeNull" + e.ToString());
            HasError = true;
        }
        #endregion
    }
}
