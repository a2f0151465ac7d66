/*
 * Owns the single FilterPort connection to the driver and the thread that waits on it.
 * StartListening creates the port, registers HandleMessage, applies the configuration through
 * ConfigLoader, starts receiving and then suspends its own calling thread. ResumeListener later
 * marks the port disconnected, resumes that thread and stops receiving, so it has to run after
 * StartListening has stored the thread. NextSequence hands out message numbers that
 * DriverConfigurator also uses, and the nested layout classes compute byte sizes for overlapped
 * message and reply buffers.
 */
using System;
using System.ComponentModel.Design;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Threading;
using DriverFilter.CommonTypes;

static partial class DriverPort
{
    #region Fields
    /// <summary>
    /// Incremented atomically by NextSequence, so the first number handed out is 1.
    /// </summary>
    private static int messageId = 0;

    private static FilterPort filterPort = null;

    private static bool disconnected = false;

    private static object accessLock = new object();

    private static Thread threadInfo = null;
    #endregion Fields

    #region Methods
    internal static int NextSequence()
    {
        // Interlocked keeps numbers unique when several threads send at once; after int.MaxValue
        // it wraps to int.MinValue.
        return Interlocked.Increment(ref messageId);
    }

    /// <summary>
    /// Returns null until StartListening has assigned the port, which is why callers such as
    /// DriverConfigurator check for null.
    /// </summary>
    internal static FilterPort GetPort()
    {
        return filterPort;
    }

    private static void FreeStructureMemory(IntPtr pointer, int offset)
    {
        NativeMethods.FreeStructureMemory(pointer, new IntPtr(offset));
    }

    internal static void ResumeListener()
    {
        disconnected = true;

        // threadInfo stays null until StartListening reaches its suspend step, so calling this
        // earlier throws before the port is stopped.
        threadInfo.Resume();

        filterPort.StopReceiving();
    }

    internal static string StartListening(string pipeName, FilterConfiguration configuration)
    {
        try
        {
            disconnected = false;

            // The pipe name is appended to a fixed prefix to form the port name.
            FilterPort portChannel = new FilterPort(StringDecoder.ResolveString(-1547224738) + pipeName);
            filterPort = portChannel;

            filterPort.AddMessageHandler(new EventHandler<MessageEventArgs>(HandleMessage));

            FilterConfiguration portConfiguration = configuration;
            ConfigLoader.Set(portConfiguration);

            filterPort.StartReceiving(1);
            threadInfo = Thread.CurrentThread;
            // Blocks here: the thread stays suspended until ResumeListener resumes it, after which
            // the line below is printed and null is returned for success.
            Thread.CurrentThread.Suspend();

            Console.WriteLine(StringDecoder.ResolveString(-1547228139));

            return null;
        }
        catch (Exception ex)
        {
            Logger.WriteLog(StringDecoder.ResolveString(-1547228145), StringDecoder.ResolveString(-1547225083) + ex.ToString());

            // A setup failure is logged and reported by returning a non-null message, whereas
            // success returns null.
            return StringDecoder.ResolveString(-1547228125);
        }
    }
    #endregion Methods

    #region Classes
    internal static class MessageLayout
    {
        #region Fields
        /// <summary>
        /// One byte less than the struct size; PaddedMessageSize adds DriverProtocol.MessageMaxSize
        /// on top of this same value.
        /// </summary>
        internal static readonly int MessageSize = Marshal.SizeOf(typeof(OverlappedMessage)) - 1;

        internal static readonly int PaddedMessageSize =
            Marshal.SizeOf(typeof(OverlappedMessage)) - 1 + DriverProtocol.MessageMaxSize;

        internal static readonly int OverlappedSize = Marshal.SizeOf(typeof(NativeOverlapped));

        /// <summary>
        /// Equals PaddedMessageSize minus OverlappedSize, which is the number of bytes after the
        /// NativeOverlapped in a padded message.
        /// </summary>
        internal static readonly int PayloadSize =
            Marshal.SizeOf(typeof(OverlappedMessage)) - 1 -
            Marshal.SizeOf(typeof(NativeOverlapped)) + DriverProtocol.MessageMaxSize;

        /// <summary>
        /// With Pack=1 the two fields have no gaps, so this equals the full size of
        /// OverlappedMessage, one more than MessageSize.
        /// </summary>
        internal static readonly int ReplyTotalSize =
            Marshal.SizeOf(typeof(NativeOverlapped)) +
            Marshal.SizeOf(typeof(NativeMethods.NativeBuffer));
        #endregion Fields

        #region Structs
        /// <summary>
        /// Pack=1 places Reply directly after Overlapped, which the size arithmetic above relies
        /// on.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        internal struct OverlappedMessage
        {
            internal NativeOverlapped Overlapped;

            internal NativeMethods.NativeBuffer Reply;
        }
        #endregion Structs
    }

    internal static class ReplyLayout
    {
        #region Classes
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct ReplyMessage
        {
            internal NativeMethods.ControlRecord Body;
        }
        #endregion Classes

        #region Fields

        /// <summary>
        /// Uses the same minus-one-plus-maximum pattern as PaddedMessageSize, applied to the reply
        /// body.
        /// </summary>
        internal static readonly int ReplyPaddedSize =
            Marshal.SizeOf(typeof(ReplyMessage)) - 1 + DriverProtocol.ReplyMaxSize;

        internal static readonly int ReplyBodySize =
                Marshal.SizeOf(typeof(NativeMethods.ControlRecord));

        internal static readonly int ReplyPadding =
                DriverProtocol.ReplyMaxSize;
        #endregion Fields          
    }
    #endregion Classes

}
