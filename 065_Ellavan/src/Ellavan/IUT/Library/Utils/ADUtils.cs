/*
 * Lets a user edit a list of directory entries (accounts, groups, computers or server paths) in a
 * modal dialog, and writes the accepted entries back into the caller's ArrayList. ADUtils.EditList
 * builds an OUSelection form over that list, sets its icon and import button, and reports whether
 * the dialog closed with OK. The form fills its list view from the ArrayList. It adds rows through
 * a child SelectOUChild form or a directory object picker, chosen by the dialog type, and it can
 * also import names from a text file. btnOK_Click rebuilds the shared ArrayList from the list
 * view, so row edits reach the caller only through OK.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Drawing;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using Ellavan.IUT.Library.Factories;
using Ellavan.PEA.Library.Factories;
using PrivaLio;
using PrivaLio.DirectoryObjectPicker;

namespace Ellavan.IUT.Library.Utils
{
    public class ADUtils
    {
        /// <summary>
        /// Default text for the shorter overloads; it is passed in the description slot, so it
        /// becomes the dialog's label text, not a search root.
        /// </summary>
        private static readonly string UsersContainer = ResourceStrings.Lookup(1475276680);

        /// <summary>
        /// Overload without an icon; the root domain is passed through as the picker's container.
        /// </summary>
        public static bool EditList(ArrayList lst, SelectionDialogType type, bool bShowImport, string prodDisplName, string rootDomain = null)
        {
            return EditList(lst, type, bShowImport, prodDisplName, null, UsersContainer, rootDomain);
        }

        /// <summary>
        /// Same as the overload above, but without a root domain, so OUSelection leaves its
        /// container empty and no target computer is looked up.
        /// </summary>
        public static bool EditList(ArrayList lst, SelectionDialogType type, bool bShowImport, string prodDisplName)
        {
            return EditList(lst, type, bShowImport, prodDisplName, null, UsersContainer, null);
        }

        /// <summary>
        /// Returns true only when ShowDialog reports OK. btnOK carries DialogResult.OK, so pressing
        /// it first runs btnOK_Click, which rewrites lst, and then closes the dialog with OK.
        /// Cancel or closing the window returns false.
        /// </summary>
        public static bool EditList(ArrayList lst, SelectionDialogType type, bool bShowImport, string prodDisplName, Icon icon, string description, string rootDomain = null)
        {
            var result = false;
            OUSelection ouDialog = null;
            var title = "Select members";
            var text = description;
            // With a product name, the overload also stores it as the caption for the form's
            // message boxes. Without one, those captions fall back to an empty or error caption.
            if (string.IsNullOrEmpty(prodDisplName))
                ouDialog = new OUSelection(lst, type, title, text, rootDomain);
            else
                ouDialog = new OUSelection(lst, prodDisplName, type, title, text, rootDomain);

            // The designer sets ShowIcon to false, so an icon is shown only when one is supplied
            // here.
            if (icon != null)
            {
                ouDialog.Icon = icon;
                ouDialog.ShowIcon = true;
            }

            // This runs after the constructor, so it overrides the import-button visibility that
            // the constructor sets for FolderACL.
            ouDialog.ShowImportButton = bShowImport;
            if (ouDialog.ShowDialog() == DialogResult.OK)
                result = true;

            return result;
        }
    }

    /// <summary>
    /// Modal editor for a list of entries. It holds the caller's ArrayList by reference and writes
    /// into it on OK and during non-FolderArray imports.
    /// </summary>
    public class OUSelection : Form
    {
        /// <summary>
        /// Shared with the caller, not copied. btnOK_Click clears and refills it, and
        /// LoadButton_Click appends SIDs to it directly.
        /// </summary>
        private ArrayList m_items;
        private SelectionDialogType m_DialogType;
        private System.ComponentModel.IContainer components;
        private Button btnOK;
        private Button btnCancel;
        private ListView listView1;
        private Button btnSelect;
        private Button btnDel;
        private Label labelText;
        private ColumnHeader totalHeader;
        private Button btnImport;

        /// <summary>
        /// The chained constructor runs first and fills the list, and only then is the caption name
        /// stored.
        /// </summary>
        public OUSelection(ArrayList items, string prodDisplName, SelectionDialogType type, string title, string text, string rootDomain = null) : this(items, type, title, text, rootDomain)
        {
            //
            // This overload allows to set the name of the host product to display in the message boxes
            //
            m_prodDisplName = prodDisplName;
        }

        /// <summary>
        /// Used as the message box caption. It is empty when the shorter constructor is used.
        /// </summary>
        private string m_prodDisplName = string.Empty;
        /// <summary>
        /// Only the directory-picker branch of OUButton_Click appends here, one LDAP path per row
        /// it adds.
        /// </summary>
        public List<string> Paths = new List<string>();
        /// <summary>
        /// The root passed to the constructor. It stays empty for a null root, which skips the
        /// target-computer lookup in SetAccountFilter.
        /// </summary>
        private string UsersContainer = string.Empty;

        public OUSelection(
            ArrayList items,
            SelectionDialogType type,
            string title, string text,
            string root)
        {
            InitializeComponent();
            // FolderACL shows the import button by default, but EditList later sets
            // ShowImportButton anyway.
            if (type == SelectionDialogType.FolderACL)
                btnImport.Visible = true;
            m_items = items;
            m_DialogType = type;
            if (root == null)
                root = string.Empty;
            else
                UsersContainer = root;
            // Each element is cast to string, so a non-string element throws InvalidCastException.
            // Null or empty strings are not shown.
            foreach (string item in m_items)
                if (!string.IsNullOrEmpty(item))
                    listView1.Items.Add(item);
            Text = title;
            labelText.Text = text;
            // The column title comes from an extension method on the dialog type.
            listView1.Columns[0].Text = m_DialogType.getSelectionDialogTypeTitle();
            // Stays disabled until listView1_SelectedIndexChanged sees a selection.
            btnDel.Enabled = false;
        }

        #region public methods/properties

        /// <summary>
        /// Write-only, because callers only need to toggle the import button.
        /// </summary>
        public bool ShowImportButton
        {
            set => btnImport.Visible = value;
        }

        #endregion public methods/properties

        #region private methods

        /// <summary>
        /// Configures the picker to browse all locations, start in the joined domain and return a
        /// single object. OUButton_Click relies on that single selection when it reads index 0.
        /// </summary>
        private void SetAccountFilter(DirectoryObjectPickerDialog dialog, SelectionDialogType t)
        {
            dialog.AllowedLocations = Locations.All;
            dialog.DefaultLocations = Locations.JoinedDomain;
            dialog.MultiSelect = false;

            //determine a target computer
            if (!string.IsNullOrEmpty(UsersContainer))
            {
                // Searches the container for a computer object and reads rootDomainNamingContext
                // from it. If FindOne returns null or the property is missing, the exception is
                // swallowed and the picker keeps its default target.
                try
                {
                    var directorySearcher = new DirectorySearcher(LdapFactory.GetDirectoryEntry(UsersContainer), "(objectClass=computer)");
                    var rnRootDC = directorySearcher.FindOne();
                    dialog.TargetComputer = rnRootDC.Properties["rootDomainNamingContext"][0].ToString();
                }
                catch
                {
                }
            }

            // Restricts what the picker offers by dialog type. Types not listed here keep the
            // picker's own object-type defaults.
            switch (t)
            {
                case SelectionDialogType.GroupObject:
                    dialog.AllowedObjectTypes = ObjectTypes.Groups | ObjectTypes.BuiltInGroups;
                    dialog.DefaultObjectTypes = ObjectTypes.Groups | ObjectTypes.BuiltInGroups;
                    break;
                case SelectionDialogType.UserObject:
                    dialog.AllowedObjectTypes = ObjectTypes.Users;
                    dialog.DefaultObjectTypes = ObjectTypes.Users;
                    break;
                case SelectionDialogType.UserOrGroupObject:
                    dialog.AllowedObjectTypes = ObjectTypes.Users | ObjectTypes.Groups | ObjectTypes.BuiltInGroups;
                    dialog.DefaultObjectTypes = ObjectTypes.Users | ObjectTypes.Groups | ObjectTypes.BuiltInGroups;
                    break;
                case SelectionDialogType.FolderACL:
                    dialog.AllowedObjectTypes = ObjectTypes.Computers;
                    dialog.DefaultObjectTypes = ObjectTypes.Computers;
                    break;
                case SelectionDialogType.FolderArray:
                    break;
            }
        }

        /// <summary>
        /// Handles the Select button by dispatching on the dialog type. The five list-style types
        /// open a SelectOUChild that edits listView1 directly; every other type goes through the
        /// directory picker.
        /// </summary>
        private void OUButton_Click(object sender, EventArgs e)
        {
            try
            {
                // GPOList is the only branch that passes false as the second argument; the other
                // SelectOUChild branches pass true.
                if (m_DialogType == SelectionDialogType.GPOList)
                {
                    var SELFormChild = new SelectOUChild(listView1, false, UsersContainer, m_prodDisplName)
                    {
                        Icon = Icon,
                        ShowIcon = ShowIcon
                    };
                    SELFormChild.ShowDialog(this);
                }
                else if (m_DialogType == SelectionDialogType.FolderArray)
                {
                    var SELFormChild = new SelectOUChild(listView1, true, UsersContainer, m_prodDisplName)
                    {
                        Icon = Icon,
                        ShowIcon = ShowIcon
                    };
                    SELFormChild.ShowDialog(this);
                }
                else if (m_DialogType == SelectionDialogType.LeadershipGroupsArray)
                {
                    // Leadership groups get their own title and message texts, and the dialog type
                    // is passed on to the child form.
                    var SELFormChild = new SelectOUChild(
                        listView1,
                        true,
                        UsersContainer,
                        DialogTexts.LeadershipGroup(),
                        DialogTexts.LeadershipGroupMessage(),
                        m_DialogType,
                        m_prodDisplName)
                    {
                        Icon = Icon,
                        ShowIcon = ShowIcon
                    };
                    SELFormChild.ShowDialog(this);
                }
                else if (m_DialogType == SelectionDialogType.FolderOwnerArray)
                {
                    var SELFormChild = new SelectOUChild(
                        listView1,
                        true,
                        UsersContainer,
                        DialogTexts.FolderOwners(),
                        DialogTexts.FolderOwnersHint(),
                        m_DialogType,
                        m_prodDisplName)
                    {
                        Icon = Icon,
                        ShowIcon = ShowIcon
                    };
                    SELFormChild.ShowDialog(this);
                }
                else if (m_DialogType == SelectionDialogType.FolderACL)
                {
                    // FolderACL reuses the folder-owner title and hint texts.
                    var SELFormChild = new SelectOUChild(
                        listView1,
                        true,
                        UsersContainer,
                        DialogTexts.FolderOwners(),
                        DialogTexts.FolderOwnersHint(),
                        m_DialogType,
                        m_prodDisplName)
                    {
                        Icon = Icon,
                        ShowIcon = ShowIcon
                    };
                    SELFormChild.ShowDialog(this);
                }
                else
                {
                    // Picker path: configure filters, let the user pick one object, then resolve
                    // it to a display string before adding it.
                    var ADPKDialog = new DirectoryObjectPickerDialog();
                    SetAccountFilter(ADPKDialog, m_DialogType);
                    if (ADPKDialog.ShowDialog(this) == DialogResult.OK)
                    {
                        // MultiSelect is false, so index 0 is the only selected object.
                        var ADPath = ADPKDialog.SelectedObjects[0].Path;
                        var props = new[] { "objectClass", "distinguishedName" };
                        var group = LdapFactory.GetDirectoryEntry(ADPath);
                        // Loads only these two attributes into the property cache before checking
                        // for them.
                        group.RefreshCache(props);

                        var userItem = string.Empty;

                        // A row is built only when both attributes came back; otherwise userItem
                        // stays empty and nothing is added.
                        if (group.Properties.Contains(props[0]) && group.Properties.Contains(props[1]))
                        {
                            // Keeps the distinguished name's text before its first '/'; for
                            // example, "a/b" becomes "a". Without a '/', IndexOf returns -1 and
                            // Remove throws, which lands in the outer catch.
                            var AD = group.Properties[props[1]][0].ToString();
                            AD = AD.Remove(AD.IndexOf('/'));
                            AD = "LDAP://" + AD.Replace(ResourceStrings.Lookup(1475269884), ResourceStrings.Lookup(1475274961));

                            // An empty NetBIOS name shows a message and adds nothing. Otherwise
                            // the row text is the NetBIOS name, a looked-up string and the first
                            // objectClass value.
                            if (string.IsNullOrEmpty(AD_Utils.GetDomainNetBiosName(AD)))
                                MessageBox.Show(
                                    group.Properties[props[1]][0].ToString() + ResourceStrings.Lookup(1475274970),
                                    DialogTexts.ErrorCaption(),
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Exclamation);
                            else
                                userItem = AD_Utils.GetDomainNetBiosName(AD) + ResourceStrings.Lookup(1475271271) +
                                           group.Properties[props[0]][0];
                        }

                        if (!string.IsNullOrEmpty(userItem))
                        {
                            // Exact, case-sensitive comparison against existing rows. A duplicate
                            // shows a message and returns before either the row or its path is
                            // added.
                            foreach (ListViewItem item in listView1.Items)
                                if (userItem.Equals(item.Text))
                                {
                                    var caption = DialogTexts.ErrorCaption();
                                    if (!string.IsNullOrEmpty(m_prodDisplName))
                                        caption = m_prodDisplName;
                                    MessageBox.Show(
                                        this,
                                        DialogTexts.ItemAlreadyExists(),
                                        caption,
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Exclamation);
                                    return;
                                }

                            // The row and its LDAP path are appended together, keeping the pick
                            // order in Paths.
                            listView1.Items.Add(userItem);
                            Paths.Add(ADPath);
                        }
                    }
                }

                return;
            }
            catch (Exception err)
            {
                // Failures are only traced, with message and stack trace, and are not shown to the
                // user. The form is then re-enabled.
                Trace.TraceError(ResourceStrings.Lookup(1475274900) + err.Message);
                Trace.TraceError(ResourceStrings.Lookup(1475276493) + err.StackTrace);
                Enabled = true;
            }
        }

        private void ClearSelection()
        {
            foreach (int i in listView1.SelectedIndices)
                listView1.Items[i].Selected = false;
        }

        /// <summary>
        /// Removes every selected row. It then selects the first remaining row, which fires
        /// ItemSelectionChanged and keeps Delete enabled, and returns focus to the list.
        /// </summary>
        private void DeleteButton_Click(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count > 0)
            {
                foreach (ListViewItem item in listView1.SelectedItems)
                {
                    listView1.Items.Remove(item);
                }

                // Set first item selected
                if (listView1.Items.Count > 0)
                {
                    listView1.Items[0].Selected = true;
                    listView1.FocusedItem = listView1.Items[0];
                }
                // Return focus into listview
                listView1.Select();
            }
        }

        /// <summary>
        /// Wired to ItemSelectionChanged in InitializeComponent. It enables Delete only while at
        /// least one row is selected.
        /// </summary>
        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listView1.SelectedIndices.Count > 0)
                btnDel.Enabled = true;
            else
                btnDel.Enabled = false;
        }

        /// <summary>
        /// Rebuilds the caller's list from the visible rows. Clearing first drops deleted rows and
        /// any SIDs that an import appended. For example, rows "A", "A" and "" produce ["A"].
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            m_items.Clear();
            foreach (ListViewItem item in listView1.Items)
            {
                // Empty rows, such as those from blank import lines, are not copied back.
                if (!(item.Text != string.Empty))
                    continue;
                if (!m_items.Contains(item.Text))
                    m_items.Add(item.Text);
            }

            // The button's DialogResult is OK, so closing here makes ShowDialog in EditList return
            // OK.
            Close();
        }

        /// <summary>
        /// Escapes the characters that are special in LDAP filters as a backslash plus two hex
        /// digits, for example "a*b(c)" becomes "a\2ab\28c\29". Null or empty input is returned
        /// unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            var sb = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                switch (c)
                {
                    case '\\':
                        sb.Append(@"\5c");
                        break;
                    case '*':
                        sb.Append(@"\2a");
                        break;
                    case '(':
                        sb.Append(@"\28");
                        break;
                    case ')':
                        sb.Append(@"\29");
                        break;
                    case '\0':
                        sb.Append(@"\00");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Finds a user, group or computer by sAMAccountName and returns its SID. Any failure shows
        /// a message box naming the root context and the account, and returns null.
        /// </summary>
        private SecurityIdentifier GetSidByAccountName(string account)
        {
            SecurityIdentifier result = null;
            // Read outside the try, so a failure here reaches the caller. The value is used only
            // in the error message.
            var ad = (string)LdapFactory.GetDirectoryEntry(string.Empty).Properties["rootDomainNamingContext"][0];
            try
            {
                var ld = new DirectorySearcher(
                    string.Format("(&(sAMAccountName={0})(|(objectClass=user)(objectClass=group)(objectClass=computer)))", EscapeLdapFilterValue(account)));
                var sr = ld.FindOne();
                // Both an instanceType of zero or less and a missing result (a null FindOne result
                // throws) end in the catch below.
                if (int.Parse(sr.Properties["instanceType"][0].ToString()) <= 0)
                    throw new Exception("Messager is foreign!");
                // objectSid is stored as binary, read from offset 0.
                result = new SecurityIdentifier((byte[])sr.Properties["objectSid"][0], 0);
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Сan not find account " + e);
                MessageBox.Show(
                    string.Format(DialogTexts.AccountNotFound(), ad, account),
                    m_prodDisplName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }

            return result;
        }

        /// <summary>
        /// Turns a SID string into an account name and strips a trailing "$", so "DOM\PC01$"
        /// becomes "DOM\PC01". Any failure returns the input SID unchanged, so a row may show a raw
        /// SID.
        /// </summary>
        private string GetAccountNameBySid(string sid)
        {
            SecurityIdentifier sidToCheck = null;
            var result = string.Empty;

            try
            {
                sidToCheck = new SecurityIdentifier(sid);
                Trace.TraceInformation("Success constructing SID:" + sidToCheck?.ToString());

                //convert back
                var ntAccount = sidToCheck.Translate(typeof(NTAccount)) as NTAccount;
                Trace.TraceInformation("Translated SID to account:" + ntAccount.Value);
                result = ntAccount.Value;
                if (result.EndsWith("$"))
                    result = result.Remove(result.Length - 1);
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Got an exception during translate SID to account:" + e);
                result = sid;
            }

            return result;
        }

        /// <summary>
        /// Splits on Environment.NewLine, dropping empty entries, and resolves each line to a SID
        /// string. Lines are not trimmed. If any name fails, GetSidByAccountName returns null,
        /// sid.ToString() throws, and the whole result becomes empty. For example, with three names
        /// and the second unknown, nothing is imported.
        /// </summary>
        private IEnumerable<string> ReadADObjectsFromFile(string objects)
        {
            string[] t = { Environment.NewLine };
            var lines = objects.Split(t, StringSplitOptions.RemoveEmptyEntries);
            var ads = new List<string>();

            try
            {
                foreach (var line in lines)
                {
                    var sid = GetSidByAccountName(line);
                    ads.Add(sid.ToString());
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Error reading names from file:" + e);

                return new List<string>();
            }

            return ads;
        }

        private void LoadButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFile = new OpenFileDialog();
            // Only .txt files are offered; the text is read with the system default encoding.
            openFile.Filter = "Text Document (*.txt)|*.txt;";

            if (openFile.ShowDialog() == DialogResult.OK)
            {
                using (StreamReader sr = new StreamReader(openFile.FileName, System.Text.Encoding.Default))
                {
                    // FolderArray imports take each trimmed line as a server entry. The first
                    // non-empty line without a backslash stops the import, and rows added before
                    // it remain.
                    if (m_DialogType == SelectionDialogType.FolderArray)
                    {
                        string[] names = File.ReadAllLines(openFile.FileName, System.Text.Encoding.Default);
                        string addObject = string.Empty;

                        for (int i = 0; i < names.Length; i++)
                        {
                            addObject = names[i].Trim();

                            if (!string.IsNullOrEmpty(addObject) && !addObject.Contains(@"\"))
                            {
                                MessageBox.Show("It is allowed to add Servers only", m_prodDisplName, MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                                return;
                            }

                            // Case-sensitive duplicate check against existing rows. Blank lines
                            // pass the check above and become empty rows, which btnOK_Click later
                            // skips.
                            bool exist = false;
                            foreach (var item in listView1.Items)
                            {
                                if (((ListViewItem)item).Text.Equals(addObject))
                                {
                                    exist = true;
                                }
                            }

                            // String <serverName> is already added
                            if (!exist)
                                listView1.Items.Add(addObject);
                        }
                    }
                    else
                    {
                        // Other types resolve each name to a SID. The cast holds because
                        // ReadADObjectsFromFile returns a List<string>.
                        string text = sr.ReadToEnd();
                        List<string> l = (List<string>)ReadADObjectsFromFile(text);
                        var curItem = string.Empty;

                        foreach (string i in l)
                        {
                            // The SID goes straight into the caller's list, while the row shows
                            // the translated name. btnOK_Click later replaces the list with row
                            // texts.
                            m_items.Add(i);
                            curItem = GetAccountNameBySid(i);
                            var found = false;

                            foreach (ListViewItem item2 in listView1.Items)
                                if (item2.Text.Equals(curItem))
                                    found = true;

                            if (!found)
                                listView1.Items.Add(curItem);
                        }
                    }
                }
            }
        }

        #endregion private methods

        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            // Releases designer components before the base Form cleanup.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: OK and Cancel become the accept and cancel buttons, Select calls
        /// OUButton_Click, Delete calls DeleteButton_Click, Import calls LoadButton_Click, and
        /// selection changes update the Delete button.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OUSelection));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.listView1 = new System.Windows.Forms.ListView();
            this.totalHeader = new System.Windows.Forms.ColumnHeader();
            this.btnSelect = new System.Windows.Forms.Button();
            this.btnDel = new System.Windows.Forms.Button();
            this.labelText = new System.Windows.Forms.Label();
            this.btnImport = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.totalHeader});
            this.listView1.FullRowSelect = true;
            this.listView1.GridLines = true;
            this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView1.HideSelection = false;
            resources.ApplyResources(this.listView1, "listView1");
            this.listView1.Name = "listView1";
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.listView1_SelectedIndexChanged);
            // 
            // totalHeader
            // 
            resources.ApplyResources(this.totalHeader, "totalHeader");
            // 
            // btnSelect
            // 
            resources.ApplyResources(this.btnSelect, "btnSelect");
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.UseVisualStyleBackColor = true;
            this.btnSelect.Click += new System.EventHandler(this.OUButton_Click);
            // 
            // btnDel
            // 
            resources.ApplyResources(this.btnDel, "btnDel");
            this.btnDel.Name = "btnDel";
            this.btnDel.UseVisualStyleBackColor = true;
            this.btnDel.Click += new System.EventHandler(this.DeleteButton_Click);
            // 
            // labelText
            // 
            resources.ApplyResources(this.labelText, "labelText");
            this.labelText.Name = "labelText";
            // 
            // btnImport
            // 
            resources.ApplyResources(this.btnImport, "btnImport");
            this.btnImport.Name = "btnImport";
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new System.EventHandler(this.LoadButton_Click);
            // 
            // OUSelection
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.btnImport);
            this.Controls.Add(this.labelText);
            this.Controls.Add(this.btnDel);
            this.Controls.Add(this.btnSelect);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OUSelection";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TopMost = false;
            this.ResumeLayout(false);
        }
        #endregion
    }
}
