/*
 * A modal dialog that lists tasks as "key: value" lines in a combo box and returns the chosen line
 * as a one-entry dictionary. Callers assign TasksWithMO before showing the dialog and read
 * SelectedTaskWithMO after an OK result. The OK and Cancel buttons close the dialog with those
 * results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FSCRLib
{
    public class ChooseOneTaskForm : Form
    {
        private IContainer components;
        private ComboBox comboBox;
        private Button okButton;
        private Button cancelButton;
        private Label descriptionLabel;
        private Label selectLabel;
        private Label warningLabel;
        private Label warningTextLabel;

        public ChooseOneTaskForm()
        {
            this.InitializeComponent();
        }

        public Dictionary<string, string> TasksWithMO
        {
            set
            {
                this.comboBox.Items.Clear();
                // Each pair becomes one line: key "abc" with value "Copy" shows as "abc: Copy".
                // The first line is then preselected, so an item is selected whenever the list is
                // non-empty.
                foreach (string key in value.Keys)
                {
                    string guid = key;
                    this.comboBox.Items.Add(string.Format("{0}: {1}", (object)guid, (object)value[guid]));
                }
                if (this.comboBox.Items.Count <= 0)
                    return;
                this.comboBox.SelectedIndex = 0;
            }
        }

        public Dictionary<string, string> SelectedTaskWithMO
        {
            get
            {
                // The split happens at the first ':' only, so "abc: x:y" gives key "abc" and value
                // "x:y". A selected item is required, because SelectedItem is dereferenced
                // directly.
                string[] strArray = this.comboBox.SelectedItem.ToString().Split(new char[1]
                {
          ':'
                }, 2);
                return new Dictionary<string, string>()
        {
          {
            strArray[0].Trim(),
            strArray[1].Trim()
          }
        };
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ChooseOneTaskForm));
            this.comboBox = new ComboBox();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.descriptionLabel = new Label();
            this.selectLabel = new Label();
            this.warningLabel = new Label();
            this.warningTextLabel = new Label();
            this.SuspendLayout();
            this.comboBox.FormattingEnabled = true;
            this.comboBox.Location = new Point(12, 75);
            this.comboBox.Name = "comboBox";
            this.comboBox.Size = new Size(341, 21);
            this.comboBox.TabIndex = 2;
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(197, 144);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 5;
            this.okButton.Text = "";
            this.okButton.UseVisualStyleBackColor = true;
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(278, 144);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 6;
            this.cancelButton.Text = "";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.descriptionLabel.Location = new Point(9, 9);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new Size(349, 44);
            this.descriptionLabel.TabIndex = 0;
            this.descriptionLabel.Text = "";
            this.selectLabel.AutoSize = true;
            this.selectLabel.Location = new Point(9, 59);
            this.selectLabel.Name = "selectLabel";
            this.selectLabel.Size = new Size(137, 13);
            this.selectLabel.TabIndex = 1;
            this.selectLabel.Text = "";
            this.warningLabel.AutoSize = true;
            this.warningLabel.ForeColor = Color.Red;
            this.warningLabel.Location = new Point(12, 106);
            this.warningLabel.Name = "warningLabel";
            this.warningLabel.Size = new Size(74, 13);
            this.warningLabel.TabIndex = 3;
            this.warningLabel.Text = "";
            this.warningTextLabel.Location = new Point(92, 106);
            this.warningTextLabel.Name = "warningTextLabel";
            this.warningTextLabel.Size = new Size(269, 31);
            this.warningTextLabel.TabIndex = 4;
            this.warningTextLabel.Text = "";
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(365, 177);
            this.Controls.Add(this.warningTextLabel);
            this.Controls.Add(this.warningLabel);
            this.Controls.Add(this.selectLabel);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.comboBox);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "ChooseOneTaskForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
