/*
 * Holds the user-side settings for the file system filter driver in static fields. On
 * SendConfiguration it packs them into a DriverConfig placed directly after a DriverMessageHeader
 * in one unmanaged block and sends that block through the port from DriverPort.GetPort. The
 * setters only change fields, and nothing reaches the driver until SendConfiguration runs, so
 * callers set event ids, sizes and flags first and send afterwards. The event id list decides the
 * operation flags: a null, empty or failed list switches on every flag the method sets, and
 * otherwise each selectable flag follows whether its event id is present.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.ServiceProcess;
using DriverFilter.CommonTypes;
using System.Collections.Generic;
using DriverMessageHeader = DriverProtocol.Structures.DriverMessageHeader;
using DriverConfig = DriverProtocol.Structures.DriverConfig;

static class DriverConfigurator
{
    #region Fields
    /// <summary>
    /// Defaults to 16 * 1024 = 16384. It is read back only by GetReplyBufferSize and is not part of
    /// the message SendConfiguration builds.
    /// </summary>
    private static int logDestinationsMax = 16 * 1024;

    /// <summary>
    /// Sent to the driver as request_size_in_bytes. Defaults to 16384 and is changed only by
    /// SetMessageBufferSize with a positive value.
    /// </summary>
    private static int logDestinationsCount = 16 * 1024;

    /// <summary>
    /// Event ids chosen by SetEventIds. They are consulted only with Contains, so duplicates change
    /// nothing.
    /// </summary>
    private static List<EventId> addEventsIds = new List<EventId>();

    /// <summary>
    /// True means all-events mode, in which SendConfiguration turns every operation flag on and
    /// ignores addEventsIds. It starts true, so a send before any SetEventIds call enables
    /// everything.
    /// </summary>
    private static bool eventsIdsLock = true;

    /// <summary>
    /// When true, write and post operations are sent as disabled, but only while eventsIdsLock is
    /// false. All-events mode sets them back to 1.
    /// </summary>
    private static bool noHeader = false;

    /// <summary>
    /// Copied into allow_kernel_to_user_buffer_copy as 1 or 0.
    /// </summary>
    private static bool allowSetBuffers = false;

    /// <summary>
    /// Only stored and returned by the processing accessors; SendConfiguration does not read it.
    /// </summary>
    private static bool disableFunctions = false;
    #endregion Fields

    #region Methods
    internal static void SetEventIds(ICollection<EventId> eventsIds)
    {
        // Cleared first so ids from an earlier call never carry over, even when the new collection
        // is empty or the copy fails.
        addEventsIds.Clear();
        // Null or empty selects all-events mode rather than a selection that would switch the
        // selectable flags off.
        if (eventsIds == null || eventsIds.Count == 0)
        {
            eventsIdsLock = true;
        }
        else
        {
            try
            {
                addEventsIds.AddRange(eventsIds);
                eventsIdsLock = false;
            }
            catch (Exception ex)
            {
                Logger.WriteLog(StringDecoder.ResolveString(-1547228677), StringDecoder.ResolveString(-1547225083) + ex.ToString());
                // A failed copy falls back to all-events mode, in which whatever addEventsIds
                // holds is ignored.
                eventsIdsLock = true;
            }
        }
    }

    internal static bool GetTraceEnabled()
    {
        return allowSetBuffers;
    }

    internal static void SetTraceEnabled(bool value)
    {
        allowSetBuffers = value;
    }

    internal static bool GetProcessingEnabled()
    {
        return disableFunctions;
    }

    internal static void SetProcessingEnabled(bool value)
    {
        disableFunctions = value;
    }

    internal static void SetDisableCollection(bool value)
    {
        noHeader = value;
    }

    internal static int GetReplyBufferSize()
    {
        return logDestinationsMax;
    }

    internal static void SetReplyBufferSize(int value)
    {
        // Zero and negative values are ignored, keeping the previous size.
        if (value > 0)
        {
            logDestinationsMax = value;
        }
    }

    internal static void SetMessageBufferSize(int value)
    {
        if (value > 0)
        {
            logDestinationsCount = value;
        }
    }

    internal static void SendConfiguration()
    {
        DriverConfig proto;
        // Header and config travel in one contiguous block. For example, a 16-byte header and a
        // 40-byte config would give controlSize 56, which also becomes the header's data_size.
        int controlSize = Marshal.SizeOf(typeof(DriverMessageHeader)) + Marshal.SizeOf(typeof(DriverConfig));
        IntPtr controlData = IntPtr.Zero;
        try
        {
            controlData = Marshal.AllocHGlobal(controlSize);
        }
        catch (Exception ex)
        {
            Logger.WriteLog(StringDecoder.ResolveString(-1547228788), StringDecoder.ResolveString(-1547225083) + ex.ToString());
            // Nothing has been allocated yet, so returning here leaves nothing to free.
            return;
        }
        IntPtr control = IntPtr.Zero;
        try
        {
            control = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
        }
        catch (Exception ex)
        {
            Logger.WriteLog(StringDecoder.ResolveString(-1547228788), StringDecoder.ResolveString(-1547225083) + ex.ToString());
            // Frees the first block before giving up, so a failure here leaves no allocation
            // behind.
            if (controlData != IntPtr.Zero) Marshal.FreeHGlobal(controlData);
            return;
        }

        try
        {
            proto = new DriverConfig();
            proto.request_size_in_bytes = logDestinationsCount;
            proto.allow_kernel_to_user_buffer_copy =
                    allowSetBuffers ? (byte)1 : (byte)0;
            // Create and set-information operations are enabled in every mode.
            proto.filter_flags.create_operations_enabled = 1;
            proto.filter_flags.set_information_operations_enabled = 1;
            if (noHeader)
            {
                proto.filter_flags.write_operations_enabled = 0;
                proto.filter_flags.post_operations_enabled = 0;
            }
            else
            {
                proto.filter_flags.write_operations_enabled = 1;
                proto.filter_flags.post_operations_enabled = 1;
            }

            // All-events mode overrides the write and post choice made from noHeader just above.
            if (eventsIdsLock)
            {
                proto.filter_flags.close_operations_enabled = 1;
                proto.filter_flags.delete_operations_enabled = 1;
                proto.filter_flags.write_operations_enabled = 1;
                proto.filter_flags.post_operations_enabled = 1;
                proto.filter_flags.set_permissions_operations_enabled = 1;
                proto.filter_flags.set_extended_attributes_operations_enabled = 1;
                proto.filter_flags.query_extended_attributes_operations_enabled = 1;
                proto.filter_flags.query_permissions_operations_enabled = 1;
                proto.filter_flags.query_information_operations_enabled = 1;
            }
            else
            {
                // Close and delete share one switch: either id enables both, so a list holding
                // only Delete also turns close operations on.
                if (addEventsIds.Contains(EventId.Close) ||
                    addEventsIds.Contains(EventId.Delete))
                {
                    proto.filter_flags.close_operations_enabled = 1;
                    proto.filter_flags.delete_operations_enabled = 1;
                }
                else
                {
                    proto.filter_flags.close_operations_enabled = 0;
                    proto.filter_flags.delete_operations_enabled = 0;
                }

                if (addEventsIds.Contains(EventId.SetSecurity))
                {
                    proto.filter_flags.set_permissions_operations_enabled = 1;
                }
                else
                {
                    proto.filter_flags.set_permissions_operations_enabled = 0;
                }

                if (addEventsIds.Contains(EventId.SetEA))
                {
                    proto.filter_flags.set_extended_attributes_operations_enabled = 1;
                }
                else
                {
                    proto.filter_flags.set_extended_attributes_operations_enabled = 0;
                }

                if (addEventsIds.Contains(EventId.QueryEA))
                {
                    proto.filter_flags.query_extended_attributes_operations_enabled = 1;
                }
                else
                {
                    proto.filter_flags.query_extended_attributes_operations_enabled = 0;
                }

                if (addEventsIds.Contains(EventId.QuerySecurity))
                {
                    proto.filter_flags.query_permissions_operations_enabled = 1;
                }
                else
                {
                    proto.filter_flags.query_permissions_operations_enabled = 0;
                }

                if (addEventsIds.Contains(EventId.QueryInformation))
                {
                    proto.filter_flags.query_information_operations_enabled = 1;
                }
                else
                {
                    proto.filter_flags.query_information_operations_enabled = 0;
                }
            }

            // With no port, or one that is not connected, the settings are only logged and not
            // sent. The fields keep their values for a later call.
            FilterPort drv = DriverPort.GetPort();
            if (drv == null ||
                drv.IsConnected() == false)
            {
                Logger.WriteLog(StringDecoder.ResolveString(-1547228788), StringDecoder.ResolveString(-1547228578));
            }
            else
            {
                DriverMessageHeader setBuffersInfo = new DriverMessageHeader();
                setBuffersInfo.message_type = 667;
                setBuffersInfo.data_size = controlSize;
                setBuffersInfo.message_id = 112;
                // Takes the next number from DriverPort's shared counter, so each sent message
                // gets a distinct value.
                setBuffersInfo.log_source_id = DriverPort.NextSequence();
                Marshal.StructureToPtr(setBuffersInfo, controlData, false);
                // The config is written right after the header, at controlData plus the header
                // size, which matches how controlSize was summed.
                IntPtr pControl = new IntPtr(((IntPtr)controlData).ToInt64() + Marshal.SizeOf(typeof(DriverMessageHeader)));
                Marshal.StructureToPtr(proto, pControl, false);

                // Sends the whole block, header included, because data_size was set to
                // controlSize.
                drv.SendMessage(controlData, (uint)setBuffersInfo.data_size);

                Logger.WriteLog(StringDecoder.ResolveString(-1547228571), string.Format(StringDecoder.ResolveString(-1547228667),
                    proto.request_size_in_bytes,
                    proto.filter_flags.create_operations_enabled,
                    proto.filter_flags.close_operations_enabled,
                    proto.filter_flags.delete_operations_enabled,
                    proto.filter_flags.write_operations_enabled,
                    proto.filter_flags.post_operations_enabled,
                    proto.filter_flags.query_information_operations_enabled,
                    proto.filter_flags.set_information_operations_enabled,
                    proto.filter_flags.query_extended_attributes_operations_enabled,
                    proto.filter_flags.set_extended_attributes_operations_enabled,
                    proto.filter_flags.query_permissions_operations_enabled,
                    proto.filter_flags.set_permissions_operations_enabled));
            }
        }
        catch (Exception ex)
        {
            // A failure while building or sending is logged and falls through to the frees below
            // instead of returning, so both blocks are released on every path past the
            // allocations.
            Logger.WriteLog(StringDecoder.ResolveString(-1547228571), StringDecoder.ResolveString(-1547225083) + ex.ToString());
        }

        if (control != IntPtr.Zero) Marshal.FreeHGlobal(control);
        if (controlData != IntPtr.Zero) Marshal.FreeHGlobal(controlData);
    }
    #endregion Methods
}
