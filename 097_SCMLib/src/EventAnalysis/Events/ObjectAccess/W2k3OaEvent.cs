/*
 * Key set and handle parsing for W2k3 object-access events. SetKeys covers IDs 560, 562 and 567,
 * and InitHandleId reads the handle as a decimal number.
 */
using System.Globalization;
using SCMLib.DatabaseManagement;

namespace SCMLib.EventAnalysis.Events.ObjectAccess
{
	internal abstract class W2k3OaEvent : OaEvent
	{
		protected W2k3OaEvent(ParsedEventBase peb)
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
				PrimaryUserKey = af.xh(-1183049883);
				PrimaryDomainKey = af.xh(-1183051702);
				ClientUserKey = af.xh(-1183051684);
				ClientDomainKey = af.xh(-1183051669);
				RequestedMaskKey = af.xh(-1183051651);
			}
			else if (EventId == 562)
			{
				HandleIdKey = af.xh(-1183000501);
			}
			else if (EventId == 567)
			{
				HandleIdKey = af.xh(-1183000501);
				UsedMaskKey = af.xh(-1183051491);
			}
		}

		protected override void InitHandleId()
		{
			string value = null;
			// Only successful events have their handle read. Failures, or a missing key, keep the
			// previous handleId, which is 0 on a new event.
			if (EtValue != EventType.OfSuccess)
			{
				return;
			}
			if (!string.IsNullOrEmpty(HandleIdKey))
			{
				if (strParts.TryGetValue(HandleIdKey, out value))
				{
					handleId = long.Parse(value, NumberStyles.Integer);
				}
			}
		}
	}
}
