/*
 * Edits a single computer-name source. The text box holds the name, and a shell browse dialog
 * configured for computers can fill it. Source wraps the trimmed text in a new ComputerNameSource
 * on every read. ValidateSource goes through Source, so it checks the same trimmed value the
 * caller gets and shows the source's own error text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using sessioninterfaces.ComputerCollectionTypes;
using PrivaLio;

namespace EventManager.UI.DiscoveryControls
{
    public class ComputerNameUserControl : UserControl, ISourceValidatable
    {
        /// <summary>
        /// One browser instance, configured once in the constructor and reused for every Select
        /// click.
        /// </summary>
        readonly FolderBrowser m_FolderBrowser = new FolderBrowser();

        private Label labelComputer;
        private TextBox textComputer;
        private Button buttonSelect;
        private IContainer components = null;

        public ComputerNameUserControl()
        {
            InitializeComponent();
            m_FolderBrowser.Flags = BrowseFlags.BrowseForComputer;
            m_FolderBrowser.Title = Messages.GetMessage014();
        }

        /// <summary>
        ///  Initialize dialog with computer name source information
        /// </summary>
        public void Initialize(ComputerNameSource source)
        {
            textComputer.Text = source.Name;
        }

        /// <summary>
        /// Gets the source from the dialog settings
        /// </summary>
        public SharedObjectSource Source
        {
            get
            {
                // A new object on each read, so changes made to a returned source are not seen by
                // later reads.
                return new ComputerNameSource(textComputer.Text.Trim());
            }
        }

        /// <summary>
        /// Validate new source
        /// </summary>
        public bool ValidateSource()
        {
            String error;
            bool isvalid = Source.Validate(out error);
            if (!isvalid)
                MessageBox.Show(error, ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            return isvalid;
        }

        // Show computer browse dialog
        private void OnButtonSelect(object sender, EventArgs e)
        {
            // Opens rooted at the network folder and owned by the enclosing form.
            DialogResult result = m_FolderBrowser.ShowDialog(this.FindForm(), CsIdl.Network);
            // On OK the directory path is preferred; when it is empty, the display name of the
            // chosen item is used instead.
            if (result == DialogResult.OK)
                textComputer.Text = !String.IsNullOrEmpty(m_FolderBrowser.DirectoryPath) ? m_FolderBrowser.DirectoryPath : m_FolderBrowser.DisplayName;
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
            this.labelComputer = new Label();
            this.textComputer = new TextBox();
            this.buttonSelect = new Button();
            this.SuspendLayout();
            // 
            // labelComputer
            // 
            this.labelComputer.AutoSize = true;
            this.labelComputer.Location = new Point(-3, 29);
            this.labelComputer.Name = EncodedStringTable.GetString(-1020390033);
            this.labelComputer.Size = new Size(259, 15);
            this.labelComputer.TabIndex = 3;
            this.labelComputer.Text = EncodedStringTable.GetString(-1020390050);
            // 
            // textComputer
            // 
            this.textComputer.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textComputer.Location = new Point(0, 3);
            this.textComputer.Name = EncodedStringTable.GetString(-1020390123);
            this.textComputer.Size = new Size(355, 23);
            this.textComputer.TabIndex = 1;
            // 
            // buttonSelect
            // 
            this.buttonSelect.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonSelect.Location = new Point(361, 2);
            this.buttonSelect.Name = EncodedStringTable.GetString(-1020390120);
            this.buttonSelect.Size = new Size(102, 25);
            this.buttonSelect.TabIndex = 2;
            this.buttonSelect.Text = EncodedStringTable.GetString(-1020390315);
            this.buttonSelect.UseVisualStyleBackColor = true;
            this.buttonSelect.Click += new EventHandler(this.OnButtonSelect);
            // 
            // ComputerNameUserControl
            // 
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.buttonSelect);
            this.Controls.Add(this.labelComputer);
            this.Controls.Add(this.textComputer);
            this.Font = new Font(EncodedStringTable.GetString(-1020375454), 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.Name = EncodedStringTable.GetString(-1020389899);
            this.Size = new Size(463, 53);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
