/*
 * Reads NetApp audit lines through OAEvent's key-based parsing. SetKeys picks, per event id, the
 * key names under which fields are found in StrParts, and the Init overrides read those keys.
 * Events 560 and 563 supply user, logon id and workstation. 567 and 562 supply a handle id and,
 * for 567, a used mask. SetLine adds the workstation once the base parse has finished.
 */
using System;
using System.Text.RegularExpressions;

using FSCRLib.DatabaseManagement.NG;
using System.Globalization;
using FSCRLib.NetAppFunctions.Helper.NonSdk.OaEvent.EventParser;

namespace FSCRLib.EventAnalysis
{
    [Serializable]
    class NetAppOaEvent : OAEvent
    {
        #region Source Address
        private string sourceAddress;
        #endregion
        #region public methods


        public override void SetLine(string logLine)
        {
            base.SetLine(logLine);
            InitWorkstation();
        }


        public string SourceAddress
        {
            get { return sourceAddress ; }
            set { sourceAddress  = value ; }
        }
        #endregion

        protected override void SetKeys()
        {
            // Object access

            if (EventId == 560)
            {            
                // 4656: A handle to an object was requested.
                //   - network share
                //   - file or folder
                //   - registry key

                ObjectNameKey      = v.mv( 912360511);
                HandleIdKey        = v.mv( 912360480);
                PrimaryUserKey     = v.mv( 912360661);
                PrimaryDomainKey   = v.mv( 912360670);
                PrimaryLogonIdKey  = v.mv( 912360643);
                ClientUserKey      = v.mv( 912360692);
                ClientDomainKey    = v.mv( 912360697);
                ClientLogonIdKey   = v.mv( 912360674);
                RequestedMaskKey   = v.mv( 912360599);

                return;
            }
            if (EventId == 563)
            {
                //  - object operation

                ObjectNameKey      = v.mv( 912360511);
                HandleIdKey        = v.mv( 912360480);
                PrimaryUserKey     = v.mv( 912360661);
                PrimaryDomainKey   = v.mv( 912360670);
                PrimaryLogonIdKey  = v.mv( 912360643);
                ClientUserKey      = v.mv( 912360692);
                ClientDomainKey    = v.mv( 912360697);
                ClientLogonIdKey   = v.mv( 912360674);
                UsedMaskKey        = v.mv( 912360599);
                // Both masks of a 563 event come from the same field.
                RequestedMaskKey   = v.mv( 912360599);

                return;
            }

            // Handle close

            if (EventId == 567)
            {
                HandleIdKey      = v.mv( 912360600);
                UsedMaskKey      = v.mv( 912362948);

                return;
            }

            // Handle duplication

            if (EventId == 562)
            {
                HandleIdKey      = v.mv( 912360600);

                return;
            }
        }

        protected override void InitObjectName()
        {
            base.InitObjectName();
            if (!String.IsNullOrEmpty(ObjectName))
            {
                // The name first has a regex replacement applied and is then joined under a fixed
                // prefix; a null or empty name is left as it is.
                ObjectName = Funcs.Combine(v.mv( 912360589), Regex.Replace(ObjectName, v.mv( 912360628), v.mv( 912384687)));
            }
        }

        protected override void InitUser()
        {
            base.InitUser();
            if (EventId == 560 || EventId == 563)
            {
                String userValue;
                StrParts.TryGetValue(PrimaryUserKey, out userValue);
                // For 560 and 563, this replaces whatever the base set with the unescaped primary
                // user value.
                User = Funcs.UnescapeString(userValue);
            }
        }

        protected override void InitLogonId()
        {
            if (EventId == 560 || EventId == 563)
            {
                String value;
                // LogonId is only set when the key is present.
                if (StrParts.TryGetValue(PrimaryLogonIdKey, out value))
                {
                    LogonId = ParseLogonId(value);
                }
            }
        }

        protected virtual void InitWorkstation()
        {
            if (EventId == 560 || EventId == 563)
            {
                // The workstation is taken from the entry under ClientUserKey. When that key is
                // missing, TryGetValue sets sourceAddress to null before it is unescaped.
                StrParts.TryGetValue(ClientUserKey, out sourceAddress);
                sourceAddress = Funcs.UnescapeString(sourceAddress);
            }
        }

        protected override void InitHandleId()
        {
            String value;
            // A handle id is only read for successful events, and only when the value is non-empty
            // and differs from a fixed string. Int64.Parse throws FormatException on non-numeric
            // text and OverflowException on values outside the long range.
            if (DatabaseManagement.NG.EventType.Success == ETValue)
                if (StrParts.TryGetValue(HandleIdKey, out value) &&
                    !String.IsNullOrEmpty(value) &&
                    !String.Equals(value,v.mv( 912364141)))
                    HandleId = Int64.Parse(value, CultureInfo.InvariantCulture);
        }

        protected override int ParseAccessMask(string maskString)
        {
            // Masks are parsed with the NetApp routine, while the C-mode class uses
            // ParseFileAccessForNetAppCMode.
            return AdevtParser.ParseFileAccessForNetApp(maskString);
        }
    }
}
