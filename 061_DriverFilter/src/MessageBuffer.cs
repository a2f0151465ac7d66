/*
 * Copies one driver message, header and payload together, out of a buffer it does not own into its
 * own unmanaged block, so the data stays valid after the source is reused, until Dispose frees it.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.AccessControl;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using DriverFilter.CommonTypes;
using DriverMessageHeader = DriverProtocol.Structures.DriverMessageHeader;

internal sealed class MessageBuffer : IDisposable
{
    #region Fields
    private int messageData;

    private IntPtr sendBuffer = IntPtr.Zero;

    private IntPtr dataBuffer = IntPtr.Zero;

    private DriverMessageHeader dataHeader = new DriverMessageHeader();
    #endregion Fields

    public MessageBuffer(IntPtr message)
    {
        // The header's data_size covers header plus payload. It has to be at least the header
        // size, and message has to point to that many readable bytes.
        dataHeader = (DriverMessageHeader)Marshal.PtrToStructure(message, typeof(DriverMessageHeader));
        sendBuffer = Marshal.AllocHGlobal(dataHeader.data_size);
        NativeMethods.CopyMemory(sendBuffer, message, new IntPtr(dataHeader.data_size));
        // For example, data_size 64 with a 16-byte header gives a payload pointer 16 bytes into
        // the copy and a payload length of 48.
        dataBuffer = new IntPtr(((IntPtr)sendBuffer).ToInt64() + Marshal.SizeOf(typeof(DriverMessageHeader)));
        messageData = dataHeader.data_size - Marshal.SizeOf(typeof(DriverMessageHeader));
    }

    #region Methods
    private void FreeBuffer()
    {
        if (sendBuffer != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(sendBuffer);
            // Zeroing the pointer makes a second Dispose do nothing. The payload handle points
            // into this block and is invalid afterwards.
            sendBuffer = IntPtr.Zero;
        }
    }

    public void Dispose()
    {
        FreeBuffer();
    }

    public DriverMessageHeader GetHeader()
    {
        MessageBuffer This = this;
        DriverMessageHeader header = This.dataHeader;
        return header;
    }

    public IntPtr GetPayloadHandle()
    {
        MessageBuffer This = this;
        IntPtr dataBufffer = This.dataBuffer;
        return dataBufffer;
    }

    public int GetPayloadLength()
    {
        MessageBuffer This = this;
        int num = This.messageData;
        return num;
    }
    #endregion Methods
}
