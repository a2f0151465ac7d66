/*
 * Holds a serializable copy of one registry access. The constructor copies the parsed fields of an
 * OaEvent and keeps both that event and the log node it came from. EffectiveMask works out which
 * access mask counts from the event type, the event ID and whether a close time has been set.
 */
using System;
using SCMLib.DatabaseManagement;
using SCMLib.ServerAnalysis;

namespace SCMLib.EventAnalysis.Events.ObjectAccess.RegistryAccess
{
	[Serializable]
	public class RegistryEvent : IOaEvent
	{
		private OaEvent baseEvent;

		private BaseNode node;

		private int eventId;

		private int requestedMask;

		private int usedMask;

		private string user;

		private string domain;

		private string objectName;

		private long handleId;

		private EventType etValue;

		private DateTime time;

		private string objectType;

		/// <summary>
		/// DateTime.MaxValue marks a handle with no close time; the constructor leaves it at that.
		/// </summary>
		private DateTime closed = DateTime.MaxValue;

		public RegistryEvent()
		{
		}

		public RegistryEvent(BaseNode logNode, OaEvent oape)
		{
			baseEvent = oape;
			node = logNode;
			domain = oape.Domain;
			etValue = oape.EtValue;
			handleId = oape.HandleId;
			objectType = oape.ObjectType;
			objectName = oape.ObjectName;
			requestedMask = oape.RequestedAccessMask;
			usedMask = oape.UsedAccessMask;
			user = oape.User;
			time = oape.Time;
			eventId = oape.EventId;
		}

		internal OaEvent BaseEvent
		{
			get
			{
				return baseEvent;
			}
			set
			{
				baseEvent = value;
			}
		}

		public BaseNode Node
		{
			get
			{
				return node;
			}
			set
			{
				node = value;
			}
		}

		public int EventId
		{
			get
			{
				return eventId;
			}
			set
			{
				eventId = value;
			}
		}

		public int EffectiveMask
		{
			get
			{
				// Failures count the requested mask, and a non-zero used mask comes next. ID 4657
				// with no used mask gives 2. Otherwise an open handle counts the requested mask
				// and a closed one gives 0, since usedMask is 0 by this point. Example: success,
				// used 0, requested 0x20, ID 4663 and Closed set gives 0.
				if (etValue == EventType.OfFailure)
				{
					return requestedMask;
				}
				if (usedMask != 0)
				{
					return usedMask;
				}
				if (EventId == 4657)
				{
					return 2;
				}
				if (closed == DateTime.MaxValue)
				{
					return requestedMask;
				}
				return usedMask;
			}
		}

		public int RequestedMask
		{
			get
			{
				return requestedMask;
			}
			set
			{
				requestedMask = value;
			}
		}

		public int UsedMask
		{
			get
			{
				return usedMask;
			}
			set
			{
				usedMask = value;
			}
		}

		public DateTime Closed
		{
			get
			{
				return closed;
			}
			set
			{
				closed = value;
			}
		}

		public string User
		{
			get
			{
				return user;
			}
			set
			{
				user = value;
			}
		}

		public string Domain
		{
			get
			{
				return domain;
			}
			set
			{
				domain = value;
			}
		}

		public string ObjectName
		{
			get
			{
				return objectName;
			}
			set
			{
				objectName = value;
			}
		}

		public long HandleId
		{
			get
			{
				return handleId;
			}
			set
			{
				handleId = value;
			}
		}

		public EventType EtValue
		{
			get
			{
				return etValue;
			}
			set
			{
				etValue = value;
			}
		}

		public DateTime Time
		{
			get
			{
				return time;
			}
			set
			{
				time = value;
			}
		}

		public string ObjectType
		{
			get
			{
				return objectType;
			}
			set
			{
				objectType = value;
			}
		}

		public static bool ValidObjectType(string ot)
		{
			// A null type passes; any other must equal the same value that W2k8RegistryEvent
			// assigns as the object type of 4657 events.
			if (ot == null)
			{
				return true;
			}
			return ot == af.xh(-1182994859);
		}

		public bool ValidObjectType()
		{
			return ValidObjectType(objectType);
		}
	}
}
