/*
 * Supplies a DirectoryService whose name and root directory entry come from an ActiveDirectory
 * Domain object. The Domain is disposed when unmanaged resources are released.
 */
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;

/// <summary>
/// Implements <see cref="DirectoryService"/> from <see cref="Domain"/>
/// </summary>
sealed class DomainContext2 : DirectoryService
{
    Domain _domain;

    internal DomainContext2(Domain domain)
    {
        _domain = domain;
    }

    public override string GetName()
    {
        return _domain.Name;
    }

    protected override DirectoryEntry CreateEntry()
    {
        return _domain.GetDirectoryEntry();
    }

    /// <summary>
    /// The field is cleared so a second release skips the dispose.
    /// </summary>
    protected override void ReleaseUnManagedResources()
    {
        if (_domain != null)
        {
            _domain.Dispose();
            _domain = null;
        }
        base.ReleaseUnManagedResources();
    }
}
