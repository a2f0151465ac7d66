using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Helpers;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Services.API.Queries.Common;
using Ellavan.ALE.Services.API.TerminalServicing;

namespace Ellavan.ALE.Services.TerminalServicing
{
    /// <summary>
    /// The utility class to retrieve statistical information about the Terminal Services sessions
    /// for a specified Terminal Services server.
    /// </summary>
    internal sealed partial class TerminalSessionReader : IItemsReader<TerminalSession>, IDisposable
    {
        private readonly Computer _computer;
        private readonly IntPtr _terminalServer;

        /// <summary>
        /// Opens the server handle at once, so a host that cannot be reached fails here rather than
        /// on the first enumeration. The handle stays open until Dispose.
        /// </summary>
        public TerminalSessionReader(Computer computer)
        {
            _computer = computer;
            _terminalServer = OpenServer();
        }

        #region Implementation of IItemsReader<TerminalSession>

        public IEnumerable<TerminalSession> GetAllItems()
        {
            // Runs lazily: every session issues its native queries only when the sequence is
            // enumerated, so the reader must not be disposed before the result has been consumed.
            return GetSessionInfos().Select(info =>
            {
                // One WTSSessionInfo query supplies the times, station, user and domain for this
                // session. The address, client name and protocol each take a separate query.
                var details = QuerySessionInformationForStruct<SessionInfoDetails>(info.SessionId, SessionInfoClass.WTSSessionInfo);
                return new TerminalSession
                {
                    SessionID = info.SessionId,
                    State = info.State,
                    ClientIPAddress = GetClientIPAddress(info.SessionId),
                    ClientName = QuerySessionInformationForString(info.SessionId, SessionInfoClass.WTSClientName) ?? String.Empty,
                    ConnectTime = FileTimeToUtcDateTime(details.ConnectTime),
                    DisconnectTime = FileTimeToUtcDateTime(details.DisconnectTime),
                    LastInputTime = FileTimeToUtcDateTime(details.LastInputTime),
                    LoginTime = FileTimeToUtcDateTime(details.LogonTime),
                    StationName = details.WinStationName,
                    UserName = details.UserName,
                    DomainName = details.DomainName,
                    Protocol = (ProtocolType)QuerySessionInformationForStruct<ushort>(info.SessionId, SessionInfoClass.WTSClientProtocolType)
                };
            });
        }
        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Releases all resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose is the only place the server handle is released. A reader that is never
            // disposed leaves the handle open.
            Logger.Debug("Closing terminal connection for " + _computer.GetLogName() + ".");
            CloseConnection();
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private Methods
        private IntPtr OpenServer()
        {
            Logger.Debug("Trying to open Terminal Services session for " + _computer.GetLogName() + ".");
            var terminalServer = WtsNative.WTSOpenServer(_computer.HostName);
            // WTSOpenServer signals failure with a zero handle, which is turned into an exception
            // naming the computer.
            Utils.ThrowForHR(terminalServer != IntPtr.Zero, ErrorMessages.GetResourceString31().AsFormat(_computer.GetLogName()));

            return terminalServer;
        }

        private DateTime FileTimeToUtcDateTime(long fileTime)
        {
            // A zero FILETIME means the event never happened, such as a session that was never
            // disconnected. It maps to DateTime.MinValue instead of 1601-01-01. Other values are
            // read as local time and then converted to UTC.
            return fileTime == 0 ? DateTime.MinValue : DateTime.FromFileTime(fileTime).ToUniversalTime();
        }

        private IEnumerable<SessionInfo> GetSessionInfos()
        {
            var result = 0;
            var sessionInfoArray = IntPtr.Zero;
            // Reserved must be 0 and Version must be 1. The count arrives in result, and the array
            // is owned by the native side until WTSFreeMemory is called.
            Utils.ThrowForHR(WtsNative.WTSEnumerateSessions(_terminalServer, 0, 1, ref sessionInfoArray, ref result), ErrorMessages.GetResourceString31().AsFormat(_computer.GetLogName()));

            // The array is walked through a 64-bit address so that the pointer arithmetic also
            // holds in a 64-bit process.
            var ret = sessionInfoArray.ToInt64();
            var sessionInfos = new List<SessionInfo>();

            var type = typeof(SessionInfo);
            var dataSize = Marshal.SizeOf(typeof(SessionInfo));

            // Each element is copied to managed memory, including its string, before the buffer is
            // freed below. For example, 3 sessions of 16 bytes each are read at offsets 0, 16 and
            // 32 in a 64-bit process.
            for (var i = 0; i < result; i++)
            {
                sessionInfos.Add((SessionInfo)Marshal.PtrToStructure((IntPtr)ret, type));
                ret += dataSize;
            }

            // The buffer is not freed if PtrToStructure throws.
            WtsNative.WTSFreeMemory(sessionInfoArray);

            return sessionInfos;
        }

        private void CloseConnection()
        {
            WtsNative.WTSCloseServer(_terminalServer);
        }

        private IPAddress GetClientIPAddress(uint sessionId)
        {
            var ipData = QuerySessionInformationForStruct<ClientAddress>(sessionId, SessionInfoClass.WTSClientAddress);
            // Only IPv4 is decoded. Any other family yields IPAddress.None.
            if (ipData.AddressFamily == (int)System.Net.Sockets.AddressFamily.InterNetwork)
            {
                var ipAddressV4 = new byte[4];
                // The IPv4 octets begin at offset 2 of the address bytes, so bytes 2 to 5 are
                // copied.
                Array.Copy(ipData.Address, 2, ipAddressV4, 0, 4);

                return new IPAddress(ipAddressV4);
            }

            return IPAddress.None;
        }

        /// <summary>
        /// Executes the ::WTSQuerySessionInformation function, which retrieves session information for the specified session on the specified Remote Desktop Session Host (RD Session Host) server. It can be used to query session information on local and remote RD Session Host servers.
        /// </summary>
        /// <param name="sessionId">An RD Session Host server session identifier. To indicate the current session, specify WTS_CURRENT_SESSION.</param>
        /// <param name="infoClass">A value from the SessionInfoClass enumeration that indicates the type of session information to retrieve.</param>
        /// <returns>Session information object.</returns>
        private string QuerySessionInformationForString(uint sessionId, SessionInfoClass infoClass)
        {
            // Auto marshaling matches the CharSet.Auto declaration of WTSQuerySessionInformation,
            // so the string is read with the same character width that was requested.
            return QuerySessionInformation(sessionId, infoClass, (pBufferData, _) => Marshal.PtrToStringAuto(pBufferData));
        }

        /// <summary>
        /// Executes the ::WTSQuerySessionInformation function, which retrieves session information for the specified session on the specified Remote Desktop Session Host (RD Session Host) server. It can be used to query session information on local and remote RD Session Host servers.
        /// </summary>
        /// <param name="sessionId">An RD Session Host server session identifier. To indicate the current session, specify WTS_CURRENT_SESSION.</param>
        /// <param name="infoClass">A value from the SessionInfoClass enumeration that indicates the type of session information to retrieve.</param>
        /// <returns>Session information object.</returns>
        private T QuerySessionInformationForStruct<T>(uint sessionId, SessionInfoClass infoClass) where T : struct
        {
            // T must match the native layout of the requested class in both size and field order.
            // For example, WTSClientProtocolType returns a 2-byte value, so ushort is used.
            return QuerySessionInformation(sessionId, infoClass, (pBufferData, _) => (T)Marshal.PtrToStructure(pBufferData, typeof(T)));
        }
        #endregion
    }
}
