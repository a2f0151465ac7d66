namespace SCMLib.DataCollecting
{
    using SCMLib.DataCollecting;
    using SCMLib.Omits;
    using System.Collections.Generic;

    /// <summary>
    /// Adapts ScheduledTaskCollector to the provider interface and applies the omit list to each
    /// record.
    /// </summary>
    internal class ScheduledTaskDataProvider : ServerInfoProvider
    {
        public const string Name = "Scheduled tasks data provider";
        public readonly bool _isServiceAccount;

        public ScheduledTaskDataProvider(string serverName, ErrorHandler errorHandler, OmitCollectList ocl, bool isServiceAccount, Ellavan.WSA.Common.ICancellationToken cancellationToken) : base(serverName, errorHandler, ocl, cancellationToken)
        {           
            _isServiceAccount = isServiceAccount;
        }

        public override void Init()
        {
        }

        public override string NameSpace =>
            @"root\cimv2";

        public override string[] WMIClassList
        {
            get
            {
                string[] list1 = new string[] { "ScheduledTasksClass" };
                return list1;
            }
        }

        public override string ToString()
        {
            return "ScheduledTasksClass";
        }

        public override IEnumerable<RecordBuilder> GetData()
        {
            // When the whole class is excluded, a single failed placeholder record is returned and
            // the server is not queried.
            if (base.IsObjMatchToOmit("ScheduledTasksClass"))
            {
                yield return new RecordBuilder(base._serverName, @"root\cimv2", "ScheduledTasksClass") { IsFailed = true };
            }
            else
            {
                // The enumerator is driven by hand so the finally block below disposes it, which
                // releases the collector's tasks even on early exit.
                IEnumerator<RecordBuilder> enumerator = ScheduledTaskCollector.Collect(base._serverName, base._errorHandler, this._isServiceAccount).GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        RecordBuilder item = enumerator.Current;
                        // Records that are already failed keep that status; others are marked
                        // failed when they match an omit rule.
                        if (!item.IsFailed)
                        {
                            item.IsFailed = base.IsObjMatchToOmit(item);
                        }
                        yield return item;
                    }
                }
                finally
                {
                    if (enumerator != null)
                    {
                        enumerator.Dispose();
                    }
                }
            }
        }
    }
}
