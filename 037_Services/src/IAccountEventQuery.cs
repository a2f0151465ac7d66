/*
 * Declares two cancellable lookups for one user in a domain. One returns the failed logons on a
 * single given computer. The other returns account events grouped into a read-only collection for
 * each computer.
 */
using System.Collections.Generic;
using System.Threading;
using Ellavan.ALE.DomainModel.ActiveDirectory;
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Security;

internal interface IAccountEventQuery
{
    IEnumerable<FailedLogonEvent> QueryFailedLogonEvents(IDomain domain, User user, Computer computer, CancellationToken cancellationToken);

    IReadOnlyDictionary<Computer, IReadOnlyCollection<AccountEvent>> QueryAccountEvents(IDomain domain, User user, CancellationToken cancellationToken);
}
