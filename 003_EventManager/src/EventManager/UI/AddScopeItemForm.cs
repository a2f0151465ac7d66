/*
 * Dialog that lets the user define one scope item as a host address, an Active Directory container
 * or an IP range, each entered in its own user control. A radio button enables only the matching
 * control. On OK, the selected control validates its source, and the source is rejected if it
 * equals any disallowed entry. An accepted source is stored for ScopeItem and the dialog closes
 * with DialogResult.OK. The AD control is set up on load with the domain parsed from the given
 * account.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EventManager.UI.DiscoveryControls;
using sessioninterfaces.ComputerCollectionTypes;
using EllaVan.CommonHelper;
namespace EventManager.UI
{
    public class AddScopeItemForm : Form

    {
        /// <summary>
        /// Sources already present; an equal new source is refused in CheckScopeSource.
        /// </summary>
        private readonly List<SharedObjectSource> disallowedNames;
        private SharedObjectSource scopeItem;
        private readonly string accountName;
        private readonly string password;
        
        private Button btnOK;
        private Button btnCancel;
        private RadioButton rbIpHost;
        private ComputerNameUserControl componentNameUC;
        private RadioButton rbADObject;
        private RadioButton rbIpRange;
        private ADUserControl adUC;
        private IPRangeUserControl rangeUC;

        public AddScopeItemForm(List<SharedObjectSource> disallowedNames, string accountName, string password)
        {
            InitializeComponent();
            this.disallowedNames = disallowedNames;            
            this.accountName = accountName;
            this.password = password;
        }
        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The OK handler picks the validating control from the checked radio button, falling back
        /// to the range control when neither of the first two is checked.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.rbIpHost = new System.Windows.Forms.RadioButton();
            this.rbADObject = new System.Windows.Forms.RadioButton();
            this.rbIpRange = new System.Windows.Forms.RadioButton();
            this.rangeUC = new EventManager.UI.DiscoveryControls.IPRangeUserControl();
            this.adUC = new EventManager.UI.DiscoveryControls.ADUserControl();
            this.componentNameUC = new EventManager.UI.DiscoveryControls.ComputerNameUserControl();
            this.SuspendLayout();
            //
            // btnOK
            //
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(315, 378);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(87, 27);
            this.btnOK.TabIndex = 100;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += (obj, args) =>
                {
                    ISourceValidatable control = rbIpHost.Checked ? componentNameUC as ISourceValidatable
                                           : (rbADObject.Checked ? adUC as ISourceValidatable
                                           : rangeUC as ISourceValidatable);

                    SharedObjectSource cs = control.Source;                        
                        
                    if (control.ValidateSource() && CheckScopeSource(cs))
                    {
                        scopeItem = cs;
                        this.DialogResult = DialogResult.OK;
                        this.Close();
                    }
                };
            //
            // btnCancel
            //
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(408, 378);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(87, 27);
            this.btnCancel.TabIndex = 101;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            //
            // rbIpHost
            //
            this.rbIpHost.AutoSize = true;
            this.rbIpHost.Checked = true;
            this.rbIpHost.Location = new System.Drawing.Point(11, 12);
            this.rbIpHost.Name = "rbIpHost";
            this.rbIpHost.Size = new System.Drawing.Size(115, 19);
            this.rbIpHost.TabIndex = 1;
            this.rbIpHost.TabStop = true;
            this.rbIpHost.Text = "IP/host address:";
            this.rbIpHost.UseVisualStyleBackColor = true;
            this.rbIpHost.CheckedChanged += new System.EventHandler(this.rbIpHost_CheckedChanged);
            //
            // rbADObject
            //
            this.rbADObject.AutoSize = true;
            this.rbADObject.Location = new System.Drawing.Point(11, 96);
            this.rbADObject.Name = "rbADObject";
            this.rbADObject.Size = new System.Drawing.Size(165, 19);
            this.rbADObject.TabIndex = 10;
            this.rbADObject.TabStop = true;
            this.rbADObject.Text = "Active Directory container:";
            this.rbADObject.UseVisualStyleBackColor = true;
            this.rbADObject.CheckedChanged += new System.EventHandler(this.rbADObject_CheckedChanged);
            //
            // rbIpRange
            //
            this.rbIpRange.AutoSize = true;
            this.rbIpRange.Location = new System.Drawing.Point(11, 294);
            this.rbIpRange.Name = "rbIpRange";
            this.rbIpRange.Size = new System.Drawing.Size(114, 19);
            this.rbIpRange.TabIndex = 20;
            this.rbIpRange.TabStop = true;
            this.rbIpRange.Text = "IP address range:";
            this.rbIpRange.UseVisualStyleBackColor = true;
            this.rbIpRange.CheckedChanged += new System.EventHandler(this.rbIpRange_CheckedChanged);
            //
            // rangeUC
            //
            this.rangeUC.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.rangeUC.Enabled = false;
            this.rangeUC.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rangeUC.Location = new System.Drawing.Point(30, 319);
            this.rangeUC.Name = "rangeUC";
            this.rangeUC.Size = new System.Drawing.Size(465, 33);
            this.rangeUC.TabIndex = 0;
            //
            // adUC
            //
            this.adUC.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.adUC.Enabled = false;
            this.adUC.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.adUC.Location = new System.Drawing.Point(30, 121);
            this.adUC.Name = "adUC";
            this.adUC.Size = new System.Drawing.Size(465, 167);
            this.adUC.TabIndex = 102;
            this.adUC.Load += new System.EventHandler(this.adUC_Load);
            //
            // componentNameUC
            //
            this.componentNameUC.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.componentNameUC.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.componentNameUC.Location = new System.Drawing.Point(30, 37);
            this.componentNameUC.Name = "componentNameUC";
            this.componentNameUC.Size = new System.Drawing.Size(465, 53);
            this.componentNameUC.TabIndex = 5;
            //
            // AddScopeItemForm
            //
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(507, 417);
            this.Controls.Add(this.rangeUC);
            this.Controls.Add(this.adUC);
            this.Controls.Add(this.rbIpRange);
            this.Controls.Add(this.rbADObject);
            this.Controls.Add(this.componentNameUC);
            this.Controls.Add(this.rbIpHost);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddScopeItemForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add scope item";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Null unless OK accepted a source.
        /// </summary>
        public SharedObjectSource ScopeItem
        {
            get { return scopeItem; }
        }

        private bool CheckScopeSource(SharedObjectSource cs)
        {
            // TrueForAll of "not equal" fails as soon as one disallowed entry equals cs, which
            // shows the error and keeps the dialog open.
            if (!this.disallowedNames.TrueForAll(s => !s.Equals(cs)))
            {
                MessageBox.Show(Messages.GetMessage029(),
                                ResourceStrings.GetString07(),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                return false;
            }
            return true;
        }
        
        private void rbIpHost_CheckedChanged(object sender, EventArgs e)
        {
            componentNameUC.Enabled = rbIpHost.Checked;
        }

        private void rbADObject_CheckedChanged(object sender, EventArgs e)
        {
            adUC.Enabled = rbADObject.Checked;
        }

        private void rbIpRange_CheckedChanged(object sender, EventArgs e)
        {
            rangeUC.Enabled = rbIpRange.Checked;
        }

        /// <summary>
        /// Runs when the AD control loads and passes the parsed domain, which may be null, together
        /// with the stored credentials.
        /// </summary>
        private void adUC_Load(object sender, EventArgs e)
        {
            string domain = GetDomain(accountName);
            adUC.Initialize(new ADContainerSource(), domain, accountName, password);
        }

        /// <summary>
        /// Returns null when the account name cannot be parsed, after tracing the parse error.
        /// </summary>
        private static string GetDomain(string accountName)
        {
            try
            {
                UserNameParser userNameParser = UserNameParserFactory.GetUserNameParser(accountName);
                userNameParser.Parse(accountName);
                return userNameParser.Domain;
            }
            catch (UserNameParseException e)
            {
                System.Diagnostics.Trace.TraceError(e.Message);
                return null;
            }
        }
    }
}
