/*
 * Keeps a liveness timestamp current in the config server. The constructor finds or creates a
 * "LiveTestCollector" node under "/ellavan/audit", writes "lastAliveSignal" once, then starts a
 * thread that rewrites it every minute. Dispose only sets the volatile flag, so the loop stops
 * after its current sleep and may write once more.
 */
using System;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Spa.Common;

// ReSharper disable once CheckNamespace

internal sealed class HeartbeatWriter: IDisposable
{
    private volatile bool _finish;
    private readonly IConfigServer _configServer;
    private readonly IACNode _aliveNode;

    public HeartbeatWriter(IConfigServer configServer)
    {
        _configServer = configServer;
        _aliveNode = RetrieveAliveCollector();

        // The first write runs on the caller's thread, so a store failure is thrown from the
        // constructor.
        UpdateAliveSignal(DateTime.UtcNow);

        // A background thread does not keep the process alive once Main returns.
        var thread = new Thread(RunLoop) { IsBackground = true };
        thread.Start();
    }

    public void Dispose()
    {
        _finish = true;
    }

    public void RunLoop()
    {
        while (!_finish)
        {
            UpdateAliveSignal(DateTime.UtcNow);
            Thread.Sleep(60 * 1000);
        }
    }

    private IACNode RetrieveAliveCollector()
    {
        IACNode node;
        using (var root = _configServer.RetrieveByPath("/ellavan/audit")) {
            var reportsNode = root.CheckChildByName("LiveTestCollector");
            if (reportsNode != null)
            {
                node = reportsNode;
            }
            else
            {
                var collectionNode = ACNodeFactory.CreateNode("LiveTestCollector");
                root.AddChild(collectionNode);
                _configServer.Store(collectionNode, EnumStoreMode.ForceUpdate);
                node = collectionNode;
            }
            return node;
        }
    }

    private void UpdateAliveSignal(DateTime time)
    {
        // The time is converted to UTC again before formatting, so the stored value is always in
        // UTC.
        _aliveNode.SetAttribute("lastAliveSignal", TimeUtils.ToIsoFormat(time.ToUniversalTime()));
        _configServer.Store(_aliveNode, EnumStoreMode.ForceUpdate);
    }
}
