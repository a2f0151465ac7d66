using sessioninterfaces;

namespace ELMLib
{
	/// <summary>
	/// The outcome of one event log of a computer in a session.
	/// </summary>
	public class LogStatusString
	{
		public string Name { get; set; }

		public string ErrorText { get; set; }

		public int ErrorCode { get; set; }

		public string DumpFile { get; set; }

		public SessionStatus Status { get; set; }
	}
}
