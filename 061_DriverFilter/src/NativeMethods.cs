using System;
using System.Runtime.InteropServices;

/// <summary>
/// Windows and Filter Manager calls used outside FilterPort, the Filter Manager message and reply
/// headers, and the copies of driver strings that the event handler hands out.
/// </summary>
internal static class NativeMethods
{
    #region Structs
    /// <summary>
    /// FILTER_MESSAGE_HEADER: what FilterGetMessage writes before the driver's message.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NativeBuffer
    {
        internal uint ReplyLength;
        internal ulong MessageId;
    }

    /// <summary>
    /// FILTER_REPLY_HEADER: what FilterReplyMessage expects before the reply.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ControlRecord
    {
        internal int Status;
        internal ulong MessageId;
    }
    #endregion Structs

    #region Methods
    [DllImport("kernel32", EntryPoint = "RtlMoveMemory", SetLastError = false)]
    internal static extern void CopyMemory(IntPtr destination, IntPtr source, IntPtr length);

    [DllImport("kernel32", EntryPoint = "RtlZeroMemory", SetLastError = false)]
    internal static extern void ZeroMemory(IntPtr destination, IntPtr length);

    [DllImport("kernel32", EntryPoint = "QueryDosDeviceW", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern int QueryDosDevice(string deviceName, IntPtr targetPath, int max);

    [DllImport("kernel32", EntryPoint = "GetLogicalDriveStringsW", SetLastError = true)]
    internal static extern int GetLogicalDriveStrings(int bufferLength, IntPtr buffer);

    [DllImport("fltlib", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern int FilterGetDosName([MarshalAs(UnmanagedType.LPWStr)] string volumeName, IntPtr dosName, int dosNameBufferSize);

    [DllImport("fltlib", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern int FilterAttach([MarshalAs(UnmanagedType.LPWStr)] string filterName, [MarshalAs(UnmanagedType.LPWStr)] string volumeName, IntPtr instanceName, int instanceNameBufferSize, IntPtr attachedInstanceName);

    [DllImport("fltlib", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern int FilterDetach([MarshalAs(UnmanagedType.LPWStr)] string filterName, [MarshalAs(UnmanagedType.LPWStr)] string volumeName, IntPtr instanceName);

    /// <summary>
    /// Copies length UTF-16 characters from source into a new buffer, stores the buffer in the
    /// pointer cell and the number of characters up to the first NUL in the length cell.
    /// The buffer is released with FreeStringBuffer.
    /// </summary>
    internal static bool CopyUnicodeString(IntPtr source, int present, int length, IntPtr bufferCell, IntPtr lengthCell)
    {
        if (present != 1 || length < 0)
            return false;

        IntPtr buffer = Marshal.AllocHGlobal((length + 1) * 2);
        CopyMemory(buffer, source, new IntPtr(length * 2));
        Marshal.WriteInt16(buffer, length * 2, 0);
        Marshal.WriteIntPtr(bufferCell, buffer);
        Marshal.WriteInt32(lengthCell, Marshal.PtrToStringUni(buffer).Length);
        return true;
    }

    internal static void FreeStringBuffer(IntPtr buffer)
    {
        Marshal.FreeHGlobal(buffer);
    }

    /// <summary>
    /// Frees a block whose allocation starts offset bytes before the given pointer.
    /// </summary>
    internal static void FreeStructureMemory(IntPtr pointer, IntPtr offset)
    {
        Marshal.FreeHGlobal(new IntPtr(pointer.ToInt64() - offset.ToInt64()));
    }
    #endregion Methods
}
