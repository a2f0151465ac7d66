using System.Windows.Forms;

/// <summary>
/// Item selection dialog
/// </summary>
public sealed partial class ItemSelectionForm : Form
{
    #region Data

    private Button btnOk;
    private ComboBox cbManageServer;
    private Button btnCancel;
    internal Label promptLabel;

    // Required designer variable.
    private System.ComponentModel.IContainer components = null;
    #endregion

    #region Methods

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

    /// <summary>
    /// Required method for Designer support
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ItemSelectionForm));
        this.btnOk = new System.Windows.Forms.Button();
        this.cbManageServer = new System.Windows.Forms.ComboBox();
        this.promptLabel = new System.Windows.Forms.Label();
        this.btnCancel = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // 
        // btnOk
        // 
        this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
        resources.ApplyResources(this.btnOk, "btnOk");
        this.btnOk.Name = "btnOk";
        this.btnOk.UseVisualStyleBackColor = true;
        this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
        // 
        // cbManageServer
        // 
        this.cbManageServer.FormattingEnabled = true;
        resources.ApplyResources(this.cbManageServer, "cbManageServer");
        this.cbManageServer.Name = "cbManageServer";
        // 
        // promptLabel
        // 
        resources.ApplyResources(this.promptLabel, "lblDescription");
        this.promptLabel.Name = "lblDescription";
        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        resources.ApplyResources(this.btnCancel, "btnCancel");
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.UseVisualStyleBackColor = true;
        // 
        // ItemSelectionForm
        // 
        this.AcceptButton = this.btnOk;
        resources.ApplyResources(this, "$this");
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.promptLabel);
        this.Controls.Add(this.cbManageServer);
        this.Controls.Add(this.btnOk);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "ServerManageAuditConfiggurationWizard";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.ResumeLayout(false);

    }

    #endregion
}
