/*
 * Key set and handle parsing for W2k object-access events. SetKeys covers IDs 560 and 562, and
 * other IDs set no keys, so their readers skip. InitHandleId parses the handle as decimal, and
 * only for successful events.
 */
using System.Globalization;
using SCMLib.DatabaseManagement;

namespace SCMLib.EventAnalysis.Events.ObjectAccess
{
	internal abstract class W2kOaEvent : OaEvent
	{
		protected W2kOaEvent(ParsedEventBase peb)
			: base(peb)
		{
		}

		protected override void SetKeys()
		{
			if (EventId == 560)
			{
				ObjectTypeKey = af.xh(-1183000501);
				ObjectNameKey = af.xh(-1183002427);
				HandleIdKey = af.xh(-1183002416);
				PrimaryUserKey = af.xh(-1183049910);
				PrimaryDomainKey = af.xh(-1183049883);
				ClientUserKey = af.xh(-1183051711);
				ClientDomainKey = af.xh(-1183051684);
				RequestedMaskKey = af.xh(-1183051674);
			}
			else if (EventId == 562)
			{
				HandleIdKey = af.xh(-1183000501);
			}
		}

		protected override void InitHandleId()
		{
			string value = null;
			if (EtValue != EventType.OfSuccess)
			{
				return;
			}
			if (!string.IsNullOrEmpty(HandleIdKey))
			{
				if (strParts.TryGetValue(HandleIdKey, out value))
				{
					// NumberStyles.Integer allows an optional sign and surrounding whitespace;
					// anything else makes long.Parse throw.
					handleId = long.Parse(value, NumberStyles.Integer);
				}
			}
		}
	}
}
