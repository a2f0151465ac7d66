/*
 * Provides a dialog that lists the configured notification tasks and lets the user add, edit or
 * delete them, working directly on the List<CTaskInfo> passed in by the caller. Each row keeps its
 * CTaskInfo in Tag, and each change updates both the shared list and the row. Add and edit open a
 * SettingsForm with a post-save hook that rejects a task name already in use. When the license
 * check fails on first show, the form shows the license dialog and closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Ellavan.PEA.Library;

/// <summary>
/// Exposes a raw window handle as IWin32Window so it can be passed where WinForms expects an owner
/// window.
/// </summary>
public sealed class WindowHandleWrapper : IWin32Window
{
    private readonly IntPtr _handle;
    public WindowHandleWrapper(IntPtr handle)
    {
        _handle = handle;
    }

    public IntPtr Handle => _handle;

}

public sealed class TaskListForm : Form
{
    /// <summary>
    /// Owned by the caller, so additions, removals and replacements made here are visible to it
    /// after the dialog closes.
    /// </summary>
    private readonly List<CTaskInfo> _tasks;
    private PictureBox _icon;
    private Label _titleLabel;
    private Button _properties;
    private Button _delete;
    private Button _add;
    private ListView _tasksList;
    private ColumnHeader _nameColumn;
    private Label _tasksLabel;
    private Button _close;

    private IContainer components = null;

    public TaskListForm(List<CTaskInfo> tasks)
    {
        InitializeComponent();

        this._tasks = tasks;

        FillListOfTasks();
    }

    private void FillListOfTasks()
    {
        _tasksList.Items.Clear();

        foreach (var taskinfo in _tasks)
            AddTaskItemToList(taskinfo);

        // Stretches the single column, which has no header, to almost the full control width, for
        // example 433 - 5 = 428 pixels at the designed size.
        _tasksList.Columns[0].Width = _tasksList.Size.Width - 5;
    }

    private void AddTaskItemToList(CTaskInfo taskInfo)
    {
        var item = new ListViewItem { Text = taskInfo.MPName, Tag = taskInfo, ForeColor = GetTaskColor(taskInfo) };
        _tasksList.Items.Add(item);
    }

    private void _add_Click(object sender, EventArgs e)
    {
        try
        {
            SettingsForm editor = new SettingsForm(null, null);

            // Rejects a new task whose name matches any existing task, ignoring case, by throwing
            // from the hook.
            editor.PostSaveActions.Add(taskinfo => _tasks.ForEach(x =>
            {
                if (x.MPName.Equals(taskinfo.MPName, StringComparison.OrdinalIgnoreCase))
                    throw new Exception(StringResources.GetText53());
            }));

            if (DialogResult.OK == editor.ShowDialog(this))
            {
                _tasks.Add(editor.GetTaskInfo());
                AddTaskItemToList(editor.GetTaskInfo());
            }
        }
        catch (Exception ex)
        {
            // Any failure, including one raised while building or showing the editor, ends in a
            // generic stop message.
            Trace.TraceError($"Error in TasksManageForm::OnAdd : {ex}");
            MessageBox.Show(StringResources.GetText24(), StringResources.GetText08(), MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }
    }

    private void _delete_Click(object sender, EventArgs e)
    {
        foreach (ListViewItem item in _tasksList.SelectedItems)
            RemoveTask(item);
    }

    private void RemoveTask(ListViewItem item)
    {
        if (MessageBox.Show(StringResources.GetText10(), StringResources.GetText08(), MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                != DialogResult.Yes)
            return;

        CTaskInfo taskinfo = item.Tag as CTaskInfo;

        if (taskinfo == null)
            return;
        try
        {
            // The task is removed from the shared list and from the view before
            // HelperFunc.RemoveTaskInfo runs.
            _tasks.Remove(taskinfo);
            _tasksList.Items.Remove(item);
            HelperFunc.RemoveTaskInfo(taskinfo);
        }
        catch (Exception e)
        {
            Trace.TraceError($"Error in TasksManageForm::OnDelete : {e}");
            MessageBox.Show(string.Format(StringResources.GetText11(), e.Message), StringResources.GetText08(), MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }
    }

    private void _properties_Click(object sender, EventArgs e)
    {
        if (_tasksList.SelectedItems.Count != 1)
            return;

        ListViewItem item = _tasksList.SelectedItems[0];

        CTaskInfo taskinfo = item.Tag as CTaskInfo;

        if (taskinfo == null)
            return;

        SettingsForm ce = new SettingsForm(taskinfo, null);
        ce.PostSaveActions.Add(t =>
        {
            _tasks.ForEach(x =>
            {
                // The task being edited is matched by MoGuid, so keeping its own name does not
                // count as a clash.
                if (x.MPName.Equals(t.MPName, StringComparison.OrdinalIgnoreCase) && !x.MoGuid.Equals(t.MoGuid))
                    throw new Exception(StringResources.GetText53());
            });
        });

        if (DialogResult.OK == ce.ShowDialog(this))
        {
            item.Text = taskinfo.MPName;
            item.ForeColor = GetTaskColor(taskinfo);
        }
        else
        {
            //reset it
            var oldTask = CTaskInfo.LoadTaskInfo(HelperFunc.GetTaskinfoFilePath(taskinfo));
            // The edited object itself was handed to the dialog, so on cancel the row's Tag and
            // the shared list are switched to a copy freshly loaded from the task's saved file.
            item.Tag = oldTask;
            _tasks.Remove(taskinfo);
            _tasks.Add(oldTask);
        }
    }

    private void _close_Click(object sender, EventArgs e)
    {
        Close();
    }

    private Color GetTaskColor(CTaskInfo taskinfo)
    {
        // Tasks that are not scheduled are shown greyed.
        return
            taskinfo.BTaskScgeduled
                ? SystemColors.WindowText
                : SystemColors.GrayText;
    }

    private void TaskListForm_Shown(object sender, EventArgs e)
    {
        if (Program.License.Expired || Program.License.IsFreeware || Program.License.IsUnavailable)
        {
            // The reason is chosen in priority order: expiry, then freeware, then unavailability.
            // The form closes after the license dialog in each case.
            string reason = Program.License.Expired ? "license expiration" : Program.License.IsFreeware ? "free version" : "license unavailability";
            Trace.TraceInformation("TasksManageForm has been canceled due to " + reason);
            new LicenseForm(Program.License).ShowDialog();
            Close();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Delete is enabled for any selection and Properties only for exactly one selected item, and a
    /// double-click also opens Properties.
    /// </summary>
    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(TaskListForm));
        _icon = new PictureBox();
        _titleLabel = new Label();
        _properties = new Button();
        _delete = new Button();
        _add = new Button();
        _tasksList = new ListView();
        _nameColumn = new ColumnHeader();
        _tasksLabel = new Label();
        _close = new Button();
        ((ISupportInitialize)_icon).BeginInit();
        SuspendLayout();
        // 
        // _icon
        // 
        _icon.BackColor = SystemColors.Control;
        _icon.Image = (Image)StringResources.GetImage();
        _icon.InitialImage = (Image)StringResources.GetImage();
        _icon.Location = new Point(9, 10);
        _icon.Margin = new Padding(0);
        _icon.Name = "_icon";
        _icon.Size = new Size(32, 32);
        _icon.TabIndex = 33;
        _icon.TabStop = false;
        // 
        // _titleLabel
        // 
        _titleLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        _titleLabel.Location = new Point(50, 9);
        _titleLabel.Name = "_titleLabel";
        _titleLabel.Size = new Size(473, 35);
        _titleLabel.TabIndex = 1;
        _titleLabel.Text = "Add, delete or edit notification tasks.";
        // 
        // _properties
        // 
        _properties.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        _properties.BackColor = SystemColors.Control;
        _properties.Enabled = false;
        _properties.Font = new Font("Segoe UI", 9F);
        _properties.Location = new Point(451, 141);
        _properties.Name = "_properties";
        _properties.Size = new Size(83, 23);
        _properties.TabIndex = 17;
        _properties.Text = "Properties";
        _properties.UseVisualStyleBackColor = true;
        _properties.Click += new EventHandler(_properties_Click);
        // 
        // _delete
        // 
        _delete.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        _delete.BackColor = SystemColors.Control;
        _delete.Enabled = false;
        _delete.Font = new Font("Segoe UI", 9F);
        _delete.Location = new Point(451, 106);
        _delete.Name = "_delete";
        _delete.Size = new Size(83, 23);
        _delete.TabIndex = 16;
        _delete.Text = "Delete";
        _delete.UseVisualStyleBackColor = true;
        _delete.Click += new EventHandler(_delete_Click);
        // 
        // _add
        // 
        _add.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        _add.BackColor = SystemColors.Control;
        _add.Font = new Font("Segoe UI", 9F);
        _add.Location = new Point(451, 78);
        _add.Name = "_add";
        _add.Size = new Size(83, 23);
        _add.TabIndex = 15;
        _add.Text = "Add...";
        _add.UseVisualStyleBackColor = true;
        _add.Click += new EventHandler(_add_Click);
        // 
        // _tasksList
        // 
        _tasksList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        _tasksList.Columns.AddRange(new ColumnHeader[] { _nameColumn });
        _tasksList.FullRowSelect = true;
        _tasksList.HeaderStyle = ColumnHeaderStyle.None;
        _tasksList.HideSelection = false;
        _tasksList.Location = new Point(12, 79);
        _tasksList.MultiSelect = false;
        _tasksList.Name = "_tasksList";
        _tasksList.Size = new Size(433, 280);
        _tasksList.Sorting = SortOrder.Ascending;
        _tasksList.TabIndex = 12;
        _tasksList.UseCompatibleStateImageBehavior = false;
        _tasksList.View = View.Details;
        _tasksList.ItemSelectionChanged += (sender, args) =>
        {
            _delete.Enabled = _tasksList.SelectedItems.Count > 0;
            _properties.Enabled = _tasksList.SelectedItems.Count == 1;
        };
        _tasksList.DoubleClick += new EventHandler(_properties_Click);
        // 
        // _nameColumn
        // 
        _nameColumn.Text = "Task";
        _nameColumn.Width = 107;
        // 
        // _tasksLabel
        // 
        _tasksLabel.AutoSize = true;
        _tasksLabel.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 204);
        _tasksLabel.Location = new Point(9, 61);
        _tasksLabel.Name = "_tasksLabel";
        _tasksLabel.Size = new Size(101, 15);
        _tasksLabel.TabIndex = 10;
        _tasksLabel.Text = "Configured tasks:";
        // 
        // _close
        // 
        _close.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        _close.BackColor = SystemColors.Control;
        _close.DialogResult = DialogResult.Cancel;
        _close.Font = new Font("Segoe UI", 9F);
        _close.Location = new Point(451, 388);
        _close.Name = "_close";
        _close.Size = new Size(83, 23);
        _close.TabIndex = 30;
        _close.Text = "Close";
        _close.UseVisualStyleBackColor = true;
        _close.Click += new EventHandler(_close_Click);
        // 
        // TaskListForm
        // 
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = _close;
        ClientSize = new Size(535, 412);
        Controls.Add(_close);
        Controls.Add(_properties);
        Controls.Add(_delete);
        Controls.Add(_add);
        Controls.Add(_tasksList);
        Controls.Add(_tasksLabel);
        Controls.Add(_icon);
        Controls.Add(_titleLabel);
        Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        Icon = (Icon)resources.GetObject("$this.Icon");
        MaximizeBox = false;
        MaximumSize = new Size(551, 451);
        MinimumSize = new Size(551, 451);
        Name = "TaskListForm";
        SizeGripStyle = SizeGripStyle.Hide;
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Tasks";
        Shown += new EventHandler(TaskListForm_Shown);
        ((ISupportInitialize)_icon).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
