/*
 * Runs a modal Windows Forms dialog that edits a list of security principals, each kept under its
 * SID string. The constructor fills the list view from the caller's dictionary. Add opens a
 * directory object picker and appends the chosen object's SID. Load reads a text file of names,
 * resolves them through directory searches and appends the results. Both paths get display text
 * from ResolveDisplayName and skip SIDs already listed. OK rewrites the caller's dictionary in
 * place, so the caller reads the result from the same instance it passed in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Security;
using System.Security.Principal;
using System.Windows.Forms;

using PrivaLio.DirectoryObjectPicker;

using Ellavan.PEA.Library;
using Ellavan.PEA.Library.Utils;
using ELMLib.Impersonation;

public sealed class PrincipalPickerForm : Form
{
    /// <summary>
    /// Caller's dictionary of SID string to domain name. The constructor and OnLoadClick read it,
    /// and OnOkClick replaces its contents with the listed SIDs mapped to empty strings.
    /// </summary>
    private System.Collections.Generic.IDictionary<string, string> accounts;
    /// <summary>
    /// Selects the picker's object types, how display names are resolved, which lookup Load uses,
    /// and which duplicate message is shown.
    /// </summary>
    private PrivaLio.DirectoryObjectPicker.SelectionDialogType dialogType;
    private System.Windows.Forms.Button buttonOk;
    private System.Windows.Forms.Button buttonCancel;
    private System.Windows.Forms.ListView listView;
    private System.Windows.Forms.Button buttonAdd;
    private System.Windows.Forms.Button buttonRemove;
    private System.Windows.Forms.Label labelInformation;
    private System.Windows.Forms.ColumnHeader columnHeader;
    private System.Windows.Forms.Label labelStatus;
    private System.Windows.Forms.Button buttonLoad;
    private bool allowLoad = false;
    /// <summary>
    /// Title for every message box. The end of the constructor copies it from the form text.
    /// </summary>
    private string caption = string.Empty;

    /// <summary>
    /// When non-null, ResolveDisplayName and parts of OnAddClick run inside an ImpersonationContext
    /// built from this token.
    /// </summary>
    private ImpersonationToken impersonationToken = null;
    /// <summary>
    /// Supplies the fallback domain name for lookups and the login and password handed to the
    /// picker.
    /// </summary>
    private Ellavan.PEA.Library.CTaskInfo taskInfo = null;
    private System.ComponentModel.IContainer components = null;

    public PrincipalPickerForm(IDictionary<string, string> accounts, SelectionDialogType dialogType, string caption, string information,
        bool allowLoad, CTaskInfo taskInfo, ImpersonationToken impersonationToken = null)
    {
        // Creates the controls, so it must run before any access to listView, buttonLoad or the
        // labels below.
        this.InitializeComponent();
        this.impersonationToken = impersonationToken;
        this.taskInfo = taskInfo;
        this.dialogType = dialogType;
        this.accounts = accounts;
        this.allowLoad = allowLoad;
        ListViewItem item;
        var canLoad = this.allowLoad;
        if (canLoad)
        {
            // Load is shown only when allowLoad is true and the type is Computers or Users.
            // Otherwise it stays hidden, as InitializeComponent leaves it.
            var supportsLoad = dialogType == SelectionDialogType.Computers ||
                               dialogType == SelectionDialogType.Users;
            if (supportsLoad)
                this.buttonLoad.Visible = true;
        }

        // Empty keys are skipped. Item Name holds the SID key, which the ContainsKey duplicate
        // checks and OnOkClick rely on. Item Text falls back to the key when resolution yields
        // null or empty.
        foreach (var key in accounts.Keys)
            if (!string.IsNullOrEmpty(key))
            {
                item = new ListViewItem();
                item.Name = key;
                item.Text = this.ResolveDisplayName(key, accounts[key]);
                if (string.IsNullOrEmpty(item.Text))
                    item.Text = key;
                this.listView.Items.Add(item);
            }

        this.Text = caption;
        this.labelInformation.Text = information;
        this.listView.Columns[0].Text = SelectionDialogTypeExtension.getSelectionDialogTypeTitle(this.dialogType);
        this.labelStatus.Visible = false;
        // Stays disabled until OnItemSelectionChanged sees a selection.
        this.buttonRemove.Enabled = false;
        // Runs after Text is set, so message boxes carry the same title as the window.
        this.SetCaption(this.Text);
    }

    public ListView GetListView()
    {
        var result = this.listView;
        return result;
    }

    public string GetCaption()
    {
        var result = this.caption;
        return result;
    }

    public void SetCaption(string value)
    {
        this.caption = value;
    }

    public int GetItemCount()
    {
        var result = this.listView.Items.Count;
        return result;
    }

    /// <summary>
    /// index must lie in 0 to GetItemCount() - 1. The ListView item collection throws for any other
    /// value.
    /// </summary>
    public string GetItemName(int index)
    {
        var result = this.listView.Items[index].Name;
        return result;
    }

    public string GetItemText(int index)
    {
        var result = this.listView.Items[index].Text;
        return result;
    }

    /// <summary>
    /// Adds the item directly, without the ContainsKey check that the Add and Load handlers make
    /// before adding.
    /// </summary>
    public void AddItem(string name, string text)
    {
        var item = new ListViewItem();
        item.Name = name;
        item.Text = text;
        this.listView.Items.Add(item);
    }

    /// <summary>
    /// Runs one directory search built from the name, treats a zero or negative count property as
    /// not found, and reads the binary SID attribute. Every failure is traced and rethrown;
    /// ResolveNames catches it and records the name as unresolved. A null FindOne result surfaces
    /// here as a NullReferenceException.
    /// </summary>
    private SecurityIdentifier GetSidFromName(string accountName)
    {
        string ldapFilter;
        SecurityIdentifier sid = null;
        // Binding the default directory entry happens outside the try, so a failure here
        // propagates without the trace below.
        var rootEntry = new System.DirectoryServices.DirectoryEntry();
        var rootValue = (string)rootEntry.Properties[ResourceText.ay(-1208701554)][0];
        try
        {
            ldapFilter = string.Format(ResourceText.ay(-1208701513), accountName);
            var searcher = new System.DirectoryServices.DirectorySearcher(ldapFilter);
            var result = searcher.FindOne();
            var notFound = long.Parse(result.Properties[ResourceText.ay(-1208701503)][0].ToString()) <= 0L;
            if (notFound)
                throw new Exception(ResourceText.ay(-1208701455));

            // Parses the binary SID starting at offset 0 of the attribute bytes.
            sid = new SecurityIdentifier((byte[])result.Properties[ResourceText.ay(-1208702434)][0], 0);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.TraceError(ResourceText.ay(-1208702450) + ex);
            throw;
        }

        var resolvedSid = sid;
        return resolvedSid;
    }

    /// <summary>
    /// Collects the binary SID of every search hit for a pattern. On failure it traces, shows an
    /// error naming the domain and pattern, and returns the SIDs gathered before the failure, so a
    /// partial list is possible.
    /// </summary>
    private IEnumerable<SecurityIdentifier> GetSidsFromWildcard(string pattern)
    {
        var index = 0;
        var sids = new List<SecurityIdentifier>();
        SearchResultCollection results;
        System.DirectoryServices.DirectoryEntry rootEntry = new System.DirectoryServices.DirectoryEntry();
        // Read before the try so the error message in the catch can name the domain.
        var domainName = (string)rootEntry.Properties[ResourceText.ay(-1208701554)][0];
        try
        {
            var ldapFilter = string.Format(ResourceText.ay(-1208702397), pattern);
            var searcher = new System.DirectoryServices.DirectorySearcher(ldapFilter);
            results = searcher.FindAll();
            while (index < results.Count)
            {
                var result = results[index];
                sids.Add(new SecurityIdentifier(
                    (byte[])result.Properties[ResourceText.ay(-1208702434)][0], 0));
                index++;
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.TraceError(ResourceText.ay(-1208702359) + ex);
            var message = string.Format(StringResources.GetText57(), domainName, pattern);
            System.Windows.Forms.MessageBox.Show(message, this.caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        var foundSids = sids;
        return foundSids;
    }

    /// <summary>
    /// Splits on Environment.NewLine, dropping empty entries, then trims each line. For example,
    /// "PC1\r\n\r\n  PC2 " yields PC1 and PC2. Each name is resolved separately, and a failure adds
    /// it to unresolved instead of stopping the loop. Lines of only spaces are skipped after
    /// trimming.
    /// </summary>
    private IEnumerable<string> ResolveNames(string text, out System.Collections.Generic.List<string> unresolved)
    {
        unresolved = new List<string>();
        var name = string.Empty;
        List<string> sids;
        var separators = new[] { Environment.NewLine };
        var lines = text.Split(separators, System.StringSplitOptions.RemoveEmptyEntries);
        sids = new List<string>();
        foreach (var line in lines)
        {
            name = line.Trim();
            try
            {
                if (string.IsNullOrEmpty(name))
                    continue;
                var sid = this.GetSidFromName(name);
                sids.Add(sid.ToString());
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceWarning(ResourceText.ay(-1208702278) + ex);
                unresolved.Add(name);
            }
        }

        var result = sids;
        return result;
    }

    /// <summary>
    /// Lines are not trimmed here, and failing patterns are not reported back. GetSidsFromWildcard
    /// handles its own errors, so one bad pattern shows a message and the loop continues.
    /// </summary>
    private IEnumerable<string> ResolveWildcardNames(string text)
    {
        var separators = new[] { Environment.NewLine };
        var lines = text.Split(separators, System.StringSplitOptions.RemoveEmptyEntries);
        var sids = new List<string>();
        try
        {
            foreach (var line in lines)
            {
                // This cast holds because GetSidsFromWildcard returns a List<SecurityIdentifier>.
                var found = (List<SecurityIdentifier>)this.GetSidsFromWildcard(line);
                foreach (var sid in found)
                    sids.Add(sid.ToString());
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.TraceError("ManySidFromString " + ex);
            // An exception here discards everything gathered so far and returns an empty list.
            return new List<string>();
        }

        var result = sids;
        return result;
    }

    /// <summary>
    /// Computers resolve each line as an exact name. Any other type takes the wildcard path, which
    /// means Users, since the constructor shows Load only for those two types.
    /// </summary>
    private void OnLoadClick(object sender, System.EventArgs args)
    {
        string content;
        List<string> unresolved;
        var openFileDialog = new System.Windows.Forms.OpenFileDialog();
        openFileDialog.Filter = @"Text files (*.txt)|*.txt";
        if (openFileDialog.ShowDialog() != DialogResult.OK) return;
        System.IO.Path.GetFileName(openFileDialog.FileName);
        System.IO.Path.GetDirectoryName(openFileDialog.FileName);
        // Reads the whole file with Encoding.Default before any directory work starts.
        using (var reader = new System.IO.StreamReader(openFileDialog.FileName, System.Text.Encoding.Default))
        {
            content = reader.ReadToEnd();
            // Pre-set because the wildcard branch never assigns unresolved, so the Count check
            // below sees zero.
            unresolved = new List<string>();
            var sids = this.dialogType == SelectionDialogType.Computers
                ? (List<string>)this.ResolveNames(content, out unresolved)
                : (List<string>)this.ResolveWildcardNames(content);
            var answer = System.Windows.Forms.DialogResult.Yes;
            // Lists the failed names and asks Yes or No. Answering No discards every resolved SID
            // too, not only the failed ones.
            if (unresolved.Count != 0)
            {
                var message = new System.Text.StringBuilder();
                message.Append(StringResources.GetText79()).Append(Environment.NewLine).Append(Environment.NewLine);
                foreach (var name in unresolved)
                    message.Append(" " + name).Append(Environment.NewLine);
                message.Append(Environment.NewLine).Append(StringResources.GetText78());
                answer = System.Windows.Forms.MessageBox.Show(message.ToString(), this.caption, MessageBoxButtons.YesNo,
                    MessageBoxIcon.Asterisk);
            }

            if (answer != DialogResult.Yes) return;
            foreach (var sid in sids)
            {
                // SIDs already in the list are skipped silently here, whereas OnAddClick warns.
                if (!this.listView.Items.ContainsKey(sid))
                {
                    string domainName;
                    // Uses the domain stored for this SID in the caller's dictionary, else the
                    // task's domain.
                    if (!this.accounts.TryGetValue(sid, out domainName))
                        domainName = this.taskInfo.StrDomainName;
                    var displayName = this.ResolveDisplayName(sid, domainName);
                    // When resolution yields nothing, the user is warned and the raw SID becomes
                    // the item text.
                    if (string.IsNullOrEmpty(displayName))
                    {
                        var message = string.Format(ResourceText.ay(-1208702086), "Unresolved account", sid);
                        System.Windows.Forms.MessageBox.Show(message, this.caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        displayName = sid;
                    }

                    var item = new ListViewItem();
                    item.Name = sid;
                    item.Text = displayName;
                    this.listView.Items.Add(item);
                }
            }

        }
    }

    /// <summary>
    /// Impersonation covers picker setup, including the domain controller lookup. It is released
    /// before the modal picker opens, and a new context is created for reading the chosen object.
    /// The finally block disposes the picker and whichever context the variable holds.
    /// </summary>
    private void OnAddClick(object sender, System.EventArgs args)
    {
        DirectoryObjectPickerDialog picker = null;
        ImpersonationContext impersonation = null;
        try
        {
            var hasToken = this.impersonationToken != null;
            var impersonate = hasToken;
            if (impersonate) impersonation = new ImpersonationContext(this.impersonationToken);
            picker = new DirectoryObjectPickerDialog();
            picker.AllowedLocations = Locations.JoinedDomain | Locations.EnterpriseDomain | Locations.GlobalCatalog |
                                      Locations.ExternalDomain | Locations.Workgroup | Locations.UserEntered;
            picker.DefaultLocations = Locations.JoinedDomain;
            // Single selection, so only SelectedObjects[0] is read below.
            picker.MultiSelect = false;
            try
            {
                // A failed domain controller lookup is swallowed, and the picker keeps its default
                // target computer.
                var domainController = Ellavan.PEA.Library.Utils.ADUtils.GetDomainController(this.taskInfo.StrDomainName);
                picker.TargetComputer = domainController.Name;
            }
            catch { }

            var type = this.dialogType;
            switch (type)
            {
                case SelectionDialogType.Groups:
                    picker.AllowedObjectTypes = ObjectTypes.Groups | ObjectTypes.BuiltInGroups;
                    picker.DefaultObjectTypes = ObjectTypes.Groups | ObjectTypes.BuiltInGroups;
                    break;
                case SelectionDialogType.Users:
                    picker.AllowedObjectTypes = ObjectTypes.Users;
                    picker.DefaultObjectTypes = ObjectTypes.Users;
                    break;
                case SelectionDialogType.UsersAndGroups:
                    picker.AllowedObjectTypes = ObjectTypes.Users | ObjectTypes.Groups;
                    picker.DefaultObjectTypes = ObjectTypes.Users | ObjectTypes.Groups;
                    break;
                case SelectionDialogType.All:
                    picker.AllowedObjectTypes = ObjectTypes.Users | ObjectTypes.Groups |
                                                ObjectTypes.BuiltInGroups;
                    picker.DefaultObjectTypes = ObjectTypes.Users | ObjectTypes.Groups |
                                                ObjectTypes.BuiltInGroups;
                    break;
                case SelectionDialogType.Computers:
                    picker.AllowedObjectTypes = ObjectTypes.Computers;
                    picker.DefaultObjectTypes = ObjectTypes.Computers;
                    break;
                // Other types, such as the SAM and Custom ones, leave the picker's object types at
                // its defaults.
                default:
                    break;
            }

            picker.User = this.taskInfo.Credentials.Login;
            var credentialPassword = this.taskInfo.Credentials.Password;
            var password = credentialPassword;
            // The picker takes its password as a SecureString, so the plain string is copied in
            // one character at a time.
            System.Security.SecureString securePassword = new System.Security.SecureString();
            var index = 0;
            while (index < password.Length)
            {
                securePassword.AppendChar(password[index]);
                index++;
            }

            System.DirectoryServices.DirectoryEntry entry;
            picker.Password = securePassword;
            if (impersonation != null) impersonation.Dispose();
            if (picker.ShowDialog(this) != DialogResult.OK) return;
            if (this.impersonationToken != null)
                impersonation = new ImpersonationContext(this.impersonationToken);
            var selectedObjects = picker.SelectedObjects;
            entry = new System.DirectoryServices.DirectoryEntry(selectedObjects[0].Path);
            // For Computers, rejects an entry whose name parses as an IP address and
            // reverse-resolves through DNS.
            if (this.dialogType == SelectionDialogType.Computers && this.IsPureHost(entry))
            {
                System.Windows.Forms.MessageBox.Show(StringResources.GetText14(), this.caption,
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            // Loads only the SID attribute. A failure is shown to the user and ends the add.
            var properties = new[] { ResourceText.ay(-1208702434) };
            try
            {
                entry.RefreshCache(properties);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ResourceText.ay(-1208701996) + ex);
                System.Windows.Forms.MessageBox.Show(ex.Message, this.caption, MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
                return;
            }

            // An object with no SID value is traced and ignored, with no message to the user.
            if (!entry.Properties.Contains(ResourceText.ay(-1208702434)) ||
                entry.Properties[ResourceText.ay(-1208702434)].Count == 0)
            {
                System.Diagnostics.Trace.TraceError(ResourceText.ay(-1208702945), entry.Name);
                return;
            }

            var sidBytes = (byte[])entry.Properties[ResourceText.ay(-1208702434)][0];
            // Value is the textual SID form, such as S-1-5-32-544, and serves as the item key.
            var sid = new SecurityIdentifier(sidBytes, 0).Value;
            if (!this.listView.Items.ContainsKey(sid))
            {
                var displayName = this.ResolveDisplayName(sid, this.taskInfo.StrDomainName);
                if (string.IsNullOrEmpty(displayName))
                {
                    var message = string.Format(ResourceText.ay(-1208702086),
                        selectedObjects[0].Name, sid);
                    System.Windows.Forms.MessageBox.Show(message, this.caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    displayName = selectedObjects[0].Name;
                }

                var item = new ListViewItem();
                item.Name = sid;
                item.Text = displayName;
                this.listView.Items.Add(item);
            }
            else
            {
                // The duplicate text depends on the dialog type through GetDuplicateMessage.
                System.Windows.Forms.MessageBox.Show(this, GetDuplicateMessage(this.dialogType), this.caption, MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
                return;
            }
        }
        catch (Exception ex)
        {
            // Any other exception from setup, the picker or directory reads ends up here and is
            // shown under a generic title.
            System.Diagnostics.Trace.TraceInformation("Exception." + "\r\n" + ex);
            System.Windows.Forms.MessageBox.Show(ex.Message, StringResources.GetText08(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
        finally
        {
            picker?.Dispose();
            impersonation?.Dispose();
        }
    }

    /// <summary>
    /// Maps the dialog type to its duplicate-entry text. Any type without its own case gets the
    /// default text.
    /// </summary>
    private static string GetDuplicateMessage(SelectionDialogType type)
    {
        SelectionDialogType selectedType;
        var value = type;
        selectedType = value;
        string message;
        switch (selectedType)
        {
            case SelectionDialogType.SAM_Search_By_Rid:
                message = StringResources.GetText59();
                break;
            case SelectionDialogType.Groups:
                message = StringResources.GetText39();
                break;
            case SelectionDialogType.Users:
                message = StringResources.GetText80();
                break;
            case SelectionDialogType.Custom:
                message = StringResources.GetText17();
                break;
            case SelectionDialogType.Computers:
                message = StringResources.GetText15();
                break;
            case SelectionDialogType.SAM_Search_Users:
                message = StringResources.GetText72();
                break;
            case SelectionDialogType.SAM_Search_Global_Groups:
                message = StringResources.GetText71();
                break;
            default:
                message = StringResources.GetText58();
                break;
        }

        return message;
    }

    /// <summary>
    /// Returns true only when entry.Name parses as an IP address and Dns.GetHostEntry returns an
    /// entry. Names that are not addresses return false. A failed DNS lookup throws from
    /// GetHostEntry and reaches OnAddClick's outer catch.
    /// </summary>
    private bool IsPureHost(System.DirectoryServices.DirectoryEntry entry)
    {
        bool result;
        bool notAddress, noHostEntry;
        System.Net.IPAddress address;
        notAddress = !System.Net.IPAddress.TryParse(entry.Name, out address);
        if (notAddress)
        {
            result = false;
        }
        else
        {
            var hostEntry = System.Net.Dns.GetHostEntry(address);
            noHostEntry = hostEntry == null;
            if (noHostEntry)
            {
                result = false;
            }
            else
            {
                result = true;
            }
        }

        return result;
    }

    /// <summary>
    /// Computers look up the SID string as an account name through a directory search, and every
    /// other type goes to ResolveSidName with the domain. Both helpers catch their own exceptions,
    /// so the impersonation disposal below is reached after either lookup.
    /// </summary>
    private string ResolveDisplayName(string sid, string domainName)
    {
        ImpersonationContext impersonation = null;
        string displayName;
        var hasToken = this.impersonationToken != null;
        if (hasToken) impersonation = new ImpersonationContext(this.impersonationToken);
        SelectionDialogType type;
        var current = this.dialogType;
        type = current;
        switch (type)
        {
            case SelectionDialogType.Computers:
                displayName = GetDisplayNameFromDirectory(sid);
                break;
            default:
                displayName = ResolveSidName(sid, domainName);
                break;
        }

        impersonation?.Dispose();
        var result = displayName;
        return result;
    }

    private void OnRemoveClick(object sender, System.EventArgs args)
    {
        var hasSelection = this.listView.SelectedItems.Count > 0;
        if (hasSelection)
        {
            // Removes every selected item.
            foreach (ListViewItem item in this.listView.SelectedItems)
            {
                this.listView.Items.Remove(item);
            }

            // Reselects and focuses the first remaining item so Remove stays usable and keyboard
            // focus returns to the list.
            var hasItems = this.listView.Items.Count > 0;
            if (hasItems)
            {
                this.listView.Items[0].Selected = true;
                this.listView.FocusedItem = this.listView.Items[0];
            }

            this.listView.Select();
        }
    }

    /// <summary>
    /// Rebuilds the caller's dictionary from item Names, the SID keys, each mapped to an empty
    /// string, so the domain values passed in are not kept. DialogResult is set before Close so
    /// ShowDialog returns OK.
    /// </summary>
    private void OnOkClick(object sender, System.EventArgs args)
    {
        this.accounts.Clear();
        foreach (ListViewItem item in this.listView.Items)
        {
            this.accounts.Add(item.Name, string.Empty);
        }
        this.DialogResult = DialogResult.OK;
        this.Close();
    }

    /// <summary>
    /// Remove is enabled exactly when at least one item is selected.
    /// </summary>
    private void OnItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs args)
    {
        var hasSelection = this.listView.SelectedIndices.Count > 0;
        if (hasSelection)
        {
            this.buttonRemove.Enabled = true;
        }
        else
        {
            this.buttonRemove.Enabled = false;
        }
    }

    /// <summary>
    /// Empty input returns an empty string without searching. Otherwise it loads one property of
    /// the first match and returns its first value. A missing match, a missing property or an
    /// exception all give an empty string, and the exception is also traced.
    /// </summary>
    public static string GetDisplayNameFromDirectory(string accountName)
    {
        var displayName = string.Empty;
        SearchResult result;
        string value, ldapFilter;
        string[] properties;
        var isEmpty = string.IsNullOrEmpty(accountName);
        if (isEmpty)
        {
            value = displayName;
        }
        else
        {
            ldapFilter = string.Format(ResourceText.ay(-1208702906), accountName);
            properties = new[] { ResourceText.ay(-1208702852) };
            try
            {
                var searcher = new System.DirectoryServices.DirectorySearcher(ldapFilter, properties);
                result = searcher.FindOne();
                var found = result != null;
                if (found)
                {
                    var hasProperty = result.Properties.Contains(ResourceText.ay(-1208702852));
                    if (hasProperty)
                    {
                        displayName = result.Properties[ResourceText.ay(-1208702852)][0].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.Message);
                displayName = string.Empty;
            }

            value = displayName;
        }

        return value;
    }

    /// <summary>
    /// Empty input returns an empty string. Otherwise a resolver bound to this one domain fills
    /// name through the ref argument, and name is returned as-is, which may be null if the resolver
    /// leaves it unset. Any exception is traced and yields an empty string.
    /// </summary>
    public static string ResolveSidName(string sid, string domainName)
    {
        Ellavan.PEA.Library.SidResolver resolver = null;
        string name = null;
        var isEmpty = string.IsNullOrEmpty(sid);
        if (isEmpty) return string.Empty;
        try
        {
            resolver = new Ellavan.PEA.Library.SidResolver(new[] {domainName});
            resolver.ResolveSid(sid, ref name);
            return name;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.TraceError(ex.Message);
            return string.Empty;
        }
    }

    protected override void Dispose(bool disposing)
    {
        // The components container is disposed only on the disposing path and only when it is
        // non-null.
        var dispose = disposing && this.components != null;
        if (dispose) this.components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the layout. Cancel carries DialogResult.Cancel, so it closes the form without
    /// touching the accounts dictionary. Load starts hidden, and the constructor decides whether to
    /// show it.
    /// </summary>
    private void InitializeComponent()
    {
        this.buttonOk = new System.Windows.Forms.Button();
        this.buttonCancel = new System.Windows.Forms.Button();
        this.listView = new System.Windows.Forms.ListView();
        this.columnHeader = new System.Windows.Forms.ColumnHeader();
        this.buttonAdd = new System.Windows.Forms.Button();
        this.buttonRemove = new System.Windows.Forms.Button();
        this.labelInformation = new System.Windows.Forms.Label();
        this.labelStatus = new System.Windows.Forms.Label();
        this.buttonLoad = new System.Windows.Forms.Button();
        this.SuspendLayout();
        //
        // listView
        //
        this.listView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom |
                         System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.columnHeader });
        this.listView.FullRowSelect = true;
        this.listView.GridLines = true;
        this.listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
        this.listView.HideSelection = false;
        this.listView.Location = new System.Drawing.Point(14, 48);
        this.listView.Name = "lvList";
        this.listView.Size = new System.Drawing.Size(286, 166);
        this.listView.TabIndex = 28;
        this.listView.UseCompatibleStateImageBehavior = false;
        this.listView.View = System.Windows.Forms.View.Details;
        this.listView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.OnItemSelectionChanged);
        //
        // columnHeader
        //
        this.columnHeader.Text = "Select entity";
        this.columnHeader.Width = 233;
        //
        // buttonAdd
        //
        this.buttonAdd.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.buttonAdd.Location = new System.Drawing.Point(306, 48);
        this.buttonAdd.Name = "btn_Add";
        this.buttonAdd.Size = new System.Drawing.Size(87, 27);
        this.buttonAdd.TabIndex = 29;
        this.buttonAdd.Text = "Add";
        this.buttonAdd.UseVisualStyleBackColor = true;
        this.buttonAdd.Click += new System.EventHandler(this.OnAddClick);
        //
        // buttonRemove
        //
        this.buttonRemove.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.buttonRemove.Location = new System.Drawing.Point(306, 82);
        this.buttonRemove.Name = "btn_Remove";
        this.buttonRemove.Size = new System.Drawing.Size(87, 27);
        this.buttonRemove.TabIndex = 30;
        this.buttonRemove.Text = "Remove";
        this.buttonRemove.UseVisualStyleBackColor = true;
        this.buttonRemove.Click += new System.EventHandler(this.OnRemoveClick);
        //
        // labelInformation
        //
        this.labelInformation.Location = new System.Drawing.Point(11, 12);
        this.labelInformation.Name = "lblInformation";
        this.labelInformation.Size = new System.Drawing.Size(387, 35);
        this.labelInformation.TabIndex = 31;
        this.labelInformation.Text = "Information";
        //
        // labelStatus
        //
        this.labelStatus.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
        this.labelStatus.Location = new System.Drawing.Point(11, 217);
        this.labelStatus.Name = "lStatus";
        this.labelStatus.Size = new System.Drawing.Size(289, 21);
        this.labelStatus.TabIndex = 32;
        this.labelStatus.Text = "Description";
        //
        // buttonLoad
        //
        this.buttonLoad.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.buttonLoad.Location = new System.Drawing.Point(306, 115);
        this.buttonLoad.Name = "btn_Load";
        this.buttonLoad.Size = new System.Drawing.Size(87, 27);
        this.buttonLoad.TabIndex = 33;
        this.buttonLoad.Text = "Load";
        this.buttonLoad.UseVisualStyleBackColor = true;
        this.buttonLoad.Visible = false;
        this.buttonLoad.Click += new System.EventHandler(this.OnLoadClick);
        //
        // buttonOk
        //
        this.buttonOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        this.buttonOk.Location = new System.Drawing.Point(213, 238);
        this.buttonOk.Name = "ButtonOK";
        this.buttonOk.Size = new System.Drawing.Size(87, 27);
        this.buttonOk.TabIndex = 26;
        this.buttonOk.Text = "OK";
        this.buttonOk.UseVisualStyleBackColor = true;
        this.buttonOk.Click += new System.EventHandler(this.OnOkClick);
        //
        // buttonCancel
        //
        this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.buttonCancel.Location = new System.Drawing.Point(306, 238);
        this.buttonCancel.Name = "ButtonCanser";
        this.buttonCancel.Size = new System.Drawing.Size(87, 27);
        this.buttonCancel.TabIndex = 27;
        this.buttonCancel.Text = "Cancel";
        this.buttonCancel.UseVisualStyleBackColor = true;
        //
        // PrincipalPickerForm
        //
        this.AcceptButton = this.buttonOk;
        this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.buttonCancel;
        this.ClientSize = new System.Drawing.Size(405, 278);
        this.Controls.Add(this.buttonLoad);
        this.Controls.Add(this.labelStatus);
        this.Controls.Add(this.labelInformation);
        this.Controls.Add(this.buttonRemove);
        this.Controls.Add(this.buttonAdd);
        this.Controls.Add(this.listView);
        this.Controls.Add(this.buttonOk);
        this.Controls.Add(this.buttonCancel);
        this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular,
            System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "ObjListModrForm";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "LocalizedHeader";
        this.ResumeLayout(false);
    }
}
