/*
 * Checks a share path typed by the user for one server against the given list of existing shares.
 * On the first failed check it shows an error box owned by the given window and returns false. It
 * normalises the path through the ref argument, so the caller keeps the trimmed text even when a
 * check fails.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

internal sealed class UncPathValidator : ITextLookup
{
    private string serverInputName;
    private IEnumerable<string> fileServerSharesPath;
    private IWin32Window ownerWindow;

    public UncPathValidator(string server,
        IEnumerable<string> fileServerSharesPath,
        IWin32Window owner)
    {
        SetServerInputName(server);
        SetFileServerSharesPath(fileServerSharesPath);
        SetOwner(owner);
    }

    private string ServerInputName
    {
        get { return serverInputName; }
    }

    private void SetServerInputName(string serverName)
    {
        serverInputName = serverName;
    }

    private IEnumerable<string> FileServerSharesPath
    {
        get { return fileServerSharesPath; }
    }

    private void SetFileServerSharesPath(IEnumerable<string> fileServerPaths)
    {
        fileServerSharesPath = fileServerPaths;
    }

    private IWin32Window Owner
    {
        get { return ownerWindow; }
    }

    private void SetOwner(IWin32Window owner)
    {
        ownerWindow = owner;
    }

    public bool __n795eb10f47e9f904f192accc(ref string shareName)
    {
        // Trailing whitespace goes first, then trailing backslashes, so a path ending in a
        // backslash and a space is stripped of both.
        shareName = shareName.TrimEnd().TrimEnd('\\');
        if (string.IsNullOrEmpty(shareName) || !shareName.StartsWith(ResourceLoader.ResolveString(520471415)))
        {
            MessageBox.Show(Owner, sessioninterfaces.Properties.DiscoveryRes.InvalidUncPath, ImageResources.lk(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return false;
        }
        // With ServerInputName "fs01", uncPath is \\fs01\ and an input of \\FS01\data becomes
        // \\fs01\data, which lets the case-sensitive server check below pass.
        string uncPath = string.Format("\\\\{0}\\", ServerInputName);
        if (shareName.StartsWith(uncPath, StringComparison.CurrentCultureIgnoreCase))
        {
            shareName = uncPath + shareName.Remove(0, uncPath.Length);
        }
        // \\fs01\data trims to fs01\data and splits into "fs01" and "data", so temp[0] holds the
        // server part.
        var temp = shareName.Trim('\\').Split('\\');

        if (temp.Length > 0)
        {
            // string.Equals is ordinal and case-sensitive here, so only a server part that differs
            // from ServerInputName beyond letter case is rejected.
            if (!string.Equals(ServerInputName, temp[0]))
            {
                MessageBox.Show(Owner, sessioninterfaces.Properties.DiscoveryRes.InvalidServerName, ImageResources.lk(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            if (FileShareAlreadyExists(FileServerSharesPath, shareName))
            {
                MessageBox.Show(Owner, sessioninterfaces.Properties.DiscoveryRes.FileShareDuplicateError, ImageResources.lk(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
        }
        else
        {
            MessageBox.Show(Owner, sessioninterfaces.Properties.DiscoveryRes.InvalidUncPath, ImageResources.lk(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns true on the first existing path equal to the new one, ignoring case under the
    /// current culture; an empty list gives false.
    /// </summary>
    private bool FileShareAlreadyExists(IEnumerable<string> existingSharePaths, string newSharePath)
    {
        foreach (string existingPath in existingSharePaths)
        {
            if (!newSharePath.Equals(existingPath, StringComparison.CurrentCultureIgnoreCase))
            {
                continue;
            }
            return true;
        }
        return false;
    }
}
