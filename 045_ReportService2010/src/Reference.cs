using System.Diagnostics;
using System.Web.Services;


internal static partial class EventLogWriter {
    
    public static readonly System.Collections.Generic.List<EventLogWriter.EventLogSource> Sources = new System.Collections.Generic.List<EventLogWriter.EventLogSource>();
    
    public static void WriteEntries(EventLogWriter.EventDefinition definition, object[] values) {
        foreach (EventLogWriter.EventLogSource source in EventLogWriter.Sources) {
            string sourceName = source.GetSourceName();
            System.Diagnostics.EventInstance instance = definition.CreateInstance();
            System.Diagnostics.EventLog.WriteEvent(sourceName, instance, values);
        }
    }
    
    internal sealed class EventLogSource {
        
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string sourceName;
        
        public EventLogSource(string logName, string sourceName) {
            if (logName == null) {
                throw new System.ArgumentNullException(StringResolver.GetString(-1851568923));
            }
            if (sourceName == null) {
                throw new System.ArgumentNullException(StringResolver.GetString(-1851569000));
            }
            if (!System.Diagnostics.EventLog.SourceExists(sourceName)) {
                System.Diagnostics.EventLog.CreateEventSource(sourceName, logName);
            }
            this.SetSourceName(sourceName);
        }
        
        public string GetSourceName() {
            return this.sourceName;
        }
        
        private void SetSourceName(string value) {
            this.sourceName = value;
        }
    }
    
    internal sealed class EventDefinition {
        
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private EventLogWriter.EventCategory category;
        
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private EventLogWriter.EventId eventId;
        
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.Diagnostics.EventLogEntryType entryType;
        
        public EventDefinition(EventLogWriter.EventCategory category, EventLogWriter.EventId eventId, System.Diagnostics.EventLogEntryType entryType = System.Diagnostics.EventLogEntryType.Information) {
            this.SetCategory(category);
            this.SetEventId(eventId);
            this.SetEntryType(entryType);
        }
        
        public EventLogWriter.EventCategory GetCategory() {
            return this.category;
        }
        
        private void SetCategory(EventLogWriter.EventCategory value) {
            this.category = value;
        }
        
        public EventLogWriter.EventId GetEventId() {
            return this.eventId;
        }
        
        private void SetEventId(EventLogWriter.EventId value) {
            this.eventId = value;
        }
        
        public System.Diagnostics.EventLogEntryType GetEntryType() {
            return this.entryType;
        }
        
        private void SetEntryType(System.Diagnostics.EventLogEntryType value) {
            this.entryType = value;
        }
        
        public System.Diagnostics.EventInstance CreateInstance() {
            System.Diagnostics.EventInstance instance = new System.Diagnostics.EventInstance(((long)(this.GetEventId())), ((int)(this.GetCategory())), this.GetEntryType());
            return instance;
        }
    }
}

[System.Diagnostics.DebuggerStepThrough()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
public sealed class GetRolesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal GetRolesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public Ellavan.AuditCore.ReportServerTool.ReportService2010.Role[] Roles() {
        this.RaiseExceptionIfNecessary();
        Ellavan.AuditCore.ReportServerTool.ReportService2010.Role[] roles = ((Ellavan.AuditCore.ReportServerTool.ReportService2010.Role[])(this.results[0]));
        return roles;
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
[System.Diagnostics.DebuggerStepThrough()]
public sealed class GetScheduleCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal GetScheduleCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public Ellavan.AuditCore.ReportServerTool.ReportService2010.Schedule Schedule() {
        this.RaiseExceptionIfNecessary();
        Ellavan.AuditCore.ReportServerTool.ReportService2010.Schedule schedule = ((Ellavan.AuditCore.ReportServerTool.ReportService2010.Schedule)(this.results[0]));
        return schedule;
    }
}
