namespace Ellavan.ALE.Services.API.Examining
{
	using System.Collections.Generic;
	using System.Linq;
	using DomainModel.Examining.Events;

	public static class ExaminingComputerContextExtensions
	{
		/// <summary>
		/// The failed logons that the examined computer caused itself.
		/// </summary>
		public static IReadOnlyList<FailedLogonEvent> GetSelfFailedLogons(this IExaminingComputerContext context)
		{
			return context.FailedLogons.Where(e => e.SourceEvent.Equals(context.TargetComputer)).ToList();
		}
	}
}
