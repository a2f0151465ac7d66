/*
 * Declares batch reads by count, an Update call and an ItemsQueuedEvent notification.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.HostImpl.AuditArchive
{
    public interface IResilientStorageInput<T>
    {
        ICollection<T> GetItems(int count);
        void Update();
        event EventHandler ItemsQueuedEvent;
    }
}
