/*
 * Moves data to the archive using membership providers from the given factory, and queues a file
 * for archiving, with a flag to move it.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Membership;

namespace Ellavan.Spa.Core.AuditArchive
{
	public interface IAuditArchiveManager
    {
        void MoveToArchive(ICreationPolicy<IMembershipProvider> membershipProviderFactory, CancellationToken cancellationToken);
		void AddFileToQueue(string fileName, bool move);
    }
}
