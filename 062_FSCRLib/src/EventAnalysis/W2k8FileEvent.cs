/*
 * Maps parsed-field keys to event properties for IDs 4656, 4659, 4663 and 4658, and parses access
 * masks as file access rights.
 */
using System;

namespace FSCRLib.EventAnalysis {
    [Serializable]
    internal class W2k8FileEvent : W2k8OaEvent {
        /// <summary>
        /// Reads EventId and NumStr, so both must be parsed before it runs; other IDs leave all
        /// keys unchanged. The same Assignment names select different properties here than in
        /// W2k3OaEvent.
        /// </summary>
        protected override void SetKeys() {
            if (EventId == 4656) {
                ClientUserKey = Assignment.b;
                ClientDomainKey = Assignment.c;
                ClientLogonIdKey = Assignment.d;
                ObjectTypeKey = Assignment.m;
                ObjectNameKey = Assignment.E;
                HandleIdKey = Assignment.F;
                RequestedMaskKey = Assignment.f;
                // The process path key depends on the string count: 15 and 16 select different
                // fields, and any other count leaves ProccesPathKey unchanged.
                if (NumStr == 15) {
                    ProccesPathKey = Assignment.k;
                } else if (NumStr == 16) {
                    ProccesPathKey = Assignment.l;
                }
            } else if (EventId == 4659) {
                ClientUserKey = Assignment.b;
                ClientDomainKey = Assignment.c;
                ClientLogonIdKey = Assignment.d;
                ObjectTypeKey = Assignment.m;
                ObjectNameKey = Assignment.E;
                UsedMaskKey = Assignment.f;
            } else if (EventId == 4663) {
                ClientUserKey = Assignment.b;
                ClientDomainKey = Assignment.c;
                ClientLogonIdKey = Assignment.d;
                ObjectTypeKey = Assignment.m;
                ObjectNameKey = Assignment.E;
                HandleIdKey = Assignment.F;
                UsedMaskKey = Assignment.e;
                ProccesPathKey = Assignment.h;
            } else if (EventId == 4658) {
                ClientUserKey = Assignment.b;
                ClientDomainKey = Assignment.c;
                ClientLogonIdKey = Assignment.d;
                // For 4658, the handle comes from the key used as object type for the other IDs,
                // and the process path comes from the key used as the handle elsewhere.
                HandleIdKey = Assignment.m;
                ProccesPathKey = Assignment.F;
            }
        }

        protected override int ParseAccessMask(string mask) {
            return AdevtParser.ParseFileAccess(mask);
        } 
    }
}
