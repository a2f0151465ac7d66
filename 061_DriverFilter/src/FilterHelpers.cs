/*
 * Helpers that turn raw fields of a driver message into managed values. They map a device
 * description to a DeviceType, read strings or SIDs from the unmanaged message buffer by offset
 * and length, convert a native device path into a resolved path, and build a timestamp from timer
 * fields. Each buffer reader checks its offset and length against the buffer length before reading
 * memory. On failure the path and SID helpers log and return a fallback instead of throwing: an
 * empty string for text and the null SID for identifiers.
 */
using DriverDefinitions;
using static DriverProtocol.Structures;
using System;
using System.Runtime.InteropServices;

#region Service private methods

/// <summary>
/// Only a container for the nested static helpers; being abstract, it cannot be created itself.
/// </summary>
internal abstract class FilterHelpers
{
    internal static class DeviceTypeResolver
    {
        private const int ControlTypeExists = 1;
        private const int RemovableMedia = 1;
        private const int DiskFile = 2;
        private const int NetworkFileSystem = 3;
        private const int OpticalDisk = 4;

        internal static DriverFilter.CommonTypes.DeviceType ResolveDeviceType(MessageHeader2.DeviceInformation deviceInfo)
        {
            // Anything but controlType 1 yields Unknown before the other fields are looked at.
            if (!(deviceInfo.controlType == ControlTypeExists))
                return DriverFilter.CommonTypes.DeviceType.Unknown;

            // Removable wins over the type, but only when characteristics equals 1 exactly; any
            // other value falls through to the type check.
            if (deviceInfo.characteristics == RemovableMedia)
                return DriverFilter.CommonTypes.DeviceType.Removable;

            // Types 2, 3 and 4 map to Local, Network and Optical; any other type is Unknown.
            switch (deviceInfo.type)
            {
                case DiskFile:
                    return DriverFilter.CommonTypes.DeviceType.Local;

                case NetworkFileSystem:
                    return DriverFilter.CommonTypes.DeviceType.Network;

                case OpticalDisk:
                    return DriverFilter.CommonTypes.DeviceType.Optical;
            }
            return DriverFilter.CommonTypes.DeviceType.Unknown;
        }
    }

    internal static class PathConverter
    {
        /// <summary>
        /// Read unicode string from buffer
        /// </summary>
        internal static string ReadUnicodeString(MessageHeader2.StringData stringData, IntPtr pInBuffer, int inBufferLength)
        {
            // Offset and Length are byte counts relative to pInBuffer; both must be non-negative
            // and end inside the buffer. The character count is Length / 2 because the text is
            // UTF-16, so offset 16 and length 10 read 5 characters starting 16 bytes in, and an
            // odd length drops its last byte.
            if (stringData.Offset >= 0 && stringData.Length >= 0)
            {
                if (stringData.Offset + stringData.Length <= inBufferLength)
                {
                    try
                    {
                        string value = Marshal.PtrToStringUni(new IntPtr(pInBuffer.ToInt64() + stringData.Offset), stringData.Length / 2);
                        // An empty result returns string.Empty, the same value every failure
                        // returns, so callers cannot tell them apart.
                        if (string.IsNullOrEmpty(value))
                        {
                            Logger.Write(StringDecoder.ResolveString(-1547226188), "log_CommonMethodsTransitionTypeNull_file");
                            return string.Empty;
                        }
                        return value;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(StringDecoder.ResolveString(-1547226188), "log_CommonMethodsCreateSid" + ex.ToString());
                        return string.Empty;
                    }
                }
                Logger.Write(StringDecoder.ResolveString(-1547226188), "log_CommonMethodsReadMetadataFromMessage" + stringData.Offset.ToString() + "log_CommonMethodsReadMetadataFromMessageSize" + stringData.Length.ToString() + "log_CommonMethodsReadMetadataFromMessageSizeOutBuffer" + inBufferLength.ToString());
                return string.Empty;
            }
            Logger.Write(StringDecoder.ResolveString(-1547226188), "log_CommonMethodsOffset > limits");
            return string.Empty;
        }

        /// <summary>
        /// Replace the device part of the path by its resolved name
        /// </summary>
        internal static string ConvertDevicePath(MessageHeader2.StringData stringData, string fullPath)
        {
            if (!string.IsNullOrEmpty(fullPath))
            {
                // DeviceNameLength is also in bytes, so half of it is the number of leading
                // characters that name the device; that count must not exceed the path length.
                if (stringData.DeviceNameLength / 2 <= fullPath.Length)
                {
                    // For example, "\Device\HarddiskVolume2\dir\f.txt" with DeviceNameLength 46
                    // splits into the 23-character device name and "\dir\f.txt". When the two
                    // lengths are equal the relative part stays empty.
                    string deviceName = fullPath.Substring(0, stringData.DeviceNameLength / 2);
                    string relativePath = string.Empty;
                    if (stringData.DeviceNameLength / 2 != fullPath.Length)
                        relativePath = fullPath.Substring(stringData.DeviceNameLength / 2, fullPath.Length - stringData.DeviceNameLength / 2);

                    // The device name is looked up in NameCache, and an empty answer makes the
                    // whole conversion return string.Empty.
                    string resolvedName = NameCache.Resolve(deviceName);
                    if (!string.IsNullOrEmpty(resolvedName))
                    {
                        // Backslashes are trimmed from the end of the root and from the start of
                        // the rest, so only the string inserted between them separates the two
                        // parts.
                        string root = resolvedName.TrimEnd(new char[] { '\\' });
                        string rest = string.Empty;
                        if (!string.IsNullOrEmpty(relativePath))
                            rest = relativePath.TrimStart(new char[] { '\\' });
                        return root + StringDecoder.ResolveString(-1547224738) + rest;
                    }
                    Logger.Write(StringDecoder.ResolveString(-1547226050), StringDecoder.ResolveString(-1547225905));
                    return string.Empty;
                }
                Logger.Write(StringDecoder.ResolveString(-1547226050), "log_CommonMethodsOffset > limits");
                return string.Empty;
            }
            Logger.Write(StringDecoder.ResolveString(-1547226050), StringDecoder.ResolveString(-1547225959));
            return string.Empty;
        }
    }

    internal static class SidReader
    {
        /// <summary>
        /// Read SID from buffer
        /// </summary>
        internal static System.Security.Principal.SecurityIdentifier ReadSecurityIdentifier(MessageHeader2.SidData sidData, IntPtr pInBuffer, int inBufferLength, Type objectType, string ObjectID)
        {
            // Uses the same offset and length checks as ReadUnicodeString. The SID arrives as
            // UTF-16 text and is parsed by SecurityIdentifier's string constructor, which throws
            // on malformed text and so lands in the catch.
            if (sidData.Offset >= 0 && sidData.Length >= 0)
            {
                if (sidData.Offset + sidData.Length <= inBufferLength)
                {
                    try
                    {
                        string sidString = Marshal.PtrToStringUni(new IntPtr(pInBuffer.ToInt64() + sidData.Offset), sidData.Length / 2);
                        System.Security.Principal.SecurityIdentifier sid;
                        if (string.IsNullOrEmpty(sidString))
                        {
                            Logger.Write("log_CommonMethodsTransitionTypeNull", "log_CommonMethodsTransitionTypeNull_file");
                            // Every failure path, including empty text, returns the well-known
                            // null SID rather than null.
                            return new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.NullSid, null);
                        }
                        else
                        {
                            sid = new System.Security.Principal.SecurityIdentifier(sidString);
                            if (sid != null)
                                return sid;

                            Logger.Write("log_CommonMethodsTransitionTypeNull", "log_CommonMethodsTransitionTypeNull_file");
                            return new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.NullSid, null);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Write("log_CommonMethodsTransitionTypeNull", "log_CommonMethodsCreateSid" + ex.ToString());
                        return new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.NullSid, null);
                    }
                }
                else
                    Logger.Write("log_CommonMethodsTransitionTypeNull", "log_CommonMethodsReadMetadataFromMessage" + sidData.Offset.ToString() + "log_CommonMethodsReadMetadataFromMessageSize" + sidData.Length.ToString() + "log_CommonMethodsReadMetadataFromMessageSizeOutBuffer" + inBufferLength.ToString());
            }
            else
                Logger.Write("log_CommonMethodsTransitionTypeNull", "log_CommonMethodsOffset > limits");
            return new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.NullSid, null);
        }
    }

    /// <summary>
    /// Holds the time fields of a message converted to a UTC DateTime, plus the counter and
    /// frequency values copied unchanged.
    /// </summary>
    internal sealed class EventTimestamp
    {
        internal DateTime Timestamp;

        internal int Sequence;

        internal long Identifier;

        internal EventTimestamp(MessageHeader2.TimerData timerData)
        {
            try
            {
                // Out-of-range fields such as month 0 or hour 24 make the DateTime constructor
                // throw; the current UTC time is used instead, so Timestamp is always set.
                this.Timestamp = new DateTime(timerData.UpdateTimeYear, timerData.UpdateTimeMonth, timerData.UpdateTimeDay,
                    timerData.UpdateTimeHour, timerData.UpdateTimeMinute, timerData.UpdateTimeSecond, timerData.UpdateTimeMillisecond, DateTimeKind.Utc);
            }
            catch (Exception e)
            {
                Logger.Write("log_CommonMethodsTransitionUpdateConvert", "log_CommonMethodsTransitionTypeNull" + e.ToString());
                this.Timestamp = DateTime.UtcNow;
            }

            // Identifier takes Frequency and Sequence takes Counter as they stand.
            this.Identifier = timerData.Frequency;
            this.Sequence = timerData.Counter;
        }
    }
}
#endregion
