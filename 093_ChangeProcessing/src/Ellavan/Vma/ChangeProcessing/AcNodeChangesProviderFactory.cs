/*
 * Builds a change provider for mail folders. It creates one buffered provider per folder id, each
 * pointed at that folder's buffer path under the save path, and wraps them in a composite.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Ellavan.Vma.Common.Configurations;

namespace Ellavan.Vma.ChangeProcessing {
    public static class AcNodeChangesProviderFactory {
        public static IAcNodeChangesProvider GetEmailProvider(string savePath,
            IEnumerable<string> foldersIds,
            CancellationToken cancellationToken) {

            // The Select is lazy, so the per-folder providers are only built when the composite
            // enumerates the sequence.
            return new CompositeChangesProvider(foldersIds.Select(foldersId =>
                CreateBufferedProvider(savePath, foldersId, cancellationToken)));
        }

        internal static IAcNodeChangesProvider CreateBufferedProvider(string mailBuffer,
            string foldersId,
            CancellationToken cancellationToken) {

            return new NodeChangesProvider(
                EmailConfigurationHelper.GetEmailBufferPath(mailBuffer,
                    foldersId),
                foldersId,
                cancellationToken);
        }
    }
}
