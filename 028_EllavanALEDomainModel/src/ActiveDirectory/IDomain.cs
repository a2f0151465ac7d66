using System.Collections.Generic;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Security;

namespace Ellavan.ALE.DomainModel.ActiveDirectory
{
    /// <summary>
    /// Домен Active Directory, в котором обследуется блокировка.
    /// </summary>
    public interface IDomain
    {
        ActiveDirectoryContext Context { get; }

        IForest Forest { get; }

        IEnumerable<Computer> GetDomainControllers();

        /// <summary>
        /// The domain controller that recorded the user's lockout.
        /// </summary>
        Computer GetLockoutOriginatingServer(User user);
    }
}
