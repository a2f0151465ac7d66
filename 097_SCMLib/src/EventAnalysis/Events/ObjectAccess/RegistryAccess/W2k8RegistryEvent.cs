
/*
 * Registry form of W2k8OaEvent. SetKeys maps event IDs 4656, 4663, 4657 and 4658 to their field
 * keys; for 4657 it also maps the value name, the old and new value types and the old and new
 * value strings. These value fields are read after the base readers, in the constructor and in
 * SetLine alike, and both value types pass through ParseValueType.
 */
namespace SCMLib.EventAnalysis.Events.ObjectAccess.RegistryAccess
{
	internal class W2k8RegistryEvent : W2k8OaEvent
	{
		public W2k8RegistryEvent(ParsedEventBase peb)
			: base(peb)
		{
			// Runs after the OaEvent constructor, reading the copied fields with the keys SetKeys
			// set.
			InitRegistryValueChanged();
		}

		protected string ValueNameKey;

		protected string OldValueTypeKey;

		protected string NewValueTypeKey;

		protected string OldValueStringKey;

		protected string NewValueStringKey;

		protected string valueName;

		protected string oldValueType;

		protected string newValueType;

		protected string newValueString;

		protected string oldValueString;

		public string ValueName
		{
			get
			{
				return valueName;
			}
			set
			{
				valueName = value;
			}
		}

		public string OldValueType
		{
			get
			{
				return oldValueType;
			}
			set
			{
				oldValueType = value;
			}
		}

		public string NewValueType
		{
			get
			{
				return newValueType;
			}
			set
			{
				newValueType = value;
			}
		}

		public string NewValueString
		{
			get
			{
				return newValueString;
			}
			set
			{
				newValueString = value;
			}
		}

		public string OldValueString
		{
			get
			{
				return oldValueString;
			}
			set
			{
				oldValueString = value;
			}
		}

		public override void SetLine(string line)
		{
			base.SetLine(line);
			// Must follow base.SetLine, which replaces the parsed fields this method reads.
			InitRegistryValueChanged();
		}

		protected virtual void InitRegistryValueChanged()
		{
			if (!string.IsNullOrEmpty(ValueNameKey))
			{
				// As in the base readers, a missing key sets the field to null before it is
				// unescaped or mapped.
				strParts.TryGetValue(ValueNameKey, out valueName);
				valueName = Funcs.UnescapeString(valueName);
			}
			if (!string.IsNullOrEmpty(OldValueTypeKey))
			{
				strParts.TryGetValue(OldValueTypeKey, out oldValueType);
				oldValueType = ParseValueType(oldValueType);
			}
			if (!string.IsNullOrEmpty(NewValueTypeKey))
			{
				strParts.TryGetValue(NewValueTypeKey, out newValueType);
				newValueType = ParseValueType(newValueType);
			}
			if (!string.IsNullOrEmpty(OldValueStringKey))
			{
				strParts.TryGetValue(OldValueStringKey, out oldValueString);
				oldValueString = Funcs.UnescapeString(oldValueString);
			}
			if (!string.IsNullOrEmpty(NewValueStringKey))
			{
				strParts.TryGetValue(NewValueStringKey, out newValueString);
				newValueString = Funcs.UnescapeString(newValueString);
			}
		}

		protected override void InitObjectType()
		{
			base.InitObjectType();
			// SetKeys gives 4657 no ObjectTypeKey, so the type is set here to the value
			// RegistryEvent.ValidObjectType accepts.
			if (EventId == 4657)
			{
				ObjectType = af.xh(-1182994859);
			}
		}

		protected override void SetKeys()
		{
			// Each branch sets only the keys its event carries, and the same key values serve
			// different fields under different IDs, so read each branch on its own. An unlisted ID
			// sets nothing here.
			if (EventId == 4656)
			{
				ClientUserKey = af.xh(-1183000501);
				ClientDomainKey = af.xh(-1183002427);
				ObjectTypeKey = af.xh(-1183051491);
				ObjectNameKey = af.xh(-1183050561);
				HandleIdKey = af.xh(-1183049910);
				RequestedMaskKey = af.xh(-1183051702);
			}
			else if (EventId == 4663)
			{
				ClientUserKey = af.xh(-1183000501);
				ClientDomainKey = af.xh(-1183002427);
				HandleIdKey = af.xh(-1183049910);
				UsedMaskKey = af.xh(-1183049883);
				ObjectTypeKey = af.xh(-1183051491);
				ObjectNameKey = af.xh(-1183050561);
			}
			else if (EventId == 4657)
			{
				ClientUserKey = af.xh(-1183000501);
				ClientDomainKey = af.xh(-1183002427);
				HandleIdKey = af.xh(-1183050561);
				UsedMaskKey = af.xh(-1183049910);
				ObjectNameKey = af.xh(-1183049872);
				ValueNameKey = af.xh(-1183051491);
				OldValueTypeKey = af.xh(-1183049883);
				NewValueTypeKey = af.xh(-1183051711);
				OldValueStringKey = af.xh(-1183051702);
				NewValueStringKey = af.xh(-1183051684);
			}
			else if (EventId == 4658)
			{
				ClientUserKey = af.xh(-1183000501);
				ClientDomainKey = af.xh(-1183002427);
				HandleIdKey = af.xh(-1183051491);
			}
		}

		protected override int ParseAccessMask(string maskString)
		{
			return AdevtParser.ParseRegistryAccess(maskString);
		}

		protected string ParseValueType(string valueType)
		{
			// Maps known value-type strings to their replacements, and one value maps to itself.
			// Any other string is returned unchanged, so an unmatched "X" comes back as "X".
			if (valueType == af.xh(-1183044710))
			{
				return af.xh(-1183045036);
			}
			if (valueType == af.xh(-1183044713))
			{
				return af.xh(-1183045023);
			}
			if (valueType == af.xh(-1183044704))
			{
				return af.xh(-1183045003);
			}
			if (valueType == af.xh(-1183044675))
			{
				return af.xh(-1183045094);
			}
			if (valueType == af.xh(-1183045042))
			{
				return af.xh(-1183045078);
			}
			if (valueType == af.xh(-1183045029))
			{
				return af.xh(-1183045063);
			}
			if (valueType == af.xh(-1182997081))
			{
				return af.xh(-1182997081);
			}
			return valueType;
		}
	}
}
