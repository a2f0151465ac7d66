/*
 * Holds one network-share change read from an event log as a serializable event record. The
 * constructor copies the domain, type, object name, local path, user, time, event id and logon id
 * from a parsed Windows Server 2008 share event and keeps that parsed event in BaseEvent.
 * Workstation, SourceAddress and SourcePort are not filled by the constructor and stay null until
 * set. Filters may rewrite ObjectName, and ShallowCopy gives them a separate instance to change.
 */
using System;
using FSCRLib.ServerAnalysis;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Properties;
namespace FSCRLib.EventAnalysis
{
	[Serializable]
	internal class FileShareModifyEvent : IEvent
	{
		/// <summary>
		/// Not serialized, so a deserialized instance has a null BaseEvent; the modify-event
		/// analysis in AnalyzedEvent casts and reads it, so it needs the live instance.
		/// </summary>
		[NonSerialized]
		private ParsedEventBase baseEvent;
		private BaseNode node;
		private int eventId;
		private string user;
		private string domain;
		private string objectName;
		private EventType etValue;
		private DateTime time;
		private string objectType;
		private string workstation;
		private string sourceAddress;
		private string sourcePort;
		private long logonId;
		private string localPath;
		public FileShareModifyEvent(BaseNode node, W2k8FileShareModifyEvent source)
		{
            this.baseEvent = source;
            this.node = node;
            this.domain = source.Domain;
            this.etValue = source.ETValue;
            this.objectType = source.ObjectType;
            this.objectName = source.ObjectName;
            this.LocalPath = source.LocalPath;
            this.user = source.User;
            this.time = source.Time;
            this.eventId = source.EventId;
            this.logonId = source.LogonId;
		}
		internal ParsedEventBase BaseEvent
		{
			get
			{
				return this.baseEvent;
			}
			set
			{
				this.baseEvent = value;
			}
		}
        public BaseNode Node
		{
			get
			{
				return this.node;
			}
			set
			{
				this.node = value;
			}
		}
        public int EventId
		{
			get
			{
				return this.eventId;
			}
			set
			{
				this.eventId = value;
			}
		}

        public string User
		{
			get
			{
				return this.user;
			}
			set
			{
				this.user = value;
			}
		}
        public string Domain
		{
			get
			{
				return this.domain;
			}
			set
			{
				this.domain = value;
			}
		}
        public string ObjectName
		{
			get
			{
				return this.objectName;
			}
			set
			{
				this.objectName = value;
			}
		}
        public EventType ETValue
		{
			get
			{
				return this.etValue;
			}
			set
			{
				this.etValue = value;
			}
		}
        public DateTime Time
		{
			get
			{
				return this.time;
			}
			set
			{
				this.time = value;
			}
		}
        public string ObjectType
		{
			get
			{
				return this.objectType;
			}
			set
			{
				this.objectType = value;
			}
		}
        /// <summary>
        /// A null object type counts as valid; any other value must equal the share resource string
        /// exactly, with case-sensitive ordinal comparison.
        /// </summary>
        public bool ValidObjectType()
		{
			if (this.objectType == null)
			{
				return true;
			}
			return this.objectType == TechnicalResources.Share;
		}
        public string Workstation
		{
			get
			{
				return this.workstation;
			}
			set
			{
				this.workstation = value;
			}
		}
        public string SourceAddress
		{
			get
			{
				return this.sourceAddress;
			}
			set
			{
				this.sourceAddress = value;
			}
		}
        public string SourcePort
		{
			get
			{
				return this.sourcePort;
			}
			set
			{
				this.sourcePort = value;
			}
		}
        public long LogonId
		{
			get
			{
				return this.logonId;
			}
			set
			{
				this.logonId = value;
			}
		}
        public string LocalPath
		{
			get
			{
				return this.localPath;
			}
			set
			{
				this.localPath = value;
			}
		}
		/// <summary>
		/// MemberwiseClone shares Node and BaseEvent with the original. Fields reassigned on the
		/// copy, such as ObjectName, do not change the original.
		/// </summary>
		public FileShareModifyEvent ShallowCopy()
		{
			return (FileShareModifyEvent)this.MemberwiseClone();
		}
	}
}
