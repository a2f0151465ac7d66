using System;

namespace sessioninterfaces
{
    /// <summary>
    /// Kept only so older implementers still compile; implement the version 2 interface instead.
    /// </summary>
    [Obsolete("Use INCMProductUpgrageActions2, if need PerformInstallAction()")]
    public interface INCMProductUpgrageActions
{    
    string OldRepositaryPath { get; }
    bool NeedToAskUserAboutDumpCopying { get; }
    void PerformCopyDumpsAndExtensions(string from_, string to_);
    /// <summary>
    /// Call Init before the other members so the old paths are known.
    /// </summary>
    void Init(string MOName, string OldApplicationInstallationPath);
    void StoreNewRepositoryPathAndMoveProfile(string new_repos);
}
}
