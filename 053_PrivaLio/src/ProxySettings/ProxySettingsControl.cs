/*
 * A WinForms control that edits one ProxySettings instance through address, port, login and
 * password text boxes and an authorization checkbox. The Settings setter copies an instance's
 * values into the controls. The getter writes the controls back into that same instance and
 * returns it, so callers get the shared object, not a copy. Clearing the checkbox disables the
 * login and password fields.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
namespace PrivaLio.ProxySettings
{
	public class ProxySettingsControl : UserControl
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private IContainer components;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Label proxyLabel;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Label portLabel;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Label loginLabel;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Label passwordLabel;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CheckBox authorizationCheckBox;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private TextBox addressTextBox;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private TextBox portTextBox;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private TextBox passwordTextBox;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private TextBox loginTextBox;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ProxySettings settings;

		public ProxySettings Settings
		{
			get
			{
				settings.PrxyAddress = addressTextBox.Text;

				// Port text that does not parse as an int, including empty text, is replaced by
				// 80.
				int port = 80;
				if (!int.TryParse(portTextBox.Text, out port))
					port = 80;
				settings.PrxyPort = port;

				settings.PrxyUserLogin = loginTextBox.Text;
				settings.PrxyUserPassword = passwordTextBox.Text;
				settings.PrxyUseAuthorization = authorizationCheckBox.Checked;

				return settings;
			}
			set
			{
				// Keeps the caller's reference, so later reads through the getter overwrite that
				// same object.
				settings = value;
				addressTextBox.Text = settings.PrxyAddress;
				portTextBox.Text = settings.PrxyPort.ToString();
				loginTextBox.Text = settings.PrxyUserLogin;
				passwordTextBox.Text = settings.PrxyUserPassword;
				authorizationCheckBox.Checked = settings.PrxyUseAuthorization;
				UpdateControls();
			}
		}

		public ProxySettingsControl()
		{
			// Created before InitializeComponent because the event handlers wired there write into
			// settings.
			settings = new ProxySettings();
			InitializeComponent();
		}

		private void UpdateControls()
		{
			EnableCredentials(authorizationCheckBox.Checked);
		}

		private void EnableCredentials(bool enabled)
		{
            loginLabel.Enabled = enabled;
            passwordLabel.Enabled = enabled;
            passwordTextBox.Enabled = enabled;
            loginTextBox.Enabled = enabled;
        }

		private void OnAuthorizationCheckedChanged(object sender, EventArgs e)
		{
			settings.PrxyUseAuthorization = authorizationCheckBox.Checked;
			EnableCredentials(authorizationCheckBox.Checked);
		}

		private void OnPortTextChanged(object sender, EventArgs e)
		{
			int num = default(int);
			// A non-numeric entry loses its last character, so "80a" becomes "80". Assigning Text
			// raises this handler again, so trimming repeats until the text parses, and empty text
			// becomes "0". By the time the outer call reaches int.Parse below, the text is already
			// valid.
			if (!int.TryParse(portTextBox.Text, out num))
			{
                if (portTextBox.Text.Length > 0)
                {
                    portTextBox.Text = portTextBox.Text.Substring(0, portTextBox.Text.Length - 1);
                }
                else
                {
                    portTextBox.Text = "0";
                }
                portTextBox.SelectAll();
			}
			settings.PrxyPort = int.Parse(portTextBox.Text);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			proxyLabel = new Label();
			portLabel = new Label();
			loginLabel = new Label();
			passwordLabel = new Label();
			authorizationCheckBox = new CheckBox();
			addressTextBox = new TextBox();
			portTextBox = new TextBox();
			passwordTextBox = new TextBox();
			loginTextBox = new TextBox();
			SuspendLayout();
			proxyLabel.AutoSize = true;
			proxyLabel.Location = new Point(-3, 6);
			proxyLabel.Name = "label1";
			proxyLabel.Size = new Size(41, 13);
			proxyLabel.TabIndex = 0;
			proxyLabel.Text = "Proxy";
			portLabel.AutoSize = true;
			portLabel.Location = new Point(204, 6);
			portLabel.Name = "label2";
			portLabel.Size = new Size(29, 13);
			portLabel.TabIndex = 2;
			portLabel.Text = "Port";
			loginLabel.AutoSize = true;
			loginLabel.Location = new Point(32, 55);
			loginLabel.Name = "label3";
			loginLabel.Size = new Size(61, 13);
			loginLabel.TabIndex = 5;
			loginLabel.Text = "User Login:";
			passwordLabel.AutoSize = true;
			passwordLabel.Location = new Point(32, 81);
			passwordLabel.Name = "label4";
			passwordLabel.Size = new Size(56, 13);
			passwordLabel.TabIndex = 7;
			passwordLabel.Text = "Password:";
			authorizationCheckBox.AutoSize = true;
			authorizationCheckBox.Location = new Point(0, 29);
			authorizationCheckBox.Name = "checkBox1";
			authorizationCheckBox.Size = new Size(125, 17);
			authorizationCheckBox.TabIndex = 4;
			authorizationCheckBox.Text = "Authorization required";
			authorizationCheckBox.UseVisualStyleBackColor = true;
			authorizationCheckBox.CheckedChanged += new EventHandler(OnAuthorizationCheckedChanged);
			addressTextBox.Location = new Point(40, 3);
			addressTextBox.Margin = new Padding(2, 3, 3, 3);
			addressTextBox.Name = "textBox1";
			addressTextBox.Size = new Size(160, 20);
			addressTextBox.TabIndex = 1;
			portTextBox.Location = new Point(238, 3);
			portTextBox.Margin = new Padding(2, 3, 3, 3);
			portTextBox.MaxLength = 6;
			portTextBox.Name = "textBox2";
			portTextBox.RightToLeft = RightToLeft.No;
			portTextBox.Size = new Size(47, 20);
			portTextBox.TabIndex = 3;
			portTextBox.TextChanged += new EventHandler(OnPortTextChanged);
			passwordTextBox.Location = new Point(98, 78);
			passwordTextBox.Margin = new Padding(2, 3, 3, 3);
			passwordTextBox.Name = "textBox3";
			passwordTextBox.PasswordChar = '*';
			passwordTextBox.Size = new Size(187, 20);
			passwordTextBox.TabIndex = 8;
			passwordTextBox.UseSystemPasswordChar = true;
			loginTextBox.Location = new Point(98, 52);
			loginTextBox.Margin = new Padding(2, 3, 3, 3);
			loginTextBox.Name = "textBox4";
			loginTextBox.Size = new Size(187, 20);
			loginTextBox.TabIndex = 6;
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(loginTextBox);
			Controls.Add(passwordTextBox);
			Controls.Add(portTextBox);
			Controls.Add(addressTextBox);
			Controls.Add(authorizationCheckBox);
			Controls.Add(passwordLabel);
			Controls.Add(loginLabel);
			Controls.Add(portLabel);
			Controls.Add(proxyLabel);
			Name = "ProxySettingsControl";
			Size = new Size(285, 98);
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
