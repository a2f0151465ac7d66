/*
 * A dialog that edits one CTaskInfo describing a scheduled scan for inactive directory accounts:
 * the scan itself, the actions taken on what it finds (notify, force a password change, disable,
 * move to a container, delete) and the mail settings. The constructor either builds a new task
 * from defaults and the shared SMTP settings or loads a given task plus its stored credentials. It
 * copies the task into the controls and calls UpdateUI to set which controls are enabled. Save
 * (OnOKButtonClick) checks that the domain resolves, writes the controls back into the same _task
 * object, runs Validators and ValidateSettings, then stores the credentials and updates the
 * scheduled task. Test (OnRunTestClick) runs a report-only collection into a file. When
 * Globals.MbFullVersion is false, the action check-box handlers refuse to be checked and call
 * LockFeatures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using PrivaLio;
using PrivaLio.Controls;
using Ellavan.IUT.Library;
using Ellavan.IUT.Library.ADInactUserTracker;
using Ellavan.IUT.Library.Events;
using Utils = Ellavan.IUT.Library.Utils;
using Event = Ellavan.PEA.Library.Events.Event;
using ImpersonationContext = ELMLib.Impersonation.ImpersonationContext;
using PrivaLio.ADInactUserTracker;

public sealed partial class InactiveTaskForm : Form
{
    /// <summary>
    /// Static, so it must be set before the form is constructed; when true the constructor runs the
    /// test report at once, with no save dialog and no shell open of the result.
    /// </summary>
    public static bool IsBatchMode;
    /// <summary>
    /// Used as the report file name in batch mode; because the save dialog is skipped then, this
    /// path goes straight to the StreamWriter.
    /// </summary>
    public static string BatchReportPath;
    /// <summary>
    /// The single task object that the constructor fills, Save and Test write into, and GetTaskInfo
    /// returns; it is the caller's own object when one was passed in. Test clears its five action
    /// flags, and Save reads them back from the check boxes.
    /// </summary>
    private readonly CTaskInfo _task;
    /// <summary>
    /// Each entry is called with _task during Save; a validator reports a problem by throwing, and
    /// its exception message is shown to the user.
    /// </summary>
    public List<Action<CTaskInfo>> Validators = new List<Action<CTaskInfo>>();
    private bool bAuditPrivilege;
    private Button _cancelButton;

    private Button OKButton;
    /// <summary>
    /// True only when an existing task was passed in; it keeps the domain box disabled in UpdateUI
    /// whatever the state of the auto-task check box.
    /// </summary>
    private readonly bool runningInNetReady = false;
    private CheckBox _autoChk;
    private Label _inactFor;
    private TextBox _onlyAccounts;
    private TextBox _taskName;
    private Label _taskNameLabel;
    private TextBox _workDomain;
    private Label _domainLabel;
    private IntegerTextBox _nDaysCtrl;
    private Label _fromAddrLabel;
    private TextBox _adminAddrs;
    private TextBox _smtpServer;
    private Label _smtpLabel;
    private Label _smtpPortLabel;
    private CheckBox _csvFormatChk;
    private Label lblInactDays;
    private MaskedTextBox msk_fromAddr;
    private Label label4;
    private Label label7;
    private IntegerTextBox _smtpPort;
    private CheckBox _disableChk;
    private Button _testServer;
    private Button _testTaskBtn;
    private Button _template;
    private CheckBox _csvInChbx;
    private CheckBox _passwordChk;
    private CheckBox _notifChk;
    private IntegerTextBox _numberSendNotif;
    private IntegerTextBox _numberDaysDisable;
    private IntegerTextBox _numberdaysDelete;
    private IntegerTextBox _numberDaysChangePassw;
    private Label lbl_sendDisplay;
    private Label label8;
    private Label lbl_DisableDisp;
    private Label lbl_deleteDisp;
    private CheckBox _moveOUChk;
    private Button _moveOUBtn;
    private IntegerTextBox _numberOU;
    private Label lbl_movOUDisp;
    private Label lbl_MoveOU;
    private CheckBox _deleteChk;
    private CheckBox _filterOUChk;
    private Button _selectOUBtn;
    private TextBox _ouTxtBox;
    private CheckBox _compChbx;
    private TabControl _tabControl;
    private TabPage _TaskTab;
    private TabPage _ActionsTab;
    private TabPage _FilteringTab;
    private TabPage _advanced;
    private TextBox _accPasswd;
    private Label _accPassLabel;
    private TextBox _accName;
    private Label _accNameLabel;
    private Label _accountInfoLabel;
    private Label _accountNoteLabel;
    private Label _localAccISpecified;
    private HLine _accountInfoSep;
    private CheckBox _csvMailAttache;
    private CheckBox _deleteTreeChk;
    private CheckBox _onceNotifyChk;
    private HelpIcon _helpIcon1;
    private CheckBox _sslChk;
    private CheckBox _sslImplicitChk;
    private Label lblPassword;
    private TextBox _smtpPassw;
    private Label lblUser;
    private TextBox _smtpUser;
    private CheckBox _smtpAuth;
    private HelpIcon _helpIcon2;

    public InactiveTaskForm(CTaskInfo aTask = null)
    {
        // Must run first, since every control used below is created there; the CheckedChanged
        // handlers wired there also fire as this constructor sets Checked values.
        InitializeComponent();
        #region Init

        if (aTask == null)
        {
            // New task: start from the defaults and overlay the shared mail settings when any
            // exist; a null result leaves the default mail fields as they are.
            aTask = CTaskInfo.Default();
            ISMTPSettings mailSettings = ConfigurationHelper.GetCommonSMTPSettings();
            if (mailSettings != null)
            {
                aTask.strSmtpServer = mailSettings.SmtpServer;
                aTask.nSmtpPort = mailSettings.SmtpPort;
                aTask.strSmtpUser = mailSettings.SmtpUserFrom;
                aTask.bUseAuth = mailSettings.SmtpAuth;
                aTask.bUseSSL = mailSettings.SmtpUseSSL;
                aTask.bUseSSLImplicit = mailSettings.UseSSLImplicit;
                aTask.strUserName = mailSettings.SmtpUserName;
                aTask.strUserPassword = mailSettings.SmtpPass;
            }
            _accName.Text = Environment.UserDomainName + "\\" + Environment.UserName;
        }
        else
        {
            // Existing task: the domain can no longer be changed, and the scheduled-task
            // credentials are read by the task's moGuid, the same key Save writes them back under.
            runningInNetReady = true;
            _workDomain.Enabled = false;
            AccountInfo legacyAccount = ConfigurationHelper.GetCredentialsFromLegacyRoot(aTask.moGuid);
            _accName.Text = legacyAccount.UserName;
            _accPasswd.Text = legacyAccount.Password;
        }
        _task = aTask;

        #endregion


        _taskName.Text = _task.MPName;
        _autoChk.Checked = _task.bTaskScgeduled;
        _workDomain.Text = _task.strDomainName;
        // Join uses the whole separator string, while GetList splits on each of its characters and
        // drops empty pieces, so a list survives the round trip as long as no entry contains one
        // of those characters.
        _adminAddrs.Text = string.Join(ResourceStrings2.bn(358486733), _task.lstAdminAddrs.ToArray());
        _nDaysCtrl.Text = _task.nDayExpPreiodNotify.ToString();
        _csvFormatChk.Checked = _task.IsUseCSV;
        // Setting Checked raises the handlers wired in InitializeComponent; with MbFullVersion
        // false, a loaded task that has notify, password, disable, move, delete, computer accounts
        // or OU filtering turned on gets that box unchecked here, with a warning box and
        // LockFeatures.
        _notifChk.Checked = _task.bSendNotifyManags;
        _numberSendNotif.Text = _task.nDayExpPeriodSendToManags.ToString();
        _passwordChk.Checked = _task.bPasswAccts;
        _numberDaysChangePassw.Text = _task.nDayExpPeriodPasswAccts.ToString();
        _disableChk.Checked = _task.bDisableAccount;
        _numberDaysDisable.Text = _task.nDayExpPeriodDisableAccts.ToString();
        _moveOUChk.Checked = _task.bMoveToOU;
        _numberOU.Text = _task.nDayExpPeriodMoveTo.ToString();
        _ouTxtBox.Text = _task.strOU;
        _deleteChk.Checked = _task.bDeleteAccts;
        _numberdaysDelete.Text = _task.nDayExpPeriodDeleteAccts.ToString();
        _deleteTreeChk.Checked = _task.DeleteTree;
        _onceNotifyChk.Checked = _task.OnceNotifyManager;

        _csvMailAttache.Checked = _task.bFilterByAccountName;
        _onlyAccounts.Text = string.Join(ResourceStrings2.bn(358486733), _task.lstUsersWildcards.ToArray());
        _filterOUChk.Checked = _task.bFilterByOU;
        _csvInChbx.Checked = _task.bIncludeUserAccts;
        _compChbx.Checked = _task.bIncludeCompAccts;
        _smtpServer.Text = _task.strSmtpServer;
        _smtpPort.Text = _task.nSmtpPort.ToString();
        msk_fromAddr.Text = _task.strSmtpUser;
        // aTask and _task are the same object at this point, so reading from either gives the same
        // values.
        _smtpAuth.Checked = aTask.bUseAuth;
        _smtpUser.Text = aTask.strUserName;
        _smtpPassw.Text = aTask.strUserPassword;
        _sslChk.Checked = aTask.bUseSSL;
        _sslImplicitChk.Checked = aTask.bUseSSLImplicit;

        // Runs after every Checked value is loaded, because each day box and label takes its
        // enabled state from its action check box as well as from _autoChk.
        UpdateUI(_autoChk.Checked);

        // Batch mode produces the test report without user input and then goes through the form's
        // cancel button.
        if (IsBatchMode)
        {
            OnRunTestClick(null, null);
            CancelButton.PerformClick();
        }
    }

    /// <summary>
    /// Returns the live object, not a copy; its values reflect the last Save (or Test) even if the
    /// dialog was later cancelled.
    /// </summary>
    public CTaskInfo GetTaskInfo()
    {
        return _task;
    }

    /// <summary>
    /// Recomputes Enabled for the whole form from the auto-task flag passed as enabled and from
    /// each action's check box; the constructor calls it, and so does the _autoChk handler. The
    /// Update*Controls methods below apply the same formulas to one group at a time. It does not
    /// consult MbFullVersion.
    /// </summary>
    private void UpdateUI(bool enabled)
    {
        _domainLabel.Enabled = enabled;
        // A task opened for editing keeps the domain fixed, so the box is enabled only when both
        // this is a new task and automation is on.
        _workDomain.Enabled = !runningInNetReady & enabled;
        label4.Enabled = enabled;
        _adminAddrs.Enabled = enabled;
        _fromAddrLabel.Enabled = enabled;
        _inactFor.Enabled = enabled;
        _nDaysCtrl.Enabled = enabled;
        _smtpLabel.Enabled = enabled;
        _smtpPortLabel.Enabled = enabled;
        label7.Enabled = enabled;
        _template.Enabled = enabled;
        _testServer.Enabled = enabled;
        lblInactDays.Enabled = enabled;

        _csvInChbx.Enabled = enabled;
        _csvFormatChk.Enabled = enabled;
        _notifChk.Enabled = enabled;
        _numberSendNotif.Enabled = enabled && _notifChk.Checked;
        lbl_sendDisplay.Enabled = enabled && _notifChk.Checked;

        _passwordChk.Enabled = enabled;
        _numberDaysChangePassw.Enabled = enabled && _passwordChk.Checked;
        label8.Enabled = enabled && _passwordChk.Checked;

        _disableChk.Enabled = enabled;
        _numberDaysDisable.Enabled = enabled && _disableChk.Checked;
        lbl_DisableDisp.Enabled = enabled && _disableChk.Checked;

        _moveOUChk.Enabled = enabled;
        _numberOU.Enabled = enabled && _moveOUChk.Checked;
        lbl_movOUDisp.Enabled = enabled && _moveOUChk.Checked;
        lbl_MoveOU.Enabled = enabled && _moveOUChk.Checked;
        _ouTxtBox.Enabled = enabled && _moveOUChk.Checked;
        _moveOUBtn.Enabled = enabled && _moveOUChk.Checked;

        _deleteChk.Enabled = enabled;
        _numberdaysDelete.Enabled = enabled && _deleteChk.Checked;
        lbl_deleteDisp.Enabled = enabled && _deleteChk.Checked;

        _deleteTreeChk.Enabled = enabled;
        _onceNotifyChk.Enabled = enabled;
        _filterOUChk.Enabled = enabled;
        _selectOUBtn.Enabled = enabled && _filterOUChk.Checked;

        _csvMailAttache.Enabled = enabled;
        _onlyAccounts.Enabled = enabled && _csvMailAttache.Checked;
        _compChbx.Enabled = enabled;
        _csvInChbx.Enabled = enabled;
        _smtpServer.Enabled = enabled;
        _smtpPort.Enabled = enabled;
        msk_fromAddr.Enabled = enabled;
        _smtpAuth.Enabled = enabled;
        _sslChk.Enabled = enabled;
        // Credentials are editable only when the server needs authentication, matching the
        // _smtpAuth CheckedChanged handler wired in InitializeComponent.
        _smtpUser.Enabled = _smtpPassw.Enabled = lblUser.Enabled = lblPassword.Enabled = _smtpAuth.Checked & enabled;
        // Implicit SSL is offered only while SSL itself is checked, matching the _sslChk handler.
        _sslImplicitChk.Enabled = _sslChk.Checked & enabled;
        _localAccISpecified.Enabled = _testTaskBtn.Enabled = enabled;
    }

    /// <summary>
    /// Asks for confirmation and closes only on Yes; No leaves the dialog open with all edits in
    /// place.
    /// </summary>
    private void BtnCancel_Click(object obj, EventArgs args)
    {
        var needClose = MessageBox.Show(ResourceStrings.LocalizedString118(), ResourceStrings.ErrorCaption(), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
        if (needClose)
        {
            Close();
        }
    }

    /// <summary>
    /// Splits on any one character of the separator resource string and drops empty pieces without
    /// trimming, so empty or separator-only text gives an empty list.
    /// </summary>
    private static List<string> GetList(string line)
    {
        var strs = line.Split(ResourceStrings2.bn(358486733).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        var list = new List<string>(strs);
        return list;
    }

    /// <summary>
    /// Save steps in order: check that the domain can be reached, copy every control into _task,
    /// normalise the OU options, run the external validators and ValidateSettings, and only then
    /// store credentials and update the scheduled task. The fields are copied before validation, so
    /// a rejected Save still leaves the new values in _task.
    /// </summary>
    private void OnOKButtonClick(object obj, EventArgs args)
    {
        try
        {
            // The directory lookup is tried first; if it throws, a plain DNS lookup of the same
            // name is the fallback, and the dialog gives up only when both fail.
            try
            {
                string tmp_DC = string.Empty;
                string tmp_DN = string.Empty;
                PrivaLio.AD_Utils.GetDomainParameters(_workDomain.Text, ref tmp_DC, ref tmp_DN);
            }
            catch (Exception ex)
            {
                try
                {
                    Trace.TraceWarning(string.Format(ResourceStrings2.bn(358486746), ex));
                    Dns.GetHostEntry(_workDomain.Text);
                }
                catch (Exception dnsEx)
                {
                    Trace.TraceWarning(string.Format(ResourceStrings2.bn(358486669), dnsEx));
                    // Reports the directory lookup's message rather than the DNS one, then selects
                    // the domain text so the user can retype it.
                    ShowError(ex.Message);
                    _workDomain.Select();
                    _workDomain.SelectAll();
                    return;
                }
            }

            _task.MPName = _taskName.Text;
            _task.bTaskScgeduled = _autoChk.Checked;
            _task.strDomainName = _workDomain.Text;
            _task.bIsLocalMachine = false;
            // int.Parse throws on empty or non-numeric text; the outer catch then shows the
            // message, so this happens before ValidateSettings' emptiness checks are reached.
            _task.nDayExpPreiodNotify = int.Parse(_nDaysCtrl.Text);
            _task.lstAdminAddrs = GetList(_adminAddrs.Text);
            _task.lstUsersWildcards = GetList(_onlyAccounts.Text);
            _task.strSmtpServer = _smtpServer.Text;
            _task.nSmtpPort = int.Parse(_smtpPort.Text);
            _task.strSmtpUser = msk_fromAddr.Text;
            _task.bUseAuth = _smtpAuth.Checked;
            _task.strUserName = _smtpUser.Text;
            _task.strUserPassword = _smtpPassw.Text;
            _task.bUseSSL = _sslChk.Checked;
            _task.bUseSSLImplicit = _sslImplicitChk.Checked;
            _task.bFilterByAccountName = _csvMailAttache.Checked;
            _task.bDisableAccount = _disableChk.Checked;
            _task.bDeleteAccts = _deleteChk.Checked;
            _task.bPasswAccts = _passwordChk.Checked;
            _task.bSendNotifyManags = _notifChk.Checked;
            _task.bIncludeCompAccts = _compChbx.Checked;
            _task.bIncludeUserAccts = _csvInChbx.Checked;
            _task.nDayExpPeriodDeleteAccts = int.Parse(_numberdaysDelete.Text);
            _task.nDayExpPeriodDisableAccts = int.Parse(_numberDaysDisable.Text);
            _task.nDayExpPeriodPasswAccts = int.Parse(_numberDaysChangePassw.Text);
            _task.nDayExpPeriodSendToManags = int.Parse(_numberSendNotif.Text);
            _task.DeleteTree = _deleteTreeChk.Checked;
            _task.OnceNotifyManager = _onceNotifyChk.Checked;
            _task.IsUseCSV = _csvFormatChk.Checked;

            // OU filtering is kept only when at least one OU was picked through
            // button_selectOU_Click; otherwise both the box and the task flag are turned off.
            if (_filterOUChk.Checked && _task.lstOUs.Count == 0)
            {
                _filterOUChk.Checked = false;
                _selectOUBtn.Enabled = false;
            }
            _task.bFilterByOU = _filterOUChk.Checked;
            _task.nDayExpPeriodMoveTo = int.Parse(_numberOU.Text);

            // With move-to-container on, a non-empty path must contain either the resource
            // separator string or a backslash, and backslashes become forward slashes, so "a\b" is
            // stored as "a/b". An empty path silently turns the move option off instead of
            // failing.
            if (_moveOUChk.Checked)
            {
                if (!string.IsNullOrEmpty(_ouTxtBox.Text))
                {
                    if (_ouTxtBox.Text.Contains(ResourceStrings2.bn(358492354)) || _ouTxtBox.Text.Contains("\\"))
                    {
                        _ouTxtBox.Text = _ouTxtBox.Text.Replace('\\', '/');
                    }
                    else
                    {
                        MessageBox.Show(this, ResourceStrings.LocalizedString112(), ResourceStrings.LocalizedString071(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        _tabControl.SelectTab(_ActionsTab);
                        _ouTxtBox.Select();
                        return;
                    }
                    Trace.TraceInformation(_ouTxtBox.Text);
                    _task.bMoveToOU = _moveOUChk.Checked;
                    _task.strOU = _ouTxtBox.Text;
                }
                else
                {
                    _moveOUChk.Checked = false;
                    _task.bMoveToOU = _moveOUChk.Checked;
                    UpdateMoveOUControls();
                }
            }
            else
            {
                _task.bMoveToOU = _moveOUChk.Checked;
                _task.strOU = _ouTxtBox.Text;
            }

            // && short-circuits, so ValidateSettings, with its account check and possible prompt,
            // runs only when every external validator passed.
            if (RunValidators() && ValidateSettings())
            {
                // Credentials are stored under the task's moGuid before the scheduled task is
                // created or updated with a command line generated from the finished _task;
                // bTaskScgeduled decides whether that task is enabled.
                ConfigurationHelper.SaveCredentialsToLegacyRoot(_task.moGuid, _accName.Text, _accPasswd.Text);
                ScheduledTasksWraper.UpdateTask(HelperFunc.GetScheduledTaskName(_task.moGuid), _task.MPName, _task.bTaskScgeduled, CmdLineParser.GenerateCmdLine(_task));
                if (_task.bTaskScgeduled)
                {
                    MessageBox.Show(ResourceStrings.LocalizedString111(), ResourceStrings.ErrorCaption(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show(ResourceStrings.LocalizedString110(), ResourceStrings.ErrorCaption(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                // OK tells the caller that _task now holds saved settings worth reading through
                // GetTaskInfo.
                DialogResult = DialogResult.OK;
                Close();
            }
        }
        catch (Exception ex)
        {
            // Covers parse failures and errors from the save calls alike; the dialog stays open
            // for correction.
            ShowException(ex, string.Empty);
        }
    }

    /// <summary>
    /// Calls every validator even after one fails, so the user sees each message in turn; returns
    /// true only if none threw, and true for an empty list.
    /// </summary>
    private bool RunValidators()
    {
        bool result = true;
        foreach (Action<CTaskInfo> validator in Validators)
        {
            try
            {
                validator(_task);
            }
            catch (Exception ex)
            {
                result = false;
                ShowError(ex.Message);
            }
        }
        return result;
    }

    /// <summary>
    /// Traces both message and stack trace, while the user sees only prefix plus message.
    /// </summary>
    private void ShowException(Exception ex, string prefix)
    {
        Trace.TraceError(ResourceStrings2.bn(358486849) + ex.Message + ResourceStrings2.bn(358492539) + ex.StackTrace);
        ShowError(prefix + ex.Message);
    }

    /// <summary>
    /// Checks run in a fixed order and stop at the first failure, which shows an error, switches to
    /// the offending tab where needed and focuses the control. Day rules: each enabled action's
    /// threshold must be at least the inactivity threshold; when delete is on, password, disable
    /// and move must also be below the delete threshold. With inactivity 30 and delete 90, disable
    /// at 60 passes, while 20 or 90 fails.
    /// </summary>
    private bool ValidateSettings()
    {
        if (string.IsNullOrEmpty(_taskName.Text.Trim()))
        {
            ShowError(ResourceStrings2.bn(358487144));
            _taskName.Select();
            return false;
        }
        // The length limit counts the untrimmed text, so leading and trailing spaces count toward
        // the 81 characters.
        if (_taskName.Text.Length > 81)
        {
            ShowError(ResourceStrings2.bn(358487122));
            _taskName.Select();
            return false;
        }
        if (_workDomain.Text.Length == 0)
        {
            ShowError(ResourceStrings.LocalizedString039());
            _workDomain.Select();
            return false;
        }
        if (string.IsNullOrEmpty(_ouTxtBox.Text.Trim()) && _moveOUChk.Checked)
        {
            ShowError(ResourceStrings.LocalizedString021());
            _tabControl.SelectTab(_ActionsTab);
            _ouTxtBox.Select();
            return false;
        }
        if (_smtpServer.Text.Length == 0 || _smtpPort.Text.Length == 0 || msk_fromAddr.Text.Length == 0)
        {
            ShowError(ResourceStrings.LocalizedString043());
            _tabControl.SelectTab(_advanced);
            _smtpServer.Select();
            return false;
        }
        if (_adminAddrs.Text.Length == 0)
        {
            ShowError(ResourceStrings.LocalizedString044());
            _adminAddrs.Select();
            return false;
        }
        if (_nDaysCtrl.Text.Length == 0)
        {
            ShowError(ResourceStrings.LocalizedString042());
            _tabControl.SelectTab(_TaskTab);
            _nDaysCtrl.Select();
            return false;
        }
        // CheckAccount returns true to mean "stop", either on a malformed name or when the user
        // declines to keep an account that failed the check.
        if (CheckAccount())
        {
            _tabControl.SelectTab(_TaskTab);
            _accName.Select();
            return false;
        }
        if (_csvMailAttache.Checked && string.IsNullOrEmpty(_onlyAccounts.Text))
        {
            ShowError(ResourceStrings.LocalizedString050());
            _tabControl.SelectTab(_FilteringTab);
            _onlyAccounts.Select();
            return false;
        }

        if (_deleteChk.Checked)
        {
            // Notify is only bounded from below even with delete on; the other three must also
            // fall strictly before deletion. These parses succeed because Save already parsed the
            // same boxes.
            if (_notifChk.Checked && int.Parse(_numberSendNotif.Text) < int.Parse(_nDaysCtrl.Text))
            {
                ShowError(ResourceStrings.LocalizedString068());
                _tabControl.SelectTab(_ActionsTab);
                _numberSendNotif.Select();
                return false;
            }
            if (_passwordChk.Checked && (int.Parse(_numberDaysChangePassw.Text) < int.Parse(_nDaysCtrl.Text) || int.Parse(_numberDaysChangePassw.Text) >= int.Parse(_numberdaysDelete.Text)))
            {
                ShowError(ResourceStrings.LocalizedString068());
                _tabControl.SelectTab(_ActionsTab);
                _numberDaysChangePassw.Select();
                return false;
            }
            if (_disableChk.Checked && (int.Parse(_numberDaysDisable.Text) < int.Parse(_nDaysCtrl.Text) || int.Parse(_numberDaysDisable.Text) >= int.Parse(_numberdaysDelete.Text)))
            {
                ShowError(ResourceStrings.LocalizedString068());
                _tabControl.SelectTab(_ActionsTab);
                _numberDaysDisable.Select();
                return false;
            }
            if (_moveOUChk.Checked && (int.Parse(_numberOU.Text) < int.Parse(_nDaysCtrl.Text) || int.Parse(_numberOU.Text) >= int.Parse(_numberdaysDelete.Text)))
            {
                ShowError(ResourceStrings.LocalizedString068());
                _tabControl.SelectTab(_ActionsTab);
                _numberOU.Select();
                return false;
            }
        }
        else
        {
            if (_notifChk.Checked && int.Parse(_numberSendNotif.Text) < int.Parse(_nDaysCtrl.Text))
            {
                ShowError(ResourceStrings.LocalizedString070());
                _tabControl.SelectTab(_ActionsTab);
                _numberSendNotif.Select();
                return false;
            }
            if (_passwordChk.Checked && int.Parse(_numberDaysChangePassw.Text) < int.Parse(_nDaysCtrl.Text))
            {
                ShowError(ResourceStrings.LocalizedString070());
                _tabControl.SelectTab(_ActionsTab);
                _numberDaysChangePassw.Select();
                return false;
            }
            if (_disableChk.Checked && int.Parse(_numberDaysDisable.Text) < int.Parse(_nDaysCtrl.Text))
            {
                ShowError(ResourceStrings.LocalizedString070());
                _tabControl.SelectTab(_ActionsTab);
                _numberDaysDisable.Select();
                return false;
            }
            if (_moveOUChk.Checked && int.Parse(_numberOU.Text) < int.Parse(_nDaysCtrl.Text))
            {
                ShowError(ResourceStrings.LocalizedString070());
                _tabControl.SelectTab(_ActionsTab);
                _numberOU.Select();
                return false;
            }
        }
        return true;
    }

    private bool CheckAccount()
    {
        string[] parts = _accName.Text.Split(new char[] { '\\' });
        if (parts.Length > 2)
        {
            ShowError(ResourceStrings.LocalizedString040());
            return true;
        }

        string error = string.Empty;
        bool valid = parts.Length == 2
            ? Win32SDK.CheckSchedTaskAccount(parts[0], parts[1], _accPasswd.Text, ref error)
            : Win32SDK.CheckSchedTaskAccount(string.Empty, parts[0], _accPasswd.Text, ref error);
        if (!valid)
        {
            return MessageBox.Show(string.Format(ResourceStrings.LocalizedString129(), error), ResourceStrings.ErrorCaption(), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.No;
        }
        return false;
    }

    /// <summary>
    /// Lighter check used by Test: name, domain, inactivity days, account filter text and account,
    /// without tab switching, and with no mail, admin address, container or day-ordering checks.
    /// </summary>
    private bool Verify()
    {
        if (string.IsNullOrEmpty(_taskName.Text.Trim()))
        {
            ShowError(ResourceStrings2.bn(358487144));
            return false;
        }
        if (_taskName.Text.Length > 81)
        {
            ShowError(ResourceStrings2.bn(358487122));
            return false;
        }
        if (_workDomain.Text.Length == 0)
        {
            ShowError(ResourceStrings.LocalizedString039());
            return false;
        }
        if (_nDaysCtrl.Text.Length == 0)
        {
            ShowError(ResourceStrings.LocalizedString042());
            return false;
        }
        if (_csvMailAttache.Checked && string.IsNullOrEmpty(_onlyAccounts.Text))
        {
            ShowError(ResourceStrings.LocalizedString050());
            return false;
        }
        if (CheckAccount())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Static so it can be used without a form instance; shows a modal error box with the common
    /// caption.
    /// </summary>
    private static void ShowError(string message)
    {
        MessageBox.Show(message, ResourceStrings.ErrorCaption(), MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    /// <summary>
    /// Handler of _csvMailAttache; unlike the action boxes it has no edition check.
    /// </summary>
    private void OnOnlyInCsvFileCheck(object obj, EventArgs args)
    {
        UpdateAccountFilterControls();
    }

    /// <summary>
    /// The account list is editable only while automation is on and filtering by name is checked,
    /// the same formula UpdateUI uses.
    /// </summary>
    private void UpdateAccountFilterControls()
    {
        _onlyAccounts.Enabled = _autoChk.Checked && _csvMailAttache.Checked;
    }

    /// <summary>
    /// Day box and its label share one state so they never disagree; each Update*Controls method
    /// below follows this pattern for its own action.
    /// </summary>
    private void UpdateSendMailControls()
    {
        _numberSendNotif.Enabled = lbl_sendDisplay.Enabled = _autoChk.Checked && _notifChk.Checked;
    }

    private void UpdatePasswordControls()
    {
        _numberDaysChangePassw.Enabled = label8.Enabled = _autoChk.Checked && _passwordChk.Checked;
    }

    private void UpdateDeleteControls()
    {
        _numberdaysDelete.Enabled = lbl_deleteDisp.Enabled = _autoChk.Checked && _deleteChk.Checked;
    }

    private void UpdateDisableControls()
    {
        _numberDaysDisable.Enabled = lbl_DisableDisp.Enabled = _autoChk.Checked && _disableChk.Checked;
    }

    /// <summary>
    /// Limited edition: setting Checked back to false raises this handler again, which then finds
    /// the box unchecked and does nothing, so the warning is shown once; LockFeatures follows. Full
    /// edition just refreshes the dependent controls.
    /// </summary>
    private void OnEnablingDisableCheckBox(object obj, EventArgs args)
    {
        if (!Globals.MbFullVersion)
        {
            if (_disableChk.Checked)
            {
                _disableChk.Checked = false;
                MessageBox.Show(ResourceStrings.LocalizedString065(), ResourceStrings.LocalizedString071(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                LockFeatures();
            }
        }
        else
        {
            UpdateDisableControls();
        }
    }

    /// <summary>
    /// Report-only dry run. Verify runs only when automation is on. Outside batch mode the scan
    /// settings are copied from the controls into _task; in batch mode the task is used as passed.
    /// The action flags are cleared so the collection only reports, a file is chosen, accounts are
    /// collected with the task account's credentials, and a full or error summary report is written
    /// and opened.
    /// </summary>
    private void OnRunTestClick(object obj, EventArgs args)
    {
        if (_autoChk.Checked && !Verify())
        {
            return;
        }

        if (!IsBatchMode)
        {
            _task.MPName = _taskName.Text;
            _task.strDomainName = _workDomain.Text;
            _task.bIsLocalMachine = false;
            try
            {
                string tmp_DC = string.Empty;
                string tmp_DN = string.Empty;
                PrivaLio.AD_Utils.GetDomainParameters(_workDomain.Text, ref tmp_DC, ref tmp_DN);
            }
            catch (Exception ex)
            {
                try
                {
                    Trace.TraceWarning(string.Format(ResourceStrings2.bn(358487054), ex));
                    Dns.GetHostEntry(_workDomain.Text);
                }
                catch (Exception dnsEx)
                {
                    Trace.TraceWarning(string.Format(ResourceStrings2.bn(358487239), dnsEx));
                    ShowError(ex.Message);
                    _workDomain.Select();
                    _workDomain.SelectAll();
                    return;
                }
            }
            _task.bTaskScgeduled = _autoChk.Checked;
            _task.nDayExpPreiodNotify = int.Parse(_nDaysCtrl.Text);
            _task.lstUsersWildcards = GetList(_onlyAccounts.Text);
            _task.bFilterByAccountName = _csvMailAttache.Checked;
            _task.bIncludeCompAccts = _compChbx.Checked;
            _task.bIncludeUserAccts = _csvInChbx.Checked;
            _task.bFilterByOU = _filterOUChk.Checked;
            if (_task.lstOUs.Count == 0)
            {
                _filterOUChk.Checked = false;
                _selectOUBtn.Enabled = false;
            }
        }

        // Cleared on the shared _task, so a later Save must read them again from the check boxes,
        // which it does.
        _task.bDisableAccount = false;
        _task.bDeleteAccts = false;
        _task.bSendNotifyManags = false;
        _task.bPasswAccts = false;
        _task.bMoveToOU = false;
        ReportBuilder2.UseDefaultReport = true;

        // prepare save dialog
        var saveFileDialog = new SaveFileDialog
        {
            Filter = ResourceStrings.LocalizedString067(),
            FileName = IsBatchMode ? BatchReportPath : ResourceStrings.LocalizedString066(),
            CheckFileExists = false,
            CheckPathExists = true,
            Title = ResourceStrings.LocalizedString109()
        };

        // show save dialog
        if (!IsBatchMode && saveFileDialog.ShowDialog() != DialogResult.OK)
        {
            // Cancelling the save dialog ends the test before any collection runs or any file is
            // created.
            return;
        }

        var fileName = saveFileDialog.FileName;

        // Saved so the cursor can be restored on both the cancelled and the finished path.
        Cursor savCursor = Cursor.Current;
        Cursor.Current = Cursors.WaitCursor;

        // Collection runs as the account Save stores for the scheduled task, not as the user
        // running the dialog.
        var logonCreds = new LogonCredentials(_accName.Text, _accPasswd.Text);

        // find inact accs
        var inactiveFinder = new CInactiveAccFinder(logonCreds);

        // out params
        var cbfUsers = new ArrayList();
        // Receives SFailedDCInfo entries, as the loop below casts them, one per domain controller
        // that failed.
        var managedUsers = new ArrayList();


        // create report file
        var reportFile = new StreamWriter(fileName);

        // Collects the events that end up in the error and summary reports, tagged with the task
        // name.
        var eventWriter = new EventWriter(); eventWriter.ManagedObjectName = _task.MPName;
        var bReportOk = false;

        try
        {
            // Any exception from either branch is only traced and leaves bReportOk false, which
            // leads to the error summary report below.
            if (_task.bIsLocalMachine)
            {
                bReportOk = new CollectorRunner(eventWriter).pt(_task, cbfUsers, true, inactiveFinder);

                if (!bReportOk)
                {
                    if (!(string.IsNullOrEmpty(inactiveFinder.sLastError)))
                    {
                        Trace.WriteLine(ResourceStrings2.bn(358487225));
                    }
                }
            }
            else
            {
                // The domain path runs through a progress form, or directly in batch mode.
                bReportOk = CollectInactiveUsers(inactiveFinder, _task, cbfUsers, managedUsers);

                if (!bReportOk)
                {
                    if (!(string.IsNullOrEmpty(inactiveFinder.sLastError)))
                    {
                        Trace.WriteLine(ResourceStrings2.bn(358487405));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            string strScenario = "Catch from button_test_Click";
            string strTarget = _task.bIsLocalMachine ? "Local Computer " : "Domain - ";
            Trace.WriteLine(strScenario + strTarget + ex.ToString());
        }

        if (managedUsers.Count > 0)
        {
            // All failed controllers are folded into one error event, one line per controller name
            // and error.
            var failedDCMessage = new StringBuilder(ResourceStrings2.bn(358495890) + Environment.NewLine);

            foreach (SFailedDCInfo error in managedUsers)
            {
                failedDCMessage.AppendLine(string.Format(ResourceStrings2.bn(358496053), error.sDCName, error.sError));
            }
            eventWriter.WriteEvent(Event.GetErrorEvent(failedDCMessage.ToString(), null));
        }

        /////////////////////////////////////////////////////////
        // report
        //   let's check if report was build ok
        if (inactiveFinder.isCanceled)
        {
            // it was cancelled by user
            Cursor.Current = savCursor;
            // A cancelled run leaves the report file empty, and it is closed without being opened.
            MessageBox.Show(ResourceStrings.LocalizedString114(), ResourceStrings.ErrorCaption(), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        else
        {

            if (bReportOk)
            {
                // sort
                cbfUsers.Sort(new LogonComparer());

                // The template is chosen by edition and the task's template folder, the same way
                // CollectInactiveUsers picks it.
                string templateFile = Ellavan.IUT.Library.SharedFuncs.GetReportTemplateVersionBased(Globals.MbFullVersion, _task.templateFolder, Ellavan.IUT.Library.SharedFuncs.TemplateType.TemplateReport);
                var report = new CustomMailReportIUT(templateFile, Globals.MbFullVersion);

                var forReport = new ArrayList();

                for (int i = 0; i < cbfUsers.Count; ++i)
                {
                    // Entries whose Enabled is false are left out of the report and, at a trace
                    // level above zero, logged with their account name.
                    if (!((SUserInfo)cbfUsers[i]).Enabled)
                    {
                        if (Globals.TraceLevel > 0)
                        {
                            Trace.TraceInformation(@"Skipping enabled user from report" + ((SUserInfo)cbfUsers[i]).sAMAccountName);
                            Trace.TraceInformation(@"Enabled :" + ((SUserInfo)cbfUsers[i]).Enabled + @" - " + ((SUserInfo)cbfUsers[i]).userOutReportInfo);
                        }
                    }
                    else
                    {
                        forReport.Add(cbfUsers[i]);
                    }
                }

                reportFile.Write(ReportBuilder2.GenerateReport(_task, forReport, report,
                    report.Subject + report.Header, Ellavan.IUT.Library.SharedFuncs.TemplateType.TemplateReport, eventWriter));
            }
            else
            {
                // Falls back to a fixed resource message when the finder recorded no error.
                string reason = string.IsNullOrEmpty(inactiveFinder.sLastError) ? ResourceStrings2.bn(358487536) : inactiveFinder.sLastError;

                eventWriter.WriteEvent(Event.GetErrorEvent(
                    reason, null));

                reportFile.Write(ReportBuilder2.GenerateSummaryReport(_task, eventWriter, ReportBuilder2.OutputMode.Error));
            }
        }
        // report
        /////////////////////////////////////////////////////////

        reportFile.Close();

        /////////////////////////////////////////////////////////
        // shell execute to show the report
        if (!IsBatchMode)
        {
            try
            {
                // Opens the file with whatever the shell associates with its type; failure to open
                // is traced and otherwise ignored.
                if (!inactiveFinder.isCanceled) Process.Start(fileName);
            }
            catch (Exception ex)
            {
                string strScenario = @"Catch from opening report";
                Trace.WriteLine(strScenario + ex);
            }
        }
        /////////////////////////////////////////////////////

        Cursor.Current = savCursor;
    }

    /// <summary>
    /// Runs LongTaskCollectUsers, which fills ccinactUsers and managedUsers, and returns its
    /// returnValue. Interactively the marquee ProgressBarF drives it through Do; in batch mode
    /// RunTask runs on this thread and progress is exported under the name from CreateProgress. The
    /// only caller passes _task as task, so both refer to the same object.
    /// </summary>
    private bool CollectInactiveUsers(CInactiveAccFinder inactiveFinder, CTaskInfo task, ArrayList ccinactUsers, ArrayList managedUsers)
    {
        // create a form to do it in the background
        ProgressBarF.BarStyle = ProgressBarStyle.Marquee;
        var taskProgress = new ProgressBarF();

        // The static export flag is set before the progress object that is actually used is
        // constructed, replacing the one created above.
        if (IsBatchMode)
        {
            ProgressBarF.ExportToSharedMemory_Progress = true;
            taskProgress = new ProgressBarF();
            taskProgress.pbar_Export_Data_Variable_Name = Ellavan.IUT.Library.SharedFuncs.CreateProgress();
        }

        string templateFile = Ellavan.IUT.Library.SharedFuncs.GetReportTemplateVersionBased(Globals.MbFullVersion, task.templateFolder, Ellavan.IUT.Library.SharedFuncs.TemplateType.TemplateReport);
        var longTask = new LongTaskCollectUsers(taskProgress, inactiveFinder, _task, ccinactUsers, managedUsers, Globals.MbFullVersion, templateFile);

        if (IsBatchMode)
        {
            longTask.RunTask();
        }
        else
        {
            taskProgress.Do(longTask);
        }

        return longTask.returnValue;
    }

    /// <summary>
    /// Opens the report column editor on the task's template folder; the limited edition locks
    /// features again afterwards.
    /// </summary>
    private void OnTemplateClick(object obj, EventArgs args)
    {
        Ellavan.IUT.Library.SharedFuncs.Template(this, _task.templateFolder);
        if (!Globals.MbFullVersion)
        {
            LockFeatures();
        }
    }

    /// <summary>
    /// Same refuse-or-refresh pattern as OnEnablingDisableCheckBox, for the notification group.
    /// </summary>
    private void OnEnablingSendMailCheckBox(object obj, EventArgs args)
    {
        if (!Globals.MbFullVersion)
        {
            if (_notifChk.Checked)
            {
                _notifChk.Checked = false;
                MessageBox.Show(ResourceStrings.LocalizedString065(), ResourceStrings.LocalizedString071(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                LockFeatures();
            }
        }
        else
        {
            UpdateSendMailControls();
        }
    }

    /// <summary>
    /// Same pattern, for the forced password change group.
    /// </summary>
    private void OnEnablingPasswordChangeCheckBox(object obj, EventArgs args)
    {
        if (!Globals.MbFullVersion)
        {
            if (_passwordChk.Checked)
            {
                _passwordChk.Checked = false;
                MessageBox.Show(ResourceStrings.LocalizedString065(), ResourceStrings.LocalizedString071(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                LockFeatures();
            }
        }
        else
        {
            UpdatePasswordControls();
        }
    }

    /// <summary>
    /// Same pattern, for the delete group.
    /// </summary>
    private void OnDeletingCheckBoxCheck(object obj, EventArgs args)
    {
        if (!Globals.MbFullVersion)
        {
            if (_deleteChk.Checked)
            {
                _deleteChk.Checked = false;
                MessageBox.Show(ResourceStrings.LocalizedString065(), ResourceStrings.LocalizedString071(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                LockFeatures();
            }
        }
        else
        {
            UpdateDeleteControls();
        }
    }

    /// <summary>
    /// Disables every full-version-only control and its day box and label, and sets
    /// bAuditPrivilege; it unchecks nothing. UpdateUI recomputes these states from the check boxes
    /// alone, so a later call, such as toggling _autoChk, sets them again.
    /// </summary>
    private void LockFeatures()
    {
        bAuditPrivilege = true;
        _notifChk.Enabled = false;
        _passwordChk.Enabled = false;
        _disableChk.Enabled = false;
        _deleteChk.Enabled = false;
        _compChbx.Enabled = false;
        _moveOUChk.Enabled = false;
        _numberdaysDelete.Enabled = false;
        _numberDaysDisable.Enabled = false;
        _numberSendNotif.Enabled = false;
        _numberDaysChangePassw.Enabled = false;
        _template.Enabled = false;
        _ouTxtBox.Enabled = false;
        _moveOUBtn.Enabled = false;
        lbl_sendDisplay.Enabled = false;
        label8.Enabled = false;
        lbl_DisableDisp.Enabled = false;
        lbl_deleteDisp.Enabled = false;
        label7.Enabled = false;
        lbl_MoveOU.Enabled = false;
        lbl_movOUDisp.Enabled = false;
        _numberOU.Enabled = false;
        _selectOUBtn.Enabled = false;
        _filterOUChk.Enabled = false;
    }

    /// <summary>
    /// Same refuse-or-refresh pattern, for the move-to-container group.
    /// </summary>
    private void OnMoveOUCheckBox(object obj, EventArgs args)
    {
        if (!Globals.MbFullVersion)
        {
            if (_moveOUChk.Checked)
            {
                _moveOUChk.Checked = false;
                MessageBox.Show(ResourceStrings.LocalizedString065(), ResourceStrings.LocalizedString071(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                LockFeatures();
            }
        }
        else
        {
            UpdateMoveOUControls();
        }
    }

    private void UpdateMoveOUControls()
    {
        // One expression so all five controls share the same state as the matching group in
        // UpdateUI.
        _ouTxtBox.Enabled = _moveOUBtn.Enabled = lbl_MoveOU.Enabled = _numberOU.Enabled = lbl_movOUDisp.Enabled = _autoChk.Checked && _moveOUChk.Checked;
    }

    private void button_moveOUBtn_Click(object obj, EventArgs args)
    {
        ImpersonationContext context = null;
        try
        {
            try
            {
                context = ImpersonateHelper.Impersonate(_accName.Text, _workDomain.Text, _accPasswd.Text, 9);
                _ouTxtBox.Text = Ellavan.IUT.Library.SharedFuncs.SelectOu(this, "LDAP://" + _workDomain.Text);
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format(ResourceStrings2.bn(358487429), ex.Message));
                Trace.TraceError(string.Format(ResourceStrings2.bn(358487616), ex.StackTrace));
            }
        }
        finally
        {
            ImpersonateHelper.UnImpersonate(context);
        }
    }

    /// <summary>
    /// Copies the task's OU list into an ArrayList, lets the picker edit that copy under the task
    /// account, then replaces lstOUs with the result; "as string" turns any non-string item into
    /// null. An empty result turns OU filtering off, the same rule Save applies.
    /// </summary>
    private void button_selectOU_Click(object obj, EventArgs args)
    {
        ImpersonationContext context = ImpersonateHelper.Impersonate(_accName.Text, _workDomain.Text, _accPasswd.Text, 9);
        var ous = new ArrayList(_task.lstOUs.ToArray());
        Utils.ADUtils.EditList(ous, PrivaLio.DirectoryObjectPicker.SelectionDialogType.OU, false, ResourceStrings.ErrorCaption(), string.Format("LDAP://{0}", _workDomain.Text));
        ImpersonateHelper.UnImpersonate(context);

        _task.lstOUs.Clear();
        foreach (object ou in ous)
        {
            _task.lstOUs.Add(ou as string);
        }

        if (ous.Count == 0)
        {
            _filterOUChk.Checked = false;
            _selectOUBtn.Enabled = false;
        }
    }

    /// <summary>
    /// Passes the current, unsaved mail fields straight to SharedFuncs.Verify, with the port still
    /// as text; any failure is shown with the inner exception's message appended when there is one.
    /// </summary>
    private void button_test_Click(object obj, EventArgs args)
    {
        try
        {
            string adminAddrs = _adminAddrs.Text;
            string email = msk_fromAddr.Text;
            string servers = _smtpServer.Text;
            string port = _smtpPort.Text;
            bool authOn = _smtpAuth.Checked;
            string user = _smtpUser.Text;
            string passw = _smtpPassw.Text;
            bool sslon = _sslChk.Checked;
            bool impliciton = _sslImplicitChk.Checked;

            Ellavan.IUT.Library.SharedFuncs.Verify(adminAddrs, email, servers, port, authOn, user, passw, sslon, impliciton);
        }
        catch (Exception ex)
        {
            string serr = ex.Message;
            if (ex.InnerException != null)
            {
                serr += ResourceStrings2.bn(358492362) + ex.InnerException.Message;
            }
            ShowError(ResourceStrings2.bn(358487640) + serr + ResourceStrings2.bn(358493296));
        }
    }

    /// <summary>
    /// Disposes the components container only on an explicit dispose, then lets the base form
    /// release the controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
}
