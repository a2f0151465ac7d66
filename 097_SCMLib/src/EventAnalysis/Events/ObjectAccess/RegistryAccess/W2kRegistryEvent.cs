
namespace SCMLib.EventAnalysis.Events.ObjectAccess.RegistryAccess
{
	internal class W2kRegistryEvent : W2kOaEvent
	{
		/// <summary>
		/// Uses the registry reading of the access mask for this log format as well.
		/// </summary>
		protected override int ParseAccessMask(string maskString)
		{
			return AdevtParser.ParseRegistryAccess(maskString);
		}
	}
}
