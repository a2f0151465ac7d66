/*
 * A small fixed-size dialog with a marquee progress bar, a description label set through the
 * write-only DescriptionText, and a Cancel button.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace PrivaLio.BackgroundWork
{
    public class WaitProgressBarForm : Form
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IContainer components;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Label labelDescription;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ProgressBar progressBar;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Button buttonCancel;

        public WaitProgressBarForm()
        {
            this.InitializeComponent();
        }

        public string DescriptionText
        {
            set
            {
                this.labelDescription.Text = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The marquee style animates without a value, so no progress amount is ever set. The
        /// Cancel button starts disabled, and ControlBox false removes the title-bar buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelDescription = new Label();
            this.progressBar = new ProgressBar();
            this.buttonCancel = new Button();
            SuspendLayout();
            this.labelDescription.AutoSize = true;
            this.labelDescription.Location = new Point(12, 11);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new Size(70, 13);
            this.labelDescription.TabIndex = 0;
            this.labelDescription.Text = "DescInfo goes here";
            this.progressBar.Location = new Point(15, 30);
            this.progressBar.MarqueeAnimationSpeed = 20;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(351, 23);
            this.progressBar.Style = ProgressBarStyle.Marquee;
            this.progressBar.TabIndex = 1;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Enabled = false;
            this.buttonCancel.Location = new Point(291, 76);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.AcceptButton = this.buttonCancel;
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(378, 111);
            this.ControlBox = false;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.labelDescription);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WaitProgressBarForm";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Execute";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
