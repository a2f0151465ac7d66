/*
 * Flag set of event logs; DnsLog | Setup, for example, is 5.
 */
using System;

namespace SCMLib.Impl
{
    [Flags]
    internal enum EventLogs
    {
        None = 0,
        DnsLog = 1,
        DhcpLog = 2,
        Setup = 4
    }
}
