/*
 * File variant of W2kOaEvent that decodes access text through AdevtParser.ParseFileAccess.
 */
namespace SCMLib.EventAnalysis.Events.ObjectAccess.FileAccess
{
    internal class W2kFileEvent : W2kOaEvent
    {
        public W2kFileEvent(ParsedEventBase peb)
            : base(peb)
        {
        }

        protected override int ParseAccessMask(string accessMask)
        {
            return AdevtParser.ParseFileAccess(accessMask);
        }
    }
}
