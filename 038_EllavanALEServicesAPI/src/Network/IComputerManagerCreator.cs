/*
 * Factory that builds an IComputerManager for a computer inside an examining context;
 * ServicesInstallers registers it as a Windsor typed factory.
 */
namespace Ellavan.ALE.Services.API.Network
{
	using Infrastructure.API.Services;
	using DomainModel.Examining;
	using DomainModel.Network;

	public interface IComputerManagerCreator : IReleasableFactory
	{
		#region Public Methods and Operators

		IComputerManager Create(ExaminingContext context, Computer computer);

		#endregion
	}
}
