/*
 * Base class for object-access audit events. It takes an already parsed event, reads the field
 * keys that a subclass's SetKeys picked for the event ID, and from them fills user, domain, object
 * type and name, both access masks and the handle ID. Subclasses decide how a mask string becomes
 * an int and how the handle is read. The constructor and SetLine both rerun these readers after
 * the base class has refreshed the fields and keys.
 */
using System;
using SCMLib.DatabaseManagement;

namespace SCMLib.EventAnalysis.Events.ObjectAccess
{
	public abstract partial class OaEvent : ParsedEventBase
	{
		public const string ObjectTypeFile = "File";

		public const string ObjectTypeRegistryKey = "Key";

		/// <summary>
		/// Each key below stays null unless a subclass's SetKeys sets it, and a null or empty key
		/// makes the matching Init method skip that field.
		/// </summary>
		protected string PrimaryUserKey;

		protected string ClientUserKey;

		protected string PrimaryDomainKey;

		protected string ClientDomainKey;

		protected string ObjectTypeKey;

		protected string ObjectNameKey;

		protected string RequestedMaskKey;

		protected string UsedMaskKey;

		protected string HandleIdKey;

		private string objectName;

		private string objectType;

		private int requestedMask;

		private int usedMask;

		protected long handleId;

		protected abstract int ParseAccessMask(string maskString);

		protected abstract void InitHandleId();

		public OaEvent(ParsedEventBase peb)
			: base(peb)
		{
			// ParsedEventBase's copy constructor has already copied the fields and run SetKeys, so
			// the keys these readers use are in place.
			InitUser();
			InitDomain();
			InitObjectType();
			InitObjectName();
			InitRequestedAccessMask();
			InitUsedAccessMask();
			InitHandleId();
		}

		protected static EventValidator validator = new hc();

		public static EventValidator Validator
		{
			get
			{
				return validator;
			}
		}

		public override void SetLine(string line)
		{
			// base.SetLine reparses the line and, through SetParts, reruns SetKeys and the
			// InitUser and InitDomain overrides below, so only the remaining fields need reading
			// here.
			base.SetLine(line);
			InitObjectType();
			InitObjectName();
			InitRequestedAccessMask();
			InitUsedAccessMask();
			InitHandleId();
		}

		protected virtual void InitObjectName()
		{
			if (!string.IsNullOrEmpty(ObjectNameKey))
			{
				// A missing key makes TryGetValue set objectName to null, replacing any earlier
				// value.
				strParts.TryGetValue(ObjectNameKey, out objectName);
				objectName = Funcs.UnescapeString(objectName);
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

		protected virtual void InitObjectType()
		{
			if (!string.IsNullOrEmpty(ObjectTypeKey))
			{
				strParts.TryGetValue(ObjectTypeKey, out objectType);
				objectType = Funcs.UnescapeString(objectType);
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

		private void InitRequestedAccessMask()
		{
			string value;
			if (!string.IsNullOrEmpty(RequestedMaskKey) && strParts.TryGetValue(RequestedMaskKey, out value))
			{
				// A missing key leaves the earlier mask in place, which is 0 on a new event.
				requestedMask = ParseAccessMask(Funcs.UnescapeString(value));
			}
		}

		private void InitUsedAccessMask()
		{
			string value;
			if (!string.IsNullOrEmpty(UsedMaskKey) && strParts.TryGetValue(UsedMaskKey, out value))
			{
				usedMask = ParseAccessMask(Funcs.UnescapeString(value));
			}
		}

		public int RequestedAccessMask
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

		public int UsedAccessMask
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

		protected override void InitUser()
		{
			// The user comes from the primary key when one is set, otherwise from the base class.
			// A non-empty client user replaces it unless it equals the compared constant, in which
			// case flag stays true and the primary user stands.
			bool flag = true;
			base.InitUser();
			string value = null;
			if (!string.IsNullOrEmpty(PrimaryUserKey))
			{
				strParts.TryGetValue(PrimaryUserKey, out user);
			}
			if (!string.IsNullOrEmpty(ClientUserKey))
			{
				strParts.TryGetValue(ClientUserKey, out value);
			}
			if (!string.IsNullOrEmpty(value))
			{
				flag = string.Equals(value, af.xh(-1182997081));
			}
			if (!flag)
			{
				user = value;
			}
		}

		protected override void InitDomain()
		{
			bool flag = true;
			base.InitDomain();
			string value = null;
			if (!string.IsNullOrEmpty(PrimaryDomainKey))
			{
				strParts.TryGetValue(PrimaryDomainKey, out domain);
			}
			if (!string.IsNullOrEmpty(ClientDomainKey))
			{
				strParts.TryGetValue(ClientDomainKey, out value);
			}
			if (!string.IsNullOrEmpty(value))
			{
				flag = string.Equals(value, af.xh(-1182997081));
			}
			if (!flag)
			{
				domain = value;
			}
		}
	}
}
