/*
 * Contract for examiners: each has a title and a set of supported computer roles, and Examine
 * turns one per-computer context into a read-only collection of origin reasons. The context
 * bundles the target computer, its account events and failed logons, the shared examining context
 * and a computer manager.
 */
namespace Ellavan.ALE.Services.API.Examining
{
	using System.Collections.Generic;
	using DomainModel.Examining.Events;
	using DomainModel.Examining.Reasons;
	using DomainModel.Network;
	using Network;

	public interface IExaminer
	{
		#region Public Properties

		string Title { get; }

		IEnumerable<ComputerRole> SupportedComputerRoles { get; }

		#endregion

		#region Public Methods and Operators

		IReadOnlyCollection<OriginReason> Examine(IExaminingComputerContext context);

		#endregion
	}

	public interface IExaminingComputerContext
	{
		#region Public Properties
		Computer TargetComputer { get; }
		IReadOnlyList<AccountEvent> ServerEvents { get; }
		IReadOnlyList<FailedLogonEvent> FailedLogons { get; }
		DomainModel.Examining.ExaminingContext ExaminingContext { get; }
		IComputerManager Manager { get; }

		#endregion
	}
}
