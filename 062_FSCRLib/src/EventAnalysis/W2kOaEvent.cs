using System;
using System.Globalization;
using FSCRLib.DatabaseManagement.NG;

namespace FSCRLib.EventAnalysis
{
    [Serializable]
    abstract class W2kOaEvent : OAEvent
    {
        /// <summary>
        /// 560 is an object open and 562 a handle close; a close carries only the handle id.
        /// </summary>
        protected override void SetKeys()
        {
            if (EventId == 560)
            {
                ObjectTypeKey = "%%1532508";
                ObjectNameKey = "%%1532424";
                HandleIdKey = "%%1532391";
                PrimaryUserKey = "%%1532429";
                PrimaryDomainKey = "%%1532436";
                PrimaryLogonIdKey = "%%1532419";
                // on object manipulation, the client user and client domain appears
                // only if an object manager - user or computer - opens an object.
                ClientUserKey = "%%1532500";
                ClientDomainKey = "%%1532451";
                ClientLogonIdKey = "%%1532420";
                RequestedMaskKey = "%%1532385";
            } else if (EventId == 562)
            {
                HandleIdKey = "%%1532508";
            }
        }

        protected override void InitLogonId()
        {
            string rawLogonId;

            // if Client Logon Id is present and has correct value, the Logon Id is initialized
            if (!string.IsNullOrEmpty(ClientLogonIdKey) && StrParts.TryGetValue(ClientLogonIdKey, out rawLogonId))
            {
                long possibleLogonId;
                if (TryParseLogonId(rawLogonId, out possibleLogonId))
                {
                    LogonId = possibleLogonId;
                    return;
                }
            }

            // otherwise Primary Logon Id is used to set the Logon Id
            if (!string.IsNullOrEmpty(PrimaryLogonIdKey) && StrParts.TryGetValue(PrimaryLogonIdKey, out rawLogonId))
            {
                long possibleLogonId;
                if (TryParseLogonId(rawLogonId, out possibleLogonId))
                {
                    LogonId = possibleLogonId;
                }
            }
        }

        protected override void InitHandleId()
        {
            if (ETValue != EventType.Success)
                return;

            string handleString = null;

            if (!string.IsNullOrEmpty(HandleIdKey))
            {
                if (StrParts.TryGetValue(HandleIdKey, out handleString))
                {
                    // Handles are parsed as decimal here, unlike the hex form used by the 2008
                    // events.
                    HandleId = long.Parse(handleString, NumberStyles.Integer, CultureInfo.InvariantCulture);
                }
            }
        }
    }
}
