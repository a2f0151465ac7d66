/*
 * File event that turns access mask text into a number through AdevtParser.ParseFileAccess; all
 * other parsing is inherited from W2kOaEvent.
 */
using System;
using FSCRLib.UFunctions;

namespace FSCRLib.EventAnalysis
{
    [Serializable]
    class W2kFileEvent : W2kOaEvent
    {
        protected override int ParseAccessMask(string mask)
        {
            return AdevtParser.ParseFileAccess(mask);
        }
    }
}
