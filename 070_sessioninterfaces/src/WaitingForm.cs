using System;
using System.Drawing;
using System.Windows.Forms;

namespace sessioninterfaces
{
    /// <summary>
    /// A modal wait dialog. It cannot be closed by Alt+F4, and its cancel button starts hidden.
    /// </summary>
    public class WaitingForm : Form
    {
        private bool altF4Pressed = false;
        private System.ComponentModel.IContainer components;
        private Label titleLabel;
        private Button cancelButton;
        private TextBox descriptionTextBox;

        public WaitingForm()
        {
            this.InitializeComponent();
        }

        public string DescriptionText
        {
            get
            {
                return this.descriptionTextBox.Text;
            }
            set
            {
                this.descriptionTextBox.Text = value;
            }
        }

        /// <summary>
        /// The handlers are attached straight to the cancel button's Click event.
        /// </summary>
        public event System.EventHandler CancelClicked
        {
            add
            {
                this.cancelButton.Click += value;
            }
            remove
            {
                this.cancelButton.Click -= value;
            }
        }

        public event FormClosingEventHandler ClosingForm
        {
            add
            {
                FormClosing += value;
            }
            remove
            {
                FormClosing -= value;
            }
        }

        /// <summary>
        /// Setting this to true shrinks the text box by 20 every time, even if it is already shown.
        /// </summary>
        public bool ShowCancel
        {
            get
            {
                return this.cancelButton.Visible;
            }
            set
            {
                this.cancelButton.Visible = value;
                // Focus is called even when the button is being hidden.
                this.cancelButton.Focus();
                if (value)
                {
                    this.descriptionTextBox.Height -= 20;
                }
            }
        }

        /// <summary>
        /// KeyPreview lets this key handler see Alt+F4 before the child controls receive it.
        /// </summary>
        private void WaitingForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Alt && e.KeyCode == System.Windows.Forms.Keys.F4)
            {
                // Read and then cleared by the FormClosing handler that InitializeComponent
                // attaches.
                this.altF4Pressed = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WaitingForm));
            this.titleLabel = new System.Windows.Forms.Label();
            this.cancelButton = new System.Windows.Forms.Button();
            this.descriptionTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            this.titleLabel.AutoSize = true;
            this.titleLabel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.titleLabel.Location = new System.Drawing.Point(80, 10);
            this.titleLabel.Name = "label1";
            this.titleLabel.Size = new System.Drawing.Size(96, 21);
            this.titleLabel.TabIndex = 3;
            this.titleLabel.Text = "Please wait...";
            this.cancelButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(217, 78);
            this.cancelButton.Margin = new System.Windows.Forms.Padding(0);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 0;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Visible = false;
            this.descriptionTextBox.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.descriptionTextBox.Location = new System.Drawing.Point(84, 34);
            this.descriptionTextBox.Multiline = true;
            this.descriptionTextBox.Name = "PleaseWaitText";
            this.descriptionTextBox.ReadOnly = true;
            this.descriptionTextBox.ScrollBars = ScrollBars.Vertical;
            this.descriptionTextBox.Size = new System.Drawing.Size(207, 53);
            this.descriptionTextBox.TabIndex = 4;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(302, 111);
            this.ControlBox = false;
            this.Controls.Add(this.descriptionTextBox);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.titleLabel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = (System.Drawing.Icon)(resources.GetObject("$this.Icon"));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WaitingForm";
            this.Padding = new System.Windows.Forms.Padding(11);
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Waiting";
            this.FormClosing += new FormClosingEventHandler((object sender, FormClosingEventArgs e) =>
            {
                if (altF4Pressed)
                {
                    if (e.CloseReason == CloseReason.UserClosing)
                    {
                        e.Cancel = true;
                    }
                    altF4Pressed = false;
                }
            });
            this.KeyDown += new KeyEventHandler(this.WaitingForm_KeyDown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
