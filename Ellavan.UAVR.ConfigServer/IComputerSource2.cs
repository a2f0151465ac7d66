using ComputerCollectionManagement.Interfaces;
using Ellavan.UAVR.ConfigurationModel;

namespace Ellavan.UAVR.ConfigServer
{
    /// <summary>
    /// A managed object's computer source with the account its computers are reached with.
    /// </summary>
    public interface IComputerSource2 : IComputerSource
    {
        SecuredAccount Account { get; }
    }
}
