using System;
using System.Drawing;
using System.Windows.Forms;

namespace Ellavan.PEA.Library
{
	public class PenTemplateEditor : Form
	{
		private string FStrTemplatePath;
		private CTaskInfo FTaskInfo;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private Button BProcessUsers;
		private Button button1;
		private TextBox tbText;
		private Label label1;
		private Button BTest_SPN;

		public PenTemplateEditor(CTaskInfo ti, string templatePath)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			FStrTemplatePath = templatePath;
			FTaskInfo = ti;
			Load_Template();
		}
		private void Load_Template()
		{
			try
			{
				using(var file = new System.IO.StreamReader(FStrTemplatePath))
				{
					tbText.Text = file.ReadToEnd();
				}
			}
			catch (Exception ex)
			{
				tbText.Text = string.Empty;
				string message = string.Format("FTK failed to load template {0}. {1}", FStrTemplatePath, ex);
				System.Diagnostics.Trace.TraceError(message);
				return;
			}
		}
		private void Save_Template(string strTemplateFileName)
		{
			try
			{
				using(var file = new System.IO.StreamWriter(strTemplateFileName))
				{
					file.Write(tbText.Text);
				}
			}
			catch (Exception ex)
			{
				string message = "FTK failed to save test template. " + ex;
				System.Diagnostics.Trace.TraceError(message);
				return;
			}
		}
		private void BProcessUsers_Click(object sender, System.EventArgs e)
		{
			Save_Template(FStrTemplatePath);
			DialogResult = DialogResult.OK;
		}
		private void Test_SPN_Click(object sender, EventArgs e)
		{
			// Create temp file
			string strTempFileName = FStrTemplatePath + System.Guid.NewGuid().ToString() + ".xml";
			Save_Template(strTempFileName);
			this.Cursor = Cursors.WaitCursor;
			try
			{
				ProcessOneTemplate(FTaskInfo, strTempFileName);
			}
			catch (Exception ex)
			{
				string message = "Error in processing template: " + ex;				
				System.Diagnostics.Trace.TraceError(message);
				System.Windows.Forms.MessageBox.Show(ex.Message, ResourceStrings.GetLocalizedString38(), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
			// Delete temp file
			if (System.IO.File.Exists(strTempFileName))
				System.IO.File.Delete(strTempFileName);
		}		
		private void InitRegistry()
		{
			Cursor = Cursors.WaitCursor;
			
			object loggingType = HelperFunc.GetRegistryValue("LoggingType");
			if (loggingType != null)
			{
				int intVal;
				if (int.TryParse(loggingType.ToString(), out intVal))
				{
					Program.TraceLevel = intVal;
				}
			}
		}
		/// <summary>
		/// Process one template and send raport via by email
		/// </summary>
		/// <param name="ti">Task Info</param>
		/// <param name="templatePath">Template path</param>
		private void ProcessOneTemplate(CTaskInfo ti, string templatePath)
		{
            TemplateEditorTestOptionsForm f = new TemplateEditorTestOptionsForm(false);
            if (f.ShowDialog() == DialogResult.Cancel) return;

            CExpPassFinder expPassFinder;
            expPassFinder = new CExpPassFinder();
            System.Collections.ArrayList userList = new System.Collections.ArrayList();
            System.Collections.ArrayList spnsList = new System.Collections.ArrayList();
            bool bMaxPwdAgeAvailable = true;
            string strDomainPath = ResourceStringLoader.GetString(1030563243) + ti.StrDomainName;
            System.DirectoryServices.DirectorySearcher searcher = new System.DirectoryServices.DirectorySearcher(
                string.IsNullOrEmpty(ti.Credentials.Login)
                    ? new System.DirectoryServices.DirectoryEntry((string)null)
                    : new System.DirectoryServices.DirectoryEntry(strDomainPath, ti.Credentials.Login, ti.Credentials.Password));
            TimeSpan maxPwdAge = default(TimeSpan);
            try
            {
                maxPwdAge = expPassFinder.GetMaxPwdAge(ti);
            }
            catch (Exception ex)
            {
                if (!ex.Message.Contains(ResourceStrings.GetLocalizedString61()))
                    throw;
                bMaxPwdAgeAvailable = false;
            }
            string strFilter = ResourceStringLoader.GetString(1030561252) + f.tbAccName.Text + ResourceStringLoader.GetString(1030561233);
            searcher.PageSize = 1000;
            searcher.ClientTimeout = new TimeSpan(0, 0, Convert.ToInt32(expPassFinder.NSearchTimeout));
            expPassFinder.Pbar = null;
            InitRegistry();

            System.Collections.Generic.List<SUserInfo> foundUsers;
            System.Collections.Hashtable foundTable;
            // Get user list
            if (expPassFinder.DoQuery(strFilter, searcher, maxPwdAge, ti, ref userList, ref spnsList, new string[] { templatePath }, out foundTable, out foundUsers) && userList.Count > 0)
            {
                if (!bMaxPwdAgeAvailable)
                {
                    ((SUserInfo)userList[0]).MProps.Remove(ResourceStringLoader.GetString(1030562164));
                }
                Program.MbFullVersion = true;
                if (f.cbWeb.Checked)
                {
                    string strTempFileFullPath = Environment.GetEnvironmentVariable(ResourceStringLoader.GetString(1030561192)) + ResourceStringLoader.GetString(1030561214);
                    using (var file = new System.IO.StreamWriter(strTempFileFullPath))
                    {
                        file.Write(CMailer.CreateUserReport(templatePath, (SUserInfo)userList[0], ti, Environment.UserName, !ti.SendSms));
                    }
                    System.Diagnostics.Process.Start(strTempFileFullPath);
                }
                if (f.cbMail.Checked)
                {
                    CMailer m = new CMailer(new Ellavan.PEA.Library.Events.EmptyEventWriter());
                    m.SendMailToUsers(ti, userList, templatePath);
                    if (m.StrSentErrors.Count > 0)
                    {
                        System.Windows.Forms.MessageBox.Show(this, m.StrSentErrors[0], ResourceStrings.GetLocalizedString38(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    m.StrSentErrors.Clear();
                    return;
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(this, ResourceStrings.GetLocalizedString36(), ResourceStrings.GetLocalizedString38(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PenTemplateEditor));
            this.BProcessUsers = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.tbText = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.BTest_SPN = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // BProcessUsers
            // 
            resources.ApplyResources(this.BProcessUsers, "BProcessUsers");
            this.BProcessUsers.Name = "BProcessUsers";
            this.BProcessUsers.UseVisualStyleBackColor = true;
            this.BProcessUsers.Click += new System.EventHandler(this.BProcessUsers_Click);
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // tbText
            // 
            this.tbText.AcceptsReturn = true;
            resources.ApplyResources(this.tbText, "tbText");
            this.tbText.Name = "tbText";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // BTest_SPN
            // 
            resources.ApplyResources(this.BTest_SPN, "BTest_SPN");
            this.BTest_SPN.Name = "BTest_SPN";
            this.BTest_SPN.UseVisualStyleBackColor = true;
            this.BTest_SPN.Click += new System.EventHandler(this.Test_SPN_Click);
            // 
            // PenTemplateEditor
            // 
            this.AcceptButton = this.BProcessUsers;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button1;
            this.Controls.Add(this.BTest_SPN);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tbText);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.BProcessUsers);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PenTemplateEditor";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
		#endregion
	}
}
