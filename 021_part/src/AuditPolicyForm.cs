using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.DirectoryServices;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Text;
using System.Windows.Forms;
using Ellavan.ADA.Common;
using PrivaLio.GPO;
using Ellavan.ADA.Common.Audit;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;
using Ellavan.Auditing.Services.EllavanLogging;

/// <summary>
/// Two-domain mode means the wizard is not in ReadOnlyMode and SkipDomainCheck is set. Throughout
/// the class, "primary" is the domain named by ExportPath and "secondary" is the one named by
/// PolicyName.
/// </summary>
public sealed class AuditPolicyForm : ComponentHost2
{
	private Label headerLabel;

	private Label descriptionLabel;

	private Label statusLabel;

	private Button applyButton;

	private Button checkButton;

	private TextBox accountTextBox;

	private Label accountLabel;

	private Label firstNoteLabel;

	private Label secondNoteLabel;

	private Label conflictsLabel;

	/// <summary>
	/// Holds the message of the last exception caught in CheckSettings. OnCheckClick passes it into
	/// the report and then clears it; while it is non-empty, the "nothing to fix" message cannot
	/// appear.
	/// </summary>
	private string errorMessage = string.Empty;

	/// <summary>
	/// Turns the collected audit data into conflict records, which OnCheckClick converts into
	/// report errors.
	/// </summary>
	private IAuditDataFormatter conflictsFormatter = new AuditWizardConflictsFormatter();

	/// <summary>
	/// Compares the directory's policy templates with the required audit settings and fills the
	/// result list it is given.
	/// </summary>
	private AuditPolicyTuner policyTuner = new AuditPolicyTuner();

	private AuditLogonEventsTuner logonEventsTuner = new AuditLogonEventsTuner();

	/// <summary>
	/// True after a check found nothing to fix or an apply succeeded. OnBack uses it to decide
	/// whether IncludeSecurityLog is still forced on.
	/// </summary>
	private bool settingsApplied = false;

	private List<AuditPolicyResult> primaryPolicyResults = new List<AuditPolicyResult>();

	private List<AuditPolicyResult> secondaryPolicyResults = new List<AuditPolicyResult>();

	/// <summary>
	/// applyRequested and checkPerformed record which button was used since the page became active,
	/// and OnBack branches on the pair.
	/// </summary>
	private bool applyRequested = false;

	private bool checkPerformed = false;

	private string statusText = string.Empty;

	/// <summary>
	/// When true, ApplySettings leaves the matching domain untouched.
	/// </summary>
	private bool skipPrimaryDomain = false;

	private bool skipSecondaryDomain = false;

	/// <summary>
	/// Copied from AuditClass.ExMessage after each apply. On failure it becomes the wizard's
	/// OutputFolder value for the error page.
	/// </summary>
	private string primaryErrorMessage = string.Empty;

	private string secondaryErrorMessage = string.Empty;

	/// <summary>
	/// Copied from AuditClass.IsException after each apply. Only ApplySettings sets these flags, so
	/// during a check they still hold the last apply's outcome, which is false before any apply.
	/// </summary>
	private bool primaryFailed = false;

	private bool secondaryFailed = false;

	/// <summary>
	/// Return values of ApplyAuditPolicy for each domain. OnApplyClick resets them to true before
	/// every run.
	/// </summary>
	private bool primaryResult = true;

	private bool secondaryResult = true;

	/// <summary>
	/// Passed by ref into ApplyAuditPolicy. They start at true, and only a group-policy refresh can
	/// set them to false.
	/// </summary>
	private bool primaryUpdated = true;

	private bool secondaryUpdated = true;

	/// <summary>
	/// Replaced by a new instance in every RunWithProgress call.
	/// </summary>
	private IMessagePresenter<AuditPolicyForm> messagePresenter = StoreFactory.Create<AuditPolicyForm>();

	private IContainer components = null;

	public AuditPolicyForm()
	{
		this.InitializeComponent();
	}

	/// <summary>
	/// Page activation: clears the flags and the wizard's PolicyResults, disables Apply, and shows
	/// the account that will be used.
	/// </summary>
	private void OnSetActive(object sender, CancelEventArgs e)
	{
		try
		{
			this.applyRequested = false;
			this.checkPerformed = false;
			base.GetParentWizard().PolicyResults.Clear();
			this.statusLabel.Text = LocalizedStrings.GetMessage102();
			this.applyButton.Enabled = false;
			this.settingsApplied = false;
			string text = string.Empty;
			// Picks the task whose DomainName matches ExportPath, ignoring case. If no task
			// matches, FirstOrDefault returns null and the next line throws, and the empty catch
			// leaves the rest of the setup undone.
			Ellavan.ADA.Common.CTaskInfo cTaskInfo = Enumerable.FirstOrDefault<Ellavan.ADA.Common.CTaskInfo>(base.GetParentWizard().GetTasks(), delegate(Ellavan.ADA.Common.CTaskInfo task)
			{
				return task.DomainName.EqualsCaseInsensitive(base.GetParentWizard().ExportPath);
			});
			text = cTaskInfo.DataProcessingAccount.UserName;
			// If the task has no user name, the current Windows domain and user name are joined
			// with a separator taken from the string lookup.
			if (string.IsNullOrEmpty(text))
			{
				Trace.TraceWarning(StringLookup.fi(2068681486));
				text = Environment.UserDomainName + StringLookup.fi(2068679867) + Environment.UserName;
			}
			this.accountTextBox.Text = text;
			base.GetParentWizard().SetStatusText(text);
			base.NavigateTo(PageState.All);
			this.SetConflictsVisible(false);
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Sets the event's text and returns the wizard to the default page state.
	/// </summary>
	private void OnNext(object sender, TextCancelEventArgs e)
	{
		e.SetText(StringLookup.fi(2068680831));
		base.NavigateTo(PageState.Default);
	}

	/// <summary>
	/// Behaviour depends on what happened on this page. With no check and no apply, or after a
	/// check only, it marks the wizard as running. After a check that left settings unapplied, it
	/// also forces IncludeSecurityLog on. After an apply, the account is validated again and
	/// confirmed before leaving.
	/// </summary>
	private void OnBack(object sender, TextCancelEventArgs e)
	{
		bool flag;
		bool foundOU;
		if (!this.checkPerformed && !this.applyRequested)
		{
			base.GetParentWizard().IncludeSecurityLog = true;
			base.GetParentWizard().IsRunning = true;
			base.NavigateTo(PageState.Default);
		}
		else
		{
			if (this.checkPerformed && !this.applyRequested)
			{
				if (!this.settingsApplied)
				{
					base.GetParentWizard().IncludeSecurityLog = true;
				}
				base.GetParentWizard().IsRunning = true;
				base.NavigateTo(PageState.Default);
			}
			else
			{
				// An empty account box shows the invalid-account message and sets the event text,
				// and the page does not move.
				if (!string.IsNullOrEmpty(this.accountTextBox.Text))
				{
					flag = false;
					foundOU = false;
					flag = this.IsValidAccountName(this.accountTextBox.Text);
					if (!flag)
					{
						return;
					}
					else
					{
						// CheckAccount's out value is true when the search found no entry or
						// threw. Only in that case does the code look further, either to the
						// second directory name or to a yes/no prompt whose default button is No.
						// An account found in the first directory skips every prompt.
						flag = this.CheckAccount(this.accountTextBox.Text, base.GetParentWizard().ReportTitle, out foundOU);
						if (foundOU)
						{
							if (!flag)
							{
								ShowInvalidAccountMessage();
								return;
							}
							if (!base.GetParentWizard().ReadOnlyMode)
							{
								flag = this.CheckAccount(this.accountTextBox.Text, base.GetParentWizard().PolicyOwner, out foundOU);
								if (foundOU)
								{
									if (!flag)
									{
										ShowInvalidAccountMessage();
										return;
									}
									DialogResult dialogResult = MessageBox.Show(LocalizedResources.ss(), LocalizedStrings.GetMessage68(), MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button2);
									if (dialogResult == DialogResult.No)
									{
										return;
									}
								}
							}
							else
							{
								DialogResult dialogResult2 = MessageBox.Show(LocalizedResources.ss(), LocalizedStrings.GetMessage68(), MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button2);
								if (dialogResult2 == DialogResult.No)
								{
									return;
								}
							}
						}
						base.NavigateTo(PageState.Default);
						base.GetParentWizard().IsRunning = true;
						return;
					}
				}
				else
				{
					ShowInvalidAccountMessage();
					e.SetText(StringLookup.fi(2068680813));
				}
			}
		}
	}

	/// <summary>
	/// Applies the audit settings to one domain. AuditClass fills results and the message lists.
	/// The first domain controller that reported no exception is then chosen, its group-policy
	/// version is raised, and it is asked to refresh policy over WMI using the current task's
	/// processing account. The method returns AutoSetAuditPolicySettings' result, not the refresh
	/// outcome.
	/// </summary>
	private bool ApplyAuditPolicy(string domainName, string accountName, ArrayList controllers, List<AuditPolicyResult> results, ArrayList messages, ArrayList warnings, ref bool gpUpdated, Policy policy)
	{
		bool result = false;
		result = AuditClass.AutoSetAuditPolicySettings(domainName, accountName, results, messages, warnings);
		string strOldData = string.Empty;
		string text = string.Empty;
		// Looks through a copy of the results and stops at the first controller whose
		// FlagException is false. If every result flagged an exception, text stays empty and no
		// refresh is attempted.
		AuditPolicyResult[] array = results.ToArray<AuditPolicyResult>();
		for (int i = 0; i < array.Length; i++)
		{
			AuditPolicyResult auditPolicyResult = array[i];
			if (!auditPolicyResult.FlagException)
			{
				text = auditPolicyResult.DomainController;
				break;
			}
		}
		if (!string.IsNullOrEmpty(text))
		{
			// A version bump and refresh happen only when AuditClass reports at least one policy
			// change. With zero changes, result errors containing the nx() text are cleared
			// instead.
			if (AuditClass.AuditPolicyCount > 0u)
			{
				string versionComment = StringLookup.fi(2068681552);
				GPOClass.IncrementGPVer(domainName, text, policy.Policy_ID, Configuration.General, versionComment);
				string dCOSVersion = OSVersionHelper.GetDCOSVersion(text);
				ConnectionOptions connectionOptions = new ConnectionOptions();
				connectionOptions.Username = base.GetParentWizard().GetCurrentTask().DataProcessingAccount.UserName;
				connectionOptions.SecurePassword = base.GetParentWizard().GetCurrentTask().DataProcessingAccount.Password;
				connectionOptions.Impersonation = ImpersonationLevel.Impersonate;
				connectionOptions.EnablePrivileges = true;
				// An empty OS version string falls through to GP_Update. GP2000_Update is used
				// only when the version string contains the looked-up marker.
				if (string.IsNullOrEmpty(dCOSVersion))
				{
					gpUpdated = GPOClass.GP_Update(text, ref strOldData, connectionOptions);
				}
				else
				{
					if (dCOSVersion.Contains(StringLookup.fi(2068688013)))
					{
						gpUpdated = GPOClass.GP2000_Update(text, ref strOldData, connectionOptions);
					}
					else
					{
						gpUpdated = GPOClass.GP_Update(text, ref strOldData, connectionOptions);
					}
				}
			}
			else
			{
				for (int j = 0; j < results.Count; j++)
				{
					if (results[j].Error.Contains(LocalizedResources.nx()))
					{
						results[j].Error = string.Empty;
					}
				}
			}
		}
		// gpUpdated arrives as true from the caller, so it is false here only after a failed
		// refresh. In that case the text returned through strOldData is added to messages.
		// Otherwise errors carrying the nx() text are cleared.
		if (!gpUpdated)
		{
			messages.Add(strOldData);
		}
		else
		{
			for (int k = 0; k < results.Count; k++)
			{
				if (results[k].Error.Contains(LocalizedResources.nx()))
				{
					results[k].Error = string.Empty;
				}
			}
		}
		return result;
	}

	private bool IsValidAccountName(string accountName)
	{
		bool result;
		if (Enumerable.Contains<char>(accountName, '\\'))
		{
			string[] array = accountName.Split(new char[]
			{
				'\\'
			});
			if (array.Length != 2)
			{
				ShowInvalidAccountMessage();
				result = false;
			}
			else
			{
				result = true;
			}
		}
		else
		{
			if (Enumerable.Contains<char>(accountName, '@'))
			{
				result = true;
			}
			else
			{
				ShowInvalidAccountMessage();
				result = false;
			}
		}
		return result;
	}

	private static void ShowInvalidAccountMessage()
	{
		MessageBox.Show(LocalizedResources.nh(), LocalizedStrings.GetMessage68(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
	}

	/// <summary>
	/// Searches the directory of domainName for the account. The return value says whether the
	/// search ran without throwing. The out value is true when no entry was found, including when
	/// the search threw before a result was obtained.
	/// </summary>
	private bool CheckAccount(string accountName, string domainName, out bool notFound)
	{
		DirectorySearcher directorySearcher = null;
		SearchResult searchResult = null;
		DirectoryEntry directoryEntry = null;
		directorySearcher = null;
		bool result;
		try
		{
			directoryEntry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(StringLookup.fi(2068688048) + domainName);
			directorySearcher = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(directoryEntry);
			if (Enumerable.Contains<char>(accountName, '\\'))
			{
				string[] array = accountName.Split(new char[]
				{
					'\\'
				});
				directorySearcher.Filter = StringLookup.fi(2068688034) + EscapeLdapFilter(array[1]) + StringLookup.fi(2068688091);
			}
			else
			{
				directorySearcher.Filter = StringLookup.fi(2068688102) + EscapeLdapFilter(accountName) + StringLookup.fi(2068688091);
			}
			searchResult = directorySearcher.FindOne();
		}
		catch (Exception ex)
		{
			Trace.TraceError(StringLookup.fi(2068687898) + ex.Message);
			Trace.TraceError(StringLookup.fi(2068687920) + ex.StackTrace);
			if (searchResult == null)
			{
				notFound = true;
			}
			else
			{
				notFound = false;
			}
			result = false;
			return result;
		}
		if (searchResult == null)
		{
			notFound = true;
		}
		else
		{
			notFound = false;
		}
		result = true;
		return result;
	}

	/// <summary>
	/// Escapes LDAP filter special characters as backslash plus two hex digits, so a value cannot
	/// change the filter's structure. For example, "a*(b)" becomes "a\2a\28b\29". Null or empty
	/// input is returned unchanged.
	/// </summary>
	private static string EscapeLdapFilter(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			return value;
		}
		StringBuilder builder = new StringBuilder();
		foreach (char c in value)
		{
			switch (c)
			{
			case '\\':
				builder.Append("\\5c");
				break;
			case '*':
				builder.Append("\\2a");
				break;
			case '(':
				builder.Append("\\28");
				break;
			case ')':
				builder.Append("\\29");
				break;
			case '\0':
				builder.Append("\\00");
				break;
			default:
				builder.Append(c);
				break;
			}
		}
		return builder.ToString();
	}

	private void SetConflictsVisible(bool visible)
	{
		this.conflictsLabel.Visible = visible;
	}

	/// <summary>
	/// Validates and confirms the account the same way OnBack and OnApplyClick do, runs
	/// CheckSettings, then decides whether Apply should be enabled. When nothing needs fixing it
	/// shows an information message; otherwise it opens a report of the findings.
	/// </summary>
	private void OnCheckClick(object sender, EventArgs e)
	{
		if (!string.IsNullOrEmpty(this.accountTextBox.Text))
		{
			bool flag = false;
			bool flag2 = false;
			flag = this.IsValidAccountName(this.accountTextBox.Text);
			if (!flag)
			{
				return;
			}
			flag = this.CheckAccount(this.accountTextBox.Text, base.GetParentWizard().ReportTitle, out flag2);
			if (flag2)
			{
				if (!flag)
				{
					MessageBox.Show(LocalizedResources.nh(), LocalizedStrings.GetMessage68(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}
				if (!base.GetParentWizard().ReadOnlyMode)
				{
					flag = this.CheckAccount(this.accountTextBox.Text, base.GetParentWizard().PolicyOwner, out flag2);
					if (flag2)
					{
						if (!flag)
						{
							MessageBox.Show(LocalizedResources.nh(), LocalizedStrings.GetMessage68(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
							return;
						}
						DialogResult dialogResult = MessageBox.Show(LocalizedResources.ss(), LocalizedStrings.GetMessage68(), MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button2);
						if (dialogResult == DialogResult.No)
						{
							return;
						}
					}
				}
				else
				{
					DialogResult dialogResult2 = MessageBox.Show(LocalizedResources.ss(), LocalizedStrings.GetMessage68(), MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button2);
					if (dialogResult2 == DialogResult.No)
					{
						return;
					}
				}
			}
			Cursor current = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			this.checkPerformed = true;
			this.applyRequested = false;
			this.RunWithProgress(LocalizedStrings.GetMessage31(), LocalizedStrings.GetMessage18(), this, new Action<AuditPolicyForm>(this.CheckSettings));
			bool flag3 = false;
			bool flag4 = false;
			// Apply is enabled when at least one result without FlagException lacks any of the
			// four settings. If every result flagged an exception, count equals Count and Apply
			// stays off; for example, 3 results with 3 exceptions leave it disabled.
			if (!this.primaryFailed)
			{
				int num = 0;
				foreach (AuditPolicyResult auditPolicyResult in base.GetParentWizard().PolicyResults)
				{
					if (auditPolicyResult.FlagException)
					{
						num++;
					}
				}
				if (num < base.GetParentWizard().PolicyResults.Count)
				{
					foreach (AuditPolicyResult auditPolicyResult2 in base.GetParentWizard().PolicyResults)
					{
						if (!auditPolicyResult2.FlagException && (!auditPolicyResult2.AuditAccountManagement || !auditPolicyResult2.AuditDirectoryServiceAccess || !auditPolicyResult2.FindDCPolicyTemplate || !auditPolicyResult2.ManageAuditingAndSecurityLog))
						{
							flag3 = true;
							break;
						}
					}
					if (flag3)
					{
						this.applyButton.Enabled = true;
					}
				}
				// The secondary domain's results are checked the same way, but only in two-domain
				// mode and only if the last apply did not fail there.
				if (!base.GetParentWizard().ReadOnlyMode && base.GetParentWizard().SkipDomainCheck && !this.secondaryFailed)
				{
					int num2 = 0;
					foreach (AuditPolicyResult auditPolicyResult3 in base.GetParentWizard().ExpectedPolicyResults)
					{
						if (auditPolicyResult3.FlagException)
						{
							num2++;
						}
					}
					if (num2 < base.GetParentWizard().ExpectedPolicyResults.Count)
					{
						foreach (AuditPolicyResult auditPolicyResult4 in base.GetParentWizard().ExpectedPolicyResults)
						{
							if (!auditPolicyResult4.FlagException && (!auditPolicyResult4.AuditAccountManagement || !auditPolicyResult4.AuditDirectoryServiceAccess || !auditPolicyResult4.FindDCPolicyTemplate || !auditPolicyResult4.ManageAuditingAndSecurityLog))
							{
								flag4 = true;
								break;
							}
						}
						if (flag4)
						{
							this.applyButton.Enabled = true;
						}
					}
				}
				else
				{
					// In two-domain mode with a failed secondary domain, the page switches the
					// wizard to its error state with that domain's message and returns before the
					// conflict report.
					if (!base.GetParentWizard().ReadOnlyMode && base.GetParentWizard().SkipDomainCheck && this.secondaryFailed)
					{
						base.GetParentWizard().SetAllowNext(false);
						base.GetParentWizard().HasLogonAudit = false;
						base.GetParentWizard().IncludeAuditPolicy = false;
						base.GetParentWizard().IsElevated = false;
						base.GetParentWizard().IsAdminMode = true;
						base.GetParentWizard().OutputFolder = this.secondaryErrorMessage;
						base.GetParentWizard().LogFilePath = StringLookup.fi(2068680813);
						base.NavigateTo(PageState.Default);
						base.GetParentWizard().ApplyAction(OperationStatus.Error);
						return;
					}
				}
				// Logon-event settings are consulted only while Apply is still disabled. Any entry
				// without an exception whose setting is neither Success nor Failure turns Apply
				// on.
				if (!this.applyButton.Enabled && base.GetParentWizard().LogonEvents != null && base.GetParentWizard().LogonEvents.Count > 0)
				{
					flag3 |= (base.GetParentWizard().LogonEvents.Find(this.NeedsLogonAuditing) != null);
					this.applyButton.Enabled = flag3;
				}
				if (!this.applyButton.Enabled && base.GetParentWizard().FailedLogonEvents != null && base.GetParentWizard().FailedLogonEvents.Count > 0)
				{
					flag4 |= (base.GetParentWizard().FailedLogonEvents.Find((AuditLogonEventsData data) => !data.FlagException && !this.IsAuditEnabled(data.AuditLogonEventsSetting)) != null);
					this.applyButton.Enabled = flag4;
				}
			}
			else
			{
				// Puts the wizard into its error state: Next is blocked, the audit flags are
				// cleared, the error text goes into OutputFolder, and ApplyAction reports Error.
				base.GetParentWizard().SetAllowNext(false);
				base.GetParentWizard().HasLogonAudit = false;
				base.GetParentWizard().IncludeAuditPolicy = false;
				base.GetParentWizard().IsElevated = false;
				base.GetParentWizard().IsAdminMode = true;
				base.GetParentWizard().OutputFolder = this.primaryErrorMessage;
				base.GetParentWizard().LogFilePath = StringLookup.fi(2068680813);
				base.NavigateTo(PageState.Default);
				base.GetParentWizard().ApplyAction(OperationStatus.Error);
			}
			// Conflicts are gathered from both the primary and the backup audit data whatever the
			// mode. An empty backup set contributes nothing.
			List<Ellavan.Auditing.Services.EllavanLogging.ServiceRecord> list = this.conflictsFormatter.FormatConflicts(base.GetParentWizard().GetAuditData(), ConflictGroups.Directories);
			list.AddRange(this.conflictsFormatter.FormatConflicts(base.GetParentWizard().GetAuditDataBackup(), ConflictGroups.Directories));
			List<EllaVanError> list2 = ConflictsConverter.Convert(list);
			// The success message appears only when nothing needs fixing, there are no conflicts,
			// no exception was recorded, and no domain controller reported errors. It also marks
			// the settings as applied and keeps Apply disabled.
			if (!flag3 && !flag4 && list2.Count == 0 && string.IsNullOrEmpty(this.errorMessage) && !this.HasErrors(base.GetParentWizard().GetAuditData()) && !this.HasErrors(base.GetParentWizard().GetAuditDataBackup()))
			{
				MessageBox.Show(this, LocalizedResources.mh(), LocalizedStrings.GetMessage68(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
				base.GetParentWizard().HasLogonAudit = true;
				this.applyButton.Enabled = false;
				this.settingsApplied = true;
			}
			else
			{
				string reportTitle = LocalizedResources.tq();
				List<AuditPolicyResult> list3 = new List<AuditPolicyResult>();
				List<AuditLogonEventsData> list4 = new List<AuditLogonEventsData>();
				List<DomainControllerAuditData> list5 = new List<DomainControllerAuditData>();
				list3.AddRange(base.GetParentWizard().PolicyResults);
				list4.AddRange(base.GetParentWizard().LogonEvents);
				list5.AddRange(base.GetParentWizard().GetAuditData());
				// The secondary domain's results, logon events and audit data are added to the
				// report only in two-domain mode.
				if (!base.GetParentWizard().ReadOnlyMode && base.GetParentWizard().SkipDomainCheck)
				{
					list3.AddRange(base.GetParentWizard().ExpectedPolicyResults);
					list4.AddRange(base.GetParentWizard().FailedLogonEvents);
					list5.AddRange(base.GetParentWizard().GetAuditDataBackup());
				}
				IDisplayNameProvider report = new AuditReport(base.GetParentWizard().ActivePolicy.Policy_Name, list3, list4, list5, list2, this.errorMessage);
				AuditReportForm reportForm = new AuditReportForm(report, reportTitle);
				reportForm.ShowDialog(this);
				// The red conflicts label stays visible only while the last report contained
				// conflicts. The error message is cleared so the next check starts fresh.
				this.SetConflictsVisible(list2.Count > 0);
				this.errorMessage = string.Empty;
			}
			Cursor.Current = current;
			return;
		}
		ShowInvalidAccountMessage();
	}

	/// <summary>
	/// Only Success or Failure count as enabled. Any other PolicySettingValues value means the
	/// event is not audited.
	/// </summary>
	private bool IsAuditEnabled(PolicySettingValues value)
	{
		return value == PolicySettingValues.Success || value == PolicySettingValues.Failure;
	}

	/// <summary>
	/// False for null or empty input. True when any domain controller's Errors list is non-empty.
	/// </summary>
	private bool HasErrors(List<DomainControllerAuditData> controllers)
	{
		return controllers != null && controllers.Count > 0 && Enumerable.Where<DomainControllerAuditData>(controllers, (DomainControllerAuditData data) => data.Errors.Count > 0).Count<DomainControllerAuditData>() > 0;
	}

	/// <summary>
	/// Runs through RunWithProgress. It collects audit data and conflicts for the primary domain
	/// and then, in two-domain mode, for the secondary one, and fills the wizard's result and
	/// logon-event lists. Any exception is logged and kept in errorMessage instead of being
	/// rethrown.
	/// </summary>
	private void CheckSettings(AuditPolicyForm owner)
	{
		try
		{
			string domainDN = Singleton<DomainConfiguration>.Instance.GetDomainDN(base.GetParentWizard().ExportPath);
			string text = this.accountTextBox.Text;
			// Logon events are checked only when the task has LogonSessionStorageEnabled. A null
			// task counts as disabled.
			bool flag = base.GetParentWizard().GetCurrentTask() != null && base.GetParentWizard().GetCurrentTask().LogonSessionStorageEnabled;
			base.GetParentWizard().SetAuditData(FullCollectionConflictFinder.FindConflicts(flag, base.GetParentWizard().ExportPath, domainDN, text, base.GetParentWizard().ActivePolicy.Policy_ID, -1));
			// Only domain controllers that have a chosen policy file feed the tuner. Null
			// ChosenPolicyFile entries are filtered out.
			IEnumerable<PolicyDCTemplateFile> enumerable = Enumerable.Where<PolicyDCTemplateFile>(Enumerable.Select<DomainControllerAuditData, PolicyDCTemplateFile>(base.GetParentWizard().GetAuditData(), (DomainControllerAuditData data) => data.ChosenPolicyFile), (PolicyDCTemplateFile file) => file != null);
			this.policyTuner.CheckAuditPolicySettings(domainDN, enumerable, text, base.GetParentWizard().PolicyResults);
			if (flag)
			{
				base.GetParentWizard().LogonEvents = AuditPolicyForm.LogonEventsHelper.CheckLogonEvents(base.GetParentWizard().ExportPath, enumerable);
			}
			if (!this.primaryFailed)
			{
				if (!base.GetParentWizard().ReadOnlyMode && base.GetParentWizard().SkipDomainCheck)
				{
					string secondaryDomainDN = Singleton<DomainConfiguration>.Instance.GetDomainDN(base.GetParentWizard().PolicyName);
					// The flag is recomputed from the pending task, so the secondary domain's
					// logon check depends on that task and not on the current one.
					flag = (base.GetParentWizard().GetPendingTask() != null && base.GetParentWizard().GetPendingTask().LogonSessionStorageEnabled);
					base.GetParentWizard().SetAuditDataBackup(FullCollectionConflictFinder.FindConflicts(flag, base.GetParentWizard().PolicyName, secondaryDomainDN, text, base.GetParentWizard().BasePolicy.Policy_ID, -1));
					IEnumerable<PolicyDCTemplateFile> enumerable2 = Enumerable.Where<PolicyDCTemplateFile>(Enumerable.Select<DomainControllerAuditData, PolicyDCTemplateFile>(base.GetParentWizard().GetAuditDataBackup(), (DomainControllerAuditData data) => data.ChosenPolicyFile), (PolicyDCTemplateFile file) => file != null);
					this.policyTuner.CheckAuditPolicySettings(secondaryDomainDN, enumerable2, text, base.GetParentWizard().ExpectedPolicyResults);
					if (flag)
					{
						base.GetParentWizard().FailedLogonEvents = AuditPolicyForm.LogonEventsHelper.CheckLogonEvents(base.GetParentWizard().ExportPath, enumerable2);
					}
				}
			}
		}
		catch (Exception ex)
		{
			Trace.TraceError(StringLookup.fi(2068687957), new object[]
			{
				ex.ToString()
			});
			this.errorMessage = ex.Message;
		}
	}

	/// <summary>
	/// Validates and confirms the account as the Check path does, runs ApplySettings, then reports
	/// the combined outcome. Any exception puts the wizard into its error state with the exception
	/// message.
	/// </summary>
	private void OnApplyClick(object sender, EventArgs e)
	{
		try
		{
			if (!string.IsNullOrEmpty(this.accountTextBox.Text))
			{
				bool flag = false;
				bool flag2 = false;
				flag = this.IsValidAccountName(this.accountTextBox.Text);
				if (flag)
				{
					flag = this.CheckAccount(this.accountTextBox.Text, base.GetParentWizard().ReportTitle, out flag2);
					if (flag2)
					{
						if (!flag)
						{
							ShowInvalidAccountMessage();
							return;
						}
						if (!base.GetParentWizard().ReadOnlyMode)
						{
							flag = this.CheckAccount(this.accountTextBox.Text, base.GetParentWizard().PolicyOwner, out flag2);
							if (flag2)
							{
								if (!flag)
								{
									ShowInvalidAccountMessage();
									return;
								}
								DialogResult dialogResult = MessageBox.Show(LocalizedResources.ss(), LocalizedStrings.GetMessage68(), MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button2);
								if (dialogResult == DialogResult.No)
								{
									return;
								}
							}
						}
						else
						{
							DialogResult dialogResult2 = MessageBox.Show(LocalizedResources.ss(), LocalizedStrings.GetMessage68(), MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button2);
							if (dialogResult2 == DialogResult.No)
							{
								return;
							}
						}
					}
					Cursor current = Cursor.Current;
					Cursor.Current = Cursors.WaitCursor;
					// Results, failure flags and messages are reset before the run, so nothing
					// from a previous apply leaks into this outcome.
					this.primaryResult = true;
					this.secondaryResult = true;
					this.primaryUpdated = true;
					this.secondaryUpdated = true;
					this.applyRequested = true;
					this.primaryFailed = false;
					this.secondaryFailed = false;
					this.primaryErrorMessage = string.Empty;
					this.secondaryErrorMessage = string.Empty;
					this.RunWithProgress(LocalizedStrings.GetMessage31(), LocalizedStrings.GetMessage15(), this, new Action<AuditPolicyForm>(this.ApplySettings));
					if (!base.GetParentWizard().ReadOnlyMode && base.GetParentWizard().SkipDomainCheck)
					{
						// In two-domain mode, success requires both domains to succeed. True/true
						// gives true; true/false, false/true and false/false all give false.
						if (this.primaryResult == this.secondaryResult)
						{
							if (this.secondaryResult)
							{
								this.primaryResult = true;
							}
							else
							{
								this.primaryResult = false;
							}
						}
						else
						{
							this.primaryResult = false;
						}
					}
					if (this.primaryResult)
					{
						MessageBox.Show(this, LocalizedResources.md(), LocalizedStrings.GetMessage68(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
						this.settingsApplied = true;
						base.GetParentWizard().HasLogonAudit = true;
						this.applyButton.Enabled = false;
					}
					else
					{
						// A primary failure takes priority over a secondary failure. If neither
						// domain threw, a false result only disables Apply and shows the mc()
						// warning.
						if (this.primaryFailed)
						{
							base.GetParentWizard().SetAllowNext(false);
							base.GetParentWizard().HasLogonAudit = false;
							base.GetParentWizard().IncludeAuditPolicy = false;
							base.GetParentWizard().IsElevated = false;
							base.GetParentWizard().IsAdminMode = true;
							base.GetParentWizard().OutputFolder = this.primaryErrorMessage;
							base.GetParentWizard().LogFilePath = StringLookup.fi(2068680813);
							base.NavigateTo(PageState.Default);
							base.GetParentWizard().ApplyAction(OperationStatus.Error);
						}
						else
						{
							if (!base.GetParentWizard().ReadOnlyMode && base.GetParentWizard().SkipDomainCheck)
							{
								if (this.secondaryFailed)
								{
									base.GetParentWizard().SetAllowNext(false);
									base.GetParentWizard().HasLogonAudit = false;
									base.GetParentWizard().IncludeAuditPolicy = false;
									base.GetParentWizard().IsElevated = false;
									base.GetParentWizard().IsAdminMode = true;
									base.GetParentWizard().OutputFolder = this.secondaryErrorMessage;
									base.GetParentWizard().LogFilePath = StringLookup.fi(2068680813);
									base.NavigateTo(PageState.Default);
									base.GetParentWizard().ApplyAction(OperationStatus.Error);
								}
								else
								{
									this.applyButton.Enabled = false;
									this.settingsApplied = false;
									base.GetParentWizard().HasLogonAudit = false;
									MessageBox.Show(LocalizedResources.mc(), LocalizedStrings.GetMessage68(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
								}
							}
							else
							{
								this.applyButton.Enabled = false;
								this.settingsApplied = false;
								base.GetParentWizard().HasLogonAudit = false;
								MessageBox.Show(LocalizedResources.mc(), LocalizedStrings.GetMessage68(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							}
						}
					}
					Cursor.Current = current;
				}
			}
			else
			{
				ShowInvalidAccountMessage();
			}
		}
		catch (Exception ex)
		{
			Trace.TraceError(StringLookup.fi(2068687898) + ex.Message);
			Trace.TraceError(StringLookup.fi(2068687920) + ex.StackTrace);
			base.GetParentWizard().SetAllowNext(false);
			base.GetParentWizard().HasLogonAudit = false;
			base.GetParentWizard().IncludeAuditPolicy = false;
			base.GetParentWizard().IsElevated = false;
			base.GetParentWizard().IsAdminMode = true;
			base.GetParentWizard().OutputFolder = ex.Message;
			base.GetParentWizard().LogFilePath = StringLookup.fi(2068680813);
			base.NavigateTo(PageState.Default);
			base.GetParentWizard().ApplyAction(OperationStatus.Error);
		}
	}

	/// <summary>
	/// Applies the primary domain, then the secondary. AuditClass.IsException and ExMessage are
	/// read straight after each ApplyAuditPolicy call, because the next call overwrites them. The
	/// secondary domain is skipped when the primary threw or the wizard is not in two-domain mode.
	/// </summary>
	private void ApplySettings(AuditPolicyForm owner)
	{
		if (!this.skipPrimaryDomain)
		{
			this.primaryResult = this.ApplyAuditPolicy(base.GetParentWizard().ExportPath, this.accountTextBox.Text, base.GetParentWizard().SelectedItems, base.GetParentWizard().PolicyResults, base.GetParentWizard().WarningList, base.GetParentWizard().ErrorList, ref this.primaryUpdated, base.GetParentWizard().ActivePolicy);
			this.primaryFailed = AuditClass.IsException;
			this.primaryErrorMessage = AuditClass.ExMessage;
			// Logon-event settings are applied only after the policy step did not throw and the
			// task has logon session storage enabled.
			bool flag = !this.primaryFailed && base.GetParentWizard().GetCurrentTask() != null && base.GetParentWizard().GetCurrentTask().LogonSessionStorageEnabled;
			if (flag)
			{
				AuditPolicyForm.LogonEventsHelper.AutoSetLogonEvents(base.GetParentWizard().ExportPath, base.GetParentWizard().LogonEvents, base.GetParentWizard().WarningList);
			}
		}
		if (!this.primaryFailed && !base.GetParentWizard().ReadOnlyMode && base.GetParentWizard().SkipDomainCheck && !this.skipSecondaryDomain)
		{
			this.secondaryResult = this.ApplyAuditPolicy(base.GetParentWizard().PolicyName, this.accountTextBox.Text, base.GetParentWizard().ExcludedItems, base.GetParentWizard().ExpectedPolicyResults, base.GetParentWizard().WarningList, base.GetParentWizard().ErrorList, ref this.secondaryUpdated, base.GetParentWizard().BasePolicy);
			this.secondaryFailed = AuditClass.IsException;
			this.secondaryErrorMessage = AuditClass.ExMessage;
			bool flag2 = !this.primaryFailed && base.GetParentWizard().GetPendingTask() != null && base.GetParentWizard().GetPendingTask().LogonSessionStorageEnabled;
			if (flag2)
			{
				AuditPolicyForm.LogonEventsHelper.AutoSetLogonEvents(base.GetParentWizard().PolicyName, base.GetParentWizard().FailedLogonEvents, base.GetParentWizard().WarningList);
			}
		}
	}

	/// <summary>
	/// Creates a new presenter, shows the title and message with the owner form, then dispatches
	/// the action. Callers read the fields the action sets as soon as this call returns.
	/// </summary>
	private void RunWithProgress(string title, string message, AuditPolicyForm owner, Action<AuditPolicyForm> action)
	{
		this.messagePresenter = StoreFactory.Create<AuditPolicyForm>();
		this.messagePresenter.ShowMessage(title, message, owner);
		this.messagePresenter.Dispatch(action, owner);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Builds the controls, applies their localized resources under names from the string lookup,
	/// wires the Check and Apply buttons, and registers the page's activate, back and next handlers
	/// with the base page.
	/// </summary>
	private void InitializeComponent()
	{
		ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(AuditPolicyForm));
		this.headerLabel = new Label();
		this.descriptionLabel = new Label();
		this.statusLabel = new Label();
		this.applyButton = new Button();
		this.checkButton = new Button();
		this.accountTextBox = new TextBox();
		this.accountLabel = new Label();
		this.firstNoteLabel = new Label();
		this.secondNoteLabel = new Label();
		this.conflictsLabel = new Label();
		base.SuspendLayout();
		componentResourceManager.ApplyResources(this.headerLabel, StringLookup.fi(2068680967));
		this.headerLabel.Name = StringLookup.fi(2068680967);
		componentResourceManager.ApplyResources(this.descriptionLabel, StringLookup.fi(2068681004));
		this.descriptionLabel.Name = StringLookup.fi(2068681004);
		this.descriptionLabel.Tag = componentResourceManager.GetString(StringLookup.fi(2068687947));
		componentResourceManager.ApplyResources(this.statusLabel, StringLookup.fi(2068687992));
		this.statusLabel.Name = StringLookup.fi(2068687992);
		componentResourceManager.ApplyResources(this.applyButton, StringLookup.fi(2068687981));
		this.applyButton.Name = StringLookup.fi(2068687981);
		this.applyButton.UseVisualStyleBackColor = true;
		this.applyButton.Click += new EventHandler(this.OnApplyClick);
		componentResourceManager.ApplyResources(this.checkButton, StringLookup.fi(2068688271));
		this.checkButton.Name = StringLookup.fi(2068688271);
		this.checkButton.UseVisualStyleBackColor = true;
		this.checkButton.Click += new EventHandler(this.OnCheckClick);
		componentResourceManager.ApplyResources(this.accountTextBox, StringLookup.fi(2068688293));
		this.accountTextBox.Name = StringLookup.fi(2068688293);
		componentResourceManager.ApplyResources(this.accountLabel, StringLookup.fi(2068688337));
		this.accountLabel.Name = StringLookup.fi(2068688337);
		componentResourceManager.ApplyResources(this.firstNoteLabel, StringLookup.fi(2068688322));
		this.firstNoteLabel.Name = StringLookup.fi(2068688322);
		this.firstNoteLabel.Tag = LocalizedResources.sr();
		componentResourceManager.ApplyResources(this.secondNoteLabel, StringLookup.fi(2068681216));
		this.secondNoteLabel.Name = StringLookup.fi(2068681216);
		this.secondNoteLabel.Tag = LocalizedResources.sr();
		this.conflictsLabel.ForeColor = Color.Red;
		componentResourceManager.ApplyResources(this.conflictsLabel, StringLookup.fi(2068688375));
		this.conflictsLabel.Name = StringLookup.fi(2068688375);
		componentResourceManager.ApplyResources(this, StringLookup.fi(2068681041));
		base.Controls.Add(this.conflictsLabel);
		base.Controls.Add(this.secondNoteLabel);
		base.Controls.Add(this.firstNoteLabel);
		base.Controls.Add(this.accountLabel);
		base.Controls.Add(this.accountTextBox);
		base.Controls.Add(this.checkButton);
		base.Controls.Add(this.applyButton);
		base.Controls.Add(this.statusLabel);
		base.Controls.Add(this.descriptionLabel);
		base.Controls.Add(this.headerLabel);
		this.Name = StringLookup.fi(2068680813);
		base.AddSetActive(new CancelEventHandler(this.OnSetActive));
		base.AddBack(new SelectionChangedHandler(this.OnBack));
		base.AddNext(new SelectionChangedHandler(this.OnNext));
		base.ResumeLayout(false);
		base.PerformLayout();
	}

	/// <summary>
	/// Used with List.Find over LogonEvents. It is true for an entry that reported no exception and
	/// whose setting is neither Success nor Failure.
	/// </summary>
	private bool NeedsLogonAuditing(AuditLogonEventsData data)
	{
		return !data.FlagException && !this.IsAuditEnabled(data.AuditLogonEventsSetting);
	}

	/// <summary>
	/// Each call creates its own AuditLogonEventsTuner, so no state is kept between checks and
	/// applies.
	/// </summary>
	private static class LogonEventsHelper
	{
		public static List<AuditLogonEventsData> CheckLogonEvents(string domainName, IEnumerable<PolicyDCTemplateFile> templateFiles)
		{
			AuditLogonEventsTuner auditLogonEventsTuner = new AuditLogonEventsTuner();
			return auditLogonEventsTuner.CheckAuditLogonEventsSettings(templateFiles);
		}

		/// <summary>
		/// Appends the tuner's messages to the caller's list and returns the tuner's result.
		/// </summary>
		public static bool AutoSetLogonEvents(string domainName, List<AuditLogonEventsData> logonEvents, ArrayList messages)
		{
			bool result = false;
			AuditLogonEventsTuner auditLogonEventsTuner = new AuditLogonEventsTuner();
			ArrayList arrayList = new ArrayList();
			result = auditLogonEventsTuner.AutoSetAuditLogonEventSettings(logonEvents, out arrayList);
			messages.AddRange(arrayList);
			return result;
		}
	}
}
