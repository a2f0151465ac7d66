using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.SQLA.Common.ErrorReporting.Common;
using Ellavan.SQLA.Common.ScopeProvider;

namespace Ellavan.SQLA.Common.ErrorReporting
{
    /// <summary>
    /// Reports the errors and warnings of a collection against the target (server) they concern.
    /// Each goes to the trace; a writer made by GetEventWriter also hands it, as an event of its
    /// managed object and task, to the run's health provider.
    /// </summary>
    public class EventWriter
    {
        private readonly IHealthProvider health;
        private readonly string managedObjectId;
        private readonly string task;
        private string managedObjectName;

        public EventWriter()
        {
        }

        private EventWriter(IHealthProvider health, string managedObjectId, string task)
        {
            this.health = health;
            this.managedObjectId = managedObjectId;
            this.task = task;
        }

        public static EventWriter GetEventWriter(IHealthProvider health, string managedObjectId, string task)
        {
            return new EventWriter(health, managedObjectId, task);
        }

        public static EventWriter GetEventWriter(IHealthProvider health, string managedObjectId, string managedObjectName,
            IScopeProvider scopeProvider, string task)
        {
            var writer = new EventWriter(health, managedObjectId, task);
            writer.Configure(managedObjectName, scopeProvider);
            return writer;
        }

        /// <summary>
        /// The task (notifier) the writer reports for.
        /// </summary>
        public string TaskId => task;

        /// <summary>
        /// Names the managed object in the events written from now on.
        /// </summary>
        public void Configure(string name, IScopeProvider scopeProvider)
        {
            managedObjectName = name;
        }

        public void WriteErrorEvent(string message, Exception error = null, string taskId = null)
        {
            Write(2, null, message, error, taskId);
        }

        public void WriteWarningEvent(string message, Exception error = null, string taskId = null)
        {
            Write(1, null, message, error, taskId);
        }

        public void WriteTargetErrorEvent(IServer server, string message, Exception error = null, string taskId = null)
        {
            WriteTargetErrorEvent(server?.Name, message, error, taskId);
        }

        public void WriteTargetErrorEvent(string target, string message, Exception error = null, string taskId = null)
        {
            Write(2, target, message, error, taskId);
        }

        public void WriteTargetWarningEvent(IServer server, string message, Exception error = null, string taskId = null)
        {
            WriteTargetWarningEvent(server?.Name, message, error, taskId);
        }

        public void WriteTargetWarningEvent(string target, string message, Exception error = null, string taskId = null)
        {
            Write(1, target, message, error, taskId);
        }

        public void WriteItemErrorEvent(string item, string message, Exception error)
        {
            Write(2, item, message, error, null);
        }

        public void WriteItemWarningEvent(string item, string message, Exception error)
        {
            Write(1, item, message, error, null);
        }

        public void WriteStartTaskEvent()
        {
            Add(0, LorveraEventId.TaskStarted, null, task, new string[0]);
        }

        /// <summary>
        /// Tells of the task's end with the numbers of errors and warnings among the events.
        /// </summary>
        public void WriteTaskCompletedEvent(IEnumerable<Event> events)
        {
            var list = (events ?? Enumerable.Empty<Event>()).ToList();
            Add(0, LorveraEventId.TaskCompleted, null, task, new[]
            {
                list.Count(e => e.Type == 2).ToString(), list.Count(e => e.Type == 1).ToString()
            });
        }

        private void Write(int type, string target, string message, Exception error, string taskId)
        {
            string text = FormatEvent(target, message, error);
            if (type == 2)
                Trace.TraceError(text);
            else
                Trace.TraceWarning(text);
            Add(type, type == 2 ? LorveraEventId.TaskError : LorveraEventId.TaskWarning, target, taskId ?? task,
                new[] { target, message, error?.Message }, message);
        }

        private void Add(int type, LorveraEventId id, string target, string taskId, string[] parameters, string message = null)
        {
            health?.AddEvent(new Event
            {
                Type = type,
                LorveraEventId = id,
                ManagedObject = managedObjectName ?? managedObjectId,
                Task = taskId,
                Target = target,
                Message = message,
                Parameters = parameters.Where(p => p != null).ToArray()
            });
        }

        private static string FormatEvent(string target, string message, Exception error)
        {
            return error == null
                ? string.Format("[{0}] {1}", target, message)
                : string.Format("[{0}] {1} {2}", target, message, error);
        }
    }
}
