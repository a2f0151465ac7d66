/*
 * File variant of W2k3OaEvent whose only change is to decode access text as file rights through
 * AdevtParser.ParseFileAccess.
 */
namespace SCMLib.EventAnalysis.Events.ObjectAccess.FileAccess
{
    internal class W2k3FileEvent : W2k3OaEvent
    {
        public W2k3FileEvent(ParsedEventBase peb)
            : base(peb)
        {
        }

        protected override int ParseAccessMask(string accessMask)
        {
            return AdevtParser.ParseFileAccess(accessMask);
        }
    }
}
