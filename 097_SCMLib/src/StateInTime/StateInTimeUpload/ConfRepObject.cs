/*
 * Carries one object's identity strings (type, name, GUID, path, SID), a numeric id, links to a
 * session and an item, and a growing list of property values. Callers fill it through either
 * constructor and then append to PropertyValues. ConfRepSecurityObject derives from it and copies
 * these members from another instance.
 */
using System.Collections.Generic;

namespace SCMLib.StateInTime.StateInTimeUpload
{
	public class ConfRepObject : IConfRepObject
	{
		private long _objectId;

		private IConfRepSession _session;

		private IConfRepItem _item;

		private string _objectType;

		private string _objectName;

		private string _objectGuid;

		private string _objectPath;

		private string _objectSid;

		/// <summary>
		/// Created once and never replaced; the getter hands out this same list, so callers add
		/// property values to it in place.
		/// </summary>
		private readonly IList<IConfRepPropertyValue> _propertyValues = new List<IConfRepPropertyValue>();

		public long ObjectId
		{
			get
			{
				return _objectId;
			}
			set
			{
				_objectId = value;
			}
		}

		public IConfRepSession Session
		{
			get
			{
				return _session;
			}
			set
			{
				_session = value;
			}
		}

		public IConfRepItem Item
		{
			get
			{
				return _item;
			}
			set
			{
				_item = value;
			}
		}

		public string ObjectType
		{
			get
			{
				return _objectType;
			}
			set
			{
				_objectType = value;
			}
		}

		public string ObjectName
		{
			get
			{
				return _objectName;
			}
			set
			{
				_objectName = value;
			}
		}

		public string ObjectGUID
		{
			get
			{
				return _objectGuid;
			}
			set
			{
				_objectGuid = value;
			}
		}

		public string ObjectPath
		{
			get
			{
				return _objectPath;
			}
			set
			{
				_objectPath = value;
			}
		}

		public string ObjectSid
		{
			get
			{
				return _objectSid;
			}
			set
			{
				_objectSid = value;
			}
		}

		public IList<IConfRepPropertyValue> PropertyValues => _propertyValues;

		/// <summary>
		/// Stores every argument as given, nulls included; neither constructor sets ObjectId, so it
		/// stays 0 until assigned.
		/// </summary>
		public ConfRepObject(IConfRepSession adSession, IConfRepItem item, string sObjectType, string sObjectName, string sObjectGUID, string sObjectPath, string sObjectSid)
		{
			Session = adSession;
			Item = item;
			ObjectType = sObjectType;
			ObjectName = sObjectName;
			ObjectGUID = sObjectGUID;
			ObjectPath = sObjectPath;
			ObjectSid = sObjectSid;
		}

		/// <summary>
		/// Leaves no member null: a new session, a new item and empty strings.
		/// ConfRepSecurityObject's constructors run this one implicitly before their own bodies.
		/// </summary>
		public ConfRepObject()
		{
			Session = new ConfRepSession();
			Item = new ConfRepItem();
			ObjectType = string.Empty;
			ObjectName = string.Empty;
			ObjectGUID = string.Empty;
			ObjectPath = string.Empty;
			ObjectSid = string.Empty;
		}
	}
}
