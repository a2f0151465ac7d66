/*
 * Holds command-line values; internal setters let only this assembly fill them.
 */
namespace Ellavan.ALE.Services
{
	public class CommandLineArguments
	{
		public string UserName { get; internal set; }

		public string AdminName { get; internal set; }

		public string AdminPassword
		{
			get;
			internal set;
		}

		public string ExaminingRange 
		{ 
			get;
			private set;
		} 

		/// <summary>
		/// Only route to set ExaminingRange outside this class.
		/// </summary>
		internal void SetExaminingRange(string examiningRange)
		{
			ExaminingRange = examiningRange;
		}
	}
}
