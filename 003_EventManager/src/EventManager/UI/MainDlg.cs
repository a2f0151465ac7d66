/*
 * Edits one task's settings in a modal dialog. The constructor copies a TaskInfo into the
 * controls: either a fresh default task prefilled from the common SMTP settings, or an existing
 * task whose credentials come from the legacy store. btnOK_Click copies the controls back in a
 * fixed order: admin check, the caller's CheckFuncs against a scratch copy, field validation, then
 * SaveData into m_TaskInfo. After that it writes the credentials, the per-profile database
 * settings in the registry, the scheduled task, the task itself and its rules. Each scope list row
 * keeps its DiscoverySharedObject in Tag, and FillSharedObjectList reads the objects back from
 * there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ELMLib;
using ELMLib.Configuration;
using ELMLib.Forms;
using ELMLib.Helpers;
using Microsoft.Win32;
using PrivaLio;
using PrivaLio.Controls;
using PELVEVO = sessioninterfaces;

namespace EventManager.UI
{
	public partial class MainDlg : Form
	{
		/// <summary>
		/// Task being edited, assigned once in the constructor after a default task is created for
		/// a null argument; SaveData writes into it only after every check in btnOK_Click has
		/// passed.
		/// </summary>
		private readonly TaskInfo m_TaskInfo;

		/// <summary>
		/// Used to build default TaskInfo instances, both for a new task and for the scratch copy
		/// in SavePermitted.
		/// </summary>
		private readonly ConfigServerCommonConfiguration m_csCommonConfig;
		/// <summary>
		/// Read once in the constructor; an empty SQLServer keeps the write-to-database option
		/// unchecked and disabled.
		/// </summary>
		private readonly SQLReportingSettings currentSQLReportingSettings;

		/// <summary>
		/// Folder and file name last chosen in CallBrowse; combined to preset the next file dialog
		/// and replaced after each confirmed choice.
		/// </summary>
		private string defOutputFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		private string sFileName = EncodedStringTable.GetString(-1020388228);
		/// <summary>
		/// Last accepted text of tbSMTPPort; tbSMTPPort_TextChanged restores it when new text does
		/// not parse or is out of range.
		/// </summary>
		private string sPort = Messages.GetMessage018();
		/// <summary>
		/// Last accepted text of tbPageRetention, restored by its TextChanged handler on invalid
		/// input.
		/// </summary>
		private string iImportInterval = ResourceStrings.GetString16();

		/// <summary>
		/// Set only when the constructor receives an existing task; keeps tbTitle disabled even
		/// when EnableAllControls(true) runs, because the title becomes the Profile that names the
		/// registry settings and rule folder.
		/// </summary>
		private readonly bool isTaskToEdit = false;

		/// <summary>
		/// Joins recipient addresses into tbMailReceive in the constructor and splits them back in
		/// SaveData.
		/// </summary>
		public static string SEPARATOR = CmdLineParser.SEPARATOR;

		/// <summary>
		/// Caller-supplied checks; each receives a candidate TaskInfo and rejects it by throwing,
		/// and the exception message is shown to the user.
		/// </summary>
		public List<Action<TaskInfo>> CheckFuncs = new List<Action<TaskInfo>>();

		public TaskInfo TaskInfo { get { return m_TaskInfo; } }

		/// <summary>
		/// Adds a row only for objects whose platform ID is 4 and whose source is one of four known
		/// types; anything else is skipped without notice. The second column is the platform name,
		/// with a details string appended between two separator strings when one applies, and the
		/// object itself goes into Tag.
		/// </summary>
		private void FillScopeList(sessioninterfaces.ComputerCollectionTypes.DiscoverySharedObject o)
		{
			if (o.Platform.ID != 4)
				return;

			string source=o.Source.ToString();
			string platform=o.Platform.Name;
			string details=null;
			if (o.Source is sessioninterfaces.ComputerCollectionTypes.IPRangeSource)
				{
				details=EncodedStringTable.GetString(-1020388306);			
				}
			else if (o.Source is sessioninterfaces.ComputerCollectionTypes.ComputerNameSource)
			{
				// Computer-name sources get empty details, so their platform name is shown alone.
				details=string.Empty;			
			}
			else if (o.Source is sessioninterfaces.ComputerCollectionTypes.ADContainerSource)
			{
				details=EncodedStringTable.GetString(-1020388321);			
			}
			else if (o.Source is sessioninterfaces.ComputerCollectionTypes.FilePathSource)
			{
				details=EncodedStringTable.GetString(-1020388098);
			}
			else
			{
				return;
			}
			if (!string.IsNullOrEmpty(details))
			{
				platform=platform+EncodedStringTable.GetString(-1020388125)+details+EncodedStringTable.GetString(-1020372420);
			}
			ListViewItem item = new ListViewItem(source);
			item.SubItems.Add(new ListViewItem.ListViewSubItem(item, platform));
			item.Tag = o;
			scopeList.Items.Add(item);
		}

		/// <summary>
		/// Dependent controls also need their own condition: tbTitle needs a new task,
		/// btnRemoveScope a selection, the SMTP credential fields chkUseAuth, implicit TLS
		/// chkUseTLS, and the database controls a configured SQL server plus chkEnableWrintToDB.
		/// For example, bEnable true with chkUseAuth unchecked leaves the user name and password
		/// fields disabled.
		/// </summary>
		protected void EnableAllControls(bool bEnable)
		{
			lbTitle.Enabled = bEnable;
			tbTitle.Enabled = !isTaskToEdit & bEnable;
			lbMailReceive.Enabled = bEnable;
			tbMailReceive.Enabled = bEnable;
			btnChangeUserAccount.Enabled = bEnable;
			btnAddScope.Enabled = bEnable;
			scopeList.Enabled = bEnable;
			btnRemoveScope.Enabled = scopeList.SelectedItems.Count > 0 & bEnable;
			lbScopeInfo.Enabled = bEnable;
			btnEditFiltersByAction.Enabled = bEnable;
			lbService.Enabled = bEnable;
			btnAddRules.Enabled = bEnable;
			lbSrcAccount.Enabled = bEnable;
			lbSMTPServer.Enabled = lbSMTPPort.Enabled = lbMailSend.Enabled =
						 tbSMTPServer.Enabled = tbSMTPPort.Enabled = tbMailSend.Enabled = btnTestSmtp.Enabled = bEnable;
			chkUseAuth.Enabled = bEnable;
			lbSMTPUserName.Enabled = lbSMTPPassword.Enabled = tbSMTPUserName.Enabled = tbSMTPPassword.Enabled = bEnable && chkUseAuth.Checked;
			chkUseTLS.Enabled = bEnable;
			chkUseTLSImplicit.Enabled = bEnable && chkUseTLS.Checked;
			chkCheckAgents.Enabled = hlp_CheckAgents.Enabled = bEnable;
			lbTime.Enabled = dtpTime.Enabled = bEnable;
			chkEnableWrintToDB.Enabled = bEnable && !string.IsNullOrEmpty(currentSQLReportingSettings.SQLServer);
			chkWriteDesc.Enabled = bEnable && chkEnableWrintToDB.Checked;
			lbRetentionDays.Enabled = lbPageRetention.Enabled = tbPageRetention.Enabled = bEnable && chkEnableWrintToDB.Checked;
		}

		private void chkEnable_CheckedChanged(object sender, EventArgs e)
		{
			EnableAllControls(chkEnable.Checked);
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			// The dialog closes only on a Yes answer; DialogResult is not set here.
			if (DialogResult.Yes != MessageBox.Show(Messages.GetMessage090(), Messages.GetMessage020(), MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
				return;
			Close();
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// Administrator rights are checked first, so a non-admin user gets no other validation
			// messages.
			if (!IsOperationPermitted())
				return;

			if (!SavePermitted())
				return;

			if (!IsValueValid())
				return;

			// Only now is the real task changed; every earlier step worked on controls or a
			// scratch copy.
			SaveData(m_TaskInfo);
			// Account credentials are stored apart from the task, keyed by MoGuid, and the
			// constructor reads them back from there for an existing task.
			ConfigurationHelper.SaveCredentialsToLegacyRoot(m_TaskInfo.MoGuid, tbUN.Text,  tbPassword.Text);

			// The key depends on the process bitness (IntPtr.Size == 8) and the profile; the two
			// flags are stored as 1 or 0, and retention as an integer that
			// tbPageRetention_TextChanged keeps numeric.
			using (RegistryKey databaseSettings = RegistryHelper.GetDatabaseSettingsRegistryKey(IntPtr.Size == 8, m_TaskInfo.Profile))
			{
				databaseSettings.SetValue(EncodedStringTable.GetString(-1020388118), chkEnableWrintToDB.Checked ? 1 : 0);
				databaseSettings.SetValue(EncodedStringTable.GetString(-1020388155), chkWriteDesc.Checked ? 1 : 0);
				databaseSettings.SetValue(EncodedStringTable.GetString(-1020371539), Convert.ToInt32(tbPageRetention.Text));
			}


			// The scheduled task is named from MoGuid and updated with the enabled flag and a
			// command line generated from the task.
			ScheduledTasksWraper.UpdateTask(Helper.GetScheduledTaskName(m_TaskInfo.MoGuid), sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(m_TaskInfo.Profile), m_TaskInfo.Enabled, CmdLineParser.GenerateCmdLine(m_TaskInfo));
			m_TaskInfo.Save();

			// The rule folder path is rebuilt from Profile here, since SaveData may have just set
			// a new Profile from the title; fillPlatformsCombo sets the same path only for a task
			// without rules.
			m_TaskInfo.RuleCollection.FolderPath = Path.Combine(Path.Combine(ProductInfo.GetProductInfo().LocalStorage, EncodedStringTable.GetString(-1020388163)), m_TaskInfo.Profile);
			m_TaskInfo.RuleCollection.SaveAll();

			if (m_TaskInfo.Enabled)
				MessageBox.Show(Messages.GetMessage086(), Messages.GetMessage020(), MessageBoxButtons.OK, MessageBoxIcon.Information);
			else
				MessageBox.Show(Messages.GetMessage085(), Messages.GetMessage020(), MessageBoxButtons.OK, MessageBoxIcon.Information);

			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Rebuilds the list from the row tags in display order, so an empty scope list leaves the
		/// task with no shared objects.
		/// </summary>
		private void FillSharedObjectList(TaskInfo ti)
		{
			ti.SharedObjectList.Clear();
			foreach (ListViewItem item in scopeList.Items)
			{
				ti.SharedObjectList.Add((PELVEVO.ComputerCollectionTypes.DiscoverySharedObject)item.Tag);
			}
		}

		/// <summary>
		/// Copies control values into ti without checking them. The port goes through int.Parse,
		/// and recipients are split on any character of SEPARATOR with empty entries dropped, so
		/// repeated separators add no blank addresses.
		/// </summary>
		private void SaveData(TaskInfo ti)
		{
			ti.Enabled = chkEnable.Checked;
			ti.Profile = sessioninterfaces.Shared_Methods.ConvertNormalToEncodedManObjName(tbTitle.Text);
			FillSharedObjectList(ti);
			ti.SmtpSettings.Emails = new List<string>(tbMailReceive.Text.Split(SEPARATOR.ToCharArray(),StringSplitOptions.RemoveEmptyEntries));

			ti.SmtpSettings.Server = tbSMTPServer.Text;
			ti.SmtpSettings.Port = int.Parse(tbSMTPPort.Text);
			ti.SmtpSettings.From = tbMailSend.Text.Trim();
			ti.SmtpSettings.UseAuthentication = chkUseAuth.Checked;
			ti.SmtpSettings.Login = tbSMTPUserName.Text;
			ti.SmtpSettings.Password = tbSMTPPassword.Text;
			ti.SmtpSettings.UseSSL = chkUseTLS.Checked;
			ti.SmtpSettings.UseSSLImplicit = chkUseTLSImplicit.Checked;
			ti.UseAgents = chkCheckAgents.Checked;
			// Only the time of day is kept; the constructor rebuilds the picker value by adding it
			// to MinDate.
			ti.DailyReportTime = dtpTime.Value.TimeOfDay;
		}

		/// <summary>
		/// check data.
		/// </summary>
		/// <returns></returns>
		private bool SavePermitted()
		{
			// The checks see a scratch default task filled from the controls, so they cannot
			// change m_TaskInfo. Every check runs even after one fails, so each failing check
			// shows its own error box.
			bool bPermitted = true;
			TaskInfo toTestCheckFuncs = TaskInfo.Default(m_csCommonConfig);
			SaveData(toTestCheckFuncs);
			foreach (Action<TaskInfo> checkFunc in CheckFuncs)
			{
				try
				{
					checkFunc(toTestCheckFuncs);
				}
				catch (Exception ex)
				{
					bPermitted = false;
					ShowError(ex.Message);
				}
			}

			return bPermitted;
		}

		/// <summary>
		/// The first failing condition decides the message and focus; true is returned only from
		/// the last branch, when IsUserFormatCorrect returns false.
		/// </summary>
		private bool IsValueValid()
		{
			bool bResult = false;

			if ((tbSMTPServer.Text.Length == 0) || (tbSMTPPort.Text.Length == 0))
			{
				ShowError(Messages.GetMessage038());
				// Each empty field is selected in turn, so the last Select wins: with server, port
				// and recipients all empty, the recipients box gets focus. The Email tab is shown
				// afterwards.
				if (tbSMTPServer.Text.Length == 0) tbSMTPServer.Select();
				if (tbSMTPPort.Text.Length == 0) tbSMTPPort.Select();
				if (tbMailReceive.Text.Length == 0) tbMailReceive.Select();

				tabControl.SelectTab(tabEmail);
			}
			else if (String.IsNullOrEmpty(tbTitle.Text.Trim()))
			{
				ShowError(Messages.GetMessage040());
				tbTitle.Select();
			}
			else if (tbTitle.Text.Length > 80)
			{
				ShowError(Messages.GetMessage037());
				tbTitle.Select();
			}
			else
			{
				// A true result here means the user chose to stay and correct the account, so the
				// General tab and user name field are brought forward.
				if (IsUserFormatCorrect())
				{
					tabControl.SelectTab(tabGeneralSettings);
					tbUN.Select();
				}
				else
				{
					bResult = true;
				}
			}

			return bResult;
		}

		/// <summary>
		/// Changing the task and testing its mail are for administrators.
		/// </summary>
		private bool IsOperationPermitted()
		{
			// Shared by btnOK_Click and btnTestSmtp_Click.
			if (AdminAccountClass.IsThisUserAdmin())
				return true;
			ShowError("Administrator rights are required for this operation.");
			return false;
		}

		/// <summary>
		/// Отображает диалоговое окно с информацией об ошибке в конфигурации.
		/// </summary>
		/// <param name="message">текст ошибки</param>
		private void ShowError(string message)
		{
			// Shows a modal error box with the common caption; the button pressed is not used.
			DialogResult dlgResult = MessageBox.Show(message, Messages.GetMessage020(), MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// проверяет корректность логина/пароля пользователя
		/// </summary>
		/// <returns>true - остаться на форме сохр. данной, дать возм. пользователю скорректировать их</returns>
		private bool IsUserFormatCorrect()
		{
			bool bResult = false;
			string[] authInfo=tbUN.Text.Split(new char[] { '\\' });


			if (authInfo.Length > 2)
			{
				ShowError(Messages.GetMessage034());
				return true;
			}
			
			string newComputer = string.Empty;

			bool ok = (authInfo.Length == 2) ? 
				Win32SDK.CheckSchedTaskAccount(authInfo[0], authInfo[1], tbPassword.Text, ref newComputer) : 
				Win32SDK.CheckSchedTaskAccount(string.Empty , authInfo[0], tbPassword.Text, ref newComputer);

			if (!ok)
			{
				bResult = MessageBox.Show(string.Format(Messages.GetMessage097(), newComputer), Messages.GetMessage020(), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.No;
			}			
			else
			{
				bResult = false;
			}
						
			return bResult;
		}

		/// <summary>
		/// Lets digits and control characters such as Backspace through; pasted text is not
		/// filtered here and is left to the TextChanged handlers.
		/// </summary>
		private void OnNumbericOnly(object sender, KeyPressEventArgs e)
		{
			if (!Char.IsDigit(e.KeyChar) && !Char.IsControl(e.KeyChar))
				e.Handled = true;
		}

		/// <summary>
		/// With Open true, the chosen file must exist, and each non-empty line becomes a
		/// computer-name source on the platform at index 4 of the default collection. Names already
		/// listed are skipped. With Open false, only the chosen folder and file name are
		/// remembered. Any exception is traced, not shown.
		/// </summary>
		private void CallBrowse(bool Open)
		{
			try
			{
				OpenFileDialog saveFileDialog1 = new OpenFileDialog();
				saveFileDialog1.Filter = EncodedStringTable.GetString(-1020388191);
				saveFileDialog1.FileName = defOutputFolder + EncodedStringTable.GetString(-1020372286) + sFileName;
				
				if (Open)
				{
					saveFileDialog1.CheckFileExists = true;
					saveFileDialog1.CheckPathExists = true;
					saveFileDialog1.Title = Messages.GetMessage088();
				}
				else
				{
					saveFileDialog1.CheckFileExists = false;
					saveFileDialog1.CheckPathExists = false;
					saveFileDialog1.Title = Messages.GetMessage087();
				}
				if (saveFileDialog1.ShowDialog() == DialogResult.OK)
				{
					sFileName = Path.GetFileName(saveFileDialog1.FileName);
					defOutputFolder = Path.GetDirectoryName(saveFileDialog1.FileName);

					if (Open)
					{
						// The file is read with the system default encoding.
						StreamReader f = new StreamReader(saveFileDialog1.FileName, Encoding.Default);
						string line;
						while ((line = f.ReadLine()) != null)
						{
							if (!string.IsNullOrEmpty(line))
							{
								PELVEVO.ComputerCollectionTypes.ComputerNameSource source = new PELVEVO.ComputerCollectionTypes.ComputerNameSource(line.Trim());
								PELVEVO.ComputerCollectionTypes.Platform p = PELVEVO.ComputerCollectionTypes.PlatformCollection.DefaulCollection[4];
								PELVEVO.ComputerCollectionTypes.DiscoverySharedObject s = PELVEVO.ComputerCollectionTypes.DiscoverySharedObject.CreateDiscoverySharedObject(p, source);
								// A name is a duplicate only if it exactly equals a row's text, so
								// matching is case-sensitive.
								if (!ConatainsNameSoureInScopeForm(source))
								{
									FillScopeList(s);
								}
							}
						}
						f.Close();
					}
				}
				// Runs whether or not the file dialog was confirmed.
				RemoveEmptyScopeItems();
			}
			catch (Exception E)
			{
				Trace.TraceInformation(EncodedStringTable.GetString(-1020387982) + E.Message + E.StackTrace);
			}
		}

		/// <summary>
		/// Linear scan comparing row text, which FillScopeList takes from Source.ToString(), with
		/// the source name.
		/// </summary>
		private bool ConatainsNameSoureInScopeForm(PELVEVO.ComputerCollectionTypes.ComputerNameSource cns)
		{
			foreach (ListViewItem item in this.scopeList.Items)
			{
				if (item.Text == cns.Name)
				{
					return true;
				}
			}
			return false;
		}

		private void btnEditFiltersByAction_Click(object sender, EventArgs e)
		{
			try
			{
				// The rule form edits m_TaskInfo.RuleCollection directly; the edits are saved to
				// disk only when btnOK_Click calls SaveAll.
				ArchivingFiltersForm form = new ArchivingFiltersForm(m_TaskInfo.RuleCollection);
				form.ShowDialog(this);
			}
			catch (Exception E)
			{
				string s = String.Format(EncodedStringTable.GetString(-1020388064), E);
				Trace.TraceError(s);
				string sText = Messages.GetMessage048() + EncodedStringTable.GetString(-1020388125) + E.Message + EncodedStringTable.GetString(-1020372420);
				MessageBox.Show(sText, ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		private void scopeList_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Keeps the remove button tied to whether a row is selected.
			btnRemoveScope.Enabled = scopeList.SelectedItems.Count > 0;
		}


		/// <summary>
		/// Keeps the retention box to a whole number from 0 to 99999. Empty text is replaced by a
		/// default and text longer than five characters is cut to five. Text that does not parse or
		/// is out of range reverts to the last accepted value, and a valid number is normalized, so
		/// "007" becomes "7" with the caret at the end. Each reassignment of Text raises this
		/// handler again, which then checks the new text.
		/// </summary>
		private void tbPageRetention_TextChanged(object sender, EventArgs e)
		{
			int max;
			if (tbPageRetention.Text == string.Empty)
			{
				tbPageRetention.Text = ResourceStrings.GetString16();
			}
			// Five, the digit count of the largest allowed value.
			max = 99999.ToString().Length;
			if (tbPageRetention.Text.Length > max)
			{
				tbPageRetention.Text = tbPageRetention.Text.Substring(0, max);
				tbPageRetention.SelectAll();
				iImportInterval = tbPageRetention.Text;
			}
			else
			{
				int tm;
				if (!Int32.TryParse(tbPageRetention.Text, out tm) || tm > 99999 || tm < 0)
				{
					tbPageRetention.Text = iImportInterval;
					tbPageRetention.SelectAll();
				}
				else
				{
					iImportInterval = tbPageRetention.Text;
					string sText = Convert.ToInt32(iImportInterval).ToString();
					if (sText != tbPageRetention.Text)
					{
						tbPageRetention.Text = sText;
						tbPageRetention.Select(tbPageRetention.Text.Length, tbPageRetention.Text.Length);
					}
				}
			}		
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// InitializeComponent must run first. m_TaskInfo must be set before fillPlatformsCombo and
		/// the later reads, which all go through it.
		/// </summary>
		public MainDlg(ConfigServerCommonConfiguration csCommonConfig, TaskInfo ti = null)
		{
			InitializeComponent();
			hlp_CheckAgents.ToolTipText = ResourceStrings.GetString14();
			m_csCommonConfig = csCommonConfig;
			currentSQLReportingSettings = ConfigurationHelper.GetSqlReportingSettings();
			if (null == ti)
			{
				ti = TaskInfo.Default(csCommonConfig);
				ISMTPSettings sMTPSettings = ConfigurationHelper.GetCommonSMTPSettings();

				if (sMTPSettings != null)
				{
					ti.SmtpSettings.Server = sMTPSettings.SmtpServer;
					ti.SmtpSettings.Port = sMTPSettings.SmtpPort;
					ti.SmtpSettings.From = sMTPSettings.SmtpUserFrom;
					ti.SmtpSettings.UseAuthentication = sMTPSettings.SmtpAuth;
					ti.SmtpSettings.UseSSL = sMTPSettings.SmtpUseSSL;
					ti.SmtpSettings.UseSSLImplicit = sMTPSettings.UseSSLImplicit;
					ti.SmtpSettings.Login = sMTPSettings.SmtpUserName;
					ti.SmtpSettings.Password = sMTPSettings.SmtpPass;
				}

				// A new task's account is prefilled with the current Windows domain and user name,
				// joined by a string-table separator.
				tbUN.Text = Environment.UserDomainName + EncodedStringTable.GetString(-1020372286) + Environment.UserName;
			}
			else
			{
				// An existing task keeps its title, and its account comes from the legacy
				// credential store.
				isTaskToEdit = true;
				tbTitle.Enabled = false;

				Credentials creds = ConfigurationHelper.GetCredentialsFromLegacyRoot(ti.MoGuid);
				tbUN.Text = creds.Login;
				tbPassword.Text = creds.Password;
			}

			m_TaskInfo = ti;

			// Seeds default archiving and alert rules only when the task has none.
			fillPlatformsCombo();
			chkEnable.Checked = m_TaskInfo.Enabled;
			tbTitle.Text = (sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(m_TaskInfo.Profile));

			foreach (sessioninterfaces.ComputerCollectionTypes.DiscoverySharedObject sharedObj in m_TaskInfo.SharedObjectList)
			{
				FillScopeList(sharedObj);
			}

			tbSMTPServer.Text = m_TaskInfo.SmtpSettings.Server;
			tbSMTPPort.Text = m_TaskInfo.SmtpSettings.Port.ToString();
			tbMailSend.Text = m_TaskInfo.SmtpSettings.From;
			chkUseAuth.Checked = m_TaskInfo.SmtpSettings.UseAuthentication;
			// Set explicitly because assigning Checked raises CheckedChanged only on a change, and
			// the box starts unchecked.
			tbSMTPUserName.Enabled = tbSMTPPassword.Enabled = chkUseAuth.Checked;
			tbSMTPUserName.Text = m_TaskInfo.SmtpSettings.Login;
			tbSMTPPassword.Text = m_TaskInfo.SmtpSettings.Password;
			chkUseTLS.Checked = m_TaskInfo.SmtpSettings.UseSSL;
			chkUseTLSImplicit.Checked = m_TaskInfo.SmtpSettings.UseSSLImplicit;
			chkUseTLSImplicit.Enabled = m_TaskInfo.SmtpUseSSL;
			chkCheckAgents.Checked = m_TaskInfo.UseAgents;
			dtpTime.CustomFormat = CultureInfo.CurrentCulture.LCID == 0x0409 ? EncodedStringTable.GetString(-1020374447) : EncodedStringTable.GetString(-1020374419);
			// The stored time of day is added to MinDate because the picker needs a full date;
			// SaveData reads back only TimeOfDay.
			dtpTime.Value = dtpTime.MinDate.Add(m_TaskInfo.DailyReportTime);

			// Checked only if the registry says importing is enabled and a SQL server is
			// configured.
			chkEnableWrintToDB.Checked = RegistryHelper.DatabaseImportingEnabled(IntPtr.Size == 8, m_TaskInfo.Profile)
																			&& !string.IsNullOrEmpty(currentSQLReportingSettings.SQLServer);
			chkEnableWrintToDB.Enabled = !string.IsNullOrEmpty(currentSQLReportingSettings.SQLServer);
			chkWriteDesc.Checked = RegistryHelper.GetWriteDescriptionsState(IntPtr.Size == 8, m_TaskInfo.Profile);
			chkWriteDesc.Enabled = chkEnableWrintToDB.Checked;
			using (RegistryKey databaseSettings = RegistryHelper.GetDatabaseSettingsRegistryKey(IntPtr.Size == 8, m_TaskInfo.Profile))
			{
				if (databaseSettings != null)
				{
					// A missing value defaults to 14 days; assigning Text runs
					// tbPageRetention_TextChanged on it.
					tbPageRetention.Text = Convert.ToInt32(databaseSettings.GetValue(EncodedStringTable.GetString(-1020371539), 14)).ToString();
				}

				lbRetentionDays.Enabled = lbPageRetention.Enabled = tbPageRetention.Enabled = chkEnableWrintToDB.Checked;
			}

			// Without a SQL server, a message takes the server label's place and the other
			// database labels are blanked.
			if (string.IsNullOrEmpty(currentSQLReportingSettings.SQLServer))
			{
				lbSQLServer.Text = Messages.GetMessage074();
				lbSQLDatabase.Text = string.Empty;
				lbSQLAuthentication.Text = string.Empty;
				lbSQLUserName.Text = string.Empty;
			}
			else
			{
				lbSQLServer.Text = currentSQLReportingSettings.SQLServer;
				lbSQLDatabase.Text = currentSQLReportingSettings.DataBase;
				lbSQLAuthentication.Text = currentSQLReportingSettings.IsIntegratedSecurityEnabled ? EncodedStringTable.GetString(-1020388277) : EncodedStringTable.GetString(-1020388245);
				lbSQLUserName.Text = currentSQLReportingSettings.User;
			}

			string[] arrSmtp = ti.SmtpSettings.Emails.ToArray();
			tbMailReceive.Text = string.Join(SEPARATOR, arrSmtp);
			// Runs last so the master checkbox overrides the individual Enabled values set above.
			EnableAllControls(chkEnable.Checked);

			RemoveEmptyScopeItems();
		}

		/// <summary>
		/// Switches the four SMTP credential controls on or off with the checkbox.
		/// </summary>
		private void chkUseAuth_CheckedChanged(object sender, EventArgs e)
		{
			bool bEnable = chkUseAuth.Checked;
			tbSMTPUserName.Enabled = tbSMTPPassword.Enabled = lbSMTPUserName.Enabled = lbSMTPPassword.Enabled = bEnable;
		}

		/// <summary>
		/// Приводит к определенному формату порт в значении TextBox-а
		/// </summary>
		private void tbSMTPPort_TextChanged(object sender, EventArgs e)
		{
			if (tbSMTPPort.Text == string.Empty)
			{
				tbSMTPPort.Text = Messages.GetMessage018();
			}
			int max = 65535.ToString().Length;
			if (tbSMTPPort.Text.Length > max)
			{
				tbSMTPPort.Text = tbSMTPPort.Text.Substring(0, max);
				tbSMTPPort.SelectAll();
				sPort = tbSMTPPort.Text;
			}
			else
			{
				int tm;
				if (!Int32.TryParse(tbSMTPPort.Text, out tm) || tm > 65535 || tm < 0)
				{
					tbSMTPPort.Text = sPort;
					tbSMTPPort.SelectAll();
				}
				else
				{
					sPort = tbSMTPPort.Text;
					string sText = Convert.ToInt32(sPort).ToString();
					if (sText != tbSMTPPort.Text)
					{
						tbSMTPPort.Text = sText;
						tbSMTPPort.Select(tbSMTPPort.Text.Length, tbSMTPPort.Text.Length);
					}
				}
			}
		}

		/// <summary>
		///  Проверка пошты
		/// </summary>
		private void btnTestSmtp_Click(object sender, EventArgs e)
		{
			// Needs admin rights and a numeric port. Recipients are passed with this dialog's
			// separator replaced by VerifyMail's, and implicit TLS is passed only when TLS is
			// checked too.
			int nPort;
			if (!IsOperationPermitted())
			{
				return;
			}
			if (!Int32.TryParse(tbSMTPPort.Text, out nPort))
			{
				MessageBox.Show(Messages.GetMessage051(), ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else
			{
				VerifyMail.SmartMailVerify(tbMailReceive.Text.Replace(SEPARATOR, VerifyMail.SEPARATOR), tbSMTPServer.Text, tbSMTPPort.Text, tbMailSend.Text,
					ProductInfo.GetProductInfo().ProductName, tbSMTPUserName.Text, tbSMTPPassword.Text, chkUseAuth.Checked, chkUseTLS.Checked,  chkUseTLSImplicit.Checked&&chkUseTLS.Checked);
			}
		}

		/// <summary>
		/// Exceptions from base message handling are caught and dropped, so they do not leave
		/// WndProc.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			try
			{
				base.WndProc(ref m);
			}
			catch (Exception)
			{
			}
		}

		private void chkUseTLS_CheckedChanged(object sender, EventArgs e)
		{

			// Implicit TLS is only selectable while TLS is checked.
			chkUseTLSImplicit.Enabled = chkUseTLS.Checked;
		}

		private void btnAddRules_Click(object sender, EventArgs e)
		{
			try
			{
				// FormRules receives the whole task and is shown without an owner window.
				FormRules formRules = new FormRules(m_TaskInfo);
				formRules.ShowDialog();
			}
			catch (Exception E)
			{
				string s = String.Format(EncodedStringTable.GetString(-1020388084), E);
				Trace.TraceError(s);
				string sText = Messages.GetMessage048() + EncodedStringTable.GetString(-1020388125) + E.Message + EncodedStringTable.GetString(-1020372420);
				MessageBox.Show(sText, Messages.GetMessage020(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				
			}
		}

		private void btnAddScope_Click(object sender, EventArgs e)
		{
			// New items always use the platform at index 4 of the default collection, which
			// FillScopeList requires to have ID 4.
			PELVEVO.ComputerCollectionTypes.Platform winPlatform = sessioninterfaces.ComputerCollectionTypes.PlatformCollection.DefaulCollection[4];
			// Sources already in the list are passed to AddScopeItemForm together with the account
			// currently entered.
			List<PELVEVO.ComputerCollectionTypes.SharedObjectSource> addedObjects = new List<PELVEVO.ComputerCollectionTypes.SharedObjectSource>();
			foreach (ListViewItem lvi in this.scopeList.Items)
			{
				addedObjects.Add(((sessioninterfaces.ComputerCollectionTypes.DiscoverySharedObject)lvi.Tag).Source);
			}
			AddScopeItemForm asif = new AddScopeItemForm(addedObjects, this.tbUN.Text, this.tbPassword.Text);
			if (asif.ShowDialog() == DialogResult.OK)
			{
				FillScopeList(PELVEVO.ComputerCollectionTypes.DiscoverySharedObject.CreateDiscoverySharedObject(winPlatform, asif.ScopeItem));
			}			
		}

		private void chkEnableWrintToDB_CheckedChanged(object sender, EventArgs e)
		{
			// Description writing and retention only apply while writing to the database is on.
			chkWriteDesc.Enabled = chkEnableWrintToDB.Checked;
			lbRetentionDays.Enabled = tbPageRetention.Enabled = lbPageRetention.Enabled = chkEnableWrintToDB.Checked;
		}

		private void btnRemoveScope_Click(object sender, EventArgs e)
		{
			try
			{
				if (scopeList.SelectedItems.Count == 0)
				{
					return;
				}
				// Chooses the row to select after removal: with three rows, removing index 2
				// selects index 1, while removing index 0 selects index 0, the former second row.
				// Removing the only row leaves cnt at -1 and nothing selected.
				int cnt = -1;
				int index = scopeList.SelectedItems[0].Index;
				if (index >= 0)
				{					
					if (1 < scopeList.Items.Count)
						if (index == scopeList.Items.Count - 1)
							cnt = scopeList.Items.Count - 2;
						else
							cnt = index;
					
					Trace.TraceInformation(EncodedStringTable.GetString(-1020387991) + this.scopeList.SelectedItems[0].Text);
					this.scopeList.SelectedItems[0].Remove();
					this.scopeList.HideSelection = false;
					if (cnt > -1)
						scopeList.Items[cnt].Selected = true;
				}

				RemoveEmptyScopeItems();
				btnRemoveScope.Focus();
			}
			catch (Exception E)
			{
				// Failures are only traced; the list may be left partly changed.
				Trace.TraceError(EncodedStringTable.GetString(-1020388026) + E.Message + E.StackTrace);
			}
		}

		/// <summary>
		/// Drops rows whose ToString() is null or empty.
		/// </summary>
		private void RemoveEmptyScopeItems()
		{
			foreach (ListViewItem item in scopeList.Items)
			{
				string s = item.ToString();

				if (string.IsNullOrEmpty(s))
					scopeList.Items.Remove(item);
			}
		}

		/// <summary>
		/// Only a task with an empty rule collection is seeded, and its folder path is set from the
		/// current Profile first.
		/// </summary>
		private void fillPlatformsCombo()
		{
			if (m_TaskInfo.RuleCollection.Count == 0)
			{
				m_TaskInfo.RuleCollection.FolderPath = Path.Combine(Path.Combine(ProductInfo.GetProductInfo().LocalStorage, EncodedStringTable.GetString(-1020388163)), m_TaskInfo.Profile);
				Rule defaultArchiveRule = Rule.GetDefaultArchivingRule();
				m_TaskInfo.RuleCollection.Add(defaultArchiveRule);

				List<Rule> defAlertRules = Rule.GetDefaultAlertRules();
				foreach (Rule alertRule in defAlertRules)
					m_TaskInfo.RuleCollection.Add(alertRule);
			}
		}

		private void btnChangeUserAccount_Click(object sender, EventArgs e)
		{
			// Imports computer names from a file, then writes the scope list straight into
			// m_TaskInfo before OK is pressed.
			CallBrowse(true);
			FillSharedObjectList(m_TaskInfo);
		}
	}
}
