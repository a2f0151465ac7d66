/*
 * Builds a mail buffer path: savePath, then mapFileId's directory, then its file name with the
 * buffer prefix, e.g. "a\b" gives "a\~b".
 */
using System.IO;

namespace Ellavan.Vma.Common.Configurations
{
    public static class EmailConfigurationHelper
    {
        public static string GetEmailBufferPath(string savePath, string mapFileId)
        {
            return Path.Combine(savePath, Path.Combine(Path.GetDirectoryName(mapFileId) ?? string.Empty, EmailConstants.MailBufferFolderPrefix + Path.GetFileName(mapFileId)));
        }
    }
}
