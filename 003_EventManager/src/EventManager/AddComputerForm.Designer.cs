using System.Collections.Generic;

namespace EventManager
{
   public class AddComputerForm : System.Windows.Forms.Form
   {
      private readonly List<string> _disallowedNames;
      private System.Windows.Forms.Button m_btnCancel;
      private System.Windows.Forms.Button m_btnOK;
      private System.Windows.Forms.TextBox m_edName;
      private System.Windows.Forms.Label m_lblComment;
      private System.Windows.Forms.Label label2;

      /// <summary>
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.IContainer components = null;

      public AddComputerForm(List<string> disallowedNames)
      {
         InitializeComponent();
         _disallowedNames = disallowedNames;
      }

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            if (components != null)
            {
               components.Dispose();
            }
         }
         base.Dispose(disposing);
      }

      #region Windows Form Designer generated code

      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddComputerForm));
         this.m_btnCancel = new System.Windows.Forms.Button();
         this.m_btnOK = new System.Windows.Forms.Button();
         this.m_edName = new System.Windows.Forms.TextBox();
         this.m_lblComment = new System.Windows.Forms.Label();
         this.label2 = new System.Windows.Forms.Label();
         this.SuspendLayout();

         // btnCancel
         this.m_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
         this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this.m_btnCancel.Location = new System.Drawing.Point(272, 111);
         this.m_btnCancel.Name = "m_btnCancel";
         this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
         this.m_btnCancel.TabIndex = 2;
         this.m_btnCancel.Text = "Cancel";
         this.m_btnCancel.UseVisualStyleBackColor = true;

         // btnOK
         this.m_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
         this.m_btnOK.Location = new System.Drawing.Point(191, 111);
         this.m_btnOK.Name = "m_btnOK";
         this.m_btnOK.Size = new System.Drawing.Size(75, 23);
         this.m_btnOK.TabIndex = 1;
         this.m_btnOK.Text = "OK";
         this.m_btnOK.UseVisualStyleBackColor = true;
         this.m_btnOK.Click += new System.EventHandler((object s, System.EventArgs ev) =>
         {
            if (CheckName())
            {
               DialogResult = System.Windows.Forms.DialogResult.OK;
               Close();
            }
         });

         // m_edName
         this.m_edName.Location = new System.Drawing.Point(13, 33);
         this.m_edName.Name = "m_edName";
         this.m_edName.Size = new System.Drawing.Size(334, 20);
         this.m_edName.TabIndex = 0;

         // label1
         this.m_lblComment.Location = new System.Drawing.Point(10, 65);
         this.m_lblComment.Name = "label1";
         this.m_lblComment.Size = new System.Drawing.Size(339, 45);
         this.m_lblComment.TabIndex = 3;
         this.m_lblComment.Text = "You can add individual computers or entire domains. To add all computers in a doma" +
            "in as a single item, enter the domain name in the format \"domain\". Do not use \"\\" +
            "\\servername\" or \"servername.domain\" format.";

         // label2
         this.label2.AutoSize = true;
         this.label2.Location = new System.Drawing.Point(10, 17);
         this.label2.Name = "label2";
         this.label2.Size = new System.Drawing.Size(317, 13);
         this.label2.TabIndex = 5;
         this.label2.Text = "Enter the computer name (without the \"\\\\\" prefix) or the domain name to be added";

         // AddForm
         this.AcceptButton = this.m_btnOK;
         this.CancelButton = this.m_btnCancel;
         this.ClientSize = new System.Drawing.Size(359, 146);
         this.Controls.Add(this.label2);
         this.Controls.Add(this.m_lblComment);
         this.Controls.Add(this.m_edName);
         this.Controls.Add(this.m_btnOK);
         this.Controls.Add(this.m_btnCancel);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "AddForm";
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
         this.Text = "Add Computer";
         this.ResumeLayout(false);
         this.PerformLayout();
      }
      #endregion
   
      public string ComputerName
      {
         get
         {
            return m_edName.Text;
         }
      }

      private bool CheckName()
      {
         m_edName.Text = m_edName.Text.Trim();
         if (string.IsNullOrEmpty(m_edName.Text))
         {
            System.Windows.Forms.MessageBox.Show(Messages.GetMessage001(), ResourceStrings.GetString07(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
            return false;
         }

         if (_disallowedNames.Contains(m_edName.Text))
         {
            System.Windows.Forms.MessageBox.Show(Messages.GetMessage029(), ResourceStrings.GetString07(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
            return false;
         }

         return true;
      }
   }
}
