/*
 * Models an object-access audit event read from XML. The constructor limits the accepted event IDs
 * to the pre-Vista and Vista object-access lists from EventReader. SetLine lets the base class
 * handle the raw line first, then calls subclass hooks that fill the user, domain, object and
 * handle fields. The values are kept in plain fields behind read/write properties.
 */
using System;

namespace FSCRLib.EventAnalysis
{
	[Serializable]
	public abstract class XmlOAEvent : XmlEventBase
	{
		private string objectName;
		private string objectType;
		private int usedAccessMask;
		private int requestedAccessMask;
		private long handleId;
		private long logonId;
		private string user;
		private string domain;

		protected abstract void InitObjectName();

		protected abstract void InitObjectType();

		protected abstract void InitHandleId();

		protected abstract void InitLogonId();

		protected abstract void InitUser();

		protected abstract void InitDomain();

		/// <summary>
		/// ValidEvents is cleared first to drop any IDs the base class added, so only the two
		/// object-access lists are accepted afterwards.
		/// </summary>
		protected XmlOAEvent()
		{            
			// Pre-Vista events only
			ValidEvents.Clear();
			foreach (int eventId in EventReader.PreVistaOaEvents)
				ValidEvents.Add(eventId);

			// Vista events available
			foreach (int eventId in EventReader.VistaOaEvents)
				ValidEvents.Add(eventId);
		}

		public override void SetLine(string line)
		{
			base.SetLine(line);

			// The hooks run only after base.SetLine has handled the line, and always in this
			// order: user, domain, type, name, handle, logon.
			InitUser();
			InitDomain();
			InitObjectType();
			InitObjectName();
			InitHandleId();
			InitLogonId();
		}

		public string ObjectName
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public string ObjectType
		{
			get { return objectType; }
			set { objectType = value; }
		}

		public int UsedAccessMask
		{
			get { return usedAccessMask; }
			set { usedAccessMask = value; }
		}

		public int RequestedAccessMask
		{
			get { return requestedAccessMask; }
			set { requestedAccessMask = value; }
		}

		public long HandleId
		{
			get { return handleId; }
			set { handleId = value; }
		}

		public long LogonId
		{
			get { return logonId; }
			set { logonId = value; }
		}

		public string User
		{
			get { return user; }
			set { user = value; }
		}

		public string Domain
		{
			get { return domain; }
			set { domain = value; }
		}
	}
}
