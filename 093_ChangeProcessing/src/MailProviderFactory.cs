/*
 * Creates a NodeBufferStorage for one folder, always under the shared mail buffer name from
 * EmailConstants.
 */
using System.Threading;

using Ellavan.Vma.Common.Configurations;

internal static class MailProviderFactory {
    internal static NodeBufferStorage Create(string basePath,
        string folderId,
        CancellationToken cancellationToken) {

        return new NodeBufferStorage(basePath,
            EmailConstants.MailBufferName,
            folderId,
            cancellationToken);
    }
}
