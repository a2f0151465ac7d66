/*
 * Typed factory producing an IItemsReader for any item type, bound to a computer, its credentials
 * and that computer's manager; ServicesInstallers registers it with AsFactory.
 */
namespace Ellavan.ALE.Services.API.Queries.Common
{
	using Infrastructure.API.Services;
	using DomainModel.Network;
	using DomainModel.Security;
	using Network;

	public interface IItemsReaderFactory : IReleasableFactory
	{
		#region Public Methods and Operators

		IItemsReader<TItem> Create<TItem>(
			Computer computer, Credentials credentials, IComputerManager computerManager);

		#endregion
	}
}
