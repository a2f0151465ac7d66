/*
 * Handles a driver message that carries only a header: any body bytes beyond the header mark the
 * record as failed, otherwise the event is QuerySecurity.
 */
using System;
using DriverFilter.CommonTypes;
using System.Globalization;

// This file contains the implementation of work with Security messages

/// <summary>
/// Security message data
/// </summary>
sealed class SecurityEventHandler : EventRecordBase
{
    internal SecurityEventHandler(IntPtr data, int size) : base(data, size) { }

    /// <summary>
    /// Trying to process message body
    /// </summary>
    protected override void ParsePayload(IntPtr ptrMessageContent, int worderLength, int fullLength)
    {
        #region Read message body

        try
        {
            PortStatistics.IncrementCounter06();
            // The body must be empty, so the total length has to equal the header length. For
            // example, 40 and 40 passes, while 48 and 40 fails without setting eventType.
            if (worderLength - fullLength != 0)
            {
                HasError = true;
                Logger.Write("log_CreateMessageWriteableTransitionTypeNull", "log_CreateMessageWriteableTransitionBufferSizeDoesNotCorrespond" + worderLength.ToString(CultureInfo.InvariantCulture) + "log_CreateMessageWriteableTransitionHeaderSize" + fullLength.ToString(CultureInfo.InvariantCulture) + StringDecoder.ResolveString(-1547225399));
                return;
            }

            // No Details are added for this event type.
            eventType = EventId.QuerySecurity;
        }
        catch (Exception e)
        {
            Logger.Write("log_CreateMessageWriteableTransitionTypeNull", "log_CreateMessageWriteableTransitionTypeNull" + e.ToString());
            HasError = true;
        }

        #endregion
    }
}
