/*
 * Edits an Active Directory container source for discovery. Initialize loads an ADContainerSource,
 * a domain and credentials into the controls and fields. The user picks a container and excluded
 * containers through browse dialogs. The Source getter writes the checkbox, container and
 * exclusion settings back into the held ADContainerSource and returns it. Call Initialize first;
 * otherwise Source fills the default-constructed source and the browse dialogs get null domain and
 * credentials.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.DirectoryServices;
using System.Windows.Forms;
using sessioninterfaces.ComputerCollectionTypes;
using PrivaLio;


namespace EventManager.UI.DiscoveryControls
{
	public class ADUserControl : UserControl, ISourceValidatable
	{
		public ADUserControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent ();
		}

        /// <summary>
        /// Holds the source being edited; Initialize replaces it with the caller's object, and
        /// Source writes into whatever object this field holds.
        /// </summary>
        private ADContainerSource m_ADSource = new ADContainerSource();
        private String m_Username;
        private String m_Password;
        private String m_Domain;
        /// <summary>
        /// Working set of excluded container names; as a HashSet, repeated names from the source's
        /// list collapse to one entry.
        /// </summary>
        private System.Collections.Generic.HashSet<String> m_excludedContainers = new System.Collections.Generic.HashSet<String>();

        private CheckBox checkComputers;
        private CheckBox checkServers;
        private CheckBox checkDCs;
        private TextBox textContainer;
        private Button buttonSelect;
        private Label labelExclude;
        private Button buttonExclude;
        private Label labelContainer;
        private IContainer components = null;

       /// <summary>
       /// Initialize dialog with container source information
       /// </summary>

        public void Initialize(ADContainerSource source, String domain, String userName, String password)
        {
            m_ADSource = source;
            m_Domain = domain;
            m_Username = userName;
            m_Password = password;
            // Copies the exclusions into a new set, so changes made in the exclusion dialog reach
            // the source only when Source is read.
            m_excludedContainers = new System.Collections.Generic.HashSet<string>(m_ADSource.ExcludeContainers);
            
            // The container box is read-only, so apart from this line only an Ok result in
            // ButtonSelectClick changes it.
            textContainer.Text = source.CanonicalName;
            // Each checkbox mirrors one ComputerType flag; e.g. a stored type of AD_WORKSTATION |
            // AD_DC checks Computers and DCs and leaves Servers clear.
            checkComputers.Checked = m_ADSource.ComputerType.IsSet(ComputerType.AD_WORKSTATION);
            checkServers.Checked = m_ADSource.ComputerType.IsSet(ComputerType.AD_SERVER);
            checkDCs.Checked = m_ADSource.ComputerType.IsSet(ComputerType.AD_DC);
        }

       /// <summary>
       /// Gets the source from the dialog settings
       /// </summary>
        public SharedObjectSource Source
        {
            get
            {
                // Rebuilds the flags from zero: with only Servers and DCs checked, type ends as
                // AD_SERVER | AD_DC, and any other flag previously stored in the source is
                // dropped.
                ComputerType type = 0;
                type |= (checkComputers.Checked ? ComputerType.AD_WORKSTATION : 0);
                type |= (checkServers.Checked ? ComputerType.AD_SERVER : 0);
                type |= (checkDCs.Checked ? ComputerType.AD_DC : 0);
                m_ADSource.ComputerType = type;
                m_ADSource.CanonicalName = GetCanonicalName();
                // A new List is built from the set on each read, so the returned source does not
                // hold the set this control keeps editing.
                m_ADSource.ExcludeContainers = new List<string>(m_excludedContainers); 
                return m_ADSource;
            }
        }

        //Read contaner's canonical name
        private string GetCanonicalName()
        {
            // Trimmed, so the stored canonical name has no leading or trailing spaces.
            string containerCanonicalName =  textContainer.Text.Trim();

            return containerCanonicalName;
        }


        private void SetCanonicalName(String canonicalName)
        {
            textContainer.Text = canonicalName;
        }

        

        /// <summary>
        /// Validate new source
        /// </summary>
        /// <returns></returns>
        public bool ValidateSource()
        {
            if (String.IsNullOrEmpty(textContainer.Text))
            {
                ShowMessage(String.Format(Messages.GetMessage025(), ((SharedObjectSource)m_ADSource).SourceTypeName));
                return false;
            }

            // At least one computer kind must be checked; otherwise Source would store a type of
            // 0.
            if (!checkComputers.Checked && !checkServers.Checked && !checkDCs.Checked)
            {
                ShowMessage(Messages.GetMessage007());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Simple usefull function for showing message
        /// </summary>
        /// <param name="message"></param>
        private static void ShowMessage(String message)
        {
            MessageBox.Show(message, ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

       // Show select container dialog
        private void ButtonSelectClick(object sender, EventArgs e)
        {
            String containerName = GetCanonicalName();
            // containerName goes in as the current name and comes back by ref with the picked one;
            // the browse uses the domain and credentials from Initialize, and the box changes only
            // when the final result is Ok.
            BrowseDialog.BrowseResult result = ContainerPicker.ShowBrowseError(ContainerPicker.BrowseForDistinguishedName(Handle, Messages.GetMessage005(), Messages.GetMessage004(), m_Domain, m_Username, m_Password, ref containerName), m_Password);
            if (result == BrowseDialog.BrowseResult.Ok)
            {
                SetCanonicalName(containerName);
            }
        }

        // Show to pop-up dialog where user can select containers
        private void ButtonExcludeClick(object sender, EventArgs e)
        {
            // The exclusion dialog gets the same domain and credentials and is disposed when the
            // using block ends.
            using (ExcludeContainerForm form = new ExcludeContainerForm(m_Domain, m_Username, m_Password))
            {
                // The dialog is owned by the parent form only when the control is hosted in one.
                if (this.ParentForm != null)
                    form.Owner = this.ParentForm;
                // The set is handed to the dialog and the field is replaced only on OK; any other
                // result leaves the field holding the set that was passed in.
                form.ExcludeContainers = m_excludedContainers;
                if (form.ShowDialog() == DialogResult.OK)
                    m_excludedContainers = form.ExcludeContainers;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.checkComputers = new CheckBox();
            this.checkServers = new CheckBox();
            this.checkDCs = new CheckBox();
            this.textContainer = new TextBox();
            this.buttonSelect = new Button();
            this.labelExclude = new Label();
            this.buttonExclude = new Button();
            this.labelContainer = new Label();
            this.SuspendLayout();
            // 
            // checkComputers
            // 
            this.checkComputers.AutoSize = true;
            this.checkComputers.Location = new Point(31, 57);
            this.checkComputers.Name = EncodedStringTable.GetString(-1020390637);
            this.checkComputers.Size = new Size(127, 19);
            this.checkComputers.TabIndex = 3;
            this.checkComputers.Text = EncodedStringTable.GetString(-1020390654);
            this.checkComputers.UseVisualStyleBackColor = true;
            // 
            // checkServers
            // 
            this.checkServers.AutoSize = true;
            this.checkServers.Location = new Point(31, 83);
            this.checkServers.Name = EncodedStringTable.GetString(-1020390427);
            this.checkServers.Size = new Size(228, 19);
            this.checkServers.TabIndex = 4;
            this.checkServers.Text = EncodedStringTable.GetString(-1020390445);
            this.checkServers.UseVisualStyleBackColor = true;
            // 
            // checkDCs
            // 
            this.checkDCs.AutoSize = true;
            this.checkDCs.Location = new Point(31, 110);
            this.checkDCs.Name = EncodedStringTable.GetString(-1020390490);
            this.checkDCs.Size = new Size(95, 19);
            this.checkDCs.TabIndex = 5;
            this.checkDCs.Text = EncodedStringTable.GetString(-1020390512);
            this.checkDCs.UseVisualStyleBackColor = true;
            // 
            // textContainer
            // 
            this.textContainer.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textContainer.Location = new Point(0, 3);
            this.textContainer.Name = EncodedStringTable.GetString(-1020390515);
            this.textContainer.ReadOnly = true;
            this.textContainer.Size = new Size(359, 23);
            this.textContainer.TabIndex = 1;
            // 
            // buttonSelect
            // 
            this.buttonSelect.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonSelect.AutoSize = true;
            this.buttonSelect.Location = new Point(365, 2);
            this.buttonSelect.Name = EncodedStringTable.GetString(-1020390299);
            this.buttonSelect.Size = new Size(102, 25);
            this.buttonSelect.TabIndex = 2;
            this.buttonSelect.Text = EncodedStringTable.GetString(-1020390315);
            this.buttonSelect.UseVisualStyleBackColor = true;
            this.buttonSelect.Click += new EventHandler(this.ButtonSelectClick);
            // 
            // labelExclude
            // 
            this.labelExclude.AutoSize = true;
            this.labelExclude.Location = new Point(-3, 141);
            this.labelExclude.Name = EncodedStringTable.GetString(-1020390331);
            this.labelExclude.Size = new Size(255, 15);
            this.labelExclude.TabIndex = 6;
            this.labelExclude.Text = EncodedStringTable.GetString(-1020390337);
            // 
            // buttonExclude
            // 
            this.buttonExclude.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonExclude.Location = new Point(365, 136);
            this.buttonExclude.Name = EncodedStringTable.GetString(-1020390389);
            this.buttonExclude.Size = new Size(102, 25);
            this.buttonExclude.TabIndex = 7;
            this.buttonExclude.Text = EncodedStringTable.GetString(-1020390164);
            this.buttonExclude.UseVisualStyleBackColor = true;
            this.buttonExclude.Click += new EventHandler(this.ButtonExcludeClick);
            // 
            // labelContainer
            // 
            this.labelContainer.AutoSize = true;
            this.labelContainer.Location = new Point(-3, 29);
            this.labelContainer.Name = EncodedStringTable.GetString(-1020390177);
            this.labelContainer.Size = new Size(349, 15);
            this.labelContainer.TabIndex = 8;
            this.labelContainer.Text = EncodedStringTable.GetString(-1020390219);
            // 
            // ADUserControl
            // 
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.labelContainer);
            this.Controls.Add(this.buttonExclude);
            this.Controls.Add(this.labelExclude);
            this.Controls.Add(this.buttonSelect);
            this.Controls.Add(this.checkComputers);
            this.Controls.Add(this.checkServers);
            this.Controls.Add(this.checkDCs);
            this.Controls.Add(this.textContainer);
            this.Font = new Font(EncodedStringTable.GetString(-1020375454), 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.Name = EncodedStringTable.GetString(-1020390029);
            this.Size = new Size(467, 167);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
	}
}
