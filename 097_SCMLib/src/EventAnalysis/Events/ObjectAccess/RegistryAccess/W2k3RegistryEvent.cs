
/*
 * Registry form of W2k3OaEvent: mask strings go through AdevtParser.ParseRegistryAccess, and
 * everything else comes from W2k3OaEvent.
 */
namespace SCMLib.EventAnalysis.Events.ObjectAccess.RegistryAccess
{
	internal class W2k3RegistryEvent : W2k3OaEvent
	{
		public W2k3RegistryEvent(ParsedEventBase peb)
			: base(peb)
		{
		}

		protected override int ParseAccessMask(string maskString)
		{
			return AdevtParser.ParseRegistryAccess(maskString);
		}
	}
}
