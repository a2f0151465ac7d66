/*
 * Holds the settings of an event filter as plain properties with no validation: event log, IDs,
 * type, category, source, user, computer, insertion strings, keywords, level, and whether matches
 * go to the repository or database. Identity is the GUID alone: Equals compares it, and Clone
 * copies it, so a clone equals its source. Clone gives the copy its own lists but leaves some
 * fields at their defaults.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using RepositoryLib;
using LogonSessionManagement.Events;


namespace ELMLib
{
    [Serializable()]
    public class Filter : IEquatable<Filter>, ICloneable
    {
        private int _eventCategory;
        private List<int> _eventID;
        private EventType _eventType;
        private FilterFlags _flags;
        private NewEventLogRecord.EventTypeList _fullEventType;

        private List<InsertionString> insertionStrings;
        private ulong _keywords;
        private bool _saveToDataBase;
        private string _timeWritten;


        private string _computer = "";
        private string _description = "";
        private bool _enabled = true;
        private string _eventLog = "";
        /// <summary>
        /// The constructor assigns a second NewGuid over this initial value; only the constructor's
        /// value remains.
        /// </summary>
        private Guid _guid = Guid.NewGuid();
        private string _level = string.Empty;
        private string _name = "";
        /// <summary>
        /// New filters save to the repository and, since _saveToDataBase defaults to false, not to
        /// the database.
        /// </summary>
        private bool _saveToRepository = true;
        private string _source = "";
        private string _user = "";

        /// <summary>
        /// Starts with empty EventID and insertion string lists so callers can add to them without
        /// null checks; a setter can still replace either with null.
        /// </summary>
        public Filter()
        {
            _guid = Guid.NewGuid();
            insertionStrings = new List<InsertionString>();

            EventID = new List<int>();
        }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
            }
        }

        /// <summary>
        /// Read-only: the value comes from construction or Clone, and equality depends on it.
        /// </summary>
        public Guid GUID
        {
            get
            {
                return _guid;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }
        
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }
        public string EventLog
        {
            get
            {
                return _eventLog;
            }
            set
            {
                _eventLog = value;
            }
        }
        public bool SaveToRepository
        {
            get
            {
                return _saveToRepository;
            }
            set
            {
                _saveToRepository = value;
            }
        }

        public bool SaveToDataBase
        {
            get
            {
                return _saveToDataBase;
            }
            set
            {
                _saveToDataBase = value;
            }
        }
        public string TimeWritten
        {
            get
            {
                return _timeWritten;
            }
            set
            {
                _timeWritten = value;
            }
        }
        public FilterFlags Flags
        {
            get
            {
                return _flags;
            }
            set
            {
                _flags = value;
            }
        }

        /// <summary>
        /// The setter stores the caller's list itself, so later changes to that list affect this
        /// filter.
        /// </summary>
        public List<int> EventID
        {
            get
            {
                return _eventID;
            }
            set
            {
                _eventID = value;
            }
        }
        public EventType EventType
        {
            get
            {
                return _eventType;
            }
            set
            {
                _eventType = value;
            }
        }
        public int EventCategory
        {
            get
            {
                return _eventCategory;
            }
            set
            {
                _eventCategory = value;
            }
        }
        public string Source
        {
            get
            {
                return _source;
            }
            set
            {
                _source = value;
            }
        }

        public string User
        {
            get
            {
                return _user;
            }
            set
            {
                _user = value;
            }
        }
        public string Computer
        {
            get
            {
                return _computer;
            }
            set
            {
                _computer = value;
            }
        }
        /// <summary>
        /// The XML element name keeps this spelling; changing it would stop existing serialized
        /// filters from reading their insertion strings.
        /// </summary>
        [XmlArray("InsersionStrings")]
        public List<InsertionString> InsertionStrings
        {
            get
            {
                return insertionStrings;
            }
            set
            {
                insertionStrings = value;
            }
        }
        public ulong Keywords
        {
            get
            {
                return _keywords;
            }
            set
            {
                _keywords = value;
            }
        }

        public string Level
        {
            get
            {
                return _level;
            }
            set
            {
                _level = value;
            }
        }
        public NewEventLogRecord.EventTypeList FullEventType
        {
            get
            {
                return _fullEventType;
            }
            set
            {
                _fullEventType = value;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// The EventID and insertion-string lists are new lists, so adding or removing items on the
        /// clone leaves the original alone. _keywords, _saveToDataBase and _saveToRepository are
        /// not copied, so the clone has 0, false and true. Because _guid is copied,
        /// clone.Equals(original) is true.
        /// </summary>
        public object Clone()
        {
            Filter f = new Filter();
            f._enabled = this._enabled;
            f._computer = this._computer;
            f._description = this._description;
            f._eventCategory = this._eventCategory;
            // The List constructor throws ArgumentNullException if EventID or InsertionStrings was
            // set to null.
            f._eventID = new List<int>(this._eventID);
            f._eventLog = this._eventLog;
            f._eventType = this._eventType;
            f._fullEventType = this._fullEventType;
            f._level = this._level;
            f._flags = this._flags;
            f._guid = this._guid;
            f.insertionStrings = new List<InsertionString>(this.insertionStrings);
            f._name = this._name;

            f._source = this._source;
            f._timeWritten = this._timeWritten;
            f._user = this._user;
            return f;
        }
        #endregion
        #region IEquatable<Filter> Members

        /// <summary>
        /// Compares only GUIDs; List&lt;Filter&gt;.Contains and IndexOf use this through
        /// EqualityComparer&lt;Filter&gt;.Default. Passing null throws NullReferenceException.
        /// </summary>
        public bool Equals(Filter other)
        {
            return other.GUID.Equals(GUID);
        }

        #endregion
    }
}
