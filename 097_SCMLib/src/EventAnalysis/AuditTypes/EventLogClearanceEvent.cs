/*
 * Models event-log clearance audit events. EventLogClearanceEvent accepts two event IDs from one
 * source and reads the user, domain and log name from the parsed parts.
 * EventLogClearanceAnalyzedEvent turns it into a Modified settings change whose object path ends
 * with that log name. ConvertToChange packs the subject, path, details and types into an ScEvent.
 */
using SCMLib.DatabaseManagement;
using SCMLib.Properties;
using SCMLib.EventAnalysis.Events;

namespace SCMLib.EventAnalysis.AuditTypes
{
    public class EventLogClearanceAnalyzedEvent : AnalyzedEventBase<EventLogClearanceEvent>
    {
        /// <summary>
        /// Starts as the event log category resource; AnalyzeEvent appends the log name, so
        /// ObjectPath includes it only after that has run.
        /// </summary>
        private string objectPath = CoreResources.DetailCategory_ApplicationEventLog;

        public EventLogClearanceAnalyzedEvent(EventLogClearanceEvent ale) : base(ale)
        { 
        }

        public override string ObjectPath
        {
            get
            {
                return objectPath;
            }
        }

        protected override void AnalyzeEvent()
        {
            ObjectTypeValue = CoreResources.ObjectType_Settings;

            switch (SomeEvent.EventId)
            {
                case 1102:
                case 104:
                    // Combines the path with the log name chosen by InitEventLogName, which is
                    // fixed for 1102 and read from a part for 104.
                    objectPath = Funcs.Combine(objectPath, SomeEvent.EventLogName);
                    ChangeTypeValue = ChangeType.Modified;
                    AddDetails(CoreResources.ActionEventLog, ScDetailsTypes.EventLogAction);
                    break;
            }
        }

        internal ScEvent ConvertToChange()
        {
            var res = new ScEvent();
            // The subject is built as Domain\User with the event time, and both are marked
            // reported.
            var subj = new SubjectData(SomeEvent.Domain + @"\" + SomeEvent.User, SomeEvent.Time);
            subj.WhoAccuracy = PropertyAccuracy.reported;
            subj.WhenAccuracy = PropertyAccuracy.reported;
            
            res.WhoData.Add(subj);
            res.ObjectPath = ObjectPath;

            foreach (var detail in DetailsList)
            {
                res.Details.Add(detail);
            }
            res.ChangeType = ChangeTypeValue;
            res.ObjectType = ObjectTypeValue;

            return res;
        }
    }

    public class EventLogClearanceEvent : ParsedEventBase
    {
        public EventLogClearanceEvent(ParsedEventBase peb)
            : base(peb)
        {
            InitUser();
            InitDomain();
            InitEventLogName();
        }

        private string nameKey;

        private string eventLogName;

        public static EventValidator Validator
        {
            get
            {
                return validator;
            }
        }

        protected static EventValidator validator = new EventLogClearanceValidator();
        /// <summary>
        /// Clears any default entries and accepts IDs 104 and 1102, each tied to
        /// TechnicalResources.EventLogSourceName.
        /// </summary>
        private sealed class EventLogClearanceValidator : EventValidator
        {
            public EventLogClearanceValidator()
            {
                ValidEvents.Clear();

                foreach (int evId in new int[] { 104, 1102 })
                {
                    ValidEvents.Add(new QualifiedEvent(evId, TechnicalResources.EventLogSourceName));
                }
            }
        }

        /// <summary>
        /// Only event 104 reads its log name from a part; 1102 uses a fixed name, and its user and
        /// domain come from parts "1" and "0".
        /// </summary>
        protected override void SetKeys()
        {
            if (EventId == 104)
            {
                nameKey = "0";
            }
        }

        /// <summary>
        /// Re-derives the log name after the base class has parsed the new line, so EventLogName
        /// matches that line.
        /// </summary>
        public override void SetLine(string line)
        {
            base.SetLine(line);
            InitEventLogName();
        }

        protected virtual void InitEventLogName()
        {
            switch (EventId)
            {
                case 104:
                    string name = string.Empty;
                    // If nameKey is unset the name stays empty; if it is set but absent,
                    // TryGetValue leaves null.
                    if (!string.IsNullOrEmpty(nameKey))
                    {
                        strParts.TryGetValue(nameKey, out name);
                    }
                    EventLogName = name;
                    break;

                case 1102:
                    EventLogName = "Security";
                    break;
            }
        }

        protected override void InitUser()
        {
            base.InitUser();

            if (EventId == 1102)
            {
                // Uses the indexer, so a 1102 event without part "1" throws KeyNotFoundException;
                // otherwise the base value is overwritten.
                User = strParts["1"];
            }
        }

        protected override void InitDomain()
        {
            base.InitDomain();

            if (EventId == 1102)
            {
                // Same rule as the user: part "0" must exist for 1102 and replaces the base
                // domain.
                Domain = strParts["0"];
            }
        }

        public string EventLogName
        {
            get
            {
                return eventLogName;
            }
            protected set 
            {
                eventLogName = value; 
            }
        
        }  
    }
}
