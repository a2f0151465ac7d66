/*
 * Presents a restore-period page inside a wizard: the user picks a start date and either the
 * current time or an end date, and the page turns that choice into times stored on the wizard.
 * InitializeComponent builds the controls and registers OnSetActive and OnNext with the host.
 * OnSetActive sets the Back, Next and Cancel buttons, and moves straight on when the wizard has a
 * pending restore. OnNext checks the range, shows a message box and sets an error message when the
 * range is rejected, and writes start, end, backup and restore-point times.
 */
using ADCR.RestoreWizard;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Resources;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

public sealed class RestoreDatePage : ContainerHost
{
    private DateTimePicker startDatePicker;
    private DateTimePicker endDatePicker;
    private RadioButton nowRadioButton;
    private RadioButton dateRadioButton;
    private Label titleLabel;
    private Label descriptionLabel;
    private Label fromLabel;
    private ToolTip toolTip;
    private Label toLabel;
    private IContainer components = null;

    public RestoreDatePage()
    {
        this.InitializeComponent();
        // Both pickers start at yesterday's date at midnight.
        this.startDatePicker.Value = (DateTime.Now.AddDays(-1.0)).Date;
        this.endDatePicker.Value = (DateTime.Now.AddDays(-1.0)).Date;
    }

    private void OnSetActive(object sender, CancelEventArgs e)
    {
        Trace.TraceInformation(StringLookup.fi(2068695417));
        base.ApplyStep(PageButtons.Back | PageButtons.Next | PageButtons.Cancel);
        if (Wizard.HasPendingRestore)
        {
            this.GetWizard().OnNextClick(null, null);
        }
    }

    private void OnNext(object sender, CancelWithMessageEventArgs e)
    {
        DateTime time;
        // The 96-hour limit is checked only while the wizard is not busy; for example, a start
        // five days back is 120 hours old, so the page shows a message and returns early.
        if ((DateTime.Now > this.startDatePicker.Value) && !this.GetWizard().IsBusy())
        {
            TimeSpan span = DateTime.Now - this.startDatePicker.Value;
            if (span.TotalHours > 96.0)
            {
                MessageBox.Show(Strings.ServerErrorCaption(), ResourceEx.MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                e.SetErrorMessage(StringLookup.fi(2068695688));
                return;
            }
        }
        // With a pending restore, none of the wizard times are changed.
        if (!Wizard.HasPendingRestore)
        {
            this.GetWizard().SetStartTime(this.startDatePicker.Value);
            this.GetWizard().SetEndTime(this.nowRadioButton.Checked ? DateTime.Now : this.endDatePicker.Value);
            // This rejects a date-mode range whose start is after its end or whose end is less
            // than 24 hours old, and any end in the future.
            if ((this.dateRadioButton.Checked && ((this.GetWizard().GetStartTime() > this.GetWizard().GetEndTime()) || ((DateTime.Now - this.GetWizard().GetEndTime()) < new TimeSpan(0x18, 0, 0)))) || (this.GetWizard().GetEndTime() > DateTime.Now))
            {
                // Either the backup flag or an end falling on today picks the first message.
                if (this.GetWizard().IsBackupSelected() || (this.GetWizard().GetEndTime().Date == DateTime.Now.Date))
                {
                    string text4 = string.Format(Strings.TypeLabel());
                    MessageBox.Show(text4, ResourceEx.MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                else
                {
                    string text5 = string.Format(Strings.ConnectionLabel());
                    MessageBox.Show(text5, ResourceEx.MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                e.SetErrorMessage(StringLookup.fi(2068695688));
            }
            time = this.startDatePicker.Value;
            int year = time.Year;
            time = this.startDatePicker.Value;
            int month = time.Month;
            time = this.startDatePicker.Value;
            // The backup time is local midnight of the start date, converted to UTC.
            DateTime time2 = new DateTime(year, month, time.Day, 0, 0, 0);
            this.GetWizard().SetBackupTime(time2.ToUniversalTime());
            if (this.GetWizard().IsBackupSelected())
            {
                this.GetWizard().SetRestorePointTime(DateTime.Now.ToUniversalTime());
                this.GetWizard().SetEndTime(DateTime.Now);
            }
            else
            {
                time = this.GetWizard().GetEndTime();
                int num2 = time.Year;
                time = this.GetWizard().GetEndTime();
                int num3 = time.Month;
                time = this.GetWizard().GetEndTime();
                // Without a backup, the restore point is 23:59:59 local on the end date, converted
                // to UTC.
                time2 = new DateTime(num2, num3, time.Day, 0x17, 0x3b, 0x3b);
                this.GetWizard().SetRestorePointTime(time2.ToUniversalTime());
            }
        }
    }

    private void OnDateRadioCheckedChanged(object sender, EventArgs e)
    {
        // Choosing the date option enables the end picker and clears the wizard's backup flag, and
        // leaving it does the reverse.
        this.endDatePicker.Enabled = ((RadioButton) sender).Checked;
        this.GetWizard().SetBackupSelected(!((RadioButton) sender).Checked);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The current-time option starts checked and the end picker starts disabled.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new Container();
        this.toolTip = new ToolTip(this.components);
        this.toLabel = new Label();
        this.fromLabel = new Label();
        this.descriptionLabel = new Label();
        this.titleLabel = new Label();
        this.dateRadioButton = new RadioButton();
        this.nowRadioButton = new RadioButton();
        this.endDatePicker = new DateTimePicker();
        this.startDatePicker = new DateTimePicker();
        base.SuspendLayout();
        this.toLabel.Font = new Font(StringLookup.fi(2068695050), 9f, FontStyle.Regular, GraphicsUnit.Point, 0xcc);
        this.toLabel.Location = new Point(0xc5, 180);
        this.toLabel.Name = StringLookup.fi(2068680968);
        this.toLabel.Size = new Size(40, 0x12);
        this.toLabel.TabIndex = 7;
        this.toLabel.Text = StringLookup.fi(2068695714);
        this.fromLabel.Font = new Font(StringLookup.fi(2068695050), 9f, FontStyle.Regular, GraphicsUnit.Point, 0xcc);
        this.fromLabel.Location = new Point(0xc5, 0x92);
        this.fromLabel.Name = StringLookup.fi(2068680967);
        this.fromLabel.Size = new Size(40, 0x12);
        this.fromLabel.TabIndex = 6;
        this.fromLabel.Text = StringLookup.fi(2068695720);
        this.descriptionLabel.Font = new Font(StringLookup.fi(2068695050), 9f, FontStyle.Regular, GraphicsUnit.Point, 0xcc);
        this.descriptionLabel.Location = new Point(0xc5, 0x6c);
        this.descriptionLabel.Name = StringLookup.fi(2068681004);
        this.descriptionLabel.Size = new Size(0x199, 0x1f);
        this.descriptionLabel.TabIndex = 5;
        this.descriptionLabel.Text = StringLookup.fi(2068695772);
        this.titleLabel.AutoSize = true;
        this.titleLabel.Font = new Font(StringLookup.fi(2068695050), 15.75f, FontStyle.Regular, GraphicsUnit.Point, 0xcc);
        this.titleLabel.Location = new Point(0xc5, 0x23);
        this.titleLabel.Name = StringLookup.fi(2068695567);
        this.titleLabel.Size = new Size(0xd9, 30);
        this.titleLabel.TabIndex = 4;
        this.titleLabel.Text = StringLookup.fi(2068695612);
        this.dateRadioButton.AutoSize = true;
        this.dateRadioButton.Font = new Font(StringLookup.fi(2068695050), 9f, FontStyle.Regular, GraphicsUnit.Point, 0xcc);
        this.dateRadioButton.Location = new Point(250, 206);
        this.dateRadioButton.Name = StringLookup.fi(2068695633);
        this.dateRadioButton.Size = new Size(0x49, 0x13);
        this.dateRadioButton.TabIndex = 3;
        this.dateRadioButton.Text = StringLookup.fi(2068695631);
        this.toolTip.SetToolTip(this.dateRadioButton, StringLookup.fi(2068695676));
        this.dateRadioButton.UseVisualStyleBackColor = true;
        this.dateRadioButton.CheckedChanged += new EventHandler(this.OnDateRadioCheckedChanged);
        this.nowRadioButton.AutoSize = true;
        this.nowRadioButton.Checked = true;
        this.nowRadioButton.Font = new Font(StringLookup.fi(2068695050), 9f, FontStyle.Regular, GraphicsUnit.Point, 0xcc);
        this.nowRadioButton.Location = new Point(250, 180);
        this.nowRadioButton.Name = StringLookup.fi(2068695998);
        this.nowRadioButton.Size = new Size(90, 0x13);
        this.nowRadioButton.TabIndex = 2;
        this.nowRadioButton.TabStop = true;
        this.nowRadioButton.Text = StringLookup.fi(2068695979);
        this.toolTip.SetToolTip(this.nowRadioButton, StringLookup.fi(2068696006));
        this.nowRadioButton.UseVisualStyleBackColor = true;
        this.endDatePicker.Enabled = false;
        this.endDatePicker.Font = new Font(StringLookup.fi(2068695050), 9f, FontStyle.Regular, GraphicsUnit.Point, 0xcc);
        this.endDatePicker.Format = DateTimePickerFormat.Short;
        this.endDatePicker.Location = new Point(0x153, 0xce);
        this.endDatePicker.Name = StringLookup.fi(2068695820);
        this.endDatePicker.Size = new Size(0x79, 0x17);
        this.endDatePicker.TabIndex = 1;
        this.startDatePicker.Font = new Font(StringLookup.fi(2068695050), 9f, FontStyle.Regular, GraphicsUnit.Point, 0xcc);
        this.startDatePicker.Format = DateTimePickerFormat.Short;
        this.startDatePicker.Location = new Point(250, 0x90);
        this.startDatePicker.Name = StringLookup.fi(2068695859);
        this.startDatePicker.Size = new Size(0x79, 0x17);
        this.startDatePicker.TabIndex = 0;
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.Controls.Add(this.toLabel);
        base.Controls.Add(this.fromLabel);
        base.Controls.Add(this.descriptionLabel);
        base.Controls.Add(this.titleLabel);
        base.Controls.Add(this.dateRadioButton);
        base.Controls.Add(this.nowRadioButton);
        base.Controls.Add(this.endDatePicker);
        base.Controls.Add(this.startDatePicker);
        base.Name = StringLookup.fi(2068695688);
        base.Size = new Size(0x310, 0x1fd);
        this.AddSetActive(new CancelEventHandler(this.OnSetActive));
        this.AddNext(new ValueChangedHandler(this.OnNext));
        base.ResumeLayout(false);
        base.PerformLayout();
    }
}
