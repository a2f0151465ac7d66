sealed partial class WaitForm
{
	private global::System.Windows.Forms.Label labelMessage;

	private global::System.Windows.Forms.ProgressBar progressBar;

	private global::System.Windows.Forms.Button btnCancel;

	/// <summary>
	/// Required designer variable.
	/// </summary>
	private global::System.ComponentModel.IContainer components = null;
		
	public WaitForm()
	{
		InitializeComponent();
	}
		
	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null)) {
			components.Dispose();
		}
		base.Dispose(disposing);
	}
	
	/// <summary>
	/// This method is required for Windows Forms designer support.
	/// Do not change the method contents inside the source code editor. The Forms designer might
	/// not be able to load this method if it was changed manually.
	/// </summary>
	private void InitializeComponent()
	{
		this.labelMessage = new global::System.Windows.Forms.Label();
		this.progressBar = new global::System.Windows.Forms.ProgressBar();
		this.btnCancel = new global::System.Windows.Forms.Button();
		this.SuspendLayout();
		// 
		// labelMessage
		// 
		this.labelMessage.AutoSize = true;
		this.labelMessage.Location = new global::System.Drawing.Point(12, 11);
		this.labelMessage.Name = "labelMessage";
		this.labelMessage.Size = new global::System.Drawing.Size(70, 13);
		this.labelMessage.TabIndex = 0;
		this.labelMessage.Text = "Please wait.";
		// 
		// progressBar
		// 
		this.progressBar.Location = new global::System.Drawing.Point(15, 30);
		this.progressBar.MarqueeAnimationSpeed = 20;
		this.progressBar.Name = "progressBar";
		this.progressBar.Size = new global::System.Drawing.Size(351, 23);
		this.progressBar.Style = global::System.Windows.Forms.ProgressBarStyle.Marquee;
		this.progressBar.TabIndex = 1;
		// 
		// btnCancel
		// 
		this.btnCancel.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
		this.btnCancel.Enabled = false;
		this.btnCancel.Location = new global::System.Drawing.Point(291, 76);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new global::System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 2;
		this.btnCancel.Text = "Cancel";
		this.btnCancel.UseVisualStyleBackColor = true;
		// 
		// WaitForm
		// 
		this.AcceptButton = this.btnCancel;
		this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new global::System.Drawing.Size(378, 111);
		this.ControlBox = false;
		this.Controls.Add(this.btnCancel);
		this.Controls.Add(this.progressBar);
		this.Controls.Add(this.labelMessage);
		this.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "TaskForm";
		this.ShowIcon = false;
		this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterParent;
		this.Text = "Running...";
		this.ResumeLayout(false);
		this.PerformLayout();
	}
}
