/*
 * Modal Windows Forms dialog that adds entries to a ListView owned by the caller, in a mode chosen
 * by SelectionDialogType. In the OU-item mode the user types or browses to an Active Directory
 * path, which must contain an OU component, must not equal the root domain and must not already be
 * listed; a successful add closes the dialog. In the service mode the user picks a local service
 * display name from a combo box or, with the checkbox ticked, types a name; in the GPO mode the
 * user types a path. The constructor sets visibility and layout per mode and stores the mode that
 * AddOu later branches on.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.DirectoryServices;
using System.Security.Principal;
using PrivaLio;
using PrivaLio.DirectoryObjectPicker;
using System.Runtime.InteropServices;

namespace Ellavan.PEA.Library.Utils
{
    /// <summary>
    /// Summary description for SelectOUChild.
    /// </summary>
    public partial class SelectOUChild : Form
    {
        /// <summary>
        /// Caption for message boxes. It stays empty unless a constructor taking
        /// productDisplayNameTitle sets it; for one message AddOu falls back to the form text when
        /// it is empty.
        /// </summary>
        private string taskDisplayNameTitle = string.Empty;

        /// <summary>
        /// Runs the three-argument chain first and then sets the caption, so the caption is
        /// assigned after all layout work.
        /// </summary>
        public SelectOUChild(ListView lvList, bool allTypesAllowed, string rootADsPath, string productDisplayNameTitle)
            : this(lvList, allTypesAllowed, rootADsPath)
        {
            taskDisplayNameTitle = productDisplayNameTitle;
        }

        /// <summary>
        /// The full constructor plus a message-box caption, set once construction has finished.
        /// </summary>
        public SelectOUChild(ListView lvList, bool allTypesAllowed, string rootADsPath, string strText, string strTitle, SelectionDialogType type, string productDisplayNameTitle)
            : this(lvList, allTypesAllowed, rootADsPath, strText, strTitle, type)
        {
            taskDisplayNameTitle = productDisplayNameTitle;
        }


        /// <summary>
        /// List owned by the caller. AddOu appends to it directly, so added entries stay in the
        /// caller's view even if the dialog is cancelled afterwards.
        /// </summary>
        private ListView lvUserList;
        /// <summary>
        /// Raw path returned by the browse dialog; it is set only together with the text box, when
        /// GetDomainName yields a name.
        /// </summary>
        private string ldapPath;
        /// <summary>
        /// When false, Browse keeps reopening the picker until an organizationalUnit is chosen or
        /// the picker stops returning 1.
        /// </summary>
        private bool allowAllObjectTypes;
        private string rootAdsPath = string.Empty;
        /// <summary>
        /// Mode stored at the end of construction; AddOu branches on it.
        /// </summary>
        private SelectionDialogType type;
        private System.ComponentModel.IContainer components;
        private Button btnOk;
        private Button btnCancel;
        private Label lblOU;
        private TextBox txtLdapPath;
        private Button btnBrowse;
        private Label lblTextInfo;
        private CheckBox cbListView;
        private ComboBox cbBoxView;
        /// <summary>
        /// Defaults to the OUs mode with null text and title, which leaves the designer's label
        /// text and caption in place.
        /// </summary>
        public SelectOUChild(ListView lvList, bool allTypesAllowed, string rootADsPath)
            : this(lvList, allTypesAllowed, rootADsPath, null, null, SelectionDialogType.OUs)
        {
        }

        public SelectOUChild(ListView lvList, bool allTypesAllowed, string rootADsPath, string strText, string strTitle, SelectionDialogType type)
        {
            //
            // Required for Windows Form Designer support
            //
            this.InitializeComponent();

            this.lvUserList = lvList;
            this.allowAllObjectTypes = allTypesAllowed;
            this.rootAdsPath = rootADsPath;
            // Mode-specific setup; a mode other than these three keeps the designer layout
            // unchanged.
            if (type == SelectionDialogType.AddItemTypeField)
            {
                this.lblOU.Text = Resources.UserInterface.Only_OU_will_be_added;
            }
            else if (type == SelectionDialogType.AddSrvRoleService)
            {
                this.cbListView.Visible = true;
                this.cbBoxView.Visible = true;
                this.txtLdapPath.Visible = false;

                // Fills the combo with the display names of the services on the local machine, in
                // the order they are returned.
                System.ServiceProcess.ServiceController[] services = System.ServiceProcess.ServiceController.GetServices();
                for (int i = 0; i < services.Length; i++)
                {
                    this.cbBoxView.Items.Add(services[i].DisplayName);
                }
            }
            else if (type == SelectionDialogType.AddSpecificGPO)
            {
                this.cbListView.Visible = false;
                this.cbBoxView.Visible = false;
                this.txtLdapPath.Visible = true;
                this.lblOU.Visible = false;
            }

            if (strText != null)
            {
                this.lblTextInfo.Text = strText;
            }
            if (strTitle != null)
            {
                this.Text = strTitle;
            }
            // Set again after the mode setup: Enter triggers AddOu and Esc triggers the cancel
            // button.
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;

            // These two modes hide the browse button and the label, widen both inputs to 307
            // pixels and set localized button text. The form shrinks by 18 pixels and the buttons
            // and checkbox move up by the same amount.
            if (type == SelectionDialogType.AddSrvRoleService || type == SelectionDialogType.AddSpecificGPO)
            {
                this.btnBrowse.Visible = false;
                this.lblOU.Visible = false;
                this.txtLdapPath.Width = 307;
                this.cbBoxView.Width = 307;
                this.btnOk.Text = Resources.UserInterface.Label_OKbutton;
                this.btnCancel.Text = Resources.UserInterface.Label_Cancelbutton;
                this.Height -= 18;
                this.btnOk.Top -= 18;
                this.btnCancel.Top -= 18;
                this.cbListView.Top -= 18;
            }

            this.type = type;
            // Gives the path text box the initial focus.
            this.txtLdapPath.Select();
        }

        /// <summary>
        /// Opens the directory container picker and, after a confirmed pick, shows the domain
        /// distinguished name of the chosen object in the text box.
        /// </summary>
        private void Browse(object sender, EventArgs e)
        {

            DsBrowseForContainer.DSBrowseInfo lbrowseInfo = new DsBrowseForContainer.DSBrowseInfo();
            lbrowseInfo.dlgOwner = this.Handle;
            lbrowseInfo.caption = Resources.UserInterface.OU_Selection_Title;
            lbrowseInfo.title = Resources.UserInterface.OU_Selection_Text;
            // Flag bits are combined with OR; extra bits are added when no root path is set and
            // again on each retry below.
            lbrowseInfo.flags = 16777216;
            if (!string.IsNullOrEmpty(this.rootAdsPath))
            {
                // The root path is handed to the picker as an unmanaged string pointer allocated
                // from the managed string.
                lbrowseInfo.rootPath = Marshal.StringToHGlobalAuto(this.rootAdsPath);
            }
            else
            {
                lbrowseInfo.flags = lbrowseInfo.flags | 589824;
            }
            string objLdapPath = string.Empty;
            // The code treats a return of 1 as a confirmed selection and -1 as an error; any other
            // value ends Browse with no change.
            int releva = DsBrowseForContainer.ShowDialog(ref lbrowseInfo, out objLdapPath);
            if (!allowAllObjectTypes)
            {
                // The non-short-circuit & evaluates both sides. The loop ends once an
                // organizationalUnit is picked or the picker no longer returns 1.
                while (!lbrowseInfo.objectClass.Equals(@"organizationalUnit") & releva == 1)
                {
                    // The warning reuses the picker's own prompt text before the picker opens
                    // again with an added flag bit.
                    MessageBox.Show(this, Resources.UserInterface.OU_Selection_Text, taskDisplayNameTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    lbrowseInfo.flags = lbrowseInfo.flags | 262144;
                    releva = DsBrowseForContainer.ShowDialog(ref lbrowseInfo, out objLdapPath);
                }
            }

            if (releva == -1)
            {
                MessageBox.Show(ResourceStrings.GetLocalizedString49(), taskDisplayNameTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (releva != 1)
            {
                return;
            }
            // The text box and ldapPath change only when GetDomainName returns a name; otherwise
            // the earlier values stay.
            if (!string.IsNullOrEmpty(objLdapPath))
            {
                string item = GetDomainName(objLdapPath);
                if (!string.IsNullOrEmpty(item))
                {
                    this.txtLdapPath.Text = item;
                    this.ldapPath = objLdapPath;
                }
            }
        }

        /// <summary>
        /// Binds to the given path and runs a base-scope search with the filter objectClass=Domain,
        /// so only the object at that path itself can match. It returns that object's
        /// distinguishedName when both ncName and distinguishedName are present. It returns an
        /// empty string for empty input, no match, missing attributes or any exception, which the
        /// bare catch swallows.
        /// </summary>
        private string GetDomainName(string ouLdapPath)
        {
            DirectoryEntry ouEntry = null;
            string[] properties = null;
            string result = string.Empty;
            if (!string.IsNullOrEmpty(ouLdapPath))
            {
                try
                {
                    DirectoryEntry entry = new DirectoryEntry(ouLdapPath);
                    ouEntry = entry;
                    properties = new string[] { @"distinguishedName", @"name", @"ncName" };
                    DirectorySearcher mySearcher = new DirectorySearcher(ouEntry, @"(objectClass=Domain)", properties, SearchScope.Base);
                    SearchResult nt = mySearcher.FindOne();
                    if (nt != null)
                    {
                        if (nt.Properties.Contains(@"ncName") && nt.Properties.Contains(@"distinguishedName"))
                        {
                            result = nt.Properties[@"distinguishedName"][0].ToString();
                        }
                    }
                }
                catch
                {
                }
            }
            return result;
        }

        /// <summary>
        /// Cancel handler: closes the form; the button's DialogResult is also Cancel.
        /// </summary>
        private void GetOu(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// OK handler. It runs only when the text box has text or the combo has a selected item,
        /// then branches on type; for a type other than the three below it does nothing.
        /// </summary>
        private void AddOu(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(txtLdapPath.Text) ||
                !string.IsNullOrEmpty((string)this.cbBoxView.SelectedItem))
            {
                if (this.type == SelectionDialogType.AddItemTypeField)
                {
                    // Ordinal, case-sensitive substring test: OU=Sales,DC=a passes, but
                    // ou=Sales,DC=a is rejected as an unsupported type.
                    if (this.txtLdapPath.Text.Contains("OU=") || this.txtLdapPath.Text.Contains("OU ="))
                    {

                        // Rejects text that equals the root domain name followed by one of the
                        // suffixes checked in IsDomain.
                        if(IsDomain(this.txtLdapPath.Text))
                        {
                            string taskName = string.IsNullOrEmpty(taskDisplayNameTitle) ? this.Text : taskDisplayNameTitle;
                            MessageBox.Show(Resources.UserInterface.Only_OU_can_be_added, taskName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                        bool checker = false;
                        // Exact, case-sensitive match against existing item text. A new entry is
                        // added and closes the dialog; a duplicate leaves the dialog open with a
                        // notice.
                        foreach (ListViewItem item in lvUserList.Items)
                        {
                            if (item.Text == this.txtLdapPath.Text)
                            {
                                checker = true;
                                break;
                            }
                        }
                        if (!checker)
                        {
                            lvUserList.Items.Add(this.txtLdapPath.Text);
                            Close();
                        }
                        else
                        {
                            checker = false;
                            MessageBox.Show(this, Resources.UserInterface.OU_Already_Added, taskDisplayNameTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    else
                    {
                        MessageBox.Show(this, Resources.UserInterface.Opviont_types_are_not_supported, taskDisplayNameTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else if (this.type == SelectionDialogType.AddSrvRoleService)
                {
                    string offerString = string.Empty;
                    // With the checkbox ticked the typed text is used, otherwise the combo
                    // selection; the guard above accepts a value in either control, whichever one
                    // is picked here.
                    if (this.cbListView.Checked)
                    {
                        offerString = this.txtLdapPath.Text;
                    }
                    else
                    {
                        offerString = (string)this.cbBoxView.SelectedItem;
                    }
                    bool checker = false;
                    foreach (ListViewItem item in lvUserList.Items)
                    {
                        if (offerString == item.Text)
                        {
                            checker = true;
                            break;
                        }
                    }
                    // This branch leaves the dialog open after adding, so more services can be
                    // added before closing.
                    if (!checker)
                    {
                        lvUserList.Items.Add(offerString);
                    }
                    else
                    {
                        checker = false;
                        MessageBox.Show(Resources.UserInterface.Service_Already_Added, taskDisplayNameTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                else if (this.type == SelectionDialogType.AddSpecificGPO)
                {
                    // GPO mode uses the typed path as it is; a duplicate shows the same
                    // Service_Already_Added notice as the service mode, and the dialog stays open.
                    string path = this.txtLdapPath.Text;
                    bool checker = false;
                    foreach (ListViewItem item in lvUserList.Items)
                    {
                        if (path == item.Text)
                        {
                            checker = true;
                            break;
                        }
                    }
                    if (!checker)
                    {
                        lvUserList.Items.Add(path);
                    }
                    else
                    {
                        checker = false;
                        MessageBox.Show(Resources.UserInterface.Service_Already_Added, taskDisplayNameTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the root path to its domain distinguished name via GetDomainName, then compares
        /// the input, ignoring case, with that name followed by each listed suffix. With a domain
        /// name of DC=a,DC=b, the input dc=a,dc=b,dc= returns true; after ToUpperInvariant the
        /// three DC spellings are equivalent.
        /// </summary>
        private bool IsDomain(string inputObject)
        {
            string domainNC = GetDomainName(rootAdsPath);
            foreach (string p in new string[] { ",DC=", ",dc=", ",Dc=", "=CN=" })
            {
                if (inputObject.ToUpperInvariant() == (domainNC + p).ToUpperInvariant())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only on an explicit Dispose; the base Form releases
            // the rest.
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectOUChild));
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblOU = new System.Windows.Forms.Label();
            this.txtLdapPath = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.lblTextInfo = new System.Windows.Forms.Label();
            this.cbListView = new System.Windows.Forms.CheckBox();
            this.cbBoxView = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.AddOu);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.GetOu);
            // 
            // lblOU
            // 
            resources.ApplyResources(this.lblOU, "lblOU");
            this.lblOU.Name = "lblOU";
            // 
            // txtLdapPath
            // 
            resources.ApplyResources(this.txtLdapPath, "txtLdapPath");
            this.txtLdapPath.Name = "txtLdapPath";
            // 
            // btnBrowse
            // 
            resources.ApplyResources(this.btnBrowse, "btnBrowse");
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.Browse);
            // 
            // lblTextInfo
            // 
            resources.ApplyResources(this.lblTextInfo, "lblTextInfo");
            this.lblTextInfo.Name = "lblTextInfo";
            // 
            // cbListView
            // 
            resources.ApplyResources(this.cbListView, "cbListView");
            this.cbListView.Name = "cbListView";
            this.cbListView.UseVisualStyleBackColor = true;
            this.cbListView.CheckedChanged += new System.EventHandler(this.cbSelection);
            // 
            // cbBoxView
            // 
            this.cbBoxView.FormattingEnabled = true;
            resources.ApplyResources(this.cbBoxView, "cbBoxView");
            this.cbBoxView.Name = "cbBoxView";
            // 
            // SelectOUChild
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.cbListView);
            this.Controls.Add(this.lblTextInfo);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.txtLdapPath);
            this.Controls.Add(this.lblOU);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.cbBoxView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectOUChild";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Checkbox handler: ticked shows the free-text box and unticked shows the service combo,
        /// so exactly one of the two is visible afterwards.
        /// </summary>
        private void cbSelection(object sender, EventArgs e)
        {
            this.cbBoxView.Visible = !this.cbListView.Checked;
            this.txtLdapPath.Visible = this.cbListView.Checked;
        }
    }
}
