/*
 * Turns the result of a driver-reported create request into one event type. The body must be
 * exactly the size of FilterCreateMessageWriteableBody. From it, the completion status, the
 * outcome reported in ioStatus.information and the requested create disposition are combined, with
 * separate branches for success, a denied delete and other failures. The desired access, share
 * access and attribute values are then added to Details, and desiredAccess is also stored as
 * status.
 */
using System;
using System.Runtime.InteropServices;
using DriverDefinitions;
using DriverFilter.CommonTypes;
using System.Globalization;

/// <summary>
/// Create message data with the result of the operation
/// </summary>
sealed class FileEventHandler : EventRecordBase
{
    internal FileEventHandler(IntPtr data, int size) : base(data, size) { }

    /// <summary>
    /// NTSTATUS codes compared with ioStatus.status; unchecked lets these values, which exceed
    /// int.MaxValue, be stored as negative ints.
    /// </summary>
    private const int StatusAccessDenied = unchecked((int)0xC0000022);
    private const int StatusObjectNameNotFound = unchecked((int)0xC0000034);
    private const int StatusObjectPathNotFound = unchecked((int)0xC000003A);
    private const int StatusSharingViolation = unchecked((int)0xC0000043);
    /// <summary>
    /// Bit tested in desiredAccess to detect a request for delete access.
    /// </summary>
    private const int DeleteAccess = 0x00010000;
    private const int IgnoredCreateOptions = 0x00004000;

    /// <summary>
    /// Trying to process message body
    /// </summary>
    protected override void ParsePayload(IntPtr ptrMessageContent, int worderLength, int fullLength)
    {
        #region Read message body

        try
        {
            PortStatistics.IncrementCounter03();
            if (worderLength - fullLength != Marshal.SizeOf(typeof(FilterCreateMessageWriteableBody)))
            {
                HasError = true;
                Logger.Write("log_CreateMessageWriteableTransitionTypeNull", "log_CreateMessageWriteableTransitionBufferSizeDoesNotCorrespond" + worderLength.ToString(CultureInfo.InvariantCulture) + "log_CreateMessageWriteableTransitionHeaderSize" + fullLength.ToString(CultureInfo.InvariantCulture) + "log_CreateMessageWriteableStructureSize" + Marshal.SizeOf(typeof(FilterCreateMessageWriteableBody)).ToString(CultureInfo.InvariantCulture));
                return;
            }

            FilterCreateMessageWriteableBody readBody = (FilterCreateMessageWriteableBody)
            Marshal.PtrToStructure((IntPtr)ptrMessageContent, typeof(FilterCreateMessageWriteableBody));

            // FileId holds the raw completion status, so zero means the create succeeded and any
            // other value is handled as a failure below.
            FileId = readBody.ioStatus.status;

            bool objectMissing = false;
            int result = readBody.ioStatus.status;
            // The name-not-found and path-not-found NTSTATUS codes and the plain values 2 and 3
            // all count as a missing object; this only matters for failed open-or-create requests.
            if (result == StatusObjectNameNotFound || result == StatusObjectPathNotFound || result == 2 || result == 3)
                objectMissing = true;

            // result of the create operation
            bool objectExisted;
            // Outcome reported for the create; an unknown value is logged and treated as not
            // existing.
            switch (readBody.ioStatus.information)
            {
                case 2: // created
                case 5: // does not exist
                    objectExisted = false;
                    break;
                case 1: // opened
                case 3: // overwritten
                case 4: // exists
                    objectExisted = true;
                    break;
                case 0: // superseded
                    objectExisted = false;
                    break;
                default:
                    objectExisted = false;
                    Logger.Write("log_CreateMessageWriteableTransitionTypeNull", StringDecoder.ResolveString(-1547225512) + readBody.ioStatus.information.ToString(CultureInfo.InvariantCulture));
                    break;
            }

            // requested create disposition
            bool openOnly = false;
            bool createOnly = false;
            bool openOrCreate = false;
            // Each known disposition falls into exactly one of three groups, and an unknown value
            // is treated as open-or-create.
            switch (readBody.createFileParameters.disposition)
            {
                case 1: // open
                case 4: // overwrite
                    openOnly = true;
                    break;
                case 2: // create
                    createOnly = true;
                    break;
                case 0: // supersede
                case 3: // open if
                case 5: // overwrite if
                    openOrCreate = true;
                    break;
                default:
                    openOrCreate = true;
                    Logger.Write("log_CreateMessageWriteableTransitionTypeNull", StringDecoder.ResolveString(-1547225477) + readBody.createFileParameters.options.ToString(CultureInfo.InvariantCulture));
                    break;
            }

            // On success an open-only request is OpenExisting and a create-only request is
            // CreateIfNotExists, and a mismatching outcome is only logged. For example,
            // disposition 3 with information 2 (created) gives CreateIfNotExists.
            if (FileId == 0)
            {
                if (openOnly)
                {
                    eventType = EventId.OpenExisting;
                    if (!objectExisted)
                        Logger.Write("log_CreateMessageWriteableTransitionTypeNull", StringDecoder.ResolveString(-1547225597) + readBody.createFileParameters.disposition.ToString(CultureInfo.InvariantCulture) + StringDecoder.ResolveString(-1547225564) + readBody.ioStatus.information.ToString());
                }
                if (createOnly)
                {
                    eventType = EventId.CreateIfNotExists;
                    if (objectExisted)
                        Logger.Write("log_CreateMessageWriteableTransitionTypeNull", StringDecoder.ResolveString(-1547225597) + readBody.createFileParameters.disposition.ToString(CultureInfo.InvariantCulture) + StringDecoder.ResolveString(-1547225564) + readBody.ioStatus.information.ToString());
                }
                if (openOrCreate)
                {
                    if (objectExisted)
                        eventType = EventId.OpenExisting;
                    else
                        eventType = EventId.CreateIfNotExists;
                }
            }
            else if ((readBody.accessAttributes.desiredAccess & DeleteAccess) != 0 &&
                     (FileId == StatusSharingViolation || FileId == StatusAccessDenied || readBody.ioStatus.information == 5L))
            {
                // Any failure where delete access was requested becomes DeleteDenied, whatever the
                // disposition, when the status is a sharing violation or access denied or the
                // outcome was does-not-exist. For example, desiredAccess 0x00010001 with status
                // 0xC0000022 gives DeleteDenied.
                eventType = EventId.DeleteDenied;
            }
            else
            {
                // Other failures map by disposition. An open-or-create request counts as a denied
                // open only when the object was missing; e.g. disposition 3 with status 0xC0000034
                // gives OpenExistingDenied.
                if (openOnly)
                    eventType = EventId.OpenExistingDenied;
                if (createOnly)
                    eventType = EventId.CreateIfNotExistsDenied;
                if (openOrCreate)
                {
                    if (objectMissing)
                        eventType = EventId.OpenExistingDenied;
                    else
                        eventType = EventId.CreateIfNotExistsDenied;
                }
            }

            // Checked last so it overrides every choice above, but only when options equals the
            // constant exactly; any further option bit prevents the match.
            if (readBody.createFileParameters.options == IgnoredCreateOptions)
                eventType = EventId.Ignore;

            // status receives the requested access mask, not the completion code, which is in
            // FileId.
            status = readBody.accessAttributes.desiredAccess;

            // Details gets three values in a fixed order: desired access, share access, file
            // attributes.
            Details.Add(readBody.accessAttributes.desiredAccess.ToString(CultureInfo.InvariantCulture));
            Details.Add(readBody.accessAttributes.shareAccess.ToString(CultureInfo.InvariantCulture));
            Details.Add(readBody.accessAttributes.fileAttributes.ToString(CultureInfo.InvariantCulture));
        }
        catch (Exception e)
        {
            Logger.Write("log_CreateMessageWriteableTransitionTypeNull", "log_CreateMessageWriteableTransitionTypeNull" + e.ToString());
            HasError = true;
        }
        #endregion
    }
}
