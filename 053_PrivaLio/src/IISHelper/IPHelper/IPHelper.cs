/*
 * Reads the system TCP connection table through the IP Helper GetExtendedTcpTable call and maps
 * local ports or endpoints to the process that owns them. GetExtendedTcpTable first asks for the
 * buffer size, then allocates the buffer, fills it, copies each native row into a managed TcpRow,
 * and frees the buffer before returning a TcpTable. Both lookup methods walk that table and return
 * on the first matching row.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace PrivaLio.IISHelper.IPHelper
{
    public static class IPHelper
    {
        public static TcpTable GetExtendedTcpTable(bool sorted)
        {
            IntPtr tcpTablePtr = IntPtr.Zero;
            var tcpRows = new List<TcpRow>();
            int tableSize = 0;

            // The first call passes a null pointer with size 0, so the native call reports the
            // required size in tableSize. The buffer is allocated only when this call returns
            // nonzero; otherwise an empty table is returned.
            if (UnmanagedIPHelper.GetExtendedTcpTable(tcpTablePtr, ref tableSize, sorted, 2, UnmanagedIPHelper.TcpTableType.OwnerPidAll, 0) != 0)
                try
                {
                    tcpTablePtr = Marshal.AllocHGlobal((int)tableSize);
                    if (UnmanagedIPHelper.GetExtendedTcpTable(tcpTablePtr, ref tableSize, true, 2, UnmanagedIPHelper.TcpTableType.OwnerPidAll, 0) == 0)
                    {
                        var tcpTable = (UnmanagedIPHelper.TcpTable)Marshal.PtrToStructure(tcpTablePtr, typeof(UnmanagedIPHelper.TcpTable));
                        // Rows start right after the leading count field, so the first row's
                        // offset is the size of that field. Each following row lies one native
                        // TcpRow size further on.
                        var rowPtr = (IntPtr)((long)tcpTablePtr + Marshal.SizeOf(tcpTable.length));

                        for (int i = 0; i < tcpTable.length; ++i)
                        {
                            tcpRows.Add(new TcpRow((UnmanagedIPHelper.TcpRow)Marshal.PtrToStructure(rowPtr, typeof(UnmanagedIPHelper.TcpRow))));
                            rowPtr = (IntPtr)((long)rowPtr + Marshal.SizeOf(typeof(UnmanagedIPHelper.TcpRow)));
                        }
                    }
                }
                finally
                {
                    // Frees the unmanaged buffer even if marshalling a row throws.
                    if (tcpTablePtr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(tcpTablePtr);
                    }
                }

            return new TcpTable(tcpRows);
        }
        /// <summary>
        /// Matches the full local endpoint and returns null when nothing matches. When the owner
        /// has the special process name, that name is returned without touching MainModule;
        /// otherwise only the file name of the main module is returned.
        /// </summary>
        public static string WhatProcessIsUsingThisIP(IPEndPoint ip)
        {
            foreach (var connection in GetExtendedTcpTable(true))
            {
                if (!connection.LocalEndPoint.Equals(ip))
                {
                    continue;
                }

                var process = Process.GetProcessById(connection.ProcessId);
                if (process.ProcessName != StringLookup.hg(284435165))
                {
                    return Path.GetFileName(process.MainModule.FileName);
                }
                else
                {
                    return StringLookup.hg(284435165);
                }
            }

            return null;
        }
        /// <summary>
        /// Matches on local port only, whatever the address or connection state. Returns the main
        /// module's full path, or an empty string when no row matches, which is the result
        /// CheckSiteConflicts tests for.
        /// </summary>
        public static string WhatProcessIsUsingThisPort(int port)
        {
            foreach (var connection in GetExtendedTcpTable(true))
            {
                if (connection.LocalEndPoint.Port != port)
                {
                    continue;
                }

                var process = Process.GetProcessById(connection.ProcessId);
                if (!process.ProcessName.Equals(StringLookup.hg(284435165)))
                {
                    return process.MainModule.FileName;
                }
                else
                {
                    return StringLookup.hg(284435165);
                }
            }

            return string.Empty;
        }
    }
    /// <summary>
    /// Converts one native TCP table row into managed endpoints, a state and an owning process ID.
    /// </summary>
    public class TcpRow
    {
        private IPEndPoint m_localEndPoint;
        private IPEndPoint m_remoteEndPoint;
        private TcpState m_state;
        private int m_processId;

        public TcpRow(UnmanagedIPHelper.TcpRow tcpRow)
        {
            this.m_state = tcpRow.state;
            this.m_processId = tcpRow.owningPid;

            // The port is rebuilt from separate bytes. For example, bytes 0x1F, 0x90, 0, 0 give
            // (0x1F << 8) + 0x90 = 8080.
            int localPort = (tcpRow.localPort1 << 8) + tcpRow.localPort2 + (tcpRow.localPort3 << 24) + (tcpRow.localPort4 << 16);
            // The raw 32-bit address value is passed to the IPEndPoint(long, int) constructor.
            long localAddress = tcpRow.localAddr;
            m_localEndPoint = new IPEndPoint(localAddress, localPort);

            int remotePort = (tcpRow.remotePort1 << 8) + tcpRow.remotePort2 + (tcpRow.remotePort3 << 24) + (tcpRow.remotePort4 << 16);
            long remoteAddress = tcpRow.remoteAddr;
            m_remoteEndPoint = new IPEndPoint(remoteAddress, remotePort);
        }

        public IPEndPoint LocalEndPoint
        {
            get
            {
                return m_localEndPoint;
            }
        }

        public IPEndPoint RemoteEndPoint
        {
            get
            {
                return m_remoteEndPoint;
            }
        }

        public TcpState State
        {
            get
            {
                return m_state;
            }
        }

        public int ProcessId
        {
            get
            {
                return m_processId;
            }
        }
    }
    /// <summary>
    /// Wraps the copied rows; both enumerators simply defer to the wrapped sequence.
    /// </summary>
    public class TcpTable : System.Collections.Generic.IEnumerable<TcpRow>
    {
        private IEnumerable<TcpRow> tcpRows;

        public TcpTable(IEnumerable<TcpRow> tcpRows)
        {
            this.tcpRows = tcpRows;
        }

        public IEnumerable<TcpRow> Rows
        {
            get
            {
                return tcpRows;
            }
        }

        public IEnumerator<TcpRow> GetEnumerator()
        {
            return tcpRows.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return tcpRows.GetEnumerator();
        }
    }
}
