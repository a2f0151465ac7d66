/*
 * Error listener that forwards each reported error to an EventLogWrapper under a fixed event
 * source name, attaching a machine name when one can be resolved. The name comes from the
 * IItemNameProvider, which can be replaced after construction through the write-only
 * ItemNameProvider setter.
 */
namespace SCMLib.LogManagement
{
    using SCMLib.ServerSessions;
    using SCMLib.ServerSessions.Listeners;
    using System.Management;
    using System.Runtime.CompilerServices;

    internal class EventLogListener : IErrorListener
    {
        private string eventSourceName;
        private EventLogWrapper eventWrapper;
        private IItemNameProvider _itemNameProvider;

        public EventLogListener(EventLogWrapper eventWrapper, string eventSourceName, IItemNameProvider itemNameProvider)
        {
            this.EventWrapper = eventWrapper;
            this.EventSourceName = eventSourceName;
            this.ItemNameProvider = itemNameProvider;
        }

        public void Add(SCMLib.ServerSessions.Error error)
        {
            // With no wrapper, the error is dropped silently.
            if (this.EventWrapper == null)
            {
                return;
            }
            string machineName = null;
            HealthLogError error2 = error as HealthLogError;
            if (error2 != null)
            {
                int id = error2.Id;
                // Only health log errors with ids 1015 to 1018 or 2008 to 2009 get a name, and for
                // them a provider miss falls back to the error's own ItemName. Any other health
                // log id, such as 1019, is written with a null machine name and no provider
                // lookup.
                if (((id >= 1015) && (id <= 1018)) || ((id >= 2008) && (id <= 2009)))
                {
                    if (!this.CurrentItemNameProvider.TryGetItemName(error.ServerName, out machineName))
                    {
                        machineName = error2.ItemName;
                    }
                }
            }
            else if (!this.CurrentItemNameProvider.TryGetItemName(error.ServerName, out machineName))
            {
                // For errors that are not health log errors, a failed lookup leaves the name null.
                machineName = null;
            }
            this.EventWrapper.WriteErrorToEventLog(error, this.EventSourceName, machineName);
        }

        public IItemNameProvider ItemNameProvider
        {
            set
            {
                this._itemNameProvider = value;
            }
        }

        private string EventSourceName
        {
            get
            {
                return this.eventSourceName;
            }
            set
            {
                this.eventSourceName = value;
            }
        }

        private EventLogWrapper EventWrapper
        {
            get
            {
                return this.eventWrapper;
            }
            set
            {
                this.eventWrapper = value;
            }
        }

        private IItemNameProvider CurrentItemNameProvider
        {
            get
            {
                return this._itemNameProvider;
            }
        }
    }
}
