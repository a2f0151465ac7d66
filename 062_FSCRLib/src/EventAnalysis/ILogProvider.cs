/*
 * Sorts each node's audit log by platform through WinLog and hands out an event input stream per
 * node; Nodes lists the nodes a caller can ask about.
 */
using System.Collections.Generic;
using FSCRLib.ServerAnalysis;
using FSCRLib.Streams.Util;

namespace FSCRLib.EventAnalysis
{
    public enum WinLog
    {
        Unknown = 0,
        W2K = 1,
        W2K3 = 2,
        W2K8 = 3,
        Celerra = 4,
        NetApp = 5,
        NetApp18 = 6,
        NetAppCMode = 7,
        Isilon = 8
    }

    public interface ILogProvider
    {
        WinLog GetLogType(BaseNode node);
        IInputProvider<IEvent> GetInput(BaseNode node);
        ICollection<BaseNode> Nodes { get; }
    }
}
