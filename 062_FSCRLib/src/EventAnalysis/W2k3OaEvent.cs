/*
 * Chooses which parsed-field keys feed each event property, depending on the event ID, for IDs
 * 560, 567 and 562.
 */
using System;

namespace FSCRLib.EventAnalysis {
    [Serializable]
    internal abstract class W2k3OaEvent : W2kOaEvent {
        /// <summary>
        /// Reads EventId, so it must run after the ID is parsed. Any other ID leaves every key
        /// unchanged.
        /// </summary>
        protected override void SetKeys() {
            if (EventId == 560) {
                ObjectTypeKey = Assignment.b;
                ObjectNameKey = Assignment.c;
                HandleIdKey = Assignment.d;
                PrimaryUserKey = Assignment.e;
                PrimaryDomainKey = Assignment.f;
                PrimaryLogonIdKey = Assignment.g;
                ClientUserKey = Assignment.h;
                ClientDomainKey = Assignment.i;
                ClientLogonIdKey = Assignment.j;
                RequestedMaskKey = Assignment.k;
                ProccesPathKey = Assignment.l;
            } else if (EventId == 567) {
                // Here Assignment.b is the handle key, although for 560 it is the object-type key.
                HandleIdKey = Assignment.b;
                UsedMaskKey = Assignment.m;
            } else if (EventId == 562) {
                HandleIdKey = Assignment.b;
            }
        }
    }
}
