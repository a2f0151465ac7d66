
/*
 * Registry form of W2kOaEvent: mask strings go through AdevtParser.ParseRegistryAccess, and
 * everything else comes from W2kOaEvent.
 */
namespace SCMLib.EventAnalysis.Events.ObjectAccess.RegistryAccess
{
	internal class W2kRegistryEvent : W2kOaEvent
	{
		public W2kRegistryEvent(ParsedEventBase peb)
			: base(peb)
		{
		}

		protected override int ParseAccessMask(string maskString)
		{
			return AdevtParser.ParseRegistryAccess(maskString);
		}
	}
}
