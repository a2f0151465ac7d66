/*
 * Records one value of one property on one object: the object's GUID as a string, its type and
 * property descriptions, the current Value and a BeforeValue held alongside it. Only the first
 * constructor sets the Session and Item links; the other two leave them null.
 */
namespace SCMLib.StateInTime.StateInTimeUpload
{
	public class ConfRepPropertyValue : IConfRepPropertyValue
	{
		private IConfRepSession _session;

		private IConfRepItem _item;

		private IConfRepObjectType _objectType;

		private IConfRepObjectProperty _objectProperty;

		private string _objectGuid;

		private string _value;

		private string _beforeValue;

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

		public IConfRepObjectType ObjectType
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

		public IConfRepObjectProperty ObjectProperty
		{
			get
			{
				return _objectProperty;
			}
			set
			{
				_objectProperty = value;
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

		public string Value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
			}
		}

		public string BeforeValue
		{
			get
			{
				return _beforeValue;
			}
			set
			{
				_beforeValue = value;
			}
		}

		public ConfRepPropertyValue(IConfRepSession adSession, IConfRepItem item, IConfRepObjectType adObjectType, IConfRepObjectProperty adObjectProperty, string sObjectGUID, string sValue, string sBeforeValue)
		{
			Session = adSession;
			Item = item;
			ObjectType = adObjectType;
			ObjectProperty = adObjectProperty;
			ObjectGUID = sObjectGUID;
			Value = sValue;
			BeforeValue = sBeforeValue;
		}

		/// <summary>
		/// Builds its own ConfRepObjectType and ConfRepObjectProperty from the strings, so the
		/// caller needs no type or property instances; Session and Item stay null.
		/// </summary>
		public ConfRepPropertyValue(string sObjectType, string sObjectOriginalPropertyName, string sObjectProperty, bool isSingleValued, string sObjectGUID, string sValue, string sBeforeValue)
		{
			ObjectType = new ConfRepObjectType(sObjectType);
			ObjectProperty = new ConfRepObjectProperty(sObjectOriginalPropertyName, sObjectProperty, isSingleValued);
			ObjectGUID = sObjectGUID;
			Value = sValue;
			BeforeValue = sBeforeValue;
		}

		/// <summary>
		/// Gives empty type and property objects and empty strings. Unlike ConfRepObject's
		/// parameterless constructor it creates no session or item, so both are null.
		/// </summary>
		public ConfRepPropertyValue()
		{
			ObjectType = new ConfRepObjectType();
			ObjectProperty = new ConfRepObjectProperty();
			ObjectGUID = string.Empty;
			Value = string.Empty;
			BeforeValue = string.Empty;
		}
	}
}
