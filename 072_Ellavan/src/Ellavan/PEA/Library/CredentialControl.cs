/*
 * Shows a check box plus login and password fields for entering optional credentials. The Creds
 * property converts between these controls and a Credentials object. UpdateControlState enables
 * the two text fields only while the check box is ticked, and it runs both when the box is toggled
 * and when Creds is assigned.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Ellavan.PEA.Library
{
    /// <summary>
    /// Credential Control
    /// </summary>
    public class CredentialControl : UserControl
    {
        private IContainer components;
        private CheckBox chboxUseCreds;
        private TextBox fldLogin;
        private TextBox fldPass;
        private Label lblLogin;
        private Label lblPassword;
        private Label lblCaption;
        private Label lblSeparator;

        /// <summary>
        /// Initializes a new instance of the <see cref="CredentialControl"/> class.
        /// </summary>
        public CredentialControl()
        {
            // Creates the child controls and wires the check box handler, so this must run before
            // Creds is used.
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the creds.
        /// </summary>
        /// <value>
        /// The creds
        /// </value>
        public Credentials Creds
        {
            get
            {
                // Each read builds a new Credentials object from the current field texts. Changing
                // the returned object does not update the control.
                var retVal = new Credentials
                                                  {
                                                      Login = this.fldLogin.Text,
                                                      Password = fldPass.Text,
                                                      UseCreds = chboxUseCreds.Checked
                                                  };

                return retVal;
            }

            set
            {
                // A null value throws here, since its members are read directly.
                this.fldLogin.Text = value.Login;
                this.fldPass.Text = value.Password;
                this.chboxUseCreds.Checked = value.UseCreds;
                // CheckedChanged fires only when Checked actually changes. This call keeps the
                // enabled state correct when the assigned UseCreds equals the current state.
                this.UpdateControlState();
            }
        }

        #region Public Methods

        /// <summary>
        /// Selects the PWF field.
        /// </summary>
        public void SelectPwfField()
        {
            // Despite the method name, focus goes to the login field.
            this.fldLogin.Select();
        }

        /// <summary>
        /// Handles the CheckedChanged event of the chboxUseCreds control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void chboxUseCreds_CheckedChanged( object sender, EventArgs e )
        {
            this.UpdateControlState();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Updates the control state.
        /// </summary>
        private void UpdateControlState()
        {
            // For example, unticking the box disables both text fields, but it keeps their text,
            // which Creds still returns.
            var state = this.chboxUseCreds.Checked;
            this.fldPass.Enabled = state;
            this.fldLogin.Enabled = state;
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && components != null )
            {
                components.Dispose();
            }
            // The base call disposes the child controls added in InitializeComponent.
            base.Dispose( disposing );
        }

        /// <summary>
        /// Initializes the child controls.
        /// </summary>
        private void InitializeComponent()
        {
            this.chboxUseCreds = new CheckBox();
            this.fldLogin = new TextBox();
            this.fldPass = new TextBox();
            this.lblLogin = new Label();
            this.lblPassword = new Label();
            this.lblCaption = new Label();
            this.lblSeparator = new Label();
            this.SuspendLayout();
            // 
            // chboxUseCreds
            // 
            this.chboxUseCreds.Location = new Point( 23, 16 );
            this.chboxUseCreds.Name = ResourceStringLoader.GetString( 1030555945 );
            this.chboxUseCreds.Size = new Size( 298, 51 );
            this.chboxUseCreds.TabIndex = 0;
            this.chboxUseCreds.Text = ResourceStringLoader.GetString( 1030555960 );
            this.chboxUseCreds.UseVisualStyleBackColor = true;
            this.chboxUseCreds.CheckedChanged += new EventHandler( this.chboxUseCreds_CheckedChanged );
            // 
            // fldLogin
            // 
            this.fldLogin.Location = new Point( 83, 73 );
            this.fldLogin.Name = ResourceStringLoader.GetString( 1030556383 );
            this.fldLogin.Size = new Size( 239, 20 );
            this.fldLogin.TabIndex = 1;
            // 
            // fldPass
            // 
            this.fldPass.Location = new Point( 83, 96 );
            this.fldPass.Name = ResourceStringLoader.GetString( 1030556369 );
            this.fldPass.Size = new Size( 239, 20 );
            this.fldPass.TabIndex = 2;
            this.fldPass.UseSystemPasswordChar = true;
            // 
            // lblLogin
            // 
            this.lblLogin.AutoSize = true;
            this.lblLogin.Font = new Font( ResourceStringLoader.GetString( 1030556320 ), 8.25f );
            this.lblLogin.Location = new Point( 20, 76 );
            this.lblLogin.Name = ResourceStringLoader.GetString( 1030556293 );
            this.lblLogin.Size = new Size( 58, 13 );
            this.lblLogin.TabIndex = 3;
            this.lblLogin.Text = ResourceStringLoader.GetString( 1030556310 );
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new Point( 20, 99 );
            this.lblPassword.Name = ResourceStringLoader.GetString( 1030556262 );
            this.lblPassword.Size = new Size( 56, 13 );
            this.lblPassword.TabIndex = 4;
            this.lblPassword.Text = ResourceStringLoader.GetString( 1030556276 );
            // 
            // lblCaption
            // 
            this.lblCaption.AutoSize = true;
            this.lblCaption.Font = new Font( ResourceStringLoader.GetString( 1030556320 ), 8.25f, FontStyle.Regular, GraphicsUnit.Point, ( (byte)( 204 ) ) );
            this.lblCaption.Location = new Point( -3, 0 );
            this.lblCaption.Name = ResourceStringLoader.GetString( 1030556228 );
            this.lblCaption.Size = new Size( 128, 13 );
            this.lblCaption.TabIndex = 11;
            this.lblCaption.Text = ResourceStringLoader.GetString( 1030556247 );
            // 
            // lblSeparator
            // 
            this.lblSeparator.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblSeparator.BorderStyle = BorderStyle.Fixed3D;
            this.lblSeparator.Location = new Point( 53, 7 );
            this.lblSeparator.Name = ResourceStringLoader.GetString( 1030556217 );
            this.lblSeparator.Size = new Size( 269, 1 );
            this.lblSeparator.TabIndex = 12;
            this.lblSeparator.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // CredentialControl
            // 
            this.AutoScaleDimensions = new SizeF( 6f, 13f );
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add( this.lblCaption );
            this.Controls.Add( this.lblSeparator );
            this.Controls.Add( this.lblPassword );
            this.Controls.Add( this.lblLogin );
            this.Controls.Add( this.fldPass );
            this.Controls.Add( this.fldLogin );
            this.Controls.Add( this.chboxUseCreds );
            this.Name = ResourceStringLoader.GetString( 1030556172 );
            this.Size = new Size( 324, 119 );
            this.ResumeLayout( false );
            this.PerformLayout();
        }
    }
}
