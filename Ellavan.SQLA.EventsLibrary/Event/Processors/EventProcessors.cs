using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.EventsLibrary.Event.Filters;
using Ellavan.SQLA.Library.Common;
using Ellavan.SQLA.Library.Helpers;

namespace Ellavan.SQLA.EventsLibrary.Event.Processors
{
    public enum OmitType
    {
        Account,
        ApplicationName,
        Workstation
    }

    /// <summary>
    /// Turns the trace events of its kind on one server into activity records: an event is kept
    /// when the processor is enabled, takes it, and its filter keeps it; kept events go through
    /// the buffer.
    /// </summary>
    public interface IEventProcessor
    {
        bool Enabled { get; set; }

        /// <summary>The trace event classes the processor reads.</summary>
        int[] EventClasses { get; }

        /// <summary>The processor's name within its server (the trace source).</summary>
        string Name { get; }

        IServer Server { get; }

        void Configure(Guid managedObject, IEventFilter filter, IEventBuffer buffer, IServer server, string managedObjectName,
            IItemInfo item, int mergeInterval);

        void Process(SqlEvent ev);

        IList<IReadOnlyActivityRecord> TakeRecords();
    }

    public abstract class EventProcessorBase : IEventProcessor
    {
        private readonly HashSet<int> excludedDatabases;
        private readonly Dictionary<OmitType, List<string>> omits;
        private Guid managedObject;
        private IEventFilter filter;
        private IEventBuffer buffer = new SimpleEventBuffer();
        private string managedObjectName;
        private IItemInfo item;

        protected EventProcessorBase(IEnumerable<int> excludedDatabases, Dictionary<OmitType, List<string>> omits)
        {
            this.excludedDatabases = new HashSet<int>(excludedDatabases ?? Enumerable.Empty<int>());
            this.omits = omits ?? new Dictionary<OmitType, List<string>>();
        }

        public bool Enabled { get; set; }

        public abstract int[] EventClasses { get; }

        public virtual string Name => GetType().Name.Replace("EventProcessor", string.Empty);

        public IServer Server { get; private set; }

        public void Configure(Guid managedObject, IEventFilter filter, IEventBuffer buffer, IServer server, string managedObjectName,
            IItemInfo item, int mergeInterval)
        {
            this.managedObject = managedObject;
            this.filter = filter;
            this.buffer = buffer ?? new SimpleEventBuffer();
            Server = server;
            this.managedObjectName = managedObjectName;
            this.item = item;
        }

        public void Process(SqlEvent ev)
        {
            if (!Enabled || !EventClasses.Contains(ev.EventClass) || excludedDatabases.Contains(ev.DatabaseId) || IsOmitted(ev) || !Takes(ev))
                return;
            if (filter == null || filter.IsMatch(ev))
                buffer.Add(ev);
        }

        public IList<IReadOnlyActivityRecord> TakeRecords()
        {
            return buffer.TakeEvents()
                .Select(ev => ARHelpers.GetActivityRecord(ToChange(ev), Server?.Name, ev.StartTime, null, managedObject, managedObjectName, item))
                .ToList();
        }

        protected abstract bool Takes(SqlEvent ev);

        protected abstract SQLChange ToChange(SqlEvent ev);

        protected SQLChange Change(SqlEvent ev, ChangeType type, string objectType, string objectPath)
        {
            return new SQLChange
            {
                ctChangeType = type,
                strObjectType = objectType,
                strObjectPath = objectPath,
                when = ev.StartTime,
                ChangedBy = ev.Account,
                Workstation = ev.HostName,
                ApplicationName = ev.ApplicationName
            };
        }

        private bool IsOmitted(SqlEvent ev)
        {
            return Omitted(OmitType.Account, ev.Account) || Omitted(OmitType.ApplicationName, ev.ApplicationName)
                || Omitted(OmitType.Workstation, ev.HostName);
        }

        private bool Omitted(OmitType type, string value)
        {
            return omits.TryGetValue(type, out var patterns)
                && patterns.Any(p => !string.IsNullOrEmpty(p) && PrivaLio.AD_Utils.IsInWildcards(value ?? string.Empty, p));
        }
    }

    /// <summary>A logon (Audit Login, or Audit Login Failed), by a Windows or a SQL login.</summary>
    public abstract class LogonEventProcessorBase : EventProcessorBase
    {
        private readonly bool failed;
        private readonly bool windows;

        protected LogonEventProcessorBase(List<int> excludedDatabases, bool failed, bool windows)
            : base(excludedDatabases, null)
        {
            this.failed = failed;
            this.windows = windows;
        }

        public override int[] EventClasses => new[] { failed ? SqlEvent.AuditLoginFailed : SqlEvent.AuditLogin };

        protected override bool Takes(SqlEvent ev)
        {
            return string.IsNullOrEmpty(ev.NTUserName) != windows;
        }

        protected override SQLChange ToChange(SqlEvent ev)
        {
            return Change(ev, failed ? ChangeType.ctReadFailed : ChangeType.ctRead, "Logon", ev.LoginName);
        }
    }

    public sealed class NtLogonEventProcessor : LogonEventProcessorBase
    {
        public NtLogonEventProcessor(List<int> excludedDatabases) : base(excludedDatabases, false, true) { }
    }

    public sealed class SqlLogonEventProcessor : LogonEventProcessorBase
    {
        public SqlLogonEventProcessor(List<int> excludedDatabases) : base(excludedDatabases, false, false) { }
    }

    public sealed class NtFailedLogonEventProcessor : LogonEventProcessorBase
    {
        public NtFailedLogonEventProcessor(List<int> excludedDatabases) : base(excludedDatabases, true, true) { }
    }

    public sealed class SqlFailedLogonEventProcessor : LogonEventProcessorBase
    {
        public SqlFailedLogonEventProcessor(List<int> excludedDatabases) : base(excludedDatabases, true, false) { }
    }

    /// <summary>A read (SELECT or EXECUTE) of an object, on any database but the excluded ones.</summary>
    public class ReadAccessSrvEventProcessor : EventProcessorBase
    {
        public ReadAccessSrvEventProcessor(List<int> excludedDatabases, Dictionary<OmitType, List<string>> omits)
            : base(excludedDatabases, omits)
        {
        }

        public override int[] EventClasses => new[] { SqlEvent.AuditSchemaObjectAccess };

        protected override bool Takes(SqlEvent ev)
        {
            return (ev.Permissions & (SqlEvent.PermissionSelect | SqlEvent.PermissionExecute)) != 0;
        }

        protected override SQLChange ToChange(SqlEvent ev)
        {
            return Change(ev, ev.Success ? ChangeType.ctRead : ChangeType.ctReadFailed, "Table",
                ev.DatabaseName + "\\" + ev.SchemaName + "\\" + ev.ObjectName);
        }
    }

    /// <summary>A read of an object of one database.</summary>
    public sealed class ReadAccessDbEventProcessor : ReadAccessSrvEventProcessor
    {
        private readonly int databaseId;

        public ReadAccessDbEventProcessor(int databaseId, Dictionary<OmitType, List<string>> omits)
            : base(new List<int>(), omits)
        {
            this.databaseId = databaseId;
        }

        public override string Name => base.Name + databaseId;

        protected override bool Takes(SqlEvent ev)
        {
            return ev.DatabaseId == databaseId && base.Takes(ev);
        }
    }

    /// <summary>
    /// An INSERT, UPDATE or DELETE of one of the audited tables ("schema.table" per database id).
    /// </summary>
    public sealed class DmlEventProcessor : EventProcessorBase
    {
        private readonly Dictionary<int, HashSet<string>> tables;

        public DmlEventProcessor(List<int> excludedDatabases, Dictionary<int, HashSet<string>> tables, Dictionary<OmitType, List<string>> omits)
            : base(excludedDatabases, omits)
        {
            this.tables = tables;
        }

        public override int[] EventClasses => new[] { SqlEvent.AuditSchemaObjectAccess };

        protected override bool Takes(SqlEvent ev)
        {
            return (ev.Permissions & (SqlEvent.PermissionInsert | SqlEvent.PermissionUpdate | SqlEvent.PermissionDelete)) != 0
                && tables.TryGetValue(ev.DatabaseId, out var names)
                && names.Contains(ev.SchemaName + "." + ev.ObjectName, StringComparer.OrdinalIgnoreCase);
        }

        protected override SQLChange ToChange(SqlEvent ev)
        {
            var type = (ev.Permissions & SqlEvent.PermissionInsert) != 0 ? ChangeType.ctAdd
                : (ev.Permissions & SqlEvent.PermissionDelete) != 0 ? ChangeType.ctRemove : ChangeType.ctModify;
            return Change(ev, type, "Table", ev.DatabaseName + "\\" + ev.SchemaName + "\\" + ev.ObjectName);
        }
    }
}
