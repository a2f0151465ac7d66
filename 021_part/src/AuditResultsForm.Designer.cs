using System.Windows.Forms;

/// <summary>
/// Part of wizard page showing the results of the audit configuration check
/// </summary>
public sealed partial class AuditResultsForm
{
	private System.ComponentModel.IContainer components = null;

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	#region Visual
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AuditResultsForm));
		this.label1 = new System.Windows.Forms.Label();
		this.label2 = new System.Windows.Forms.Label();
		this.resultTextBox = new System.Windows.Forms.TextBox();
		this.informUserLabel = new System.Windows.Forms.Label();
		this.SuspendLayout();
		resources.ApplyResources(this.label1, "label1");
		this.label1.Name = "label1";
		resources.ApplyResources(this.label2, "label2");
		this.label2.Name = "label2";
		resources.ApplyResources(this.resultTextBox, "resultTextBox");
		this.resultTextBox.Name = "resultTextBox";
		this.resultTextBox.ReadOnly = true;
		resources.ApplyResources(this.informUserLabel, "informUserLabel");
		this.informUserLabel.Name = "informUserLabel";
		resources.ApplyResources(this, "$this");
		this.Controls.Add(this.resultTextBox);
		this.Controls.Add(this.label2);
		this.Controls.Add(this.label1);
		this.Controls.Add(this.informUserLabel);
		this.Name = "ADCRWrapperForm";
		this.AddSetActive(new System.ComponentModel.CancelEventHandler(this.WizardComplete));
		this.ResumeLayout(false);
		this.PerformLayout();
	}
	#endregion
}
