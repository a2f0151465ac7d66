/*
 * Shows a fixed-size dialog whose link label joins a caller-set message with a formatted link
 * sentence, and makes only the inserted link text clickable. Setting MessageText rebuilds the
 * label. When the message is non-empty, it also moves the checkbox and button below the grown
 * label and resizes the form. Clicking the link opens a localized target, with the product code
 * appended when one is set. The button closes the form, first writing a registry value under the
 * key chosen by product_code when the checkbox is ticked.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using Microsoft.Win32;

namespace PrivaLio
{
	public class LicenseSupportWarningForm : Form
	{
		/// <summary>
		/// Passed to the registry helper in the button handler; it is separate from ProductCode,
		/// which only the link handler reads.
		/// </summary>
		public string product_code;
		private string private_ProductCode = null;
		public string ProductCode
		{
			get { return private_ProductCode; }
			set { private_ProductCode = value; }
		}
		private string private_ProductName;

		public string ProductName
		{
			get { return private_ProductName; }
			// Setting the name also replaces the window caption.
			set { private_ProductName=value; Text=private_ProductName;}
		}
		/// <summary>
		/// Требуется для поддержки конструктора
		/// </summary>
		private IContainer components;

		public LicenseSupportWarningForm()
		{
			InitializeComponent();
			// Runs once while the message is still empty, so the label already holds the link
			// sentence and link area before any MessageText is set.
			AdjustVisual();
		}
		private string private_MessageText=string.Empty;
		public string MessageText
		{
			get { return private_MessageText; }
			set { private_MessageText=value; AdjustVisual();}
		}


		private void AdjustVisual()
		{
			
			string sHotRef = LocalizedResources.ResourceText160();
			System.Text.StringBuilder oSB = new System.Text.StringBuilder (MessageText);
			oSB.Append (' ');
			oSB.Append (string.Format (LocalizedResources.ResourceText159(), sHotRef));
			linkLabel.Text = oSB.ToString ();
			int nStart = linkLabel.Text.IndexOf (sHotRef);
			// If the link text is not found, the area falls back to just past the message and its
			// separating space; for example, a 20-character message gives a start of 21.
			nStart = nStart!=-1?nStart:private_MessageText.Length+1;
			linkLabel.LinkArea = new System.Windows.Forms.LinkArea (nStart, sHotRef.Length);
			if (!string.IsNullOrEmpty(private_MessageText))
				AdjustCheckboxPosition();
		}


		private void AdjustCheckboxPosition()
		{	
			cbxNotShow.Top = linkLabel.Bottom + 7;
			buttonOk.Top = linkLabel.Bottom + 3;
			// The label grows with its text up to its 500-pixel maximum height, so these offsets
			// keep the checkbox and button just below it.
			this.Height = cbxNotShow.Bottom + 52;
		}

		private void cbOK_CheckedChanged(object sender, System.EventArgs e)
		{
			RegistryKey o_rk =DB_Utils.GetOrCreateWorkedRegistryKey(string.Empty,product_code);
			if (cbxNotShow.Checked)
				o_rk.SetValue(StringLookup.hg(284439751),0);

			this.Close();
		}


		private void linkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			if (!string.IsNullOrEmpty(private_ProductCode))
				System.Diagnostics.Process.Start(LocalizedResources.ResourceText161()+StringLookup.hg(284440318)+private_ProductCode);
			else
				System.Diagnostics.Process.Start(LocalizedResources.ResourceText161());
		}
		#region Windows Form Designer generated code

		/// <summary>
		/// Освободить все используемые ресурсы.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseSupportWarningForm));
			this.buttonOk = new System.Windows.Forms.Button();
			this.cbxNotShow = new System.Windows.Forms.CheckBox();
			this.linkLabel = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			// 
			// buttonOk
			// 
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonOk.Location = new System.Drawing.Point(315, 64);
			this.buttonOk.Name = StringLookup.hg(284439160);
			this.buttonOk.Size = new System.Drawing.Size(75, 23);
			this.buttonOk.TabIndex = 1;
			this.buttonOk.Text = StringLookup.hg(284435497);
			this.buttonOk.UseVisualStyleBackColor = true;
			this.buttonOk.Click += new System.EventHandler(this.cbOK_CheckedChanged);
			// 
			// cbxNotShow
			// 
			this.cbxNotShow.AutoSize = true;
			this.cbxNotShow.Location = new System.Drawing.Point(13, 68);
			this.cbxNotShow.Name = "cbxNotShow";
			this.cbxNotShow.Size = new System.Drawing.Size(131, 17);
			this.cbxNotShow.TabIndex = 0;
			this.cbxNotShow.Text = "Don\'t show this message";
			this.cbxNotShow.UseVisualStyleBackColor = true;
			// 
			// linkLabel
			// 
			this.linkLabel.AutoSize = true;
			this.linkLabel.BackColor = System.Drawing.SystemColors.Control;
			this.linkLabel.Location = new System.Drawing.Point(10, 7);
			this.linkLabel.MaximumSize = new System.Drawing.Size(380, 500);
			this.linkLabel.MinimumSize = new System.Drawing.Size(380, 42);
			this.linkLabel.Name = "linkLabel";
			this.linkLabel.Size = new System.Drawing.Size(380, 52);
			this.linkLabel.TabIndex = 4;
			this.linkLabel.TabStop = true;
			this.linkLabel.Text = resources.GetString("linkLabel.Text");
			this.linkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
			// 
			// LicenseSupportWarningForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonOk;
			this.ClientSize = new System.Drawing.Size(402, 99);
			this.Controls.Add(this.linkLabel);
			this.Controls.Add(this.cbxNotShow);
			this.Controls.Add(this.buttonOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(418, 500);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(408, 117);
			this.Name = "LicenseSupportWarningForm";
			this.ShowIcon = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Ellavan";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.CheckBox cbxNotShow;
		private System.Windows.Forms.LinkLabel linkLabel;
	}
}
