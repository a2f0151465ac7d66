using System.IO;
using System.Security.AccessControl;

/// <summary>
/// Opens a file for appending, creating it with the given security when it is missing.
/// </summary>
internal interface ISecureFileOpener
{
    FileStream FileStreamConstructor(string fileName, FileSecurity fileSecurity);
}
