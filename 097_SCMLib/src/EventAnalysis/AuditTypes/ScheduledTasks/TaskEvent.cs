/*
 * Picks out scheduled-task records by event ID and source log and names the fields to read from
 * them. The validator accepts a record only if its ID is in the table and its source string names
 * the log expected for that ID. SetKeys then picks the field names that TaskEventBase uses to fill
 * in the task name, caller and user context.
 */
using System;
using System.Collections.Generic;
using SCMLib.EventAnalysis.Events;

namespace SCMLib.EventAnalysis.AuditTypes.ScheduledTasks
{
    class TaskEvent : TaskEventBase
    {
        public TaskEvent(ParsedEventBase peb)
            : base(peb)
        {
        }

        protected static EventValidator validator = new TaskEventValidator();
        class TaskEventValidator : EventValidator
        {
            /// <summary>
            /// Maps each accepted event ID to the one log it must come from, stored as a
            /// SourceFlags bit.
            /// </summary>
            static readonly Dictionary<Int32, Byte> sourceBySource = new Dictionary<Int32, Byte>
            {
                {(106), (Byte)SourceFlags.System},
                {(140), (Byte)SourceFlags.Application},
                {(141), (Byte)SourceFlags.Application},
                {(142), (Byte)SourceFlags.Application},
                {(4698), (Byte)SourceFlags.Security},
                {(4699), (Byte)SourceFlags.Security},
                {(4700), (Byte)SourceFlags.Security},
                {(4701), (Byte)SourceFlags.Security},
                {(4702), (Byte)SourceFlags.Security},
            };

            public override Boolean IsValidEvent(int eventId, string eventSource)
            {
                Byte expected;
                // Example: ID 140 from source "Application" gives 2 & 2, which is non-zero, so it
                // is accepted. From source "System" it gives 2 & 1 = 0 and is rejected. An
                // unlisted ID, or a null or empty source, is always rejected.
                return sourceBySource.TryGetValue(eventId, out expected) && (expected & (Byte)SourceOf(eventSource)) != 0;
            }

            [Flags]
            enum SourceFlags : byte
            {
                None = 0,
                System = 1,
                Application = 2,
                Security = 4
            }

            /// <summary>
            /// The log a record's source names.
            /// </summary>
            static SourceFlags SourceOf(string eventSource)
            {
                if (string.IsNullOrEmpty(eventSource))
                    return SourceFlags.None;
                // Checks run in this order, so a source that contains both "Security" and "System"
                // counts as Security.
                if (eventSource.IndexOf("Security", StringComparison.OrdinalIgnoreCase) >= 0)
                    return SourceFlags.Security;
                if (eventSource.IndexOf("Application", StringComparison.OrdinalIgnoreCase) >= 0)
                    return SourceFlags.Application;
                if (eventSource.IndexOf("System", StringComparison.OrdinalIgnoreCase) >= 0)
                    return SourceFlags.System;
                return SourceFlags.None;
            }
        }

        public static EventValidator Validator { get { return validator; } }

        protected override void SetKeys()
        {
            switch (EventId)
            {
                // These IDs name the task under "Task Name" and read a user context. They set no
                // caller user or domain key, so those come only from the base class values.
                case 106:
                case 140:
                case 141:
                case 142:
                    TaskNameKey = "Task Name";
                    CallerUserContextKey = "SubjectUserName";
                    break;
                case 4698:
                    CallerUserKey = "SubjectUserName";
                    CallerDomainKey = "SubjectDomainName";
                    TaskNameKey = "TaskName";
                    break;
                case 4699:
                    CallerUserKey = "SubjectUserName";
                    CallerDomainKey = "SubjectDomainName";
                    TaskNameKey = "TaskName";
                    break;
                case 4700:
                case 4701:
                case 4702:
                    CallerUserKey = "SubjectUserName";
                    CallerDomainKey = "SubjectDomainName";
                    TaskNameKey = "TaskName";
                    break;
                // Other IDs leave every key unset, and the Init methods then skip their lookups.
                default:
                    break;
            }
        }
    }
}
