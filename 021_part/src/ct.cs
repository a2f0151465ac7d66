using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Windows.Forms;
using System.Drawing;
using Ellavan.ADA.Common;
using PrivaLio;
using PrivaLio.GPO;
using Ellavan.ADA.Common.Audit;
using Ellavan.ADA.Common.Settings;
using Ellavan.Auditing.Services.EllavanLogging;

public sealed class SeparatorLine : Control
{
	/// <summary>
	/// Acts as the auto-size flag: while true, SetBoundsCore keeps the current Height and ignores
	/// any requested height.
	/// </summary>
	private bool _wideAsDefault = true;
	private int _offset = 1;

	public SeparatorLine()
	{
		// The flag is cleared so that the Height assignment below actually reaches SetBoundsCore.
		// It is then turned back on, so later height requests are ignored.
		_wideAsDefault = false;
		this.Height = 13;
		_wideAsDefault = true;
	}
	public bool GetAutoSize()
	{
		return _wideAsDefault;
	}
	public void SetAutoSize(bool _WideAsDefault_v1)
	{
		_wideAsDefault = _WideAsDefault_v1;
	}
	public int GetOffset()
	{
		return _offset;
	}
	public void SetOffset(int _Offset_v1)
	{
		_offset = _Offset_v1;
		// Invalidate makes the line repaint at the new offset.
		this.Invalidate();
	}
	protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
	{
		// Only the height is pinned; position and width still follow the request. For example, a
		// request for height 40 on a 13-pixel line leaves it 13 pixels tall.
		int newHeight = (this.GetAutoSize() ? this.Height : height);
		base.SetBoundsCore(x, y, width, newHeight, specified);
	}
	protected override void OnPaint(PaintEventArgs pea)
	{
		base.OnPaint(pea);
		int middle;
		Rectangle rectangle;
		while (true)
		{
			// For a client rectangle with Top 0 and Bottom 13, this gives (0 + 13 - 1) / 2 = 6,
			// plus the default offset 1, so the band starts at row 7. The checked context throws
			// on overflow. The loop body runs exactly once.
			middle = (checked(this.ClientRectangle.Top + this.ClientRectangle.Bottom - 1) / 2 + this._offset);
			rectangle = new Rectangle(this.ClientRectangle.Left, middle, this.ClientRectangle.Width, 2);
			break;
		}
		// A SunkenOuter border drawn on a rectangle only 2 pixels high shows up as a single etched
		// line.
		ControlPaint.DrawBorder3D(pea.Graphics, rectangle, Border3DStyle.SunkenOuter);
	}
}

/// <summary>
/// Sorts DateTime values in ascending order but places DateTime.MinValue after every other value.
/// </summary>
internal sealed class DateTimeMinValueComparer : IComparer<DateTime>
{
    public int Compare(DateTime x, DateTime y)
    {
        // Equality is tested first, so two MinValue arguments return 0 instead of reaching the
        // MinValue branches.
        if (x == y)
        {
            return 0;
        }

        // A MinValue x compares greater than any other y, so it sorts after it. The next branch
        // gives the mirror result.
        if (x == DateTime.MinValue)
        {
            return 1;
        }

        if (y == DateTime.MinValue)
        {
            return -1;
        }

        return x.CompareTo(y);
    }
}

public sealed class AuditConflictsDialog : ComponentHost2
{
	private Label _lbManLin1;
	private Label _lbManLin2;
	private Label _lbPableIndicator;
	private Button _btScan;
	private Button _btFix;
	private Label _lbCollectionDate;
	private Label _lbConflictMessage;
	/// <summary>
	/// Holds the message from an exception caught in FindConflicts. OnCheckClick treats a non-empty
	/// value as a failed scan and clears it after showing the report.
	/// </summary>
	private string _scanException = String.Empty;
	private IAuditDataFormatter _auditResultFormatter = new AuditWizardConflictsFormatter();
	private bool _scanSuccess = false;
	/// <summary>
	/// These flags record whether apply or check has run since the page was last activated. OnBack
	/// uses them to decide whether to set IsExchangeEnabled.
	/// </summary>
	private bool _applyStarted = false;
	private bool _checkStarted = false;
	/// <summary>
	/// These are the results of the primary and second check passes. When a pass's result is true,
	/// ApplySettings skips applying that pass.
	/// </summary>
	private bool _dcCheckResult = false;
	private bool _dcaCheckResult = false;
	private string _dcExceptionMessage = String.Empty;
	private string _dcaExceptionMessage = String.Empty;
	/// <summary>
	/// These exception flags and messages are copied from AuditClass's static IsException and
	/// ExMessage right after each AuditClass call.
	/// </summary>
	private bool _dcException = false;
	private bool _dcaException = false;
	/// <summary>
	/// These apply and policy-update results start as true and are reset to true at the start of
	/// every apply, so a pass that is skipped counts as a success.
	/// </summary>
	private bool _dcApplySuccess = true;
	private bool _dcaApplySuccess = true;
	private bool _dcPolicyUpdateSuccess = true;
	private bool _dcaPolicyUpdateSuccess = true;
	/// <summary>
	/// This presenter is replaced with a fresh instance on every DispatchAsyncCall.
	/// </summary>
	private IMessagePresenter<AuditConflictsDialog> _messagePresenter = StoreFactory.Create<AuditConflictsDialog>();

	private IContainer components = null;

	public AuditConflictsDialog()
	{
		this.InitializeComponent();
	}

	private void OnSetActive(object sender, CancelEventArgs cancelEventArgs)
	{
		// Resets the page each time it becomes active. It clears both security-log result lists
		// and the started flags, hides the conflict label, and disables _btScan until a check
		// finds something fixable. Any exception is swallowed, so a failure partway through leaves
		// the later resets unrun.
		try
		{
			this._lbPableIndicator.Text = LocalizedStrings.GetMessage102();
			this.GetParentWizard().SecurityLogResults.Clear();
			this.GetParentWizard().SecurityLogResultsBackup.Clear();
			this._applyStarted = false;
			this._checkStarted = false;
			this.SetConflictMessageVisible(false);
			this._scanSuccess = false;
			this._btScan.Enabled = false;
			this.NavigateTo(PageState.All);
		}
		catch (Exception)
		{
		}
	}

	private void OnBack(object sender, TextCancelEventArgs e)
	{
		// Every branch pauses the wizard and navigates with PageState.None. IsExchangeEnabled is
		// turned on when nothing has run yet, or when only a check ran and it did not succeed;
		// after an apply it is left alone.
		this.GetParentWizard().IsPaused = true;
		if (!this._checkStarted && !this._applyStarted)
		{
			this.GetParentWizard().IsExchangeEnabled = true;
			this.NavigateTo(PageState.None);
		}
		else if (this._checkStarted && !this._applyStarted)
		{
			if (!this._scanSuccess)
			{
				this.GetParentWizard().IsExchangeEnabled = true;
			}
			this.NavigateTo(PageState.None);
		}
		else
		{
			this.NavigateTo(PageState.None);
		}
	}

	private void OnApplyClick(object sender, EventArgs e)
	{
		Cursor cursor = System.Windows.Forms.Cursor.Current;
		System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
		// Results and exception state are reset before the worker runs, so values from an earlier
		// apply cannot leak into this one.
		this._dcApplySuccess = true;
		this._dcaApplySuccess = true;
		this._dcPolicyUpdateSuccess = true;
		this._dcaPolicyUpdateSuccess = true;
		this._dcException = false;
		this._dcaException = false;
		this._dcExceptionMessage = String.Empty;
		this._dcaExceptionMessage = String.Empty;
		this._applyStarted = true;

		this.DispatchAsyncCall(LocalizedStrings.GetMessage31(), LocalizedStrings.GetMessage16(), this, new Action<AuditConflictsDialog>(this.ApplySettings));

		// When the second pass is active, overall success needs both passes. For example, primary
		// true and second false gives false, which takes the error branch.
		if (!this.GetParentWizard().ReadOnlyMode && this.GetParentWizard().SkipDomainCheck)
		{
			this._dcApplySuccess = this._dcApplySuccess && this._dcaApplySuccess;
		}

		if (this._dcApplySuccess)
		{
			MessageBox.Show(this, LocalizedResources.lu(), LocalizedStrings.GetMessage68(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
			this._scanSuccess = true;
			this.GetParentWizard().IsElevated = true;
			// After a successful apply, _btScan is disabled so the same apply cannot be repeated
			// from this page.
			this._btScan.Enabled = false;
		}
		else
		{
			this._scanSuccess = false;
			this.GetParentWizard().IsElevated = false;
			// Errors are reported in priority order. A primary exception comes first, then a
			// second-pass exception if that pass is active, and otherwise a generic warning box
			// with _btScan disabled.
			if (this._dcException)
			{
				this.ReportFailure(this._dcExceptionMessage);
			}
			else if (!this.GetParentWizard().ReadOnlyMode && this.GetParentWizard().SkipDomainCheck && this._dcaException)
			{
				this.ReportFailure(this._dcaExceptionMessage);
			}
			else
			{
				this._btScan.Enabled = false;
				MessageBox.Show(LocalizedResources.lt(), LocalizedStrings.GetMessage68(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}
		System.Windows.Forms.Cursor.Current = cursor;
	}

	private void ApplySettings(AuditConflictsDialog dialog)
	{
		// The primary pass is applied only if its check did not succeed. Because _dcException was
		// reset to false by the caller, a skipped primary pass still lets the second pass run.
		if (!this._dcCheckResult)
		{
			this._dcApplySuccess = this.ApplyEventLogSettings(this.GetParentWizard().ExportPath, this.GetParentWizard().SelectedItems, this.GetParentWizard().DomainControllers, this.GetParentWizard().SecurityLogResults, this.GetParentWizard().ActivePolicy.Policy_ID, ref this._dcPolicyUpdateSuccess, this.GetParentWizard().WarningList, this.GetParentWizard().ErrorList);
			this._dcException = AuditClass.IsException;
			// These reads must stay immediately after the call, because the next AuditClass call
			// overwrites the shared static exception state.
			this._dcExceptionMessage = AuditClass.ExMessage;
		}
		if (!this._dcException && !this.GetParentWizard().ReadOnlyMode && this.GetParentWizard().SkipDomainCheck && !this._dcaCheckResult)
		{
			this._dcaApplySuccess = this.ApplyEventLogSettings(this.GetParentWizard().PolicyName, this.GetParentWizard().ExcludedItems, this.GetParentWizard().DomainControllersBackup, this.GetParentWizard().SecurityLogResultsBackup, this.GetParentWizard().BasePolicy.Policy_ID, ref this._dcaPolicyUpdateSuccess, this.GetParentWizard().WarningList, this.GetParentWizard().ErrorList);
			this._dcaException = AuditClass.IsException;
			this._dcaExceptionMessage = AuditClass.ExMessage;
		}
	}

	private bool ApplyEventLogSettings(string domainName, ArrayList settings, List<DomainControllerData> controllers, List<AuditSecurityEventLogResult> results, string policyId, ref bool policyUpdateSuccess, ArrayList errors, ArrayList warnings)
	{
		// This settings result is the return value, unless the later policy refresh throws.
		bool success = AuditClass.AutoSetAuditEventLogSettings(domainName, controllers, results, policyId, errors, warnings);
		string updateError = String.Empty;
		string controllerName = String.Empty;

		// The refresh targets the first controller that had no exception. If every controller
		// failed, or the list is empty, controllerName stays empty and the refresh is skipped.
		foreach (DomainControllerData controller in controllers)
		{
			if (!controller.IfException)
			{
				controllerName = controller.DomainControllerName;
				break;
			}
		}
		// The policy version bump and refresh run only when a usable controller exists and
		// AuditClass.SecurityEventLogCount is non-zero.
		if (!String.IsNullOrEmpty(controllerName) && AuditClass.SecurityEventLogCount != 0u)
		{
			try
			{
				string description = StringLookup.fi(2068681552);
				Trace.TraceInformation(StringLookup.fi(2068688367));
				GPOClass.IncrementGPVer(domainName, controllerName, policyId, default(Configuration), description);
				// The WMI connection uses the current task's data-processing account credentials,
				// with impersonation and privileges enabled.
				ConnectionOptions connectionOptions = new ConnectionOptions();
				connectionOptions.Username = this.GetParentWizard().GetCurrentTask().DataProcessingAccount.UserName;
				connectionOptions.SecurePassword = this.GetParentWizard().GetCurrentTask().DataProcessingAccount.Password;
				connectionOptions.Impersonation = System.Management.ImpersonationLevel.Impersonate;
				connectionOptions.EnablePrivileges = true;

				String dcOsVersion = OSVersionHelper.GetDCOSVersion(controllerName);

				// An empty OS version, or one not containing "2000", uses GP_Update. Only a
				// version containing "2000" uses GP2000_Update.
				if (String.IsNullOrEmpty(dcOsVersion))
				{
					policyUpdateSuccess = GPOClass.GP_Update(controllerName, ref updateError, connectionOptions);
				}
				else if (dcOsVersion.Contains("2000"))
				{
					policyUpdateSuccess = GPOClass.GP2000_Update(controllerName, ref updateError, connectionOptions);
				}
				else
				{
					policyUpdateSuccess = GPOClass.GP_Update(controllerName, ref updateError, connectionOptions);
				}

				// A failed refresh is reported through the ref flag, and its error text goes into
				// the list passed as errors. The return value is not changed.
				if (!policyUpdateSuccess)
				{
					errors.Add(updateError);
				}
			}
			catch (Exception exception)
			{
				// The exception is written into AuditClass's static state so that the caller's
				// reads of IsException and ExMessage right after this call pick it up. The method
				// then returns false.
				Trace.TraceError("[Audit_Wizard_Shell.st_BackToHostScreen_v1] Error during running GPO refresh. Error details: {0}", new object[] { exception });
				AuditClass.ExMessage = exception.Message;
				AuditClass.IsException = true;
				success = false;
			}
		}
		return success;
	}

	private void SetConflictMessageVisible(bool _visible)
	{
		this._lbConflictMessage.Visible = _visible;
	}

	private void OnCheckClick(object sender, EventArgs e)
	{
		Cursor cursor = System.Windows.Forms.Cursor.Current;
		System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
		this._checkStarted = true;

		this.DispatchAsyncCall(LocalizedStrings.GetMessage31(), LocalizedStrings.GetMessage33(), this, new Action<AuditConflictsDialog>(this.FindConflicts));

		// Success starts as the primary check result. If there was no primary exception and the
		// second pass is active, it becomes the AND of both results.
		this._scanSuccess = this._dcCheckResult;
		if (!this._dcException && !this.GetParentWizard().ReadOnlyMode && this.GetParentWizard().SkipDomainCheck)
		{
			this._scanSuccess = this._dcCheckResult && this._dcaCheckResult;
		}

		if (!this._scanSuccess)
		{
			// A primary exception is reported through ReportFailure, and the method returns before
			// any conflict report is built.
			if (this._dcException)
			{
				this.ReportFailure(this._dcExceptionMessage);
				return;
			}
			// _btScan (apply) is enabled when any controller without an exception needs its
			// maximum size or retention set.
			if (this.HasFixableConflicts(this.GetParentWizard().DomainControllers))
			{
				this._btScan.Enabled = true;
			}
			if (!this.GetParentWizard().ReadOnlyMode && this.GetParentWizard().SkipDomainCheck)
			{
				if (this._dcaException)
				{
					this.ReportFailure(this._dcaExceptionMessage);
					return;
				}
				if (this.HasFixableConflicts(this.GetParentWizard().DomainControllersBackup))
				{
					this._btScan.Enabled = true;
				}
			}
		}

		// Conflicts from both audit-data lists are formatted together. The double cast throws if
		// the formatter returns anything other than a List<ServiceRecord>.
		List<ServiceRecord> formatConflicts = (List<ServiceRecord>)(object)this._auditResultFormatter.FormatConflicts(this.GetParentWizard().GetAuditData(), ConflictGroups.AuditConflictsOut);
		formatConflicts.AddRange((List<ServiceRecord>)(object)this._auditResultFormatter.FormatConflicts(this.GetParentWizard().GetAuditDataBackup(), ConflictGroups.AuditConflictsOut));
		List<EllaVanError> ellaVanErrors = ConflictsConverter.Convert(formatConflicts);
		// Any converted conflict error forces the scan to count as failed, even if both checks
		// passed.
		if (ellaVanErrors.Count > 0)
		{
			this._scanSuccess = false;
		}
		// The success box appears only when the checks passed, there are no conflict errors, no
		// scan exception, and no record in either audit list carries errors.
		if (this._scanSuccess && ellaVanErrors.Count == 0 && String.IsNullOrEmpty(this._scanException) && !this.ExceptionMessageInFindConflicts(this.GetParentWizard().GetAuditData()) && !this.ExceptionMessageInFindConflicts(this.GetParentWizard().GetAuditDataBackup()))
		{
			MessageBox.Show(this, LocalizedResources.mf(), LocalizedStrings.GetMessage68(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
			this.GetParentWizard().IsElevated = true;
			this.GetParentWizard().HasErrors = true;
		}
		else
		{
			// The report always includes the primary controllers and audit data, and adds the
			// second-pass data only when that pass is active.
			string reportTitle = LocalizedResources.ts();
			List<DomainControllerData> domainControllerDatas = new List<DomainControllerData>();
			List<DomainControllerAuditData> domainControllerAuditData = new List<DomainControllerAuditData>();
			domainControllerAuditData.AddRange(this.GetParentWizard().GetAuditData());
			domainControllerDatas.AddRange(this.GetParentWizard().DomainControllers);
			if (!this.GetParentWizard().ReadOnlyMode && this.GetParentWizard().SkipDomainCheck)
			{
				domainControllerDatas.AddRange(this.GetParentWizard().DomainControllersBackup);
				domainControllerAuditData.AddRange(this.GetParentWizard().GetAuditDataBackup());
			}
			IDisplayNameProvider summary = new PolicySummaryBuilder(domainControllerDatas, this.GetParentWizard().ActivePolicy.Policy_Name, domainControllerAuditData, ellaVanErrors, this._scanException, AuditClass.maxSize);
			AuditReportForm reportForm = new AuditReportForm(summary, reportTitle);
			reportForm.ShowDialog(this);
			// The red conflict label is shown only when conflict errors exist. _scanException is
			// cleared so the next check starts clean.
			this.SetConflictMessageVisible(ellaVanErrors.Count > 0);
			this._scanException = String.Empty;
		}
		System.Windows.Forms.Cursor.Current = cursor;
	}

	private bool HasFixableConflicts(List<DomainControllerData> controllers)
	{
		// Returns true at the first matching controller. An empty list returns false.
		foreach (DomainControllerData controller in controllers)
		{
			if (!controller.IfException && (controller.ResultValues.IfNeedSetMaxSize || controller.ResultValues.IfNeedSetRetention))
			{
				return true;
			}
		}
		return false;
	}

	private void ReportFailure(string message)
	{
		// Blocks Next and marks the operation Failed. The exception message is stored in
		// OutputFolder, and LogFilePath is set to a fixed page name.
		this.GetParentWizard().SetAllowNext(false);
		this.GetParentWizard().IsElevated = false;
		this.GetParentWizard().IsAdminMode = true;
		this.GetParentWizard().OutputFolder = message;
		this.GetParentWizard().LogFilePath = "Audit_Wizard_Shell";
		this.NavigateTo(PageState.None);
		this.GetParentWizard().ApplyAction(OperationStatus.Failed);
	}

	private bool ExceptionMessageInFindConflicts(List<DomainControllerAuditData> list)
	{
		// A null or empty list counts as having no errors. Otherwise, the result is true when any
		// record has at least one error.
		if (list == null || list.Count <= 0)
		{
			return false;
		}
		return list.Find((DomainControllerAuditData record) => record.Errors.Count > 0) != null;
	}

	private void FindConflicts(AuditConflictsDialog dialog)
	{
		try
		{
			AutoAuditSettingsManager settingsManager = new AutoAuditSettingsManager(this.GetParentWizard().GetCurrentTask());
			AutoAuditSettings settings = settingsManager.GetSettings();
			string domainDN = Singleton<DomainConfiguration>.Instance.GetDomainDN(this.GetParentWizard().ExportPath);
			string userName = null;
			// The user name is the wizard's status text when that is non-empty. Otherwise it is
			// built from the environment's domain and user names joined by a looked-up separator.
			if (!String.IsNullOrEmpty(this.GetParentWizard().GetStatusText()))
			{
				userName = this.GetParentWizard().GetStatusText();
			}
			else
			{
				userName = Environment.UserDomainName + StringLookup.fi(2068679867) + Environment.UserName;
			}

			this.GetParentWizard().SetAuditData((List<DomainControllerAuditData>)(object)FullCollectionConflictFinder.FindConflicts(false, this.GetParentWizard().ExportPath, domainDN, userName, this.GetParentWizard().ActivePolicy.Policy_ID, -1));
			// This deferred query collects the non-null ChosenPolicyFile values. It runs when
			// CheckAuditEventLogSettings enumerates it.
			IEnumerable<PolicyDCTemplateFile> policies =
				from Record in this.GetParentWizard().GetAuditData()
				select Record.ChosenPolicyFile into Policy
				where Policy != null
				select Policy;
			this._dcCheckResult = AuditClass.CheckAuditEventLogSettings(this.GetParentWizard().ExportPath, policies, this.GetParentWizard().DomainControllers, this.GetParentWizard().WarningList, settings.MaxLogSizeKb);
			this._dcException = AuditClass.IsException;
			this._dcExceptionMessage = AuditClass.ExMessage;

			// The second pass mirrors the primary one, using PolicyName, BasePolicy, and the
			// backup audit data and controllers.
			if (!this._dcException && !this.GetParentWizard().ReadOnlyMode && this.GetParentWizard().SkipDomainCheck)
			{
				string dcaDomainDN = Singleton<DomainConfiguration>.Instance.GetDomainDN(this.GetParentWizard().PolicyName);
				this.GetParentWizard().SetAuditDataBackup((List<DomainControllerAuditData>)(object)FullCollectionConflictFinder.FindConflicts(false, this.GetParentWizard().PolicyName, dcaDomainDN, userName, this.GetParentWizard().BasePolicy.Policy_ID, -1));
				IEnumerable<PolicyDCTemplateFile> dcaPolicies =
					from Record in this.GetParentWizard().GetAuditDataBackup()
					select Record.ChosenPolicyFile into Policy
					where Policy != null
					select Policy;
				this._dcaCheckResult = AuditClass.CheckAuditEventLogSettings(this.GetParentWizard().PolicyName, dcaPolicies, this.GetParentWizard().DomainControllersBackup, this.GetParentWizard().WarningList, settings.MaxLogSizeKb);
				this._dcaException = AuditClass.IsException;
				this._dcaExceptionMessage = AuditClass.ExMessage;
			}
		}
		catch (Exception exception)
		{
			// Any exception is logged and its message kept in _scanException. OnCheckClick then
			// treats the scan as failed and shows the report.
			Trace.TraceError(StringLookup.fi(2068687957), new object[] { exception.ToString() });
			this._scanException = exception.Message;
		}
	}

	private void DispatchAsyncCall(string dialogHeadline, string dialogText, AuditConflictsDialog owner, Action<AuditConflictsDialog> asyncAction)
	{
		// A new presenter is created per call. It shows the message first, then dispatches the
		// action with this page as owner.
		this._messagePresenter = StoreFactory.Create<AuditConflictsDialog>();
		this._messagePresenter.ShowMessage(dialogHeadline, dialogText, owner);
		this._messagePresenter.Dispatch(asyncAction, owner);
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
	/// Applies the resources for each control by name. It wires _btScan's Click to OnApplyClick and
	/// _btFix's Click to OnCheckClick, and registers OnSetActive and OnBack with the host page.
	/// </summary>
	private void InitializeComponent()
	{
		ComponentResourceManager resources = new ComponentResourceManager(typeof(AuditConflictsDialog));
		this._lbManLin1 = new System.Windows.Forms.Label();
		this._lbManLin2 = new System.Windows.Forms.Label();
		this._lbPableIndicator = new System.Windows.Forms.Label();
		this._btScan = new System.Windows.Forms.Button();
		this._btFix = new System.Windows.Forms.Button();
		this._lbCollectionDate = new System.Windows.Forms.Label();
		this._lbConflictMessage = new System.Windows.Forms.Label();

		this.SuspendLayout();
		// 
		// _lbManLin1
		// 
		resources.ApplyResources(this._lbManLin1, "_lbManLin1");
		this._lbManLin1.Name = "_lbManLin1";
		// 
		// _lbManLin2
		// 
		resources.ApplyResources(this._lbManLin2, "_lbManLin2");
		this._lbManLin2.Name = "_lbManLin2";
		this._lbManLin2.Tag = resources.GetString("Audit Configuration");
		// 
		// _lbPableIndicator
		// 
		resources.ApplyResources(this._lbPableIndicator, "_lbPableIndicator");
		this._lbPableIndicator.Name = "_lbPableIndicator";
		// 
		// _btScan
		// 
		resources.ApplyResources(this._btScan, "_btScan");
		this._btScan.Name = "_btScan";
		this._btScan.UseVisualStyleBackColor = true;
		this._btScan.Click += new EventHandler(this.OnApplyClick);
		// 
		// _btFix
		// 
		resources.ApplyResources(this._btFix, "_btFix");
		this._btFix.Name = "_btFix";
		this._btFix.UseVisualStyleBackColor = true;
		this._btFix.Click += new EventHandler(this.OnCheckClick);
		// 
		// _lbCollectionDate
		// 
		resources.ApplyResources(this._lbCollectionDate, "_lbCollectionDate");
		this._lbCollectionDate.Name = "_lbCollectionDate";
		this._lbCollectionDate.Tag = Strings.ProgressDetailText();
		// 
		// _lbConflictMessage
		// 
		resources.ApplyResources(this._lbConflictMessage, "_lbConflictMessage");
		this._lbConflictMessage.ForeColor = System.Drawing.Color.Red;
		this._lbConflictMessage.Name = "_lbConflictMessage";
		// 
		// Audit_Wizard_Shell
		// 
		resources.ApplyResources(this, "$this");
		this.Controls.Add(this._lbConflictMessage);
		this.Controls.Add(this._lbCollectionDate);
		this.Controls.Add(this._btFix);
		this.Controls.Add(this._btScan);
		this.Controls.Add(this._lbPableIndicator);
		this.Controls.Add(this._lbManLin2);
		this.Controls.Add(this._lbManLin1);
		this.Name = "Audit_Wizard_Shell";
		this.AddSetActive(new CancelEventHandler(this.OnSetActive));
		this.AddBack(new SelectionChangedHandler(this.OnBack));
		this.ResumeLayout(false);
		this.PerformLayout();
	}
}
