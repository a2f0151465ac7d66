/*
 * Modal WinForms dialog for a NetApp logon name, a password and two log folder paths. Callers seed
 * it through either LoadConfig overload, which keeps each non-empty incoming logon name or path
 * and otherwise the defaults, then show it. OK checks that all four boxes are filled, copies them
 * into the public properties with the typed password passed through AD_Utils.EncodeString, and
 * sets Result to OK. Cancel puts the stored logon name and paths back into the boxes. Because the
 * OK button's DialogResult is Cancel, the dialog's return value is Cancel even after a valid OK,
 * and Result is the property that records OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FSCRLib.Properties;
using PrivaLio;
using sessioninterfaces;
using sessioninterfaces.ComputerCollectionTypes;

namespace FSCRLib
{
	public class NetAppSettings : Form
	{
		public NetAppSettings()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Only read by the Verify button handler, which adds it to the source it builds; nothing
		/// in this class assigns it.
		/// </summary>
		public string UncPath { get; set; } = string.Empty;

		public string LogonName { get; set; } = "testowner";

		/// <summary>
		/// Holds what the caller loaded, and after a valid OK the encoded form of the typed
		/// password rather than the plain text.
		/// </summary>
		public string Password { get; set; } = string.Empty;

		public string FullPath { get; set; } = @"c$\testpath";

		public string SharePath { get; set; } = @"\\server\folder$\testpath";

		/// <summary>
		/// Stays Cancel unless OnOk passes validation.
		/// </summary>
		public DialogResult Result { get; set; } = DialogResult.Cancel;

		public Color DiffColor { get; set; } = Color.SlateGray;

		public void LoadConfig(TaskInfo.NetAppEntry nae)
		{
			if (nae == null)
				throw new ArgumentNullException("nae");

			if (!string.IsNullOrEmpty(nae.LogonName))
				LogonName = nae.LogonName;

			// The password is taken as given, even when null or empty, and is never written into
			// the password box, so the user must type it again before OK passes validation.
			Password = nae.Password;

			if( !string.IsNullOrEmpty( nae.LocalLogPath ) )
				FullPath = nae.LocalLogPath;

			if( !string.IsNullOrEmpty( nae.ShareLogPath ) )
				SharePath = nae.ShareLogPath;

			txtLogonName.Text = LogonName;
			txtFullPath.Text = FullPath;
			txtSharePath.Text = SharePath;
		}

		public void LoadConfig(string logonName, string password, string fullPath, string sharePath)
		{
			if( !string.IsNullOrEmpty( logonName ) )
				LogonName = logonName;

			Password = password;

			if( !string.IsNullOrEmpty( fullPath ) )
				FullPath = fullPath;

			if( !string.IsNullOrEmpty( sharePath ) )
				SharePath = sharePath;

			txtLogonName.Text = logonName;
			txtFullPath.Text = fullPath;
			txtSharePath.Text = sharePath;
		}

        public void EnableVerifyButton(bool enabled)
        {
            btnVerify.Enabled = enabled;
        }

		#region Methods

		private void OnOk(object sender, EventArgs e)
		{
			if (!ValidSettings())
			{
                RtlMessageBox.Show(this, Resources36.STP_ERROR_NO_NETAPP_SETTINGS,
                    TechnicalResources.STR_LORVERA_FSCR, MessageBoxButtons.OK, MessageBoxIcon.Warning);

				// The OK button has already set the form's result to Cancel before Click runs;
				// resetting it to None keeps the dialog open for correction.
				DialogResult = DialogResult.None;
				return;
			}

			// Copying happens only after validation, so rejected input never changes the stored
			// properties.
			LogonName = txtLogonName.Text;
			Password = AD_Utils.EncodeString(txtPassword.Text);
			FullPath = txtFullPath.Text;
			SharePath = txtSharePath.Text;

			Result = DialogResult.OK;
		}

		/// <summary>
		/// All four boxes must be non-empty; a box holding only spaces still passes.
		/// </summary>
		private bool ValidSettings()
		{
            return !(string.IsNullOrEmpty(txtLogonName.Text) || (string.IsNullOrEmpty(txtPassword.Text)
                || string.IsNullOrEmpty(txtFullPath.Text) || string.IsNullOrEmpty(txtSharePath.Text)));
		}

		/// <summary>
		/// Restores the logon name and paths last loaded or accepted; the password box keeps its
		/// text, and the dialog then closes through the Cancel button's result.
		/// </summary>
		private void OnCancel(object sender, EventArgs e)
		{
			txtLogonName.Text = LogonName;
			txtFullPath.Text = FullPath;
			txtSharePath.Text = SharePath;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NetAppSettings));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.lblLogonName = new System.Windows.Forms.Label();
            this.lblPaswword = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtLogonName = new System.Windows.Forms.TextBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.txtFullPath = new System.Windows.Forms.TextBox();
            this.txtSharePath = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.btnVerify = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(224, 200);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.OnCancel);
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnOk.Location = new System.Drawing.Point(143, 200);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 7;
            this.btnOk.Text = "&OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.OnOk);
            // 
            // lblOuteFlow
            // 
            this.lblLogonName.AutoSize = true;
            this.lblLogonName.Location = new System.Drawing.Point(10, 8);
            this.lblLogonName.Name = "lblOuteFlow";
            this.lblLogonName.Size = new System.Drawing.Size(156, 13);
            this.lblLogonName.TabIndex = 0;
            this.lblLogonName.Text = "NetApp management interface";
            // 
            // label1
            // 
            this.lblPaswword.AutoSize = true;
            this.lblPaswword.Location = new System.Drawing.Point(18, 49);
            this.lblPaswword.Name = "label1";
            this.lblPaswword.Size = new System.Drawing.Size(58, 13);
            this.lblPaswword.TabIndex = 35;
            this.lblPaswword.Text = "Logon name:";
            // 
            // label2
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(18, 73);
            this.label1.Name = "label2";
            this.label1.Size = new System.Drawing.Size(56, 13);
            this.label1.TabIndex = 36;
            this.label1.Text = "Password:";
            // 
            // label5
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(10, 98);
            this.label2.Name = "label5";
            this.label2.Size = new System.Drawing.Size(229, 13);
            this.label2.TabIndex = 37;
            this.label2.Text = "Full path of the EllavanAuditor log folder on NetApp:";
            // 
            // txtLogonName
            // 
            this.txtLogonName.BackColor = System.Drawing.SystemColors.Window;
            this.txtLogonName.Location = new System.Drawing.Point(112, 46);
            this.txtLogonName.Name = "txtLogonName";
            this.txtLogonName.Size = new System.Drawing.Size(187, 20);
            this.txtLogonName.TabIndex = 2;
            this.txtLogonName.Text = "testowner";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(112, 70);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(187, 20);
            this.txtPassword.TabIndex = 3;
            // 
            // txtFullPath
            // 
            this.txtFullPath.Location = new System.Drawing.Point(112, 116);
            this.txtFullPath.Name = "txtFullPath";
            this.txtFullPath.Size = new System.Drawing.Size(187, 20);
            this.txtFullPath.TabIndex = 4;
            this.txtFullPath.Text = @"c$\testpath";
            // 
            // txtSharePath
            // 
            this.txtSharePath.Location = new System.Drawing.Point(113, 142);
            this.txtSharePath.Name = "txtSharePath";
            this.txtSharePath.Size = new System.Drawing.Size(186, 20);
            this.txtSharePath.TabIndex = 5;
            this.txtSharePath.Tag = "";
            this.txtSharePath.Text = @"\\server\folder$\testpath";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(18, 119);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(78, 13);
            this.label3.TabIndex = 43;
            this.label3.Text = "Local UNC path:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(18, 145);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(95, 13);
            this.label4.TabIndex = 44;
            this.label4.Text = "Remote UNC path:";
            // 
            // label6
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(10, 28);
            this.label5.Name = "label6";
            this.label5.Size = new System.Drawing.Size(199, 13);
            this.label5.TabIndex = 1;
            this.label5.Text = "Account credentials to connect to NetApp:";
            // 
            // btnVerify
            // 
            this.btnVerify.Location = new System.Drawing.Point(224, 169);
            this.btnVerify.Name = "btnVerify";
            this.btnVerify.Size = new System.Drawing.Size(75, 23);
            this.btnVerify.TabIndex = 6;
            this.btnVerify.Text = "Verify";
            this.btnVerify.UseVisualStyleBackColor = true;
            this.btnVerify.Click += new System.EventHandler(
                (sender, args) =>
                {
                    var source = new NetAppFileServerSource();
                    source.AddUncPath(UncPath);
                    source.Login = txtLogonName.Text;
                    source.Password = EllaVanEncription.Encrypt(txtPassword.Text);
                    source.ShareLogPath = txtSharePath.Text;
                }
            );

            // 
            // label7
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(10, 174);
            this.label6.Name = "label7";
            this.label6.Size = new System.Drawing.Size(178, 13);
            this.label6.TabIndex = 46;
            this.label6.Text = "Account credentials to access NetApp: ";
            // 
            // NetAppSettings
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(311, 235);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.btnVerify);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtSharePath);
            this.Controls.Add(this.txtFullPath);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.txtLogonName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblPaswword);
            this.Controls.Add(this.lblLogonName);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NetAppSettings";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "NetApp Temp Log Location";
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		#endregion

		#region Private fields
		private System.ComponentModel.IContainer components;

		private Button btnCancel;

		private Button btnOk;

		private Label lblLogonName;

		private Label lblPaswword;

		private Label label1;

		private Label label2;

		private TextBox txtLogonName;

		private TextBox txtPassword;

		private TextBox txtFullPath;

		private TextBox txtSharePath;

		private Label label3;

		private Label label4;

		private Label label5;

		private Button btnVerify;

		private Label label6;
		#endregion
	}
}
