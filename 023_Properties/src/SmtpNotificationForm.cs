/*
 * Shows a modal dialog that edits one CTaskInfo: SMTP credentials and SSL mode, user filters, and
 * links to the schedule and admin report template editors. The constructor copies TaskInfo into
 * the controls. BOkClick validates and writes every control back to TaskInfo before closing.
 * Cancel closes without writing. The handlers for the SMTP auth and SSL check boxes keep dependent
 * controls enabled in step, and outside the full version they clear BCommercialControlsEnabled on
 * TaskInfo at once, so that change stays even after Cancel.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Ellavan.PEA.Library;
using PrivaLio;
using PrivaLio.Controls;

/// <summary>
/// Represents email settings form.
/// </summary>
public sealed class SmtpNotificationForm : Form
{
    /// <summary>
    /// Represents container for form components.
    /// </summary>
    private IContainer components = null;

    /// <summary>
    /// Represents field for general task settings.
    /// </summary>
    public CTaskInfo TaskInfo;
    /// <summary>
    /// Bound to TaskInfo.BIgnoreNextLogonChangePwdUsers, both when loading and when saving.
    /// </summary>
    private CheckBox SMTPAuthCheckBox;
    private CheckBox IgnoreNeverExpirePasswordUsersCheckBox;
    private CheckBox IgnoreUsersWithoutEMailsCheckBox;
    private CheckBox IgnoreExpiredAccountsCheckBox;
    private Label SelectSchActivitUpdDelLogsLabel;
    private Button SchedulePropertiesBtn;
    private Label MyEmailLabel;
    /// <summary>
    /// Shows and saves TaskInfo.SmtpPass; it is masked with the system password character.
    /// </summary>
    private TextBox MyEmailTextBox;
    private Label SMTPTargetLabel;
    /// <summary>
    /// Shows and saves TaskInfo.SmtpUserName; OK is refused while SMTP auth is checked and this box
    /// is blank.
    /// </summary>
    private TextBox TargetSMTPTextBox;
    private CheckBox SMTPAuthEnabled;
    private Button OkButton;
    private Button CancelButton;
    /// <summary>
    /// Holds the wildcard list as one delimited string; it and label1 are enabled only while
    /// bUseWildcardSamCheckBox is checked.
    /// </summary>
    private TextBox ExcludeUsersWithSpecProfilesTextEdit;
    private CheckBox bUseWildcardSamCheckBox;
    private Label ShowChangesLabel;
    private Button AdminReportTemplateBtn;
    private Label label1;
    private CheckBox UseSslCheckBox;
    /// <summary>
    /// Enabled only while UseSslCheckBox is checked.
    /// </summary>
    private CheckBox UseImplicitSsl;
    private HelpIcon helpIcon1;
    private CheckBox chkIsWorkOnlyWithFineGrandedPolicies;
    private CheckBox ckTrackExpiringUsers;
    private Label lbFilterSettings;
    private HLine sepLine;
    private Label lbNote1;

    /// <summary>
    /// Represents email settings form.
    /// </summary>
    public SmtpNotificationForm(CTaskInfo n_TaskInfo)
    {
        // Creates the controls and wires their CheckedChanged handlers, so the Checked assignments
        // below can raise those handlers.
        InitializeComponent();
        // Assigned before any control is set, because FillSMTPinfo and
        // OnUseSslCheckBoxCheckedChanged read and write TaskInfo when raised.
        this.TaskInfo = n_TaskInfo;
        // Auth shows as checked only when all three hold: SmtpAuth, full version and commercial
        // controls. If it becomes true, FillSMTPinfo runs and enables the credential boxes;
        // otherwise they keep their designer-disabled state.
        this.SMTPAuthEnabled.Checked = n_TaskInfo.SmtpAuth && Program.MbFullVersion && this.TaskInfo.BCommercialControlsEnabled;
        this.SMTPTargetLabel.Enabled = this.MyEmailLabel.Enabled = this.SMTPAuthEnabled.Checked;
        this.SMTPAuthEnabled.Enabled = this.TaskInfo.BCommercialControlsEnabled;
        this.TargetSMTPTextBox.Text = n_TaskInfo.SmtpUserName;
        this.MyEmailTextBox.Text = n_TaskInfo.SmtpPass;
        // A change to true raises the inline handler, which enables the wildcard text box and
        // label1.
        this.bUseWildcardSamCheckBox.Checked = this.TaskInfo.BFilterByAccountName;
        this.IgnoreUsersWithoutEMailsCheckBox.Checked = this.TaskInfo.BIgnoreUsersWithoutEmails;
        this.IgnoreNeverExpirePasswordUsersCheckBox.Checked = this.TaskInfo.BIgnorePwdNeveExpUsers;
        this.SMTPAuthCheckBox.Checked = this.TaskInfo.BIgnoreNextLogonChangePwdUsers;
        this.IgnoreExpiredAccountsCheckBox.Checked = this.TaskInfo.BIgnoreExpiredUsers;
        this.AdminReportTemplateBtn.Enabled = this.TaskInfo.BCommercialControlsEnabled;
        ckTrackExpiringUsers.Checked = TaskInfo.TrackExpiringUsers;
        UseSslCheckBox.Checked = this.TaskInfo.SmtpUseSSL;
        this.UseImplicitSsl.Checked = this.TaskInfo.UseSSLImplicit;
        // Set directly from the stored flag, so it also holds when UseSslCheckBox.Checked did not
        // change and no handler ran.
        this.UseImplicitSsl.Enabled = this.TaskInfo.SmtpUseSSL;
        this.chkIsWorkOnlyWithFineGrandedPolicies.Checked = this.TaskInfo.IsWorkOnlyWithFineGrandedPolicies;
        this.UseSslCheckBox.Enabled = this.TaskInfo.BCommercialControlsEnabled;

        // ToArray(typeof(string)) needs every list item to be a string. For example, items adm*
        // and svc* become one string with ListSeparator between them.
        String[] str_ar = (String[])this.TaskInfo.LstUsersWildcards.ToArray(typeof(string));
        this.ExcludeUsersWithSpecProfilesTextEdit.Text = String.Join(SettingsForm.ListSeparator, str_ar);
    }

    /// <summary>
    /// Converts separator delimited string to list of items.
    /// </summary>
    /// <param name="n_sList">Delimited string to convert.</param>
    /// <returns>List of separated items.</returns>
    private static ArrayList ParseWildCardString(String n_sList)
    {
        // Splits on each separate character of ListSeparator and drops empty pieces, so runs of
        // separators or a trailing one add no blank items. Spaces around items are kept. Empty
        // text gives an empty list.
        String[] o_arsList = n_sList.Split(SettingsForm.ListSeparator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        ArrayList lstRes = new ArrayList(o_arsList);
        return lstRes;
    }

    /// <summary>
    /// Handles "Click" event of "Schedule start of reports" button.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BShowScheduledStart(object sender, EventArgs e)
    {
        // The scheduled task name is derived from the task's MoGuid. A false result means the
        // property pages were not shown, and a warning appears instead.
        if (false == ScheduledTasksWraper.ShowPropertySchedulePages(HelperFunc.GetScheduledTaskName(this.TaskInfo.MoGuid)))
        {
            MessageBox.Show(StringResources.GetText34(), StringResources.GetText08(), MessageBoxButtons.OK,
                            MessageBoxIcon.Exclamation);
        }
    }

    /// <summary>
    /// Enables SMTP credential controls according to the "SMTPAuthEnabled" check box.
    /// </summary>
    private void FillSMTPNameInfos()
    {
        TextBox box = TargetSMTPTextBox;
        TextBox textBox = MyEmailTextBox;
        Label label2 = SMTPTargetLabel;
        Label label1 = MyEmailLabel;
        bool flag = this.SMTPAuthEnabled.Checked;
        label1.Enabled = flag;
        label2.Enabled = flag;
        // Labels and text boxes always share the check box's state.
        textBox.Enabled = box.Enabled = flag;
    }

    /// <summary>
    /// Handles "CheckedChanged" event of "SMTPAuthEnabled" check box.
    /// </summary>
    private void FillSMTPinfo(object sender, EventArgs e)
    {
        // Checking auth outside the full version is rejected here.
        if (SMTPAuthEnabled.Checked && (false == Program.MbFullVersion))
        {
            // The chain runs right to left. Setting Checked to false re-enters this handler, which
            // now takes the FillSMTPNameInfos path and disables the text boxes.
            // BCommercialControlsEnabled is cleared on TaskInfo itself.
            SMTPAuthEnabled.Enabled = SMTPAuthEnabled.Checked = this.TaskInfo.BCommercialControlsEnabled = this.SMTPTargetLabel.Enabled = this.MyEmailLabel.Enabled = false;
            // Unchecking SSL raises OnUseSslCheckBoxCheckedChanged, which disables UseImplicitSsl.
            UseSslCheckBox.Enabled = UseSslCheckBox.Checked = this.TaskInfo.BCommercialControlsEnabled = false;
            MessageBox.Show(StringResources.GetText38(), StringResources.GetText08(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            return;
        }
        this.FillSMTPNameInfos();
    }

    /// <summary>
    /// Handles "Click" event of "OkButton" button.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BOkClick(object sender, EventArgs e)
    {
        if (this.SMTPAuthEnabled.Checked && string.IsNullOrEmpty(this.TargetSMTPTextBox.Text.Trim()))
        {
            MessageBox.Show("Please enter the email from which to send E-mail Notifications", StringResources.GetText08(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            this.TargetSMTPTextBox.Select();
            return;
        }
        this.TaskInfo.SmtpAuth = this.SMTPAuthEnabled.Checked;
        this.TaskInfo.SmtpUserName = this.TargetSMTPTextBox.Text;
        this.TaskInfo.SmtpPass = this.MyEmailTextBox.Text;
        this.TaskInfo.BFilterByAccountName = bUseWildcardSamCheckBox.Checked;
        // Replaces the stored list with a new one parsed from the text box.
        this.TaskInfo.LstUsersWildcards = ParseWildCardString(this.ExcludeUsersWithSpecProfilesTextEdit.Text);
        this.TaskInfo.BIgnoreNextLogonChangePwdUsers = SMTPAuthCheckBox.Checked;
        this.TaskInfo.BIgnorePwdNeveExpUsers = IgnoreNeverExpirePasswordUsersCheckBox.Checked;
        this.TaskInfo.BIgnoreUsersWithoutEmails = IgnoreUsersWithoutEMailsCheckBox.Checked;
        this.TaskInfo.BIgnoreExpiredUsers = IgnoreExpiredAccountsCheckBox.Checked;
        this.TaskInfo.SmtpUseSSL = UseSslCheckBox.Checked;
        this.TaskInfo.UseSSLImplicit = UseImplicitSsl.Checked;
        this.TaskInfo.IsWorkOnlyWithFineGrandedPolicies = chkIsWorkOnlyWithFineGrandedPolicies.Checked;
        this.TaskInfo.TrackExpiringUsers = ckTrackExpiringUsers.Checked;
        // Every setting is already on TaskInfo here, so the caller reads its results from that
        // object.
        this.Close();
    }

    /// <summary>
    /// Handles "Click" event of "Cancel" button.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BCancelClick(object sender, EventArgs e)
    {
        // CancelButton also has DialogResult.Cancel. No field of TaskInfo is written here.
        this.Close();
    }

    /// <summary>
    /// Handles "Click" event of "Show Changes" button.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BShowChangesClick(object sender, EventArgs e)
    {
        if (!Program.MbFullVersion)
        {
            MessageBox.Show(StringResources.GetText38(), StringResources.GetText08(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            // The button and the flag on TaskInfo are both disabled, so the constructor keeps the
            // button disabled the next time the form opens.
            this.AdminReportTemplateBtn.Enabled = this.TaskInfo.BCommercialControlsEnabled = false;
            return;
        }
        // The template editor is given the task's current AdminReportTemplate and shown modally
        // over this form.
        PrivaLio.Utility.CTemplateEditorDlg dlgShowChanges = new PrivaLio.Utility.CTemplateEditorDlg(TaskInfo.AdminReportTemplate);
        dlgShowChanges.ShowDialog(this);
    }

    /// <summary>
    /// Handles "CheckedChanged" event of "UseSslCheckBox" checkbox.
    /// </summary>
    private void OnUseSslCheckBoxCheckedChanged(object sender, EventArgs e)
    {
        // Mirrors FillSMTPinfo: outside the full version, checking SSL also clears the SMTP auth
        // controls and the commercial-controls flag.
        if (UseSslCheckBox.Checked && (false == Program.MbFullVersion))
        {
            SMTPAuthEnabled.Enabled = SMTPAuthEnabled.Checked = this.TaskInfo.BCommercialControlsEnabled = this.SMTPTargetLabel.Enabled = this.MyEmailLabel.Enabled = false;
            UseSslCheckBox.Enabled = UseSslCheckBox.Checked = this.TaskInfo.BCommercialControlsEnabled = false;
            MessageBox.Show(StringResources.GetText38(), StringResources.GetText08(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            return;
        }
        else
        {
            // Implicit SSL can be changed only while SSL is on; its checked value is kept when it
            // is disabled.
            this.UseImplicitSsl.Enabled = this.UseSslCheckBox.Checked;
        }
    }

    /// <summary>
    /// Handles "Load" event of form.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BemailSettingsForm_Load(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Releases resources used by the form.
    /// </summary>
    /// <param name="disposing">True to release managed resources.</param>
    protected override void Dispose(bool disposing)
    {
        // Components are released only on an explicit Dispose, not from the finalizer path.
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates and lays out form controls.
    /// </summary>
    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(SmtpNotificationForm));
        this.SMTPAuthCheckBox = new CheckBox();
        this.IgnoreNeverExpirePasswordUsersCheckBox = new CheckBox();
        this.IgnoreUsersWithoutEMailsCheckBox = new CheckBox();
        this.IgnoreExpiredAccountsCheckBox = new CheckBox();
        this.SelectSchActivitUpdDelLogsLabel = new Label();
        this.SchedulePropertiesBtn = new Button();
        this.MyEmailLabel = new Label();
        this.MyEmailTextBox = new TextBox();
        this.SMTPTargetLabel = new Label();
        this.TargetSMTPTextBox = new TextBox();
        this.SMTPAuthEnabled = new CheckBox();
        this.OkButton = new Button();
        this.CancelButton = new Button();
        this.ExcludeUsersWithSpecProfilesTextEdit = new TextBox();
        this.bUseWildcardSamCheckBox = new CheckBox();
        this.ShowChangesLabel = new Label();
        this.AdminReportTemplateBtn = new Button();
        this.label1 = new Label();
        this.UseSslCheckBox = new CheckBox();
        this.UseImplicitSsl = new CheckBox();
        this.chkIsWorkOnlyWithFineGrandedPolicies = new CheckBox();
        this.ckTrackExpiringUsers = new CheckBox();
        this.helpIcon1 = new HelpIcon();
        this.lbNote1 = new Label();
        this.lbFilterSettings = new Label();
        this.sepLine = new HLine();
        this.SuspendLayout();
        // 
        // SMTPAuthCheckBox
        // 
        this.SMTPAuthCheckBox.AutoSize = true;
        this.SMTPAuthCheckBox.Location = new Point(14, 135);
        this.SMTPAuthCheckBox.Name = ResourceText.ay(-1208709592);
        this.SMTPAuthCheckBox.Size = new Size(313, 19);
        this.SMTPAuthCheckBox.TabIndex = 31;
        this.SMTPAuthCheckBox.Text = ResourceText.ay(-1208709554);
        this.SMTPAuthCheckBox.UseVisualStyleBackColor = true;
        // 
        // IgnoreNeverExpirePasswordUsersCheckBox
        // 
        this.IgnoreNeverExpirePasswordUsersCheckBox.AutoSize = true;
        this.IgnoreNeverExpirePasswordUsersCheckBox.Location = new Point(14, 166);
        this.IgnoreNeverExpirePasswordUsersCheckBox.Name = ResourceText.ay(-1208709496);
        this.IgnoreNeverExpirePasswordUsersCheckBox.Size = new Size(353, 19);
        this.IgnoreNeverExpirePasswordUsersCheckBox.TabIndex = 32;
        this.IgnoreNeverExpirePasswordUsersCheckBox.Text = ResourceText.ay(-1208709466);
        this.IgnoreNeverExpirePasswordUsersCheckBox.UseVisualStyleBackColor = true;
        // 
        // IgnoreUsersWithoutEMailsCheckBox
        // 
        this.IgnoreUsersWithoutEMailsCheckBox.AutoSize = true;
        this.IgnoreUsersWithoutEMailsCheckBox.Location = new Point(14, 197);
        this.IgnoreUsersWithoutEMailsCheckBox.Name = ResourceText.ay(-1208709337);
        this.IgnoreUsersWithoutEMailsCheckBox.Size = new Size(265, 19);
        this.IgnoreUsersWithoutEMailsCheckBox.TabIndex = 33;
        this.IgnoreUsersWithoutEMailsCheckBox.Text = ResourceText.ay(-1208709304);
        this.IgnoreUsersWithoutEMailsCheckBox.UseVisualStyleBackColor = true;
        // 
        // IgnoreExpiredAccountsCheckBox
        // 
        this.IgnoreExpiredAccountsCheckBox.AutoSize = true;
        this.IgnoreExpiredAccountsCheckBox.Location = new Point(14, 228);
        this.IgnoreExpiredAccountsCheckBox.Name = ResourceText.ay(-1208709222);
        this.IgnoreExpiredAccountsCheckBox.Size = new Size(295, 19);
        this.IgnoreExpiredAccountsCheckBox.TabIndex = 34;
        this.IgnoreExpiredAccountsCheckBox.Text = ResourceText.ay(-1208709195);
        this.IgnoreExpiredAccountsCheckBox.UseVisualStyleBackColor = true;
        // 
        // SelectSchActivitUpdDelLogsLabel
        // 
        this.SelectSchActivitUpdDelLogsLabel.AutoSize = true;
        this.SelectSchActivitUpdDelLogsLabel.Location = new Point(11, 42);
        this.SelectSchActivitUpdDelLogsLabel.Name = ResourceText.ay(-1208709171);
        this.SelectSchActivitUpdDelLogsLabel.Size = new Size(182, 15);
        this.SelectSchActivitUpdDelLogsLabel.TabIndex = 10;
        this.SelectSchActivitUpdDelLogsLabel.Text = ResourceText.ay(-1208709126);
        // 
        // SchedulePropertiesBtn
        // 
        this.SchedulePropertiesBtn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        this.SchedulePropertiesBtn.Location = new Point(322, 38);
        this.SchedulePropertiesBtn.Name = ResourceText.ay(-1208710142);
        this.SchedulePropertiesBtn.Size = new Size(102, 23);
        this.SchedulePropertiesBtn.TabIndex = 12;
        this.SchedulePropertiesBtn.Text = ResourceText.ay(-1208710093);
        this.SchedulePropertiesBtn.UseVisualStyleBackColor = true;
        this.SchedulePropertiesBtn.Click += new EventHandler(this.BShowScheduledStart);
        // 
        // MyEmailLabel
        // 
        this.MyEmailLabel.AutoSize = true;
        this.MyEmailLabel.Location = new Point(30, 425);
        this.MyEmailLabel.Name = ResourceText.ay(-1208710109);
        this.MyEmailLabel.Size = new Size(60, 15);
        this.MyEmailLabel.TabIndex = 53;
        this.MyEmailLabel.Text = ResourceText.ay(-1208710063);
        // 
        // MyEmailTextBox
        // 
        this.MyEmailTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.MyEmailTextBox.Enabled = false;
        this.MyEmailTextBox.Location = new Point(118, 422);
        this.MyEmailTextBox.Name = ResourceText.ay(-1208710079);
        this.MyEmailTextBox.Size = new Size(306, 23);
        this.MyEmailTextBox.TabIndex = 54;
        this.MyEmailTextBox.UseSystemPasswordChar = true;
        // 
        // SMTPTargetLabel
        // 
        this.SMTPTargetLabel.AutoSize = true;
        this.SMTPTargetLabel.Location = new Point(30, 394);
        this.SMTPTargetLabel.Name = ResourceText.ay(-1208710031);
        this.SMTPTargetLabel.Size = new Size(66, 15);
        this.SMTPTargetLabel.TabIndex = 51;
        this.SMTPTargetLabel.Text = ResourceText.ay(-1208710018);
        // 
        // TargetSMTPTextBox
        // 
        this.TargetSMTPTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.TargetSMTPTextBox.Enabled = false;
        this.TargetSMTPTextBox.Location = new Point(118, 391);
        this.TargetSMTPTextBox.Name = ResourceText.ay(-1208710033);
        this.TargetSMTPTextBox.Size = new Size(306, 23);
        this.TargetSMTPTextBox.TabIndex = 52;
        // 
        // SMTPAuthEnabled
        // 
        this.SMTPAuthEnabled.AutoSize = true;
        this.SMTPAuthEnabled.Location = new Point(14, 365);
        this.SMTPAuthEnabled.Name = ResourceText.ay(-1208710016);
        this.SMTPAuthEnabled.Size = new Size(140, 19);
        this.SMTPAuthEnabled.TabIndex = 50;
        this.SMTPAuthEnabled.Text = ResourceText.ay(-1208710003);
        this.SMTPAuthEnabled.UseVisualStyleBackColor = true;
        this.SMTPAuthEnabled.CheckedChanged += new EventHandler(this.FillSMTPinfo);
        // 
        // OkButton
        // 
        this.OkButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.OkButton.Location = new Point(246, 523);
        this.OkButton.Name = ResourceText.ay(-1208709976);
        this.OkButton.Size = new Size(86, 27);
        this.OkButton.TabIndex = 70;
        this.OkButton.Text = ResourceText.ay(-1208709932);
        this.OkButton.UseVisualStyleBackColor = true;
        this.OkButton.Click += new EventHandler(this.BOkClick);
        // 
        // CancelButton
        // 
        this.CancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.CancelButton.DialogResult = DialogResult.Cancel;
        this.CancelButton.Location = new Point(338, 523);
        this.CancelButton.Name = ResourceText.ay(-1208709923);
        this.CancelButton.Size = new Size(86, 27);
        this.CancelButton.TabIndex = 71;
        this.CancelButton.Text = ResourceText.ay(-1208709940);
        this.CancelButton.UseVisualStyleBackColor = true;
        this.CancelButton.Click += new EventHandler(this.BCancelClick);
        // 
        // ExcludeUsersWithSpecProfilesTextEdit
        // 
        this.ExcludeUsersWithSpecProfilesTextEdit.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.ExcludeUsersWithSpecProfilesTextEdit.Enabled = false;
        this.ExcludeUsersWithSpecProfilesTextEdit.Location = new Point(173, 258);
        this.ExcludeUsersWithSpecProfilesTextEdit.Name = ResourceText.ay(-1208709895);
        this.ExcludeUsersWithSpecProfilesTextEdit.Size = new Size(251, 23);
        this.ExcludeUsersWithSpecProfilesTextEdit.TabIndex = 36;
        this.ExcludeUsersWithSpecProfilesTextEdit.Text = ResourceText.ay(-1208709872);
        // 
        // bUseWildcardSamCheckBox
        // 
        this.bUseWildcardSamCheckBox.Location = new Point(14, 259);
        this.bUseWildcardSamCheckBox.Name = ResourceText.ay(-1208709864);
        this.bUseWildcardSamCheckBox.Size = new Size(168, 20);
        this.bUseWildcardSamCheckBox.TabIndex = 35;
        this.bUseWildcardSamCheckBox.Text = ResourceText.ay(-1208709840);
        this.bUseWildcardSamCheckBox.UseVisualStyleBackColor = true;
        this.bUseWildcardSamCheckBox.CheckedChanged += new EventHandler((object sender, EventArgs e) =>
        {
            this.label1.Enabled = this.bUseWildcardSamCheckBox.Checked;
            this.ExcludeUsersWithSpecProfilesTextEdit.Enabled = this.bUseWildcardSamCheckBox.Checked;
        });
        // 
        // ShowChangesLabel
        // 
        this.ShowChangesLabel.AutoSize = true;
        this.ShowChangesLabel.Location = new Point(11, 73);
        this.ShowChangesLabel.Name = ResourceText.ay(-1208709842);
        this.ShowChangesLabel.Size = new Size(171, 15);
        this.ShowChangesLabel.TabIndex = 20;
        this.ShowChangesLabel.Text = ResourceText.ay(-1208709797);
        // 
        // AdminReportTemplateBtn
        // 
        this.AdminReportTemplateBtn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        this.AdminReportTemplateBtn.Location = new Point(322, 69);
        this.AdminReportTemplateBtn.Name = ResourceText.ay(-1208709792);
        this.AdminReportTemplateBtn.Size = new Size(102, 23);
        this.AdminReportTemplateBtn.TabIndex = 21;
        this.AdminReportTemplateBtn.Text = ResourceText.ay(-1208709737);
        this.AdminReportTemplateBtn.UseVisualStyleBackColor = true;
        this.AdminReportTemplateBtn.Click += new EventHandler(this.BShowChangesClick);
        // 
        // label1
        // 
        this.label1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        this.label1.AutoSize = true;
        this.label1.Enabled = false;
        this.label1.Location = new Point(170, 282);
        this.label1.Name = ResourceText.ay(-1208709755);
        this.label1.Size = new Size(92, 15);
        this.label1.TabIndex = 37;
        this.label1.Text = ResourceText.ay(-1208709710);
        // 
        // UseSslCheckBox
        // 
        this.UseSslCheckBox.AutoSize = true;
        this.UseSslCheckBox.Location = new Point(14, 456);
        this.UseSslCheckBox.Name = ResourceText.ay(-1208709720);
        this.UseSslCheckBox.Size = new Size(305, 19);
        this.UseSslCheckBox.TabIndex = 60;
        this.UseSslCheckBox.Text = ResourceText.ay(-1208709673);
        this.UseSslCheckBox.UseVisualStyleBackColor = true;
        this.UseSslCheckBox.CheckedChanged += new EventHandler(this.OnUseSslCheckBoxCheckedChanged);
        // 
        // UseImplicitSsl
        // 
        this.UseImplicitSsl.AutoSize = true;
        this.UseImplicitSsl.Location = new Point(30, 487);
        this.UseImplicitSsl.Name = ResourceText.ay(-1208710639);
        this.UseImplicitSsl.Size = new Size(226, 19);
        this.UseImplicitSsl.TabIndex = 61;
        this.UseImplicitSsl.Text = ResourceText.ay(-1208710648);
        this.UseImplicitSsl.UseVisualStyleBackColor = true;
        // 
        // chkIsWorkOnlyWithFineGrandedPolicies
        // 
        this.chkIsWorkOnlyWithFineGrandedPolicies.AutoSize = true;
        this.chkIsWorkOnlyWithFineGrandedPolicies.Location = new Point(14, 301);
        this.chkIsWorkOnlyWithFineGrandedPolicies.Name = ResourceText.ay(-1208710573);
        this.chkIsWorkOnlyWithFineGrandedPolicies.Size = new Size(365, 19);
        this.chkIsWorkOnlyWithFineGrandedPolicies.TabIndex = 38;
        this.chkIsWorkOnlyWithFineGrandedPolicies.Text = ResourceText.ay(-1208710588);
        this.chkIsWorkOnlyWithFineGrandedPolicies.UseVisualStyleBackColor = true;
        // 
        // ckTrackExpiringUsers
        // 
        this.ckTrackExpiringUsers.AutoSize = true;
        this.ckTrackExpiringUsers.Location = new Point(14, 104);
        this.ckTrackExpiringUsers.Name = ResourceText.ay(-1208710517);
        this.ckTrackExpiringUsers.Size = new Size(204, 19);
        this.ckTrackExpiringUsers.TabIndex = 30;
        this.ckTrackExpiringUsers.Text = ResourceText.ay(-1208710487);
        this.ckTrackExpiringUsers.UseVisualStyleBackColor = true;
        // 
        // helpIcon1
        // 
        this.helpIcon1.Image = (Image)resources.GetObject(ResourceText.ay(-1208710415));
        this.helpIcon1.Location = new Point(260, 488);
        this.helpIcon1.Name = ResourceText.ay(-1208710425);
        this.helpIcon1.Size = new Size(19, 18);
        this.helpIcon1.TabIndex = 62;
        this.helpIcon1.TabStop = false;
        this.helpIcon1.ToolTipText = resources.GetString(ResourceText.ay(-1208710377));
        // 
        // lbNote1
        // 
        this.lbNote1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.lbNote1.ImeMode = ImeMode.NoControl;
        this.lbNote1.Location = new Point(11, 12);
        this.lbNote1.Name = ResourceText.ay(-1208710349);
        this.lbNote1.Size = new Size(413, 18);
        this.lbNote1.TabIndex = 1;
        this.lbNote1.Text = ResourceText.ay(-1208710361);
        // 
        // lbFilterSettings
        // 
        this.lbFilterSettings.AutoSize = true;
        this.lbFilterSettings.Location = new Point(11, 332);
        this.lbFilterSettings.Name = ResourceText.ay(-1208710326);
        this.lbFilterSettings.Size = new Size(82, 15);
        this.lbFilterSettings.TabIndex = 40;
        this.lbFilterSettings.Text = ResourceText.ay(-1208710281);
        // 
        // sepLine
        // 
        this.sepLine.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.sepLine.Location = new Point(96, 340);
        this.sepLine.Name = ResourceText.ay(-1208710293);
        this.sepLine.Size = new Size(328, 2);
        this.sepLine.TabIndex = 41;
        this.sepLine.TabStop = false;
        this.sepLine.Tag = string.Empty;
        // 
        // SmtpNotificationForm
        // 
        this.AcceptButton = this.OkButton;
        this.AutoScaleDimensions = new SizeF(7F, 15F);
        this.AutoScaleMode = AutoScaleMode.Font;
        base.CancelButton = this.CancelButton;
        this.ClientSize = new Size(439, 564);
        this.Controls.Add(this.sepLine);
        this.Controls.Add(this.lbFilterSettings);
        this.Controls.Add(this.lbNote1);
        this.Controls.Add(this.ckTrackExpiringUsers);
        this.Controls.Add(this.chkIsWorkOnlyWithFineGrandedPolicies);
        this.Controls.Add(this.helpIcon1);
        this.Controls.Add(this.UseImplicitSsl);
        this.Controls.Add(this.UseSslCheckBox);
        this.Controls.Add(this.label1);
        this.Controls.Add(this.AdminReportTemplateBtn);
        this.Controls.Add(this.ShowChangesLabel);
        this.Controls.Add(this.ExcludeUsersWithSpecProfilesTextEdit);
        this.Controls.Add(this.bUseWildcardSamCheckBox);
        this.Controls.Add(this.OkButton);
        this.Controls.Add(this.CancelButton);
        this.Controls.Add(this.MyEmailLabel);
        this.Controls.Add(this.MyEmailTextBox);
        this.Controls.Add(this.SMTPTargetLabel);
        this.Controls.Add(this.TargetSMTPTextBox);
        this.Controls.Add(this.SMTPAuthEnabled);
        this.Controls.Add(this.SelectSchActivitUpdDelLogsLabel);
        this.Controls.Add(this.SchedulePropertiesBtn);
        this.Controls.Add(this.IgnoreExpiredAccountsCheckBox);
        this.Controls.Add(this.IgnoreUsersWithoutEMailsCheckBox);
        this.Controls.Add(this.IgnoreNeverExpirePasswordUsersCheckBox);
        this.Controls.Add(this.SMTPAuthCheckBox);
        this.Font = new Font(ResourceText.ay(-1208710244), 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = ResourceText.ay(-1208710261);
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = ResourceText.ay(-1208710235);
        this.Load += new EventHandler(this.BemailSettingsForm_Load);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
