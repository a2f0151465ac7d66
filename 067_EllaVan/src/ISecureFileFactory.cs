using System.IO;
using System.Security.AccessControl;

/// <summary>
/// Creates files with specified security.
/// </summary>
internal interface ISecureFileFactory
{
    /// <summary>
    /// Creates file with specified security.
    /// </summary>
    /// <param name="path">File path</param>
    /// <param name="security">File security</param>
    /// <returns>File stream</returns>
    FileStream CreateSecureFile(string path, FileSecurity security);
}
