/*
 * Decodes the operation record that follows a file event's header into an event type, a file id
 * and detail values for the log line. The base constructor calls ParsePayload once. It checks that
 * the payload is exactly one OperationRecord plus the name area, reads the record, and branches on
 * its operation code. Rename and link operations go through AddTargetName, which reads the target
 * name from the name area. For directories it may rebuild that name beside the parent folder with
 * ResolveRelativePath, and it stores the result as path and as two Details entries.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using DriverFilter;
using CommonTypes = DriverFilter.CommonTypes;

/// <summary>
/// Parses the operation-specific part of a file event message.
/// This class inherits and implements the EventRecordBase class.
/// </summary>
sealed internal class FileEventRecord : EventRecordBase
{
    #region Constructor

    /// <summary>
    /// All parsing happens in the base constructor, which calls ParsePayload before this empty body
    /// runs.
    /// </summary>
    internal FileEventRecord(IntPtr ptr, int ptrSize)
        : base(ptr, ptrSize)
    {
    }

    #endregion

    #region Methods
    /// <summary>
    /// Parses the operation record that follows the message header.
    /// </summary>
    /// <param name="ptr">Pointer to the operation record.</param>
    /// <param name="dataSize">An integer indicating the size of the data after the header. </param>
    /// <param name="fileNameLen">An integer indicating the length of file name. </param>
    protected override void ParsePayload(IntPtr ptr, int dataSize, int fileNameLen)
    {
        try
        {
            // Counted before validation, so malformed payloads are included in the count.
            PortStatistics.IncrementCounter08();

            int recordSize = Marshal.SizeOf(typeof(DriverProtocol.Structures.OperationRecord));
            // The payload must be exactly one operation record plus the name bytes. For example,
            // 120 bytes with a 40-byte name passes only if the record is 80 bytes.
            if (dataSize - fileNameLen != recordSize)
            {
                HasError = true;
                Logger.LogErrorToEventLog("Error (TreeParser_Irp_NT::Handler)",
                    StringDecoder.ResolveString(-1547225850) + dataSize.ToString(CultureInfo.InvariantCulture)
                    + StringDecoder.ResolveString(-1547225824) + fileNameLen.ToString(CultureInfo.InvariantCulture)
                    + StringDecoder.ResolveString(-1547225636) + recordSize.ToString(CultureInfo.InvariantCulture));
                return;
            }

            DriverProtocol.Structures.OperationRecord extra = (DriverProtocol.Structures.OperationRecord)Marshal.PtrToStructure(ptr, typeof(DriverProtocol.Structures.OperationRecord));
            // FileId is read before the switch because the disposition case tests it.
            FileId = extra.Context.FileId;

            // Codes 5 and 7 share AddTargetName, each with its own info block; any code not listed
            // leaves eventType unchanged.
            switch (extra.Operation)
            {
                case 5:
                    eventType = CommonTypes.EventId.CreateLink;
                    AddTargetName(ptr, fileNameLen, extra.LinkInfo.IsValid, extra.LinkInfo.ReplaceIfExists,
                        extra.LinkInfo.NameOffset, extra.LinkInfo.NameLength);
                    break;

                case 7:
                    eventType = CommonTypes.EventId.Rename;
                    AddTargetName(ptr, fileNameLen, extra.RenameInfo.IsValid, extra.RenameInfo.ReplaceIfExists,
                        extra.RenameInfo.NameOffset, extra.RenameInfo.NameLength);
                    break;

                case 2:
                    eventType = CommonTypes.EventId.SetBasicInformation;
                    // Ten values are added as new/old pairs: attributes first, then creation, last
                    // access, last write and change times.
                    if (extra.BasicInfo.IsValid == 1)
                    {
                        Details.Add(extra.BasicInfo.Attributes.ToString(CultureInfo.InvariantCulture));
                        Details.Add(extra.BasicInfo.OldAttributes.ToString(CultureInfo.InvariantCulture));
                        Details.Add(extra.BasicInfo.CreationTime.ToString(StringDecoder.ResolveString(-1547225149), CultureInfo.InvariantCulture));
                        Details.Add(extra.BasicInfo.OldCreationTime.ToString(StringDecoder.ResolveString(-1547225149), CultureInfo.InvariantCulture));
                        Details.Add(extra.BasicInfo.LastAccessTime.ToString(StringDecoder.ResolveString(-1547225149), CultureInfo.InvariantCulture));
                        Details.Add(extra.BasicInfo.OldLastAccessTime.ToString(StringDecoder.ResolveString(-1547225149), CultureInfo.InvariantCulture));
                        Details.Add(extra.BasicInfo.LastWriteTime.ToString(StringDecoder.ResolveString(-1547225149), CultureInfo.InvariantCulture));
                        Details.Add(extra.BasicInfo.OldLastWriteTime.ToString(StringDecoder.ResolveString(-1547225149), CultureInfo.InvariantCulture));
                        Details.Add(extra.BasicInfo.ChangeTime.ToString(StringDecoder.ResolveString(-1547225149), CultureInfo.InvariantCulture));
                        Details.Add(extra.BasicInfo.OldChangeTime.ToString(StringDecoder.ResolveString(-1547225149), CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        Logger.LogErrorToEventLog("Error (TreeParser_Irp_NT::Handler)", StringDecoder.ResolveString(-1547225141));
                        // Ten placeholders keep the detail count, and so the log field numbers,
                        // the same as for a valid record.
                        for (int idx = 0; idx < 10; idx++)
                        {
                            Details.Add("unknown");
                        }
                    }
                    break;

                case 3:
                    // A delete request with a nonzero FileId is reported as denied. For example,
                    // FileId 12 with DeleteFile 1 gives DeleteDenied, while FileId 0 gives
                    // SetDispositionInformation whatever DeleteFile holds.
                    if (FileId != 0 && extra.DispositionInfo.DeleteFile != 0)
                    {
                        eventType = CommonTypes.EventId.DeleteDenied;
                    }
                    else
                    {
                        eventType = CommonTypes.EventId.SetDispositionInformation;
                    }
                    break;

                case 1:
                case 4:
                case 6:
                case 8:
                    eventType = CommonTypes.EventId.SetOtherInformation;
                    break;

                default:
                    break;
            }
        }
        catch (Exception e)
        {
            Logger.LogErrorToEventLog("Error (TreeParser_Irp_NT::Handler)",
                   "Exception: " + e.ToString());
            HasError = true;
        }
    }

    // Reads the target name of a rename or link operation and records it.
    private void AddTargetName(IntPtr ptr, int fileNameLen, int isValid, int replaceIfExists, int nameOffset, int nameLength)
    {
        // Both values start as "unknown" so the two Details entries are added whichever check
        // below fails.
        string targetName = "unknown";
        string replaceFlag = "unknown";

        if (isValid == 1)
        {
            replaceFlag = replaceIfExists == 0 ? StringDecoder.ResolveString(-1547225284) : StringDecoder.ResolveString(-1547225292);
            // Negative values are rejected first so that the sum in the next check cannot pass the
            // bound by being negative.
            if (nameOffset >= 0 && nameLength >= 0)
            {
                // The name must lie inside the name area that follows the operation record.
                if (nameOffset + nameLength <= fileNameLen)
                {
                    IntPtr ptrName = new IntPtr(ptr.ToInt64() + Marshal.SizeOf(typeof(DriverProtocol.Structures.OperationRecord)) + nameOffset);
                    // The length is in bytes and the string is UTF-16, so 20 bytes are read as 10
                    // characters.
                    string name = Marshal.PtrToStringUni(ptrName, nameLength / 2);
                    if (!string.IsNullOrEmpty(name))
                    {
                        targetName = name;
                    }
                    else
                    {
                        Logger.LogErrorToEventLog("Error (TreeParser_Irp_NT::Handler)", StringDecoder.ResolveString(-1547226044));
                    }
                }
                else
                {
                    Logger.LogErrorToEventLog("Error (TreeParser_Irp_NT::Handler)",
                        "Tree data may not be valid. sourceFilePathOffset=" + nameOffset.ToString()
                        + ", sourceFilePathLen=" + nameLength.ToString()
                        + ", ptrSize=" + fileNameLen.ToString());
                }
            }
            else
            {
                Logger.LogErrorToEventLog("Error (TreeParser_Irp_NT::Handler)", StringDecoder.ResolveString(-1547226097));
            }
        }
        else
        {
            Logger.LogErrorToEventLog("Error (TreeParser_Irp_NT::Handler)", StringDecoder.ResolveString(-1547225308));
        }

        // For a directory, a trailing backslash is added and a bare name is placed beside the
        // folder given by rootPath. This also happens when targetName is still "unknown".
        if (IsDirectory && !targetName.EndsWith(@"\"))
        {
            targetName = ResolveRelativePath(rootPath, targetName + @"\");
        }

        // path holds the target name. Details receives the target and then the flag, which become
        // log fields 4 and 5.
        path = targetName;
        Details.Add(targetName);
        Details.Add(replaceFlag);
    }

    // Places a bare name next to the parent folder of the given path.
    private static string ResolveRelativePath(string parentPath, string name)
    {
        // Returns the name unchanged if either input is null or empty, if the name has more than
        // one segment, or if the parent has no backslash.
        string result = name;
        if (!string.IsNullOrEmpty(parentPath) && !string.IsNullOrEmpty(name))
        {
            // For example, parentPath C:\Data\Old\ and name New\ give one part. The trimmed
            // parent's last backslash is at index 7, so the result is C:\Data\New\.
            string[] parts = name.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 1)
            {
                string trimmed = parentPath.TrimEnd('\\');
                int lastBackslashIndex = trimmed.LastIndexOf('\\');
                if (lastBackslashIndex != -1)
                {
                    result = trimmed.Substring(0, lastBackslashIndex) + @"\" + name;
                }
            }
        }
        return result;
    }

    #endregion
}
