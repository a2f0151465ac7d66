/*
 * Holds one file-access event in a single shape, whatever log format it came from, with the access
 * masks, user, object and timing fields that later analysis reads. Each constructor copies the
 * fields that its source event type offers and leaves the rest at defaults. For NetApp C-mode
 * events, it also turns the CIFS information flags into readable descriptions. The source event is
 * kept for reference but is not serialized, and EffectiveMask picks which access mask counts,
 * based on outcome and on whether the handle was closed.
 */
using System;
using System.Collections.Generic;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.ServerAnalysis;
using FSCRLib.EventAnalysis.NetApp;
using FSCRLib.Isilon.Analysis;

namespace FSCRLib.EventAnalysis
{
    [Serializable]
    class FileEvent : IOAEvent
    {
        internal enum OpenResult
        {
            /// <summary>
            /// Used only through CreateDisposition, which is filled only by the Isilon constructor
            /// and is null for every other source.
            /// </summary>
            Opened       = 0,
            Created      = 1,
            Overwritten  = 2
        }
        
        /// <summary>
        /// Not serialized, so after deserialization BaseEvent is null until it is set again.
        /// </summary>
        [NonSerialized]
        private ParsedEventBase _baseEvent;

        private readonly List<string> _modifiedAttributes = new List<string>();

        private BaseNode _node;
        private int _eventId;
        private OpenResult? _createDisposition;
        private int _requestedMask;
        private int _usedMask;
        private string _user;
        private string _domain;
        private string _objectName;
        private long _handleId;
        private EventType _etValue;
        private DateTime _time;
        private string _objectType;
        private string _fileObjectType;
        private string _workstation;
        private string _sourceAddress;
        private string _sourcePort;
        private long _logonId;
        private string _processPath;
        /// <summary>
        /// MaxValue means no close time has been recorded; EffectiveMask relies on this sentinel.
        /// </summary>
        private DateTime _closed = DateTime.MaxValue;

        public FileEvent()
        {        
        }

        public FileEvent(BaseNode node, OAEvent winLogEvent)
        {
            _baseEvent = winLogEvent;

            _node = node;
            _domain = winLogEvent.Domain;
            _etValue = winLogEvent.ETValue;
            _handleId = winLogEvent.HandleId;
            _objectType = winLogEvent.ObjectType;
            _objectName = winLogEvent.ObjectName;
            _requestedMask = winLogEvent.RequestedAccessMask;
            _usedMask = winLogEvent.UsedAccessMask;
            _user = winLogEvent.User;
            _time = winLogEvent.Time;
            _eventId = winLogEvent.EventId;
            _logonId = winLogEvent.LogonId;
            _processPath = winLogEvent.ProcessPath;
        }

        public FileEvent(BaseNode node, NetAppCModeOaEvent winLogEvent)
        {
            _baseEvent = winLogEvent;

            _node = node;
            _domain = winLogEvent.Domain;
            _etValue = winLogEvent.ETValue;
            _handleId = winLogEvent.HandleId;
            _objectType = winLogEvent.ObjectType;
            _fileObjectType = winLogEvent.FileObjectType;
            _objectName = winLogEvent.ObjectName;
            _requestedMask = winLogEvent.RequestedAccessMask;
            _usedMask = winLogEvent.UsedAccessMask;
            _user = winLogEvent.User;
            _time = winLogEvent.Time;
            _eventId = winLogEvent.EventId;
            _logonId = winLogEvent.LogonId;
            AddModifiedAttributes(winLogEvent.CifsInformationSet);
        }

        public FileEvent(BaseNode node, IsilonEvent winLogEvent)
        {
            _baseEvent = winLogEvent;

            _node = node;
            _domain = winLogEvent.Domain;
            _etValue = winLogEvent.ETValue;
            _objectType = winLogEvent.ObjectType;
            _fileObjectType = winLogEvent.FileObjectType;
            _objectName = winLogEvent.ObjectName;
            _requestedMask = winLogEvent.RequestedAccessMask;
            _usedMask = winLogEvent.UsedAccessMask;
            _user = winLogEvent.User;
            _time = winLogEvent.Time;
            _eventId = winLogEvent.EventId;
            _createDisposition = winLogEvent.CreateDisposition;
        }

        public FileEvent(BaseNode node, W2k8FileShareAccessEvent winLogEvent)
        {
            _baseEvent = winLogEvent;

            _node = node;
            _domain = winLogEvent.Domain;
            _etValue = winLogEvent.ETValue;
            _objectType = winLogEvent.ObjectType;
            // The object name is built from the share's local path plus the relative target name;
            // handle id, used mask and logon id stay at their defaults for this source.
            _objectName = Funcs.Combine(winLogEvent.LocalPath, winLogEvent.RelativeTargetName);
            _requestedMask = winLogEvent.RequestedAccessMask;
            _user = winLogEvent.User;
            _time = winLogEvent.Time;
            _eventId = winLogEvent.EventId;
        }

        internal ParsedEventBase BaseEvent
        {
            get { return _baseEvent; }
            set { _baseEvent = value; }
        }

        /// <summary>
        /// Добавляет все модификации, совершенные над файлом, 
        /// в коллекцию ModifiedAttributes
        /// </summary>
        private void AddModifiedAttributes(NetAppCModeOaEvent.InformationBits informationFlags)
        {
            //Newly created object without data
            if (informationFlags == NetAppCModeOaEvent.InformationBits.NO_CHANGE)
                _modifiedAttributes.Add("File Creation");

            // Each flag bit is tested on its own, so one event can add several descriptions.
            // NO_CHANGE, by contrast, is compared with the whole value rather than tested as a
            // bit.
            if ((informationFlags & NetAppCModeOaEvent.InformationBits.SAVING_METADATA) > 0)
                _modifiedAttributes.Add("File meta data was modified");

            if ((informationFlags & NetAppCModeOaEvent.InformationBits.SAVING_ATTRIBUTES) > 0)
                _modifiedAttributes.Add("Extended Attributes");

            if ((informationFlags & NetAppCModeOaEvent.InformationBits.ALL_OPERATIONS_SUCCESSFUL) > 0)
                _modifiedAttributes.Add("File content/attributes");

            if ((informationFlags & NetAppCModeOaEvent.InformationBits.SAVING_METADATA) > 0)
                _modifiedAttributes.Add("File meta data was modified");
        }

        public BaseNode Node
        {
            get { return _node; }
            set { _node = value; }
        }

        /// <summary>
        /// Identifier of event.
        /// </summary>
        public int EventId
        {
            get { return _eventId; }
            set { _eventId = value; }
        }

        /// <summary>
        /// Failures report the requested mask. Successes report the used mask when it is non-zero,
        /// otherwise the requested mask while the handle is still open (Closed at MaxValue). Worked
        /// example: success, used 0 and Closed set gives 0; the same event not yet closed gives
        /// RequestedMask.
        /// </summary>
        public int EffectiveMask
        {
            get 
            {
                if (_etValue == EventType.Failure)
                    return _requestedMask;

                if (_usedMask != 0)
                    return _usedMask;

                if (_closed == DateTime.MaxValue)
                    return _requestedMask;
                return _usedMask;
            }
        }

        /// <summary>
        /// Read-only wrapper over the live list, so callers cannot add entries.
        /// </summary>
        public ICollection<string> ModifiedAttributes
        { get { return _modifiedAttributes.AsReadOnly(); }}

        internal OpenResult? CreateDisposition
        {
            get { return _createDisposition; }
        }

        public int RequestedMask
        {
            get { return _requestedMask; }
            set { _requestedMask = value; }
        }

        public int UsedMask
        {
            get { return _usedMask; }
            set { _usedMask = value; }
        }
        
        public DateTime Closed
        {
            get { return _closed; }
            set { _closed = value; }
        }
        
        /// <summary>
        /// Имя пользователя, подписавшегося на событие.
        /// </summary>
        public string User
        {
            get { return _user; }
            set { _user = value; }
        }

        /// <summary>
        /// Домен пользователя, подписавшегося на событие.
        /// </summary>
        public string Domain
        {
            get { return _domain; }
            set { _domain = value; }
        }

        /// <summary>
        /// Имя файла.
        /// </summary>
        public string ObjectName
        {
            get { return _objectName; }
            set { _objectName = value; }
        }

        /// <summary>
        /// Индентификатор действия.
        /// </summary>
        public long HandleId
        {
            get { return _handleId; }
            set { _handleId = value; }
        }

        /// <summary>
        /// Статус операции (Success - действие выполнено, Failure - действие не совершено).
        /// </summary>
        public EventType ETValue
        {
            get { return _etValue; }
            set { _etValue = value; }
        }

        /// <summary>
        /// Время записи события.
        /// </summary>
        public DateTime Time
        {
            get { return _time; }
            set { _time = value; }
        }

        /// <summary>
        /// Тип объекта.
        /// </summary>
        public string ObjectType
        {
            get { return _objectType; }
            set { _objectType = value; }
        }

        /// <summary>
        /// A null type is accepted. Otherwise only the exact, case-sensitive string "File" passes,
        /// so types such as directories are rejected.
        /// </summary>
        public static bool ValidObjectType(string objectType)
        {
            if (objectType != null)
                return (objectType == "File");
            else
                return true;
        }

        public bool ValidObjectType()
        {
            return ValidObjectType(_objectType);
        }

        /// <summary>
        /// File object type
        /// </summary>
        public string FileObjectType
        {
            get { return _fileObjectType; }
            set { _fileObjectType = value; }
        }

        public string Workstation
        {
            get { return _workstation; }
            set { _workstation = value; }
        }

        public string SourceAddress
        {
            get { return _sourceAddress; }
            set { _sourceAddress = value; }
        }

        public string SourcePort
        {
            get { return _sourcePort; }
            set { _sourcePort = value; }
        }

        public long LogonId
        {
            get { return _logonId; }
            set { _logonId = value; }
        }

        public string ProcessPath
        {
            get { return _processPath; }
            set { _processPath = value; }
        }

        /// <summary>
        /// MemberwiseClone copies field references, so the copy shares the same modified-attributes
        /// list, node and base event with the original.
        /// </summary>
        public FileEvent ShallowCopy()
        {
            return (FileEvent)MemberwiseClone();
        }
    }
}
