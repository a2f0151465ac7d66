/*
 * Logon id and handle id extraction that reads both values from StrParts as hexadecimal text.
 */
using System;
using System.Globalization;
using FSCRLib.DatabaseManagement.NG;

namespace FSCRLib.EventAnalysis
{
    [Serializable]
    abstract class W2k8OaEvent : OAEvent
    {
        protected override void InitLogonId()
        {
            string temp;
            if (!string.IsNullOrEmpty(PrimaryLogonIdKey))
            {
                StrParts.TryGetValue(PrimaryLogonIdKey, out temp);

                LogonId = long.Parse(temp.Replace("0x", string.Empty), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            }
            // Runs after the primary logon id, so a client logon id that is present and not "0x0"
            // overrides it; for example "0x3e7" gives 999.
            if (!string.IsNullOrEmpty(ClientLogonIdKey))
            {
                StrParts.TryGetValue(ClientLogonIdKey, out temp);
                if (!string.IsNullOrEmpty(temp) && !string.Equals(temp, "0x0"))
                {
                    LogonId = long.Parse(temp.Replace("0x", string.Empty), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                }
            }
        }

        protected override void InitHandleId()
        {
            // Handle ids are read only for successful events. Failure events leave HandleId at its
            // previous value.
            if (ETValue != EventType.Success)
                return;

            string handleString = null;

            if (!string.IsNullOrEmpty(HandleIdKey))
            {
                if (StrParts.TryGetValue(HandleIdKey, out handleString))
                {
                    // For example, "0x1a4" parses to 420.
                    HandleId = long.Parse(handleString.Replace("0x", string.Empty), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                }
            }
        }
    }
}
