/*
 * Turns one raw driver message buffer into an event record that can be written as a single log
 * line ending in CRLF. The constructor reads a fixed header from the start of the buffer and
 * resolves the device and volume paths, the directory and flag bits, the user's SID and the
 * process id. It warms the account and process caches, then passes the bytes after the header to
 * the subclass's ParsePayload for the operation-specific part. Failures set HasError and are
 * logged rather than thrown. BuildLogLine later reads these fields, looks up user and process
 * names lazily, and escapes each text field with EncodeString.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Globalization;
using DriverFilter;
using CommonTypes = DriverFilter.CommonTypes;

/// <summary>
/// Subclasses supply ParsePayload, which the base constructor calls last. An override therefore
/// runs before the subclass's own constructor body, but it sees every header field already set.
/// </summary>
abstract internal class EventRecordBase
{
    #region Fields

    /// <summary>
    /// Set instead of throwing when the buffer is shorter than the header, the name range reaches
    /// past the buffer, or any parsing step throws. Fields assigned before the failure keep their
    /// values.
    /// </summary>
    internal bool HasError;
    protected int ProcessId;
    protected FilterHelpers.EventTimestamp Timestamp;
    protected CommonTypes.DeviceType deviceType;
    protected bool IsDirectory;
    protected bool IsFlagged;
    protected int Sequence;
    protected SecurityIdentifier userSid;
    protected CommonTypes.EventId eventType;
    protected int FileId;
    protected int status = -1;
    /// <summary>
    /// Empty unless a subclass sets it, as FileEventRecord does for rename and link targets.
    /// </summary>
    protected string path = string.Empty;
    /// <summary>
    /// Extra values a subclass appends in order; BuildLogLine writes them as numbered fields
    /// starting at 4.
    /// </summary>
    protected List<string> Details = new List<string>();
    protected string rootPath = string.Empty;
    protected string volumePath = string.Empty;
    /// <summary>
    /// userName, processName and processPath start empty and are filled by their getters on first
    /// request. Empty means not looked up yet, and a failed lookup stores "unknown" so it is not
    /// retried.
    /// </summary>
    protected string userName = string.Empty;
    protected string processName = string.Empty;
    protected string processPath = string.Empty;
    #endregion

    #region Constructor

    internal EventRecordBase(IntPtr ptr, int ptrSize)
    {
        try
        {
            // A buffer shorter than the fixed header cannot be read at all, so the record is
            // marked failed before any read.
            if (ptrSize < Marshal.SizeOf(typeof(DriverProtocol.Structures.MessageHeader2)))
            {
                Logger.LogErrorToEventLog("Error (TreeParser::TreeParser)",
                    "The size of the tree data is less than the size of the tree header structure.");

                HasError = true;
                return;
            }

            DriverProtocol.Structures.MessageHeader2 cHeader = (DriverProtocol.Structures.MessageHeader2)Marshal.PtrToStructure(ptr, typeof(DriverProtocol.Structures.MessageHeader2));

            // The place where the data of the file name begins.
            IntPtr ptrFileName = (IntPtr)(ptr.ToInt64()
                + Marshal.SizeOf(typeof(DriverProtocol.Structures.MessageHeader2)) + cHeader.FileNameOffset);

            // Rejects a name range that ends past the buffer, e.g. offset 40 plus length 80
            // against a 100-byte buffer gives 120 > 100.
            if (cHeader.FileNameOffset + cHeader.FileNameLength > ptrSize)
            {
                Logger.LogErrorToEventLog("Error (TreeParser::TreeParser)",
                    "Tree data might not be valid. fileNameOffset=" + cHeader.FileNameOffset.ToString()
                + ", fileNameLen=" + cHeader.FileNameLength.ToString()
                + ", ptrSize=" + ptrSize.ToString());
                HasError = true;
                return;
            }

            // Only volume devices have their path read. Other devices, or an empty read, get
            // "unknown" for both paths, while a failed device-to-volume conversion sets only
            // volumePath to "unknown".
            if (cHeader.Device.IsVolumeDevice == 1)
            {
                rootPath = FilterHelpers.PathConverter.ReadUnicodeString(cHeader.Device, ptrFileName, cHeader.FileNameLength);

                if (!string.IsNullOrEmpty(rootPath))
                {
                    volumePath = FilterHelpers.PathConverter.ConvertDevicePath(cHeader.Device, rootPath);
                    if (string.IsNullOrEmpty(volumePath))
                    {
                        volumePath = "unknown";
                    }
                }
                else
                {
                    rootPath = "unknown";
                    volumePath = "unknown";
                }
            }
            else
            {
                rootPath = "unknown";
                volumePath = "unknown";
            }
            // Drops any trailing NUL characters from both paths before they are compared or
            // extended below.
            rootPath = rootPath.TrimEnd('\0');
            volumePath = volumePath.TrimEnd('\0');

            ProcessId = cHeader.ProcessId;
            Timestamp = new FilterHelpers.EventTimestamp(cHeader.Time);
            deviceType = FilterHelpers.DeviceTypeResolver.ResolveDeviceType(cHeader.DeviceType);

            if (cHeader.Flags.IsDirectory == 1)
            {
                IsDirectory = true;
            }
            else
            {
                IsDirectory = false;
            }

            // Directory paths get one trailing backslash, but the "unknown" placeholder is left
            // without one.
            if (IsDirectory == true)
            {
                if (!string.IsNullOrEmpty(volumePath) && !volumePath.EndsWith(@"\")
                    && String.Compare(volumePath, "unknown", StringComparison.OrdinalIgnoreCase) != 0)
                {
                    volumePath += @"\";
                }
                if (!string.IsNullOrEmpty(rootPath) && !rootPath.EndsWith(@"\")
                    && String.Compare(rootPath, "unknown", StringComparison.OrdinalIgnoreCase) != 0)
                {
                    rootPath += @"\";
                }
            }

            IsFlagged = cHeader.Flags.IsFlagged == 1;
            Sequence = cHeader.Flags.Sequence;

            // The SID reader also receives the name area, this record's runtime type and the root
            // path. A null result skips account caching and later prints as "unknown".
            userSid = FilterHelpers.SidReader.ReadSecurityIdentifier(cHeader.Sid, ptrFileName, cHeader.FileNameLength, GetType(), rootPath);
            if (userSid != null)
            {
                AccountNameCache.CacheAccountName(userSid);
            }

            // Filled here so that GetUserName, GetProcessName and GetProcessPath can later read
            // these caches by SID and process id.
            ProcessCache.CacheProcess(ProcessId);

            // Must run last, because overrides such as FileEventRecord's read IsDirectory and
            // rootPath. The pointer and size skip the header, so dataSize counts everything after
            // it, including the name area.
            ParsePayload(IntPtr.Add(ptr, Marshal.SizeOf(typeof(DriverProtocol.Structures.MessageHeader2))),
                ptrSize - Marshal.SizeOf(typeof(DriverProtocol.Structures.MessageHeader2)), cHeader.FileNameLength);
        }
        catch (Exception e)
        {
            Logger.LogErrorToEventLog("Error (TreeParser::TreeParser)", "Exception: " + e.ToString());
            HasError = true;
        }

        return;
    }

    #endregion
    #region abstract method
    /// <summary>
    /// Receives the bytes after the header and the header's name length. FileEventRecord's version
    /// sets eventType, FileId, path and Details, and reports problems through HasError.
    /// </summary>
    protected abstract void ParsePayload(IntPtr ptr, int dataSize, int fileNameLen);
    #endregion

    #region Methods (accessors)

    internal int GetStatus()
    {
        return status;
    }

    internal string GetPath()
    {
        return path;
    }

    internal CommonTypes.DeviceType GetDeviceType()
    {
        return deviceType;
    }

    internal CommonTypes.EventId GetEventType()
    {
        return eventType;
    }

    internal SecurityIdentifier GetUserSid()
    {
        return userSid;
    }

    internal string GetRootPath()
    {
        return rootPath;
    }

    internal string GetVolumePath()
    {
        return volumePath;
    }

    /// <summary>
    /// Replaces whatever type ParsePayload chose.
    /// </summary>
    internal void SetEventType(CommonTypes.EventId eventId)
    {
        eventType = eventId;
    }

    /// <summary>
    /// When DriverConfigurator.GetProcessingEnabled() is true, no account lookup is made and the
    /// name is "unknown"; BuildLogLine leaves the user name field out in that case. The result is
    /// stored, so the decision is made once per record.
    /// </summary>
    internal string GetUserName()
    {
        if (string.IsNullOrEmpty(userName))
        {
            if (DriverConfigurator.GetProcessingEnabled())
            {
                userName = "unknown";
            }
            else
            {
                userName = AccountNameCache.GetAccountName(userSid);
                if (string.IsNullOrEmpty(userName))
                {
                    userName = "unknown";
                }
            }
        }
        return userName;
    }

    /// <summary>
    /// Fills both processName and processPath from one cache lookup, so a later GetProcessPath call
    /// returns without a second lookup. A missing cache entry or empty values become "unknown".
    /// </summary>
    internal string GetProcessName()
    {
        if (string.IsNullOrEmpty(processName))
        {
            ProcessCache.CachedProcess processData = ProcessCache.GetCachedProcess(ProcessId);
            if (processData == null)
            {
                processName = "unknown";
                processPath = "unknown";
                Logger.LogErrorToEventLog(StringDecoder.ResolveString(-1547226659), StringDecoder.ResolveString(-1547226631));
            }
            else
            {
                processName = processData.ProcessName;
                processPath = processData.ModulePath;
                if (string.IsNullOrEmpty(processName))
                {
                    processName = "unknown";
                }
                if (string.IsNullOrEmpty(processPath))
                {
                    processPath = "unknown";
                }
            }
        }
        return processName;
    }

    /// <summary>
    /// Mirrors GetProcessName and differs only in the logged message and the field returned.
    /// </summary>
    internal string GetProcessPath()
    {
        if (string.IsNullOrEmpty(processPath))
        {
            ProcessCache.CachedProcess processData = ProcessCache.GetCachedProcess(ProcessId);
            if (processData == null)
            {
                processName = "unknown";
                processPath = "unknown";
                Logger.LogErrorToEventLog(StringDecoder.ResolveString(-1547226733), StringDecoder.ResolveString(-1547226631));
            }
            else
            {
                processName = processData.ProcessName;
                processPath = processData.ModulePath;
                if (string.IsNullOrEmpty(processName))
                {
                    processName = "unknown";
                }
                if (string.IsNullOrEmpty(processPath))
                {
                    processPath = "unknown";
                }
            }
        }
        return processPath;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Writes a timestamp, a marker, then fields in fixed order with every text value passed
    /// through EncodeString, then the Details values, then CRLF. Any exception yields an empty
    /// string rather than a partial line.
    /// </summary>
    internal string BuildLogLine()
    {
        string ret;

        try
        {
            string str = string.Empty;
            // Device types other than the four named ones print as "Unknown".
            switch (deviceType)
            {
                case CommonTypes.DeviceType.Local:
                    str = @"Local";
                    break;
                case CommonTypes.DeviceType.Removable:
                    str = @"Removable";
                    break;
                case CommonTypes.DeviceType.Network:
                    str = @"Network";
                    break;
                case CommonTypes.DeviceType.Optical:
                    str = @"Optical";
                    break;
                default:
                    str = @"Unknown";
                    break;
            }

            StringBuilder builder = new StringBuilder();
            // Milliseconds and the last four digits of the timestamp identifier run together. For
            // example, 7 ms with identifier 123456 gives ".0073456", followed by a tab.
            builder.Append(string.Format(CultureInfo.InvariantCulture,
                "{0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}.{6:D3}{7:D4}\t",
                Timestamp.Timestamp.Year, Timestamp.Timestamp.Month, Timestamp.Timestamp.Day,
                Timestamp.Timestamp.Hour, Timestamp.Timestamp.Minute, Timestamp.Timestamp.Second,
                Timestamp.Timestamp.Millisecond, (int)(Timestamp.Identifier % 10000)));
            // Logger2.AppendRecord replaces this same resolved string with the running sequence
            // number, so the two must stay identical.
            builder.Append(StringDecoder.ResolveString(-1547224990));
            builder.Append(string.Format(CultureInfo.InvariantCulture, StringDecoder.ResolveString(-1547226496), (Int16)GetEventType()));
            builder.Append(string.Format(CultureInfo.InvariantCulture, StringDecoder.ResolveString(-1547226442), EncodeString(MachineNameCache.GetMachineName())));
            builder.Append(string.Format(CultureInfo.InvariantCulture, StringDecoder.ResolveString(-1547226458), EncodeString(userSid != null ? userSid.Value : "unknown")));
            // The user name field is omitted entirely when processing is enabled, matching
            // GetUserName's shortcut.
            if (!DriverConfigurator.GetProcessingEnabled())
            {
                builder.Append(string.Format(CultureInfo.InvariantCulture, StringDecoder.ResolveString(-1547226283), EncodeString(GetUserName())));
            }
            // Only the process path is written; calling GetProcessPath also fills processName.
            builder.Append(string.Format(CultureInfo.InvariantCulture, StringDecoder.ResolveString(-1547226299), EncodeString(GetProcessPath())));
            builder.Append(string.Format(CultureInfo.InvariantCulture, StringDecoder.ResolveString(-1547226256), FileId));
            builder.Append(string.Format(CultureInfo.InvariantCulture, StringDecoder.ResolveString(-1547226264), EncodeString(str)));
            builder.Append(string.Format(CultureInfo.InvariantCulture, StringDecoder.ResolveString(-1547226344), EncodeString(GetRootPath())));
            builder.Append(string.Format(CultureInfo.InvariantCulture, StringDecoder.ResolveString(-1547226360), IsDirectory == true ? 1 : 0));

            // Detail fields are numbered from 4, so a rename's target and replace flag become
            // fields 4 and 5.
            for (int idx = 0; idx < Details.Count; idx++)
            {
                builder.Append(string.Format(CultureInfo.InvariantCulture, StringDecoder.ResolveString(-1547226312), idx + 4, EncodeString(Details[idx])));
            }

            builder.Append("\r\n");
            ret = builder.ToString();
        }
        catch (Exception e)
        {
            Logger.LogErrorToEventLog(StringDecoder.ResolveString(-1547226156),
                   "Exception Data: " + e.ToString());
            ret = string.Empty;
        }

        return ret;
    }

    /// <summary>
    /// Each target character is replaced by escape text formatted from its character code, e.g. 35
    /// for '#' and 58 for ':', with any spaces in that formatted text turned into '0'.
    /// </summary>
    private static string EncodeString(string str)
    {
        // Escapes the characters that have a special meaning in the log line.
        string encString = str;
        // Replacements run in sequence, so if an escape text contained a character handled by a
        // later step, that later step would rewrite it again.
        encString = encString.Replace(StringDecoder.ResolveString(-1547226938),
            string.Format(CultureInfo.InvariantCulture, StringDecoder.ResolveString(-1547226716), 94).Replace(' ', '0'));
        encString = encString.Replace("#",
            string.Format(CultureInfo.InvariantCulture, StringDecoder.ResolveString(-1547226716), 35).Replace(' ', '0'));
        encString = encString.Replace("~",
            string.Format(CultureInfo.InvariantCulture, StringDecoder.ResolveString(-1547226716), 126).Replace(' ', '0'));
        encString = encString.Replace(";",
            string.Format(CultureInfo.InvariantCulture, StringDecoder.ResolveString(-1547226716), 59).Replace(' ', '0'));
        encString = encString.Replace(":",
            string.Format(CultureInfo.InvariantCulture, StringDecoder.ResolveString(-1547226716), 58).Replace(' ', '0'));
        // Carriage returns and line feeds are escaped so field text adds no line breaks to the
        // CRLF-terminated line.
        encString = encString.Replace("\r",
            string.Format(CultureInfo.InvariantCulture, StringDecoder.ResolveString(-1547226716), 13).Replace(' ', '0'));
        encString = encString.Replace("\n",
            string.Format(CultureInfo.InvariantCulture, StringDecoder.ResolveString(-1547226716), 10).Replace(' ', '0'));

        return encString;
    }

    #endregion
}
