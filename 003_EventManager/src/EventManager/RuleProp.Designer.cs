using System.Drawing;
using System.Windows.Forms;

using ELMLib.Forms;
using ELMLib;

namespace EventManager
{
    partial class RuleProp
    {
        /// <summary>
        ///Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RuleProp));
            this.m_Name = new System.Windows.Forms.Label();
            this.m_tbRuleName = new System.Windows.Forms.TextBox();
            this.m_Desc = new System.Windows.Forms.Label();
            this.m_tbRuleDescription = new System.Windows.Forms.TextBox();
            this.okBtn = new System.Windows.Forms.Button();
            this.cancelBtn = new System.Windows.Forms.Button();
            this.m_cbEnabled = new System.Windows.Forms.CheckBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_tbRecepients = new System.Windows.Forms.TextBox();
            this.rbUseDefaultRecipients = new System.Windows.Forms.RadioButton();
            this.c_useCustomRecipients = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonTemplateEditor = new System.Windows.Forms.Button();
            this.lAlertsPerMassage = new System.Windows.Forms.Label();
            this.nUD_AlertsPerMassage = new System.Windows.Forms.NumericUpDown();
            this.m_flFilters = new ELMLib.Forms.FiltersListUserControl();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nUD_AlertsPerMassage)).BeginInit();
            this.SuspendLayout();
            // 
            // m_Name
            // 
            this.m_Name.AutoSize = true;
            this.m_Name.Location = new System.Drawing.Point(11, 48);
            this.m_Name.Name = "m_Name";
            this.m_Name.Size = new System.Drawing.Size(42, 15);
            this.m_Name.TabIndex = 10;
            this.m_Name.Text = "Name:";
            // 
            // m_tbRuleName
            // 
            this.m_tbRuleName.Location = new System.Drawing.Point(87, 45);
            this.m_tbRuleName.Name = "m_tbRuleName";
            this.m_tbRuleName.Size = new System.Drawing.Size(504, 23);
            this.m_tbRuleName.TabIndex = 11;
            // 
            // m_Desc
            // 
            this.m_Desc.AutoSize = true;
            this.m_Desc.Location = new System.Drawing.Point(11, 79);
            this.m_Desc.Name = "m_Desc";
            this.m_Desc.Size = new System.Drawing.Size(70, 15);
            this.m_Desc.TabIndex = 20;
            this.m_Desc.Text = "Description:";
            // 
            // m_tbRuleDescription
            // 
            this.m_tbRuleDescription.Location = new System.Drawing.Point(87, 79);
            this.m_tbRuleDescription.Multiline = true;
            this.m_tbRuleDescription.Name = "m_tbRuleDescription";
            this.m_tbRuleDescription.Size = new System.Drawing.Size(504, 50);
            this.m_tbRuleDescription.TabIndex = 21;
            // 
            // okBtn
            // 
            this.okBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okBtn.Location = new System.Drawing.Point(411, 507);
            this.okBtn.Name = "OK";
            this.okBtn.Size = new System.Drawing.Size(87, 27);
            this.okBtn.TabIndex = 40;
            this.okBtn.Text = "OK";
            this.okBtn.UseVisualStyleBackColor = true;
            this.okBtn.Click += new System.EventHandler(this.okBtnClick);
            // 
            // cancelBtn
            // 
            this.cancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelBtn.Location = new System.Drawing.Point(504, 507);
            this.cancelBtn.Name = "Cancel";
            this.cancelBtn.Size = new System.Drawing.Size(87, 27);
            this.cancelBtn.TabIndex = 41;
            this.cancelBtn.Text = "Cancel";
            this.cancelBtn.UseVisualStyleBackColor = true;
            this.cancelBtn.Click += new System.EventHandler(this.cancelBtnClick);
            // 
            // m_cbEnabled
            // 
            this.m_cbEnabled.AutoSize = true;
            this.m_cbEnabled.Location = new System.Drawing.Point(14, 17);
            this.m_cbEnabled.Name = "m_cbEnabled";
            this.m_cbEnabled.Size = new System.Drawing.Size(87, 19);
            this.m_cbEnabled.TabIndex = 1;
            this.m_cbEnabled.Text = "Rule Enabled";
            this.m_cbEnabled.UseVisualStyleBackColor = true;
            this.m_cbEnabled.CheckedChanged += new System.EventHandler(this.m_cbEnabled_CheckedChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.m_tbRecepients);
            this.panel1.Controls.Add(this.rbUseDefaultRecipients);
            this.panel1.Controls.Add(this.c_useCustomRecipients);
            this.panel1.Location = new System.Drawing.Point(14, 190);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(577, 62);
            this.panel1.TabIndex = 35;
            // 
            // m_tbRecepients
            // 
            this.m_tbRecepients.Location = new System.Drawing.Point(127, 30);
            this.m_tbRecepients.Name = "m_tbRecepients";
            this.m_tbRecepients.Size = new System.Drawing.Size(450, 23);
            this.m_tbRecepients.TabIndex = 32;
            // 
            // rbUseDefaultRecipients
            // 
            this.rbUseDefaultRecipients.AutoSize = true;
            this.rbUseDefaultRecipients.Location = new System.Drawing.Point(1, 7);
            this.rbUseDefaultRecipients.Name = "rbUseDefaultRecipients";
            this.rbUseDefaultRecipients.Size = new System.Drawing.Size(247, 19);
            this.rbUseDefaultRecipients.TabIndex = 30;
            this.rbUseDefaultRecipients.TabStop = true;
            this.rbUseDefaultRecipients.Text = "Use default alert recipients for this rule";
            this.rbUseDefaultRecipients.UseVisualStyleBackColor = true;
            this.rbUseDefaultRecipients.CheckedChanged += new System.EventHandler(this.rbUseDefaultRecipients_CheckedChanged);
            // 
            // c_useCustomRecipients
            // 
            this.c_useCustomRecipients.AutoSize = true;
            this.c_useCustomRecipients.Location = new System.Drawing.Point(1, 33);
            this.c_useCustomRecipients.Name = "c_useCustomRecipients";
            this.c_useCustomRecipients.Size = new System.Drawing.Size(120, 19);
            this.c_useCustomRecipients.TabIndex = 31;
            this.c_useCustomRecipients.TabStop = true;
            this.c_useCustomRecipients.Text = "Don\'t notify on this";
            this.c_useCustomRecipients.UseVisualStyleBackColor = true;
            this.c_useCustomRecipients.CheckedChanged += new System.EventHandler(this.useCustomRecepients_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 173);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(50, 15);
            this.label1.TabIndex = 39;
            this.label1.Text = "Recipients";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(11, 264);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(142, 15);
            this.label2.TabIndex = 124;
            this.label2.Text = "Modify alert message format";
            // 
            // buttonTemplateEditor
            // 
            this.buttonTemplateEditor.Location = new System.Drawing.Point(489, 260);
            this.buttonTemplateEditor.Name = "buttonTemplateEditor";
            this.buttonTemplateEditor.Size = new System.Drawing.Size(102, 23);
            this.buttonTemplateEditor.TabIndex = 37;
            this.buttonTemplateEditor.Text = "Edit Template";
            this.buttonTemplateEditor.UseVisualStyleBackColor = true;
            this.buttonTemplateEditor.Click += new System.EventHandler(this.OnEditAlertTemplate);
            // 
            // lAlertsPerMassage
            // 
            this.lAlertsPerMassage.AutoSize = true;
            this.lAlertsPerMassage.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lAlertsPerMassage.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lAlertsPerMassage.Location = new System.Drawing.Point(11, 142);
            this.lAlertsPerMassage.Name = "lAlertsPerMassage";
            this.lAlertsPerMassage.Size = new System.Drawing.Size(115, 15);
            this.lAlertsPerMassage.TabIndex = 30;
            this.lAlertsPerMassage.Text = "Events per message:";
            // 
            // nUD_AlertsPerMassage
            // 
            this.nUD_AlertsPerMassage.Location = new System.Drawing.Point(132, 140);
            this.nUD_AlertsPerMassage.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.nUD_AlertsPerMassage.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nUD_AlertsPerMassage.Name = "nUD_AlertsPerMassage";
            this.nUD_AlertsPerMassage.Size = new System.Drawing.Size(45, 23);
            this.nUD_AlertsPerMassage.TabIndex = 31;
            this.nUD_AlertsPerMassage.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // m_flFilters
            // 
            this.m_flFilters.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_flFilters.BackColor = System.Drawing.Color.Transparent;
            this.m_flFilters.Font = new System.Drawing.Font("Tahoma", 9F);
            this.m_flFilters.IsFreeVerWindowShowed = false;
            this.m_flFilters.Location = new System.Drawing.Point(15, 295);
            this.m_flFilters.Name = "m_flFilters";
            this.m_flFilters.ShowDetails = false;
            this.m_flFilters.ShowScopeControls = false;
            this.m_flFilters.Size = new System.Drawing.Size(576, 242);
            this.m_flFilters.TabIndex = 38;
            // 
            // RuleProp
            // 
            this.AcceptButton = this.okBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelBtn;
            this.ClientSize = new System.Drawing.Size(605, 546);
            this.Controls.Add(this.lAlertsPerMassage);
            this.Controls.Add(this.nUD_AlertsPerMassage);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.buttonTemplateEditor);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.m_cbEnabled);
            this.Controls.Add(this.cancelBtn);
            this.Controls.Add(this.okBtn);
            this.Controls.Add(this.m_tbRuleDescription);
            this.Controls.Add(this.m_Desc);
            this.Controls.Add(this.m_tbRuleName);
            this.Controls.Add(this.m_Name);
            this.Controls.Add(this.m_flFilters);
            this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RuleProp";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Rule Properties";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nUD_AlertsPerMassage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Label m_Name;
        private TextBox m_tbRuleName;
        private Label m_Desc;
        private TextBox m_tbRuleDescription;
        private Button okBtn;
        private Button cancelBtn;
        private CheckBox m_cbEnabled;
        private Panel panel1;
        private TextBox m_tbRecepients;
        private RadioButton rbUseDefaultRecipients;
        private RadioButton c_useCustomRecipients;
        private FiltersListUserControl m_flFilters;
        private Label label1;
        private Label label2;
        private Button buttonTemplateEditor;
    private Label lAlertsPerMassage;
    private NumericUpDown nUD_AlertsPerMassage;
    }
}
