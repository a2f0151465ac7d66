/*
 * Lets a user build a list of directory accounts identified by SID strings, starting from a list
 * the caller passes in and writing the result back into that same list when OK is pressed. Each
 * list view item keeps the SID in its Name, which is also the key for duplicate checks, and a
 * resolved account name in its Text. When the name cannot be resolved, the Text falls back to the
 * SID or to the picker's display name. Entries are added one at a time through the directory
 * object picker or, in computer and user modes with import enabled, in bulk from a text file whose
 * lines are looked up in Active Directory by CN or sAMAccountName. Remove and OK act only on the
 * list view, so nothing reaches the caller's list until OK copies the names back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.DirectoryServices;
using System.Diagnostics;
using System.Security.Principal;
using System.Net;

using PrivaLio.DirectoryObjectPicker;

namespace PrivaLio
{
    public class GroupSelectionDialog : Form
    {
        /// <summary>
        /// Format placeholders are a caption for the account and its SID string; add and import
        /// show this warning when the name lookup returns null or empty, then keep the item with a
        /// fallback text.
        /// </summary>
        private const string AccountNameNotFoundMessageFormat = "Unable to get the account name of {0} ({1}) from the domain.";
        private const string ImportedAccountCaption = "the imported account";

        /// <summary>
        /// GroupSIDs is kept by reference and is rewritten only by OKButton_Click, so cancelling
        /// leaves the caller's list as it was.
        /// </summary>
        public GroupSelectionDialog(List<string> GroupSIDs, SelectionDialogType type, string title, string text, bool importEnabled)
        {
            InitializeComponent();

            m_InitialType = type;
            m_GroupSIDs = GroupSIDs;
            m_ImportEnabled = importEnabled;

            if (m_ImportEnabled)
            {
                // The import button starts hidden in InitializeComponent and is shown only when
                // import is enabled and the mode is Computer or User, which limits
                // importButton_Click to those two modes.
                if (type == SelectionDialogType.Computer || type == SelectionDialogType.User)
                {
                    m_importFromTxtButton.Visible = true;
                }
            }

            // Empty or null SIDs are skipped, but repeated SIDs are each added here without the
            // ContainsKey check that add and import use.
            foreach (string sid in GroupSIDs)
            {
                if (!string.IsNullOrEmpty(sid))
                {
                    ListViewItem item = new ListViewItem();
                    item.Name = sid;
                    item.Text = GetUserNameFromSID(sid);

                    // An empty lookup result leaves the raw SID as the visible text, so the item
                    // still shows something identifiable.
                    if (string.IsNullOrEmpty(item.Text))
                    {
                        item.Text = sid;
                    }

                    m_groupListView.Items.Add(item);
                }
            }

            this.Text = title;
            m_labelControl.Text = text;

            m_groupListView.Columns[0].Text = m_InitialType.getSelectionDialogTypeTitle();
            m_warningLabel.Visible = false;

            m_deleteButton.Enabled = false;

            // Message boxes raised later reuse the window title set just above.
            MessageBoxTitle = this.Text;
        }

        public ListView List
        {
            get { return this.m_groupListView; }
        }
        public string MessageBoxTitle
        {
            get;
            set;
        } = string.Empty;

        public int GetListCount()
        {
            return this.m_groupListView.Items.Count;
        }
        public string GetListItemName(int index)
        {
            return this.m_groupListView.Items[index].Name;
        }
        public string GetListItemText(int index)
        {
            return this.m_groupListView.Items[index].Text;
        }
        /// <summary>
        /// Adds without a duplicate check, so callers that need unique SIDs must test with the
        /// list's ContainsKey first.
        /// </summary>
        public void AddListItem(string sid, string name)
        {
            ListViewItem item = new ListViewItem();
            item.Name = sid;
            item.Text = name;
            m_groupListView.Items.Add(item);
        }

        /// <summary>
        /// Replaces backslash, parentheses and NUL with a backslash and their two-digit hex code so
        /// the value cannot change the structure of an LDAP filter; for example "a(b)" becomes
        /// "a\28b\29". Each character is handled once, so the backslashes added here are never
        /// escaped again. Null or empty input is returned unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder escaped = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\':
                        escaped.Append("\\5c");
                        break;
                    case '(':
                        escaped.Append("\\28");
                        break;
                    case ')':
                        escaped.Append("\\29");
                        break;
                    case '\0':
                        escaped.Append("\\00");
                        break;
                    default:
                        escaped.Append(c);
                        break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Resolves one import line to a single SID by matching it against the CN or sAMAccountName
        /// of computer and user objects and taking the first result. Any failure, including a
        /// non-positive userAccountControl value, is traced and rethrown, and GetSidsFromStringDN
        /// then records the line as unknown.
        /// </summary>
        private SecurityIdentifier GetSidFromTxtRow(string line)
        {
            DirectoryEntry ad = new DirectoryEntry();
            string strDomainDNSName = (string)ad.Properties["distinguishedName"][0];

            try
            {
                //Find the user or computer with the specified logon name in the domain.
                DirectorySearcher ds = new DirectorySearcher(String.Format("(&(| (&(objectCategory=computer)(objectClass=computer))(&(objectCategory=person)(objectClass=user)))(|(CN={0})(sAMAccountName={0})))", EscapeLdapFilterValue(line)));
                SearchResult sr = ds.FindOne();
                // The parsed value must be greater than zero; zero or a negative value is turned
                // into an exception so the line ends up in the unknown list.
                if (long.Parse(sr.Properties["userAccountControl"][0].ToString()) <= 0)
                {
                    //the account is disabled, so throw an exception
                    throw new Exception("Account is disabled");
                }

                SecurityIdentifier sid;
                // The objectSID attribute holds the binary SID, read from offset 0.
                sid = new SecurityIdentifier((byte[])sr.Properties["objectSID"][0], 0);

                return sid;
            }

            catch (Exception error)
            {
                Trace.TraceError("GroupSelectionDialog->GetSidFromTxtRow error:" + (error == null ? (string)null : error.ToString()));
                throw;
            }
        }

        /// <summary>
        /// Despite the parameter name, the value is matched as a CN or sAMAccountName, and every
        /// matching computer or user contributes a SID. On any error a message naming the
        /// directory's distinguishedName and the searched value is shown, and the SIDs collected so
        /// far are returned instead of an exception.
        /// </summary>
        private IEnumerable<SecurityIdentifier> GetSidsFromDN(string strDistinguishedName)
        {
            ///Found record or records of user or computer with the specified logon name in the domain.
            SearchResultCollection results;
            List<SecurityIdentifier> sids = new List<SecurityIdentifier>();

            DirectoryEntry ad = new DirectoryEntry();
            // Read before the try so that the error message in the catch block can include it.
            string strDomainDNSName = (string)ad.Properties["distinguishedName"][0];

            try
            {
                //Find the user or computer with the specified logon name in the domain.
                DirectorySearcher ds = new DirectorySearcher(String.Format("(&(| (&(objectCategory=computer)(objectClass=computer))(&(objectCategory=person)(objectClass=user)))(|(CN={0})(sAMAccountName={0})))", EscapeLdapFilterValue(strDistinguishedName)));
                results = ds.FindAll();

                for (int i = 0; i < results.Count; i++)
                {
                    SearchResult sr = results[i];
                    sids.Add(new SecurityIdentifier((byte[])sr.Properties["objectSID"][0], 0));
                }
            }
            catch (Exception error)
            {
                Trace.TraceError("GroupSelectionDialog->GetSidsFromDN error:" + (error == null ? (string)null : error.ToString()));
                MessageBox.Show(string.Format(LocalizedResources.ResourceText155(), strDomainDNSName, strDistinguishedName), MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return sids;
        }

        /// <summary>
        /// Used by the computer import path: each line is trimmed and resolved on its own, so a
        /// failing line is added to unknownSIDs and the loop continues. Lines that are empty after
        /// trimming are skipped without being reported.
        /// </summary>
        private IEnumerable<string> GetSidsFromStringDN(string sidStrings, out List<string> unknownSIDs)
        {
            List<string> sids;
            unknownSIDs = new List<string>();
            string line = string.Empty;

            // Splitting on Environment.NewLine with RemoveEmptyEntries drops blank lines before
            // the loop; for example "pc1\r\n\r\npc2" yields two entries.
            var dnArray = sidStrings.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            sids = new List<string>();

            foreach (string dn in dnArray)
            {
                line = dn.Trim();// Work_around to bypass StArray-incorrect dataprocessing		
                try
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        var sid = this.GetSidFromTxtRow(line);

                        sids.Add(sid.ToString());
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceWarning("GroupSelectionDialog->GetSidsFromStringDN error:" + (e == null ? (string)null : e.ToString()));
                    unknownSIDs.Add(line);
                }
            }
            return sids;
        }

        /// <summary>
        /// Used by the non-computer import path: every line may yield several SIDs, and no unknown
        /// list is produced. GetSidsFromDN handles its own errors, so the catch here only sees
        /// failures raised outside it, and then discards all results by returning an empty list.
        /// </summary>
        private IEnumerable<string> GetSidsFromAccountsStringDN(string sidStrings)
        {
            List<string> sids;
            
            var dnArray = sidStrings.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            
            sids = new List<string>();
            try
            {
                foreach (string dn in dnArray)
                {
                    foreach (SecurityIdentifier securityIdentifier in this.GetSidsFromDN(dn))
                        sids.Add(securityIdentifier.ToString());
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("GroupSelectionDialog->GetSidsFromAccountsStringDN error:" + (e == null ? (string)null : e.ToString()));
                return new List<string>();
            }
            
            return sids;
        }

        /// <summary>
        /// Reads the chosen file with the system default encoding and resolves its lines to SIDs.
        /// If any lines could not be resolved, the user sees them in a Yes/No prompt, and answering
        /// No discards the whole import. SIDs already in the list are skipped.
        /// </summary>
        void importButton_Click(object sender, EventArgs e)
        {
            string sidStrings;
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";


            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                var fileName = Path.GetFileName(openFileDialog.FileName);
                var filePath = Path.GetDirectoryName(openFileDialog.FileName);

                using (var reader = new StreamReader(openFileDialog.FileName, System.Text.Encoding.Default))
                {
                    sidStrings = reader.ReadToEnd();
                    
                    // If user or computer not found - skip this user or computer.
                    
                    List<string> unknownSIDs = new List<string>();

                    // Only the computer path fills unknownSIDs; for users the list stays empty, so
                    // the confirmation prompt is never shown.
                    var sids = (m_InitialType == SelectionDialogType.Computer)?
                        this.GetSidsFromStringDN(sidStrings, out unknownSIDs):
                        this.GetSidsFromAccountsStringDN(sidStrings);


                    var dialogResult = DialogResult.Yes;

                    if (unknownSIDs.Count > 0)
                    {
                        var sb = new StringBuilder();

                        sb.Append(LocalizedResources.ResourceText209()).Append(Environment.NewLine).Append(Environment.NewLine);
                        foreach (var sid in unknownSIDs)
                        {
                            sb.Append("\t" + sid).Append(Environment.NewLine);
                        }
                        sb.Append(Environment.NewLine).Append(LocalizedResources.ResourceText208());

                        dialogResult = MessageBox.Show(sb.ToString(), MessageBoxTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                    }

                    if (dialogResult == DialogResult.Yes)
                    {
                        foreach (string sid in sids)
                        {
                            // The item Name holds the SID, so ContainsKey detects entries that are
                            // already present, including ones repeated within the same file.
                            if (!this.m_groupListView.Items.ContainsKey(sid))
                            {
                                string name = this.GetUserNameFromSID(sid);
                                if (string.IsNullOrEmpty(name))
                                {
                                    MessageBox.Show(string.Format(AccountNameNotFoundMessageFormat, ImportedAccountCaption, sid), MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    name = sid;
                                }
                                ListViewItem item = new ListViewItem();
                                item.Name = sid;
                                item.Text = name;
                                m_groupListView.Items.Add(item);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Opens the object picker for a single object whose allowed types follow the dialog mode,
        /// reads the object's SID from the directory, and adds it unless it is already listed.
        /// Modes not handled in the switch leave the picker's object types at their defaults. The
        /// outer finally disposes the picker on every path, including the early returns.
        /// </summary>
        void addButton_Click(object sender, System.EventArgs e)
        {

            DirectoryEntry dir;
            string dn;
            DirectoryObjectPickerDialog picker = new DirectoryObjectPickerDialog();
            DirectoryObject[] doCollection;

            try {
            picker.AllowedLocations = PrivaLio.DirectoryObjectPicker.Locations.All;
            picker.DefaultLocations = PrivaLio.DirectoryObjectPicker.Locations.JoinedDomain;
            picker.MultiSelect = false;

            switch (m_InitialType) {
                case SelectionDialogType.Group:
                    picker.AllowedObjectTypes = PrivaLio.DirectoryObjectPicker.ObjectTypes.Groups | PrivaLio.DirectoryObjectPicker.ObjectTypes.BuiltInGroups;
                    picker.DefaultObjectTypes = PrivaLio.DirectoryObjectPicker.ObjectTypes.Groups | PrivaLio.DirectoryObjectPicker.ObjectTypes.BuiltInGroups;
                    break;
                case SelectionDialogType.User:
                    picker.AllowedObjectTypes = PrivaLio.DirectoryObjectPicker.ObjectTypes.Users;
                    picker.DefaultObjectTypes = PrivaLio.DirectoryObjectPicker.ObjectTypes.Users;
                    break;
                case SelectionDialogType.UsersAndGroups:
                    picker.AllowedObjectTypes = PrivaLio.DirectoryObjectPicker.ObjectTypes.Users | PrivaLio.DirectoryObjectPicker.ObjectTypes.Groups;
                    picker.DefaultObjectTypes = PrivaLio.DirectoryObjectPicker.ObjectTypes.Users | PrivaLio.DirectoryObjectPicker.ObjectTypes.Groups;
                    break;
                case SelectionDialogType.UsersAndGroupsAndBuiltIn:
                    picker.AllowedObjectTypes = PrivaLio.DirectoryObjectPicker.ObjectTypes.Users | PrivaLio.DirectoryObjectPicker.ObjectTypes.Groups | PrivaLio.DirectoryObjectPicker.ObjectTypes.BuiltInGroups;
                    picker.DefaultObjectTypes = PrivaLio.DirectoryObjectPicker.ObjectTypes.Users | PrivaLio.DirectoryObjectPicker.ObjectTypes.Groups | PrivaLio.DirectoryObjectPicker.ObjectTypes.BuiltInGroups;
                    break;
                case SelectionDialogType.Computer:
                    picker.AllowedObjectTypes = PrivaLio.DirectoryObjectPicker.ObjectTypes.Computers;
                    picker.DefaultObjectTypes = PrivaLio.DirectoryObjectPicker.ObjectTypes.Computers;
                    break;
            }

            if (picker.ShowDialog(this) != DialogResult.OK) {
                return;
            }

            doCollection = picker.SelectedObjects;

            dir = new DirectoryEntry(doCollection[0].Path);
            // In computer mode, an object whose name parses as an IP address and resolves through
            // DNS is rejected with an error instead of being added.
            if (m_InitialType == SelectionDialogType.Computer && isIpAddress(dir))
            {
                MessageBox.Show(LocalizedResources.ResourceText019(), MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }


            try {
                // Loads objectSid into the property cache before it is read below; a bind or
                // lookup failure is traced, shown to the user, and ends the click.
                dir.RefreshCache(new string[] { "objectSid" });
            }
            catch (Exception ex) {
                Trace.TraceError("GroupSelectionDialog->addButton_Click error:" + (ex == null? (string)null : ex.ToString()));
                MessageBox.Show(ex.Message, MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // An object without an objectSid value is only traced, with no message to the user,
            // and nothing is added.
            if (!dir.Properties.Contains("objectSid") || dir.Properties["objectSid"].Count == 0) {
                Trace.TraceError("not found object SID for object {0}", dir.Name);
                return;
            }

            SecurityIdentifier objectSid = new SecurityIdentifier((byte[])dir.Properties["objectSid"][0], 0);
            string SID = objectSid.Value;

            if (!this.m_groupListView.Items.ContainsKey(SID))
            {
                string name = this.GetUserNameFromSID(SID);
                if (string.IsNullOrEmpty(name))
                {
                    // When the name lookup fails, the picker's display name becomes the item text
                    // and the SID stays the key.
                    MessageBox.Show(string.Format(AccountNameNotFoundMessageFormat, doCollection[0].Name, SID), MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    name = doCollection[0].Name;
                }
                ListViewItem item = new ListViewItem();
                item.Name = SID;
                item.Text = name;
                m_groupListView.Items.Add(item);
            }
            else
            {
                MessageBox.Show(this, getObjectDuplicationMessage(m_InitialType), MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);                
            }

        }
        finally {
        picker.Dispose();
        }
}

        /// <summary>
        /// Chooses the localized duplicate warning for each mode; UsersAndGroups,
        /// UsersAndGroupsAndBuiltIn and any unlisted mode share the same text.
        /// </summary>
        private static string getObjectDuplicationMessage(SelectionDialogType objType)
        {            
            switch (objType)
            {
                    case SelectionDialogType.OU:
                        return LocalizedResources.ResourceText163();
                    case SelectionDialogType.Group:
                        return LocalizedResources.ResourceText116();
                    case SelectionDialogType.User:
                        return LocalizedResources.ResourceText213();
                    case SelectionDialogType.Container:
                        return LocalizedResources.ResourceText039();
                    case SelectionDialogType.Computer:
                        return LocalizedResources.ResourceText038();
                    case SelectionDialogType.Service:
                        return LocalizedResources.ResourceText187();
                    case SelectionDialogType.Server:
                        return LocalizedResources.ResourceText186();
                    case SelectionDialogType.UsersAndGroups:
                    case SelectionDialogType.UsersAndGroupsAndBuiltIn:
                    default:
                        return LocalizedResources.ResourceText156(); 
            }
        }

        /// <summary>
        /// Returns true only when the entry's Name parses as an IP address and a DNS lookup for
        /// that address returns a host entry.
        /// </summary>
        private bool isIpAddress(DirectoryEntry dir)
        {
            IPAddress serverIpAddress;
            if (!IPAddress.TryParse(dir.Name, out serverIpAddress))
            {
                return false;
            }
            IPHostEntry hostEntry = Dns.GetHostEntry(serverIpAddress);
            if (hostEntry == null)   
            { 
                return false; 
            }

            return true;
        }

        /// <summary>
        /// Computer mode asks AD_Utils for a computer name and every other mode asks for a logon
        /// name; callers treat a null or empty result as not found.
        /// </summary>
        private string GetUserNameFromSID(string SID)
        {
            string result;
            if (m_InitialType == SelectionDialogType.Computer)
                result = AD_Utils.GetComputerNameFromSID(SID);
            else
                result = AD_Utils.GetLogonNameFromSID(SID);
            return result;
        }

        /// <summary>
        /// Removes every selected item, then selects and focuses the first remaining item, if any,
        /// so the Remove button stays enabled through the selection event and keyboard focus
        /// returns to the list.
        /// </summary>
        void btnDelete_Click(object sender, System.EventArgs e)
        {

            if (this.m_groupListView.SelectedItems.Count > 0)
            {
                foreach (ListViewItem item in this.m_groupListView.SelectedItems)
                {
                    this.m_groupListView.Items.Remove(item);
                }

                if (m_groupListView.Items.Count > 0)
                {
                    m_groupListView.Items[0].Selected = true;
                    m_groupListView.FocusedItem = m_groupListView.Items[0];
                }
                m_groupListView.Select();
            }
        }

        /// <summary>
        /// Replaces the caller's list contents with the item Names, which are the SIDs, in display
        /// order, then closes with OK.
        /// </summary>
        void OKButton_Click(object sender, System.EventArgs e)
        {
            m_GroupSIDs.Clear();
            foreach (ListViewItem item in m_groupListView.Items)
            {
                this.m_GroupSIDs.Add(item.Name);
            }

            this.DialogResult = DialogResult.OK;
            this.Close();
        }
        /// <summary>
        /// Keeps Remove enabled only while at least one item is selected; the constructor disables
        /// it at start.
        /// </summary>
        void m_groupListView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            if (this.m_groupListView.SelectedIndices.Count > 0)
            {

                this.m_deleteButton.Enabled = true;

            }
            else
            {

                this.m_deleteButton.Enabled = false;

            }

        }

        /// <summary>
        /// Disposes the designer container when it exists; the controls themselves are released by
        /// the base Form disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {

            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);

        }
        /// <summary>
        /// Builds the fixed-size layout. OK is the AcceptButton, so Enter runs OKButton_Click, and
        /// Cancel closes with DialogResult.Cancel without touching the caller's list. The
        /// constructor later replaces the label, title and column texts set here.
        /// </summary>
        void InitializeComponent()
        {
            this.m_OKButton = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.m_groupListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.m_addButton = new System.Windows.Forms.Button();
            this.m_deleteButton = new System.Windows.Forms.Button();
            this.m_labelControl = new System.Windows.Forms.Label();
            this.m_warningLabel = new System.Windows.Forms.Label();
            this.m_importFromTxtButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_OKButton
            // 
            this.m_OKButton.Location = new System.Drawing.Point(186, 201);
            this.m_OKButton.Name = "m_OKButton";
            this.m_OKButton.Size = new System.Drawing.Size(75, 23);
            this.m_OKButton.TabIndex = 26;
            this.m_OKButton.Text = "OK";
            this.m_OKButton.UseVisualStyleBackColor = true;
            this.m_OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(267, 201);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 27;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // m_groupListView
            // 
            this.m_groupListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.m_groupListView.FullRowSelect = true;
            this.m_groupListView.GridLines = true;
            this.m_groupListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.m_groupListView.HideSelection = false;
            this.m_groupListView.Location = new System.Drawing.Point(5, 42);
            this.m_groupListView.Name = "m_groupListView";
            this.m_groupListView.Size = new System.Drawing.Size(256, 140);
            this.m_groupListView.TabIndex = 28;
            this.m_groupListView.UseCompatibleStateImageBehavior = false;
            this.m_groupListView.View = System.Windows.Forms.View.Details;
            this.m_groupListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.m_groupListView_ItemSelectionChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Name";
            this.columnHeader1.Width = 233;
            // 
            // m_addButton
            // 
            this.m_addButton.Location = new System.Drawing.Point(267, 42);
            this.m_addButton.Name = "m_addButton";
            this.m_addButton.Size = new System.Drawing.Size(75, 23);
            this.m_addButton.TabIndex = 29;
            this.m_addButton.Text = "Add...";
            this.m_addButton.UseVisualStyleBackColor = true;
            this.m_addButton.Click += new System.EventHandler(this.addButton_Click);
            // 
            // m_deleteButton
            // 
            this.m_deleteButton.Location = new System.Drawing.Point(267, 71);
            this.m_deleteButton.Name = "m_deleteButton";
            this.m_deleteButton.Size = new System.Drawing.Size(75, 23);
            this.m_deleteButton.TabIndex = 30;
            this.m_deleteButton.Text = "Remove";
            this.m_deleteButton.UseVisualStyleBackColor = true;
            this.m_deleteButton.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // m_labelControl
            // 
            this.m_labelControl.Location = new System.Drawing.Point(2, 9);
            this.m_labelControl.Name = "m_labelControl";
            this.m_labelControl.Size = new System.Drawing.Size(337, 30);
            this.m_labelControl.TabIndex = 31;
            this.m_labelControl.Text = "You can specify a list of users logon name in txt file, where any user ovewrite s" +
    "ingle line. Press \"Import...\" to startup importing.";
            // 
            // m_warningLabel
            // 
            this.m_warningLabel.Location = new System.Drawing.Point(2, 185);
            this.m_warningLabel.Name = "m_warningLabel";
            this.m_warningLabel.Size = new System.Drawing.Size(256, 18);
            this.m_warningLabel.TabIndex = 32;
            this.m_warningLabel.Text = "You can select multiple or single items ";
            // 
            // m_importFromTxtButton
            // 
            this.m_importFromTxtButton.Location = new System.Drawing.Point(267, 100);
            this.m_importFromTxtButton.Name = "m_importFromTxtButton";
            this.m_importFromTxtButton.Size = new System.Drawing.Size(75, 23);
            this.m_importFromTxtButton.TabIndex = 33;
            this.m_importFromTxtButton.Text = "Import...";
            this.m_importFromTxtButton.UseVisualStyleBackColor = true;
            this.m_importFromTxtButton.Visible = false;
            this.m_importFromTxtButton.Click += new System.EventHandler(this.importButton_Click);
            // 
            // GroupSelectionDialog
            // 
            this.AcceptButton = this.m_OKButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(347, 236);
            this.Controls.Add(this.m_importFromTxtButton);
            this.Controls.Add(this.m_warningLabel);
            this.Controls.Add(this.m_labelControl);
            this.Controls.Add(this.m_deleteButton);
            this.Controls.Add(this.m_addButton);
            this.Controls.Add(this.m_groupListView);
            this.Controls.Add(this.m_OKButton);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GroupSelectionDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Group Selection";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The caller's list, shared by reference and filled with SIDs only when OK is clicked.
        /// </summary>
        private System.Collections.Generic.List<string> m_GroupSIDs;
        /// <summary>
        /// Decides the picker object types, the import path, the name lookup used and the duplicate
        /// message.
        /// </summary>
        private SelectionDialogType m_InitialType;
        /// <summary>
        /// Together with the mode, decides whether the import button is shown.
        /// </summary>
        private bool m_ImportEnabled;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button m_OKButton;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ListView m_groupListView;
        private System.Windows.Forms.Button m_addButton;
        private System.Windows.Forms.Button m_deleteButton;
        private System.Windows.Forms.Label m_labelControl;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.Label m_warningLabel;
        private System.Windows.Forms.Button m_importFromTxtButton;
    }
}
