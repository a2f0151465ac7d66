/*
 * Uses W2k3OaEvent's key mapping, parsing access masks with AdevtParser.ParseFileAccess.
 */
using System;

namespace FSCRLib.EventAnalysis {
    [Serializable]
    internal class W2k3FileEvent : W2k3OaEvent {
        protected override int ParseAccessMask(string mask) {
            return AdevtParser.ParseFileAccess(mask);
        } 
    }
}
