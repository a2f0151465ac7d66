/*
 * Identifies a logging scope by the StatusComponent it reports on.
 */
using System;
using System.Collections.Generic;
using SCMLib.ServerSessions;

namespace SCMLib.StateInTime.Library.EllavanLogging
{
    public interface IScopeInfo
    {
        StatusComponent Component { get; }
    }
}
