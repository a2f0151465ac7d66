using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using Ellavan.PEA.Library;
using PrivaLio.DirectoryObjectPicker;

/// <summary>
/// Edits one notification task in place: its name, domain, administrators, SMTP server, schedule
/// and run-as account here, the rest in the SMTP/notification, password age and group dialogs. OK
/// runs PostSaveActions on the filled task (a throwing action refuses it with its message), then
/// stores the task file and its scheduled task with the command line that loads it.
/// </summary>
public sealed class SettingsForm : Form
{
    /// <summary>
    /// Separates the items of a list shown in one text box.
    /// </summary>
    public static readonly string ListSeparator = ";";

    public readonly List<Action<CTaskInfo>> PostSaveActions = new List<Action<CTaskInfo>>();

    private readonly CTaskInfo _task;
    private readonly TextBox _name = new TextBox();
    private readonly TextBox _domain = new TextBox();
    private readonly TextBox _admins = new TextBox();
    private readonly TextBox _smtpServer = new TextBox();
    private readonly CNumericTextBox _smtpPort = new CNumericTextBox();
    private readonly TextBox _smtpFrom = new TextBox();
    private readonly CheckBox _scheduled = new CheckBox();
    private readonly CredentialControl _account = new CredentialControl();

    public SettingsForm(CTaskInfo task, IWin32Window owner)
    {
        _task = task ?? CTaskInfo.GetDefault();
        Text = _task.MPName;
        StartPosition = owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = false;
        AutoSize = true;

        var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill };
        AddRow(layout, "Name", _name);
        AddRow(layout, "Domain", _domain);
        AddRow(layout, "Administrators", _admins);
        AddRow(layout, "SMTP server", _smtpServer);
        AddRow(layout, "SMTP port", _smtpPort);
        AddRow(layout, "From", _smtpFrom);
        AddRow(layout, "Scheduled", _scheduled);
        AddRow(layout, "Run as", _account);

        var buttons = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Bottom };
        AddButton(buttons, "Notifications...", OnNotifications);
        AddButton(buttons, "Password age...", OnPasswordAge);
        AddButton(buttons, "Groups...", OnGroups);
        Button ok = AddButton(buttons, "OK", OnOk);
        Button cancel = AddButton(buttons, "Cancel", null);
        cancel.DialogResult = DialogResult.Cancel;
        AcceptButton = ok;
        CancelButton = cancel;

        Controls.Add(layout);
        Controls.Add(buttons);

        _name.Text = _task.MPName;
        _domain.Text = _task.StrDomainName;
        _admins.Text = string.Join(ListSeparator, (string[])_task.LstAdminAddrs.ToArray(typeof(string)));
        _smtpServer.Text = _task.SmtpServer;
        _smtpPort.Text = _task.SmtpPort.ToString();
        _smtpFrom.Text = _task.SmtpUserFrom;
        _scheduled.Checked = _task.BTaskScgeduled;
        _account.Creds = _task.Credentials;
    }

    public CTaskInfo GetTaskInfo()
    {
        return _task;
    }

    private static void AddRow(TableLayoutPanel layout, string caption, Control control)
    {
        control.Width = 300;
        layout.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left });
        layout.Controls.Add(control);
    }

    private static Button AddButton(FlowLayoutPanel panel, string text, EventHandler click)
    {
        var button = new Button { Text = text, AutoSize = true };
        if (click != null)
            button.Click += click;
        panel.Controls.Add(button);
        return button;
    }

    private void OnNotifications(object sender, EventArgs e)
    {
        new SmtpNotificationForm(_task).ShowDialog(this);
    }

    /// <summary>
    /// The domain policy's age is read into the task by the dialog; a custom one is taken from it.
    /// </summary>
    private void OnPasswordAge(object sender, EventArgs e)
    {
        var dialog = new PasswordAgeDialog(_task);
        if (dialog.ShowDialog(this) == DialogResult.OK && dialog.maxAgeDays.HasValue)
            _task.NManMaxPwdAge = dialog.maxAgeDays;
    }

    /// <summary>
    /// The groups whose members are notified, picked by SID under the run-as account.
    /// </summary>
    private void OnGroups(object sender, EventArgs e)
    {
        FillTask();
        var groups = new Dictionary<string, string>();
        foreach (string sid in _task.LstGroups)
            groups[sid] = _task.StrDomainName;
        var picker = new PrincipalPickerForm(groups, SelectionDialogType.Groups, Text, string.Empty, false, _task);
        if (picker.ShowDialog(this) == DialogResult.OK)
            _task.LstGroups = new ArrayList(groups.Keys);
    }

    private void FillTask()
    {
        _task.MPName = _name.Text.Trim();
        _task.StrDomainName = _domain.Text.Trim();
        _task.LstAdminAddrs = new ArrayList(_admins.Text.Split(ListSeparator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
        _task.SmtpServer = _smtpServer.Text.Trim();
        _task.SmtpPort = int.TryParse(_smtpPort.Text, out int port) ? port : _task.SmtpPort;
        _task.SmtpUserFrom = _smtpFrom.Text.Trim();
        _task.BTaskScgeduled = _scheduled.Checked;
        _task.Credentials = _account.Creds;
    }

    private void OnOk(object sender, EventArgs e)
    {
        FillTask();
        try
        {
            PostSaveActions.ForEach(action => action(_task));
            CTaskInfo task = _task;
            ReportTemplateInitializer.PrepareReportTemplates(ref task);
            _task.StoreTaskInfo(HelperFunc.GetTaskinfoFilePath(_task));
            ScheduledTasksWraper.UpdateTask(HelperFunc.GetScheduledTaskName(_task.MoGuid), _task.MPName, _task.BTaskScgeduled, CmdLineParser.GenerateCmdLine(_task));
        }
        catch (Exception ex)
        {
            Trace.TraceError("SettingsForm: the task was not saved: {0}", ex);
            MessageBox.Show(this, ex.Message, StringResources.GetText08(), MessageBoxButtons.OK, MessageBoxIcon.Stop);
            return;
        }
        DialogResult = DialogResult.OK;
    }
}
