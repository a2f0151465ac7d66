/*
 * Overrides SetKeys to choose, by event id, the key names under which the base parser finds fields
 * in a line. For 560 it uses its own key set, which differs from NetAppOaEvent's in most entries.
 * For 567 and 562 it uses the same keys as NetAppOaEvent. Unlike the base, it sets no keys for
 * 563, and like the base it sets none for any other id.
 */
using System;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.NetAppFunctions.Helper.NonSdk.OaEvent.EventParser;


namespace FSCRLib.EventAnalysis
{
    [Serializable]
    class NetApp18OaEvent : NetAppOaEvent
    {
        protected override void SetKeys()
        {
            // Object access

            if (EventId == 560)
            {
                ObjectNameKey      = v.mv( 912360511);
                HandleIdKey        = v.mv( 912362798);
                PrimaryUserKey     = v.mv( 912360670);
                PrimaryDomainKey   = v.mv( 912360643);
                PrimaryLogonIdKey  = v.mv( 912360692);
                ClientUserKey      = v.mv( 912360674);
                ClientDomainKey    = v.mv( 912360599);
                ClientLogonIdKey   = v.mv( 912360697);
                RequestedMaskKey   = v.mv( 912362963);
                return;
            }

            // Handle close

            if (EventId == 567)
            {
                HandleIdKey = v.mv( 912360600);
                UsedMaskKey = v.mv( 912362948);
                return;
            }

            // Handle duplication

            if (EventId == 562)
            {
                HandleIdKey = v.mv( 912360600);
                return;
            }
        }
    }
}
