/*
 * Tracks entries keyed by a managed-object and audited-system Guid pair and reports those whose
 * stored time has fallen outside the timeout period. SetItems fills the entry set and starts the
 * OperationResponseTimeout, whose callback OnTimeout raises a status event for each entry that is
 * not alive. RegisterItem and TryRegisterItem add pairs and pass the current time to the stored
 * entry. The entry set is guarded by syncRoot, while handler subscription uses lock-free
 * compare-and-swap. SetItems must run before any registration, because the set is only created
 * there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EllaVan.CommonHelper;
using EllaVan.ChangeReporterConfigurator;

internal sealed class DataCollectionMonitor : IDisposable
{
    /// <summary>
    /// This field is changed only through the compare-and-swap loops in Subscribe and Unsubscribe,
    /// never under syncRoot.
    /// </summary>
    private EventHandler<DataCollectionStatusEventArgs> statusChanged;

    private readonly OperationResponseTimeout timeout;
    private readonly EntryComparer comparer;
    private readonly object syncRoot = new object();

    private HashSet<MonitorEntry> entries;

    public DataCollectionMonitor()
    {
        comparer = new EntryComparer();
        // OnTimeout is handed to the timeout as its callback.
        timeout = new OperationResponseTimeout(this.OnTimeout);
    }

    public void Subscribe(EventHandler<DataCollectionStatusEventArgs> handler)
    {
        EventHandler<DataCollectionStatusEventArgs> current = statusChanged;
        EventHandler<DataCollectionStatusEventArgs> original;
        // The loop retries when another thread swapped the delegate between the read and the
        // exchange, so a concurrent change is not overwritten.
        do
        {
            original = current;
            EventHandler<DataCollectionStatusEventArgs> combined = (EventHandler<DataCollectionStatusEventArgs>)Delegate.Combine(original, (Delegate)handler);
            current = Interlocked.CompareExchange<EventHandler<DataCollectionStatusEventArgs>>(ref statusChanged, combined, original);
        }
        while (current != original);
    }

    public void Unsubscribe(EventHandler<DataCollectionStatusEventArgs> handler)
    {
        EventHandler<DataCollectionStatusEventArgs> current = statusChanged;
        EventHandler<DataCollectionStatusEventArgs> original;
        do
        {
            original = current;
            EventHandler<DataCollectionStatusEventArgs> removed = (EventHandler<DataCollectionStatusEventArgs>)Delegate.Remove(original, (Delegate)handler);
            current = Interlocked.CompareExchange<EventHandler<DataCollectionStatusEventArgs>>(ref statusChanged, removed, original);
        }
        while (current != original);
    }

    public void SetItems(IEnumerable<MonitorEntry> items)
    {
        lock (syncRoot)
        {
            // This replaces the whole set, and pairs that are equal under the comparer collapse to
            // one entry.
            entries = new HashSet<MonitorEntry>(items, comparer);
        }
        timeout.Start();
    }

    public void RegisterItem(Guid managedObject, Guid auditedSystem)
    {
        lock (syncRoot)
        {
            AddEntry(CreateEntry(managedObject, auditedSystem));
        }
    }

    public bool TryRegisterItem(Guid managedObject, Guid auditedSystem)
    {
        MonitorEntry entry = CreateEntry(managedObject, auditedSystem);
        lock (syncRoot)
        {
            if (!entries.Contains(entry))
            {
                AddEntry(entry);
                return true;
            }
            // A pair that is already known returns whether it is still alive, rather than false.
            return IsAlive(entry);
        }
    }

    private void AddEntry(MonitorEntry entry)
    {
        entries.Add(entry);
        // The stored instance is looked up because Add keeps the existing one for a duplicate, so
        // the time goes onto the entry the set actually holds.
        FindEntry(entry).fh(DateTime.Now);
    }

    private MonitorEntry CreateEntry(Guid managedObject, Guid auditedSystem)
    {
        MonitorEntry entry = new MonitorEntry();
        entry.fd(managedObject);
        entry.ff(auditedSystem);
        return entry;
    }

    private DataCollectionStatus CreateStatus(MonitorEntry entry)
    {
        DataCollectionStatus status = new DataCollectionStatus();
        status.ManagedObject = entry.fc();
        status.AuditedSystem = entry.fe();
        status.ResponseAlive = IsAlive(entry);
        return status;
    }

    private bool IsAlive(MonitorEntry entry)
    {
        DateTime lastResponse = FindEntry(entry).fg();
        DateTime now = DateTime.Now;
        // With a 30-second period, a time stored 40 seconds ago lies before now minus 30 seconds,
        // so the entry is not alive.
        bool alive = lastResponse >= now - timeout.TimeoutPeriod;
        return alive;
    }

    private MonitorEntry FindEntry(MonitorEntry entry)
    {
        // First throws when no equal entry exists, but every caller passes a pair already in the
        // set.
        return entries.First((MonitorEntry item) => comparer.Equals(item, entry));
    }

    private void OnTimeout()
    {
        lock (syncRoot)
        {
            // ToList takes a snapshot before any handler runs, and the handlers are called while
            // syncRoot is still held.
            entries.Where(this.IsNotAlive).ToList().ForEach(
                delegate(MonitorEntry entry)
                {
                    RaiseStatusChanged(new DataCollectionStatusEventArgs(CreateStatus(entry)));
                });
        }
    }

    private void RaiseStatusChanged(DataCollectionStatusEventArgs args)
    {
        if (statusChanged != null)
        {
            statusChanged(this, args);
        }
    }

    public void Dispose()
    {
        timeout.Stop();
        timeout.Dispose();
    }

    private bool IsNotAlive(MonitorEntry entry)
    {
        return !IsAlive(entry);
    }

    private void RaiseStatus(MonitorEntry entry)
    {
        RaiseStatusChanged(new DataCollectionStatusEventArgs(CreateStatus(entry)));
    }
}
