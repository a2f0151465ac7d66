/*
 * Handle parsing for W2k8 object-access events, with SetKeys left to subclasses. On success the
 * handle text is passed through Replace and parsed as hexadecimal, so a remaining "1A4" gives 420.
 */
using System;
using System.Globalization;
using SCMLib.DatabaseManagement;

namespace SCMLib.EventAnalysis.Events.ObjectAccess
{
	internal abstract class W2k8OaEvent : OaEvent
	{
		protected W2k8OaEvent(ParsedEventBase peb)
			: base(peb)
		{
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
					handleId = long.Parse(value.Replace(af.xh(-1183051768), string.Empty), NumberStyles.AllowHexSpecifier);
				}
			}
		}
	}
}
