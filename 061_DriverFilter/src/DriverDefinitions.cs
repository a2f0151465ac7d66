using System;
using System.Runtime.InteropServices;

namespace DriverDefinitions
{
    /// <summary>
    /// The body of a close/cleanup message from the driver.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct FilterCreateMessageBody
    {
        internal FilterMessageHeader filterMessageHeader;

        [StructLayout(LayoutKind.Sequential)]
        internal struct FilterMessageHeader
        {
            internal int structureVersion;
            internal int pid;
            internal int actionCount;
            internal int sequenceNumber;
            internal int threadId;
        }
    }

    /// <summary>
    /// The body of a create message: the result of the create, what was asked for and with which
    /// access.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct FilterCreateMessageWriteableBody
    {
        internal IoStatus ioStatus;
        internal CreateFileParameters createFileParameters;
        internal AccessAttributes accessAttributes;

        [StructLayout(LayoutKind.Sequential)]
        internal struct IoStatus
        {
            internal int status;
            internal long information;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CreateFileParameters
        {
            internal int disposition;
            internal int options;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct AccessAttributes
        {
            internal int desiredAccess;
            internal int shareAccess;
            internal int fileAttributes;
        }
    }
}
