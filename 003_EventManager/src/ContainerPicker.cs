/*
 * Drives the directory container browse dialog and converts between the caller's names and the
 * dialog's paths. BrowseForDistinguishedName turns the incoming name into a distinguished name,
 * hands it to BrowseForContainer, and on Ok converts the picked path to canonical form through
 * DirectoryNameTranslator. BrowseForContainer shows the dialog over the entire directory first
 * and, if that attempt fails, repeats it without that flag. BrowseOnce builds a fresh
 * BrowseDialogArgs for each attempt. ShowBrowseError turns an Error result into a message box and
 * passes the result through.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

#region Wrappers

internal sealed class ContainerPicker
{
    /// <summary>
    /// These bits are ORed into BrowseDialogArgs.Flags by BrowseOnce. ADS_FORMAT_X500_DN goes into
    /// ObjectTypes instead.
    /// </summary>
    private const int DSBI_EXPANDONOPEN = 0x40000;
    private const int DSBI_ENTIREDIRECTORY = 0x90000;
    private const int DSBI_RETURN_FORMAT = 0x100000;
    private const int DSBI_HASCREDENTIALS = 0x200000;
    private const int ADS_FORMAT_X500_DN = 7;

    public static BrowseDialog.BrowseResult BrowseForContainer(IntPtr hwndOwner, string caption, string title,
        string rootPath, string filterObjectClass, string filterAttribute, ref string path)
    {

        // No exception escapes this method. BrowseOnce reports a native Error by throwing
        // Win32Exception, which triggers one retry without the entire-directory flag. Any
        // exception from the retry, or a non-Win32 exception from the first attempt, is logged and
        // becomes Error.
        BrowseDialog.BrowseResult hr = BrowseDialog.BrowseResult.Error;
        try
        {
            try
            {
                hr = BrowseOnce(hwndOwner, caption, title,
                    rootPath, filterObjectClass, filterAttribute, ref path, true);
            }
            catch (Win32Exception ex)
            {
                Trace.TraceError(ex.ToString());
                hr = BrowseOnce(hwndOwner, caption, title,
                    rootPath, filterObjectClass, filterAttribute, ref path, false);
            }
        }
        catch (Exception ex) 
        {
            Trace.TraceError(ex.ToString());
            hr = BrowseDialog.BrowseResult.Error;
        }
        return hr;
    }

    /// <summary>
    /// Shows the directory browse dialog once; the whole directory is offered when requested
    /// </summary>
    private static BrowseDialog.BrowseResult BrowseOnce(IntPtr hwndOwner, string caption, string title,
        string rootPath, string filterObjectClass, string filterAttribute, ref string path, bool entireDirectory)
    {

        BrowseDialog.BrowseDialogArgs dsbi = new BrowseDialog.BrowseDialogArgs();
        dsbi.OwnerHandle = hwndOwner;
        dsbi.Caption = caption;
        dsbi.InitialPath = title;
        // A new struct starts with Flags at zero, so only the bits ORed here and below are set.
        dsbi.Flags |= DSBI_RETURN_FORMAT;

        if (entireDirectory)
        {
            dsbi.Flags |= DSBI_ENTIREDIRECTORY;
        }
    
        // The filters and the credentials flag are set only when a root path is given. With no
        // root path, the filter arguments are ignored.
        if (!string.IsNullOrEmpty(rootPath))
        {
            dsbi.RootPath = EncodedStringTable.GetString(-1020389939) + rootPath;
            dsbi.Flags |= DSBI_HASCREDENTIALS;
            dsbi.FilterObjectClass = filterObjectClass;
            dsbi.FilterAttribute = filterAttribute;
        }
        dsbi.ObjectTypes = ADS_FORMAT_X500_DN;

        // A preselected path is converted to an LDAP distinguished name and formatted, and the
        // tree opens expanded to it. An empty path leaves SelectedPath null, which Browse pads to
        // an empty buffer.
        if (!string.IsNullOrEmpty(path))
        {
            dsbi.SelectedPath = string.Format(EncodedStringTable.GetString(-1020389965),
                sessioninterfaces.ComputerCollectionTypes.ADContainerSource.GetLdapDistinguishedName(path));
            dsbi.Flags |= DSBI_EXPANDONOPEN;
        }

        BrowseDialog.BrowseResult hr = BrowseDialog.Browse(ref dsbi);

        // Turning Error into an exception is what lets BrowseForContainer catch it and retry.
        if (hr == BrowseDialog.BrowseResult.Error)
            throw new Win32Exception();

        // Only Ok overwrites path; on Cancel the caller's value is kept.
        if (hr == BrowseDialog.BrowseResult.Ok)
            path = dsbi.SelectedPath;

        return hr;

    }

    /// <summary>
    /// Shows nothing unless hr is Error, and the message chosen depends on whether rootDN is empty.
    /// hr is returned unchanged, so this call can wrap a browse result.
    /// </summary>
    public static BrowseDialog.BrowseResult ShowBrowseError(BrowseDialog.BrowseResult hr, string rootDN)
    {
        if (hr == BrowseDialog.BrowseResult.Error)
        {
            if (string.IsNullOrEmpty(rootDN))
                MessageBox.Show(Messages.GetMessage030(),
                                ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            else
                MessageBox.Show(Messages.GetMessage016(),
                                ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        return hr;
    }


    public static BrowseDialog.BrowseResult BrowseForDistinguishedName(IntPtr hwndOwner, string caption, string title,
        string rootPath, string filterObjectClass, string filterAttribute, ref string containerDN)
    {
        BrowseDialog.BrowseResult hr;
        string path = string.Empty;
        
        // If the incoming name cannot be converted, TryGetDistinguishedName leaves path empty and
        // the dialog opens with no preselection. Its bool result is not used.
        if (!String.IsNullOrEmpty(containerDN))
        {
            TryGetDistinguishedName(containerDN, out path);
        }

        hr = BrowseForContainer(hwndOwner, caption,
                title, rootPath, filterObjectClass, filterAttribute, ref path);
       

        // containerDN changes only on Ok: the picked path is converted, or cleared to "" when it
        // is empty. On Cancel or Error the caller's value stays.
        if (hr == BrowseDialog.BrowseResult.Ok)
        {
            if (!string.IsNullOrEmpty(path))
                containerDN = TranslatePath(path);
            else
                containerDN = "";
        }

        return hr;
    }

    /// <summary>
    /// Any exception from the conversion is swallowed and reported as false with an empty name.
    /// </summary>
    private static bool TryGetDistinguishedName(string containerDN, out string name)
    {
        try
        {
            name = sessioninterfaces.ComputerCollectionTypes.ADContainerSource.GetDistinguishedName(containerDN);
            return true;
        }
        catch (Exception)
        {
            name = string.Empty;
            return false;
        }
    }
    
    private static string TranslatePath(string path)
    {
        string result = string.Empty;
        // With a zero handle no bind is made, so ToUniqueId converts by syntax alone and Dispose
        // has nothing to unbind.
        DirectoryNameTranslator translator = new DirectoryNameTranslator(IntPtr.Zero);
        try
        {
            result = translator.ToUniqueId(path);
        }
        finally 
        {
            translator.Dispose();
        }
        return result;
    }
}
#endregion
