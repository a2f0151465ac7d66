/*
 * Typed factory that creates an IComponentProvider for a computer within an examining context,
 * given that computer's OS drive string.
 */
namespace Ellavan.ALE.Services.API.Remoting
{
	using Infrastructure.API.Services;
	using Microsoft.Win32;
	using DomainModel.Examining;
	using DomainModel.Network;

	public interface IComponentProviderCreator : IReleasableFactory
	{
		#region Public Methods and Operators

		IComponentProvider Create(ExaminingContext context, Computer computer, string osDrive);

		#endregion
	}
}
