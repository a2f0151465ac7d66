#define TRACE

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;

/// <summary>
/// Wraps a Filter Manager communication port: connects, receives driver messages on a background
/// thread through an I/O completion port, sends commands and replies, and closes both handles on
/// Dispose.
/// </summary>
internal sealed class FilterPort : IDisposable
{
    // Konstructors
    public FilterPort() { }
    /// <summary>
    /// Connects immediately, so this constructor throws if the port cannot be opened.
    /// </summary>
    public FilterPort(string port) { Connect(port); }

    // Methods
    public void Connect(string port)
    {
        // <summary>
        // This method connects to filter port for comunication.
        // </summary>
        // <param name="port">Name of the filter communication port</param>

        // Close existing connection
        Dispose();

        // Options, context and security attributes are all passed empty; the returned handle is
        // stored in mPort only on success, and a failing HRESULT is turned into an exception on
        // the next line.
        var HR = FilterConnectCommunicationPort(port, 0, IntPtr.Zero, 0, IntPtr.Zero, out mPort);
        Marshal.ThrowExceptionForHR(HR);
    }

    /// <summary>
    /// Lock-free append: retries the compare-exchange until no other thread replaced mEvent between
    /// the read and the swap, so no concurrent addition is lost.
    /// </summary>
    private void EventProc(EventHandler<MessageEventArgs> Event)
    {
        // <summary>
        // Fires event in thread-safe way.
        // </summary>
        // <param name="Event">Event invoked.</param>

        EventHandler<MessageEventArgs> oldEvent = this.mEvent;
        EventHandler<MessageEventArgs> event2;
        do
        {
            event2 = oldEvent;
            // Delegate.Combine builds a new delegate and leaves the current one unchanged, which
            // is what lets the swap below be all-or-nothing.
            EventHandler<MessageEventArgs> newEvent = (EventHandler<MessageEventArgs>)Delegate.Combine(event2, Event);
            oldEvent = Interlocked.CompareExchange(ref this.mEvent, newEvent, event2);
        }
        while (oldEvent != event2);
    }

    /// <summary>
    /// Same retry loop as EventProc, using Delegate.Remove; removing the last handler leaves mEvent
    /// null.
    /// </summary>
    private void RemoveEventProc(EventHandler<MessageEventArgs> Event)
    {
        // <summary>
        // Removes event in thread-safe way.
        // </summary>
        // <param name="Event">Event invoked.</param>

        EventHandler<MessageEventArgs> oldEvent = this.mEvent;
        EventHandler<MessageEventArgs> event2;
        do
        {
            event2 = oldEvent;
            EventHandler<MessageEventArgs> newEvent = (EventHandler<MessageEventArgs>)Delegate.Remove(event2, Event);
            oldEvent = Interlocked.CompareExchange(ref this.mEvent, newEvent, event2);
        }
        while (oldEvent != event2);
    }

    public void AddMessageHandler(EventHandler<MessageEventArgs> Event)
    {
        // <summary>
        // Adds event handler in thread-safe way.
        // </summary>
        // <param name="Event">Event handler to attach to event.</param>

        lock (this.mEventLock)
            this.EventProc(Event);
    }

    public void RemoveMessageHandler(EventHandler<MessageEventArgs> Event)
    {
        // <summary>
        // Removes event handler in thread-safe way.
        // </summary>
        // <param name="Event">Event handler to remove from event hanlders.</param>

        lock (this.mEventLock)
            this.RemoveEventProc(Event);
    }

    /// <summary>
    /// Runs until mbRun turns false or FilterGetMessage stops returning ERROR_IO_PENDING; each
    /// pending request is completed through the completion port and handed to the handlers under
    /// mEventLock.
    /// </summary>
    private void Listener()
    {
        // <summary>
        // Thread procedure.
        // </summary>

        try
        {
            // Get a pointer to the message buffer that follows the overlapped structure.
            IntPtr ptrBuffer = new IntPtr(mpMessage.ToInt64() + Marshal.SizeOf(typeof(System.Threading.NativeOverlapped)));

            // Clear the message memory.
            RtlZeroMemory(mpMessage, new IntPtr(DriverPort.MessageLayout.PaddedMessageSize));

            int HR;
            // An overlapped FilterGetMessage normally returns ERROR_IO_PENDING; any other result
            // ends the loop. mbRun is checked only after the request has been queued, so clearing
            // it takes effect on the next message.
            while ((HR = FilterGetMessage(mPort, ptrBuffer, (uint)DriverPort.MessageLayout.PayloadSize, mpMessage)) == HResultIoPending && mbRun)
            {
                uint dwNumberOfBytesTransferred;
                uint dwKey;
                IntPtr pOverlapped;
                // An infinite wait: the thread blocks until a message arrives or the port handle
                // is closed.
                if (!GetQueuedCompletionStatus(mpIoPort, out dwNumberOfBytesTransferred, out dwKey, out pOverlapped, unchecked((uint)-1)))
                {
                    Trace.TraceError(StringDecoder.ResolveString(-1547228926), Marshal.GetLastWin32Error());
                    continue;
                }

                // Lets create managed copy of the message header structure.
                using (MessageBuffer ptrMessage = new MessageBuffer(new IntPtr(pOverlapped.ToInt64() + DriverPort.MessageLayout.ReplyTotalSize)))
                {
                    // Lock thread
                    lock (this.mEventLock)
                        this.mEvent(this, new MessageEventArgs(ptrMessage));
                }

                // Clear the message memory.
                RtlZeroMemory(mpMessage, new IntPtr(DriverPort.MessageLayout.PaddedMessageSize));
            }
            // The loop can also end with ERROR_IO_PENDING when mbRun was cleared, so that value is
            // reported here as an error as well.
            if (HR != 0)
            {
                Trace.TraceError(StringDecoder.ResolveString(-1547228719), Marshal.GetExceptionForHR(HR));
            }
        }
        catch (Exception e)
        {
            Trace.TraceError(StringDecoder.ResolveString(-1547228687), e);
        }
    }

    public void StopReceiving()
    {
        mbRun = false;
    }

    /// <summary>
    /// Must follow a successful Connect, since the completion port is bound to mPort; nThreads sets
    /// the port's concurrency limit.
    /// </summary>
    public void StartReceiving(int nThreads)
    {
        // <summary>
        // Starts receiving messages from the driver.
        // </summary>
        // <param name="nThreads">Number of concurrent threads for the completion port.</param>

        // Create i/o completion port.
        mpIoPort = CreateIoCompletionPort(mPort, IntPtr.Zero, IntPtr.Zero, (uint)nThreads);
        if (mpIoPort == IntPtr.Zero)
        {
            int HR = Marshal.GetHRForLastWin32Error();
            Marshal.ThrowExceptionForHR(HR);
        }

        // Allocate memory for FilterMsg headers.
        mpMessage = Marshal.AllocHGlobal(DriverPort.MessageLayout.PaddedMessageSize);

        // Start listener thread.
        try
        {
            this.mbRun = true;
            // A background thread does not keep the process alive, so the process can exit while
            // the listener is still blocked waiting.
            new Thread(Listener) { IsBackground = true }.Start();

        }
        catch
        {
            // Release some memory.
            Marshal.FreeHGlobal(mpMessage);

            // Rethrow the exception.
            throw;
        }
    }

    public bool IsConnected()
    {
        return mPort != IntPtr.Zero;
    }

    public void SendMessage(IntPtr pMessage, uint Size)
    {
        // <summary>
        // This function sends message to Kernel.
        // </summary>
        // <param name="pMessage">Pointer of the command structure.</param>
        // <param name="Size">Size of the message structure.</param>

        // Send message.
        uint bytes;
        Marshal.ThrowExceptionForHR(FilterSendMessage(mPort, pMessage, Size, IntPtr.Zero, 0, out bytes));
    }

    /// <summary>
    /// The buffer is sized from MessageBuffer, not from ReplyMessage, so StructureToPtr must not
    /// write more bytes than that size.
    /// </summary>
    public void ReplyToMessage(DriverPort.ReplyLayout.ReplyMessage message)
    {
        // <summary>
        // This function sends reply message to the driver.
        // </summary>
        // <param name="message">Message to send back to driver.</param>

        // Allocate memory
        var size = Marshal.SizeOf(typeof(MessageBuffer));
        var ptrMessage = Marshal.AllocHGlobal(size);
        try
        {
            // Convert structure to pointer.
            Marshal.StructureToPtr(message, ptrMessage, false);

            // Send reply to driver
            var HR = FilterReplyMessage(mPort, ptrMessage, (uint)size);
            Marshal.ThrowExceptionForHR(HR);
        }
        finally
        {
            Marshal.FreeHGlobal(ptrMessage);
        }
    }

    public static void AttachFilter(string volume, string instance)
    {
        Marshal.ThrowExceptionForHR(FilterAttach(volume, instance, IntPtr.Zero, 0, IntPtr.Zero));
    }

    public static void DetachFilter(string volume, string instanceName)
    {
        Marshal.ThrowExceptionForHR(FilterDetach(volume, instanceName, IntPtr.Zero));
    }

    public static string GetDosName(string volume)
    {
        // 4080 is passed as the buffer size argument; the returned name is read as a
        // null-terminated UTF-16 string.
        var ptr = Marshal.AllocHGlobal(4080);
        try
        {
            var HR = FilterGetDosName(volume, ptr, 4080);
            Marshal.ThrowExceptionForHR(HR);
            return Marshal.PtrToStringUni(ptr);
        }
        finally
        {
            Marshal.FreeHGlobal(ptr);
        }
    }

    // private helpers.
    private bool SafeToDispose()
    {
        // True only when both handles are already zero, so a second Dispose does nothing.
        return (mPort == IntPtr.Zero && mpIoPort == IntPtr.Zero);
    }

    private void SafeClose()
    {
        if (!SafeToDispose())
        {
            CloseHandle(mPort);
            CloseHandle(mpIoPort);
            // Zeroing both handles is what keeps Dispose and a reconnect from closing the same
            // handles twice.
            mPort = mpIoPort = IntPtr.Zero;
        }
    }

    public void Dispose()
    {
        SafeClose();
    }

    // HRESULT of ERROR_IO_PENDING.
    private const int HResultIoPending = unchecked((int)0x800703E5);

    private EventHandler<MessageEventArgs> mEvent;
    private object mEventLock = new object();

    /// <summary>
    /// volatile so the listener thread sees StopReceiving's write without holding a lock.
    /// </summary>
    private volatile bool mbRun = false;

    // This handle is used to send command messages.
    private IntPtr mPort = IntPtr.Zero;

    // I/O Completion port used to listen messages from driver.
    private IntPtr mpIoPort = IntPtr.Zero;

    // Memory for i/o messages.
    private IntPtr mpMessage = IntPtr.Zero;

    // Native methods from dll.
    [DllImport("fltlib", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int FilterConnectCommunicationPort([MarshalAs(UnmanagedType.LPWStr)] string portName, uint options, IntPtr context, ushort sizeOfContext, IntPtr securityAttributes, out IntPtr port);

    [DllImport("kernel32", SetLastError = false)]
    private static extern bool CloseHandle(IntPtr hObject);

    [DllImport("fltlib", SetLastError = true)]
    private static extern int FilterGetMessage(IntPtr port, IntPtr pMessageBuffer, uint messageBufferSize, IntPtr pOverlapped);

    [DllImport("fltlib", SetLastError = true)]
    private static extern int FilterReplyMessage(IntPtr port, IntPtr pReplyBuffer, uint replyBufferSize);

    [DllImport("fltlib", SetLastError = true)]
    private static extern int FilterAttach([MarshalAs(UnmanagedType.LPWStr)] string filterName, [MarshalAs(UnmanagedType.LPWStr)] string pVolumeName, IntPtr zero, int v, IntPtr zero2);

    [DllImport("fltlib", SetLastError = true)]
    private static extern int FilterDetach([MarshalAs(UnmanagedType.LPWStr)] string filterName, [MarshalAs(UnmanagedType.LPWStr)] string instanceName, IntPtr zero);

    [DllImport("fltlib", SetLastError = true)]
    private static extern int FilterGetDosName([MarshalAs(UnmanagedType.LPWStr)] string VolumeName, IntPtr DosName, int DosNameBufferSize);

    [DllImport("kernel32", SetLastError = true)]
    private static extern IntPtr CreateIoCompletionPort(IntPtr handle, IntPtr portHandle, IntPtr dwCompletionKey, uint dwNumberOfConcurrentThreads);

    [DllImport("kernel32", SetLastError = true)]
    private static extern bool GetQueuedCompletionStatus(IntPtr completionPort, out uint lpNumberOfBytes, out uint lpCompletionKey, out IntPtr lpOverlapped, uint dwMilliseconds);

    [DllImport("kernel32", SetLastError = true)]
    private static extern void RtlZeroMemory(IntPtr ptr, IntPtr size);

    [DllImport("fltlib", SetLastError = true)]
    private static extern int FilterSendMessage(IntPtr port, IntPtr pInBuffer, uint inBufferSize, IntPtr pOutBuffer, uint outBufferSize, out uint pBytesReturned);
}
