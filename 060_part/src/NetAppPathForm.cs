using System;
using System.Diagnostics;
using System.Windows.Forms;

using PrivaLio.PathValidator;

using FSCRLib;


/// <summary>
/// Class that encapsulates the windows server dialog and its logic.
/// </summary>
public sealed class NetAppPathForm : Form
{
    private Button Btn_Cancel;
    private Button Btn_OK;
    private Button Btn_AdvSettings;
    private Label Lab_Report;
    private RadioButton Btn_Windows;
    private RadioButton Btn_Share;
    private CheckBox Chk_DowntimeReport;
    private Label Lab_SharePoint;
    private CheckBox Chk_Disk;
    private CheckBox Chk_Settings;
    private CheckBox Chk_Security;
    private Label Lab_UncPath;
    private Label Lab_Options;
    private TextBox Txt_Unc;
    private Label Lab_Common;
    private Button Btn_Browse;
    private PrivaLio.HLine hline2;
    private PrivaLio.HLine hline1;
    private PrivaLio.FolderBrowser folderBrowse;
    private RadioButton Btn_NetApp;
    private PictureBox picture;
    private IPathChecker validator = PathValidatorFactory.CreatePathChecker();

    private TaskEntryModel m_wdlgCls = null;
    private System.ComponentModel.IContainer components = null;

    #region Constructors

    /// <summary>        
    /// Constructs a default WindowsServerDlg.
    /// </summary>
    public NetAppPathForm(TaskInfo.Version2.CTaskInfo taskInfo)
    {
        // Checked before InitializeComponent so that a null task object never leaves a half-built
        // form behind.
        if (taskInfo == null) // always points to the tasks.xml file.
            throw new ArgumentNullException("taskInfo must not be null.");

        InitializeComponent();
        SetHLineIndents();// Indents the H Lines to match the controls on the dialog.
        m_wdlgCls = new TaskEntryModel(taskInfo);
        // Add mode begins with the task-wide report options. The edit constructor later reloads
        // them through LoadEntryState.
        this.m_wdlgCls.SetReportOptions(taskInfo.ReportOptions);
    }

    /// <summary>
    /// Constructs a WindowsServerDlg with a top most property set;
    /// </summary>
    /// <param name="topMost">The topmost flag to set true(topmost) or false(normal) TopMost flag.</param>
    public NetAppPathForm(bool topMost)
    {
        // This constructor creates no model. m_wdlgCls stays null until SetWindowsServerDlgClass
        // is called, so any handler that touches the model needs that call first.
        InitializeComponent();
        TopMost = topMost;
    }

    /// <summary>
    /// Constructor used to set the top most parameter and the lock of the dialog.
    /// </summary>
    /// <param name="taskInfo">Always points to the open tasks.xml file's contents.</param>
    /// <param name="topMost">true to set the top most attribute, false for normal dialog.</param>
    /// <param name="skipNetAppSettings">Indicates whether the dialog is locked</param>        
    public NetAppPathForm(TaskInfo.Version2.CTaskInfo taskInfo, bool topMost, bool skipNetAppSettings)
        : this(taskInfo)
    {
        TopMost = topMost;
        m_wdlgCls.SetIsLocked(skipNetAppSettings);
        // A locked dialog starts with the Disk and downtime options, the server-type choices and
        // the settings button disabled.
        if (skipNetAppSettings == true)
            DisableDialog();

    } //end default constructor

    public NetAppPathForm(TaskInfo.Version2.CTaskInfo taskInfo, bool topMost, bool skipNetAppSettings, string uncPath, TaskInfo.BaseEntry entry)
        : this(taskInfo, topMost, skipNetAppSettings)
    {

        // The check runs after the chained constructors have built the controls and the model. A
        // null entry therefore throws from an already-initialized form, which is never disposed.
        if (entry == null)
            throw new ArgumentNullException("Entry must not be null.");

        m_wdlgCls.SetUncPath(uncPath);
        Txt_Unc.Text = uncPath;
        m_wdlgCls.SetEntry(entry);
        m_wdlgCls.SetServerType(entry.ServerType);
        // Must come after SetEntry and SetServerType, because the radio button chosen here is
        // driven by the server type. Checking it fires the CheckedChanged handlers, which can show
        // the trial dialog.
        LoadWindowsServerDialogSettings();
    }
     

    #endregion

    /// <summary>
    /// Call to retrieve the WindowsServerDialogClass for C#.
    /// </summary>
    /// <returns>Returns a WindowsServerDialogClass object.</returns>
    public TaskEntryModel GetWindowsServerDlgClass()
    {
        return m_wdlgCls;
    }

    public void SetWindowsServerDlgClass(TaskEntryModel wsDlg)
    {
        this.m_wdlgCls = wsDlg;
    }

    /// <summary>
    /// The logic that validates the path and uses the windows server dialog class to switch 
    /// between add mode and edit mode. If the path is valid both add mode and edit mode will pass
    /// the unc path back to the calling function and close the form, e.g. main dialog and then
    /// the API will process the information.
    /// </summary>		
    private void Btn_OK_Click(object sender, EventArgs e)
    {
        try
        {
            // The format check comes first. The model's checks for type, settings and options run
            // only when the format is acceptable. If the format check fails, DialogResult is left
            // unset and the form stays open.
            bool bRet = validator.CheckPath(Txt_Unc, Txt_Unc.Text);
            if (bRet == true)
            {
                // Setting DialogResult on a modal form closes it, unless the value is None.
                DialogResult = m_wdlgCls.TryAcceptPath(Txt_Unc.Text, true);
            }
        }
        catch (Exception ex)
        {
            // Exceptions are only traced, so a failure here leaves the dialog open with no message
            // to the user.
            Trace.TraceError("WindowsServerDlg::Btn_OK_Click() error: " + ex.Message + ex.StackTrace);
        }
    } // End Btn_OK_Click

    /// <summary>
    /// If the download option for settings is clicked then the option is toggled.
    /// </summary>		
    private void Chk_AllAttribucteClick(object sender, EventArgs e)
    {

        if (Chk_Settings.Checked == true)
            m_wdlgCls.SetReportOptions(m_wdlgCls.GetReportOptions() | TaskInfo.ReportOptions.Settings);
        else
            m_wdlgCls.SetReportOptions(m_wdlgCls.GetReportOptions() & ~TaskInfo.ReportOptions.Settings);
    }


    /// <summary>
    /// If the download option for downtime is clicked then the
    /// option is toggled.
    /// </summary>		
    private void Chk_DownTimeClick(object sender, EventArgs e)
    {

        bool bRet = TaskEntryModel.ShowFullVersionDialogIfNeeded(Chk_DowntimeReport.Checked, this);
        if (bRet == true)
        {
            // Click runs after Checked has already toggled, so flipping it back undoes the user's
            // click when the trial edition blocks the feature.
            Chk_DowntimeReport.Checked = !Chk_DowntimeReport.Checked;
            DisableDialog();
        }

        // The checkbox state is re-read after any revert, so the option bit always matches the
        // box.
        if (Chk_DowntimeReport.Checked == true)
            m_wdlgCls.SetReportOptions(m_wdlgCls.GetReportOptions() | TaskInfo.ReportOptions.DownTime);
        else
            m_wdlgCls.SetReportOptions(m_wdlgCls.GetReportOptions() & ~TaskInfo.ReportOptions.DownTime);
    }

    /// <summary>
    /// If the download option for disk is clicked then the
    /// option is toggled.
    /// </summary>		
    private void Chk_DownloadSecClick(object sender, EventArgs e)
    {

        bool bRet = TaskEntryModel.ShowFullVersionDialogIfNeeded(Chk_Disk.Checked, this);
        if (bRet == true)
        {
            // Same revert as the downtime option: the box has already toggled by the time Click is
            // raised.
            Chk_Disk.Checked = !Chk_Disk.Checked;
            DisableDialog();
        }

        if (Chk_Disk.Checked == true)
            m_wdlgCls.SetReportOptions(m_wdlgCls.GetReportOptions() | TaskInfo.ReportOptions.Disk);
        else
            m_wdlgCls.SetReportOptions(m_wdlgCls.GetReportOptions() & ~TaskInfo.ReportOptions.Disk);
    }

    /// <summary>
    /// If the security checkbox is clicked then toggle the security option.
    /// </summary>		
    private void Chk_RequiredClick(object sender, EventArgs e)
    {

        if (Chk_Security.Checked == true)
            m_wdlgCls.SetReportOptions(m_wdlgCls.GetReportOptions() | TaskInfo.ReportOptions.Security);
        else
            m_wdlgCls.SetReportOptions(m_wdlgCls.GetReportOptions() & ~TaskInfo.ReportOptions.Security);
    }

    /// <summary>
    /// Since this is a radio button this function unchecks the share button and
    /// set the API to handle the server path specified.
    /// </summary>	
    private void Btn_WindowsCheckedChanged(object sender, EventArgs e)
    {
        // This handler is wired to both CheckedChanged and Click, so it can run twice for one user
        // action. Every step must therefore be repeatable.
        if (Btn_Windows.Checked == true)
        {
            bool bRet = TaskEntryModel.ShowFullVersionDialogIfNeeded(Btn_Windows.Checked, this);
            if (bRet == true)
            {
                DisableDialog();
                // Checking Share fires its own handler, which clears Windows and sets the server
                // type to Share. Because of that, the later Windows check fails and the type is
                // never set to Windows.
                this.Btn_Share.Checked = true;
            }
            else
            {
                Btn_Share.Checked = false;
                Btn_AdvSettings.Enabled = true;
            }

            if (Btn_NetApp.Checked == true)
                Btn_NetApp.Checked = false;

            // The downtime report is never offered for the Windows type, so the box is unchecked
            // and its bit is cleared.
            Chk_DowntimeReport.Enabled = false;
            Chk_DowntimeReport.Checked = false;

            if (Btn_Windows.Checked == true)
            {
                this.m_wdlgCls.ChangeServerType(TaskInfo.ServerType.Windows);
                m_wdlgCls.SetReportOptions(m_wdlgCls.GetReportOptions() & ~TaskInfo.ReportOptions.DownTime); // turn off the down report bit.
            }
        }
    }

    /// <summary>
    /// Since this is a radio button this function unchecks the other buttons and
    /// set the API to handle the server path specified.
    /// </summary>        
    private void Btn_ShareCheckedChanged(object sender, EventArgs e)
    {
        if (Btn_Share.Checked == true)
        {
            Btn_Windows.Checked = false;
            Btn_NetApp.Checked = false;

            Btn_AdvSettings.Enabled = false; // disable the settings button
            // Trial editions keep the downtime option disabled even for shares.
            if (Globals.Edition != EditionType.Trial)
                Chk_DowntimeReport.Enabled = true;

            m_wdlgCls.ChangeServerType(TaskInfo.ServerType.Share);
        }
    }

    /// <summary>
    /// Since this is a radio button this function unchecks the other buttons and
    /// set the API to handle the server path specified.
    /// </summary>        
    private void Btn_NetAppCheckedChanged(object sender, EventArgs e)
    {
        if (Btn_NetApp.Checked == true)
        {
            bool bRet = TaskEntryModel.ShowFullVersionDialogIfNeeded(Btn_NetApp.Checked, this);
            if (bRet == true)
            {
                Btn_NetApp.Checked = false;
                // Clearing NetApp before checking Share makes sure the NetApp branch below does
                // not set the server type.
                Btn_Share.Checked = true;
                this.DisableDialog();
            }
            else
            {
                Btn_Share.Checked = false;
                this.Chk_DowntimeReport.Enabled = true;
            }

            if (Btn_Windows.Checked == true)
                Btn_Windows.Checked = false;

            Btn_AdvSettings.Enabled = false;
            if (Btn_NetApp.Checked == true)
                this.m_wdlgCls.ChangeServerType(TaskInfo.ServerType.NetApp);
        }
    }

    /// <summary>
    /// Opens the netapp settings window for the user to specify any required credentials or passwords
    /// for the access to netapp filer.
    /// </summary>		
    private void Btn_AdvSettings_Click(object sender, EventArgs e)
    {
        // The path currently typed is passed to the settings dialog, so that dialog sees edits
        // made before OK is pressed.
        this.m_wdlgCls.GetNetAppSettings().UncPath = Txt_Unc.Text;
        m_wdlgCls.GetNetAppSettings().ShowDialog();
    }

    
    #region Private Methods

    private void DisableDialog()
    {
        this.Chk_Disk.Enabled = false;
        this.Chk_DowntimeReport.Enabled = false;
        // The lock is stored in the model as well, so callers can read it through GetIsLocked. The
        // dialog is never unlocked again.
        this.m_wdlgCls.SetIsLocked(true);
        Btn_Windows.Enabled = false;
        Btn_NetApp.Enabled = false;
        Btn_AdvSettings.Enabled = false;  
    }


    private void LoadWindowsServerDialogSettings()
    {
        // if we are editing and existing entry these settings are used to update the dialog.
        Text = BrowseTexts.DialogTitle();
        // The checkboxes reflect the options held before LoadEntryState. LoadEntryState may
        // replace those options with the task-wide ones, and the boxes are not refreshed
        // afterwards.
        Chk_Security.Checked = (m_wdlgCls.GetReportOptions() & TaskInfo.ReportOptions.Security) != 0 ? true : false;
        Chk_Settings.Checked = (m_wdlgCls.GetReportOptions() & TaskInfo.ReportOptions.Settings) != 0 ? true : false;
        Chk_Disk.Checked = (m_wdlgCls.GetReportOptions() & TaskInfo.ReportOptions.Disk) != 0 ? true : false;
        Chk_DowntimeReport.Checked = (m_wdlgCls.GetReportOptions() & TaskInfo.ReportOptions.DownTime) != 0 ? true : false;
        m_wdlgCls.LoadEntryState();
        // Share needs no case because it is the designer's default choice.
        switch (m_wdlgCls.GetServerType())
        {
            case TaskInfo.ServerType.Windows:
                Btn_Windows.Checked = true;
                Btn_AdvSettings.Enabled = true;
                break;
            case TaskInfo.ServerType.NetApp:
                Btn_NetApp.Checked = true;
                break;
        }

    }

    /// <summary>
    /// Opens a browse window for selecting a network location.
    /// </summary>
    private void Btn_Browse_Click(object sender, EventArgs e)
    {
        try
        {
            folderBrowse.Title = BrowseTexts.BrowseTitle();
            folderBrowse.Flags = PrivaLio.BrowseFlags.BIF_RETURNONLYFSDIRS;
            bool bRet = (folderBrowse.ShowDialog(this, PrivaLio.CsIdl.Network) == DialogResult.OK);
            if (bRet == true)
            {
                // Some network locations, such as a server itself, have no file-system path. The
                // display name is used for them instead.
                if (string.IsNullOrEmpty(folderBrowse.DirectoryPath) == true)
                {
                    Txt_Unc.Text = folderBrowse.DisplayName;
                }
                else
                    Txt_Unc.Text = folderBrowse.DirectoryPath;
            }
        }
        catch (Exception)
        {
            // A failed browse clears the field, so a partly set or stale value cannot be
            // submitted.
            Txt_Unc.Text = string.Empty;
        }
    }

    /// <summary>
    /// Sets the indents for the H Lines. 
    /// </summary>		
    private void SetHLineIndents()
    {
        int indent = 16;
        hline2.SetRightIndent(indent);
        hline1.SetRightIndent(indent);
    }

    #endregion

    #region Dispose

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (components != null)
            {
                components.Dispose();
            }
            // The model owns the storage-device settings object, so disposing the form disposes
            // both.
            if (m_wdlgCls != null)
            {
                m_wdlgCls.Dispose();
            }
        }
        base.Dispose(disposing);
    }

    #endregion

    /// <summary>
    /// Constructs the gui for the windows server dialog and its members.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NetAppPathForm));
        this.Btn_Cancel = new System.Windows.Forms.Button();
        this.Btn_OK = new System.Windows.Forms.Button();
        this.Btn_AdvSettings = new System.Windows.Forms.Button();
        this.Lab_Report = new System.Windows.Forms.Label();
        this.Btn_Windows = new System.Windows.Forms.RadioButton();
        this.Btn_Share = new System.Windows.Forms.RadioButton();
        this.Chk_DowntimeReport = new System.Windows.Forms.CheckBox();
        this.Lab_SharePoint = new System.Windows.Forms.Label();
        this.Chk_Disk = new System.Windows.Forms.CheckBox();
        this.Chk_Settings = new System.Windows.Forms.CheckBox();
        this.Chk_Security = new System.Windows.Forms.CheckBox();
        this.Lab_UncPath = new System.Windows.Forms.Label();
        this.Lab_Options = new System.Windows.Forms.Label();
        this.Txt_Unc = new System.Windows.Forms.TextBox();
        this.Lab_Common = new System.Windows.Forms.Label();
        this.Btn_Browse = new System.Windows.Forms.Button();
        this.Btn_NetApp = new System.Windows.Forms.RadioButton();
        this.picture = new System.Windows.Forms.PictureBox();
        this.hline1 = new PrivaLio.HLine();
        this.hline2 = new PrivaLio.HLine();
        this.folderBrowse = new PrivaLio.FolderBrowser();
        ((System.ComponentModel.ISupportInitialize)(this.picture)).BeginInit();
        this.SuspendLayout();
        // 
        // Btn_Cancel
        // 
        this.Btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        resources.ApplyResources(this.Btn_Cancel, "Btn_Cancel");
        this.Btn_Cancel.Name = "Btn_Cancel";
        this.Btn_Cancel.UseVisualStyleBackColor = true;
        // 
        // Btn_OK
        // 
        resources.ApplyResources(this.Btn_OK, "Btn_OK");
        this.Btn_OK.Name = "Btn_OK";
        this.Btn_OK.UseVisualStyleBackColor = true;
        this.Btn_OK.Click += new System.EventHandler(this.Btn_OK_Click);
        // 
        // Btn_AdvSettings
        // 
        resources.ApplyResources(this.Btn_AdvSettings, "Btn_AdvSettings");
        this.Btn_AdvSettings.Name = "Btn_AdvSettings";
        this.Btn_AdvSettings.UseVisualStyleBackColor = true;
        this.Btn_AdvSettings.Click += new System.EventHandler(this.Btn_AdvSettings_Click);
        // 
        // Lab_Report
        // 
        resources.ApplyResources(this.Lab_Report, "Lab_Report");
        this.Lab_Report.Name = "Lab_Report";
        // 
        // Btn_Windows
        // 
        resources.ApplyResources(this.Btn_Windows, "Btn_Windows");
        this.Btn_Windows.Name = "Btn_Windows";
        this.Btn_Windows.UseVisualStyleBackColor = true;
        this.Btn_Windows.CheckedChanged += new System.EventHandler(this.Btn_WindowsCheckedChanged);
        this.Btn_Windows.Click += new System.EventHandler(this.Btn_WindowsCheckedChanged);
        // 
        // Btn_Share
        // 
        resources.ApplyResources(this.Btn_Share, "Btn_Share");
        this.Btn_Share.Checked = true;
        this.Btn_Share.Name = "Btn_Share";
        this.Btn_Share.TabStop = true;
        this.Btn_Share.UseVisualStyleBackColor = true;
        this.Btn_Share.CheckedChanged += new System.EventHandler(this.Btn_ShareCheckedChanged);
        this.Btn_Share.Click += new System.EventHandler(this.Btn_ShareCheckedChanged);
        // 
        // Chk_DowntimeReport
        // 
        resources.ApplyResources(this.Chk_DowntimeReport, "Chk_DowntimeReport");
        this.Chk_DowntimeReport.Name = "Chk_DowntimeReport";
        this.Chk_DowntimeReport.UseVisualStyleBackColor = true;
        this.Chk_DowntimeReport.Click += new System.EventHandler(this.Chk_DownTimeClick);
        // 
        // Lab_SharePoint
        // 
        resources.ApplyResources(this.Lab_SharePoint, "Lab_SharePoint");
        this.Lab_SharePoint.Name = "Lab_SharePoint";
        // 
        // Chk_Disk
        // 
        resources.ApplyResources(this.Chk_Disk, "Chk_Disk");
        this.Chk_Disk.Name = "Chk_Disk";
        this.Chk_Disk.UseVisualStyleBackColor = true;
        this.Chk_Disk.Click += new System.EventHandler(this.Chk_DownloadSecClick);
        // 
        // Chk_Settings
        // 
        resources.ApplyResources(this.Chk_Settings, "Chk_Settings");
        this.Chk_Settings.Name = "Chk_Settings";
        this.Chk_Settings.UseVisualStyleBackColor = true;
        this.Chk_Settings.Click += new System.EventHandler(this.Chk_AllAttribucteClick);
        // 
        // Chk_Security
        // 
        resources.ApplyResources(this.Chk_Security, "Chk_Security");
        this.Chk_Security.Checked = true;
        this.Chk_Security.CheckState = System.Windows.Forms.CheckState.Checked;
        this.Chk_Security.Name = "Chk_Security";
        this.Chk_Security.UseVisualStyleBackColor = true;
        this.Chk_Security.CheckedChanged += new System.EventHandler(this.Chk_RequiredClick);
        this.Chk_Security.Click += new System.EventHandler(this.Chk_RequiredClick);
        // 
        // Lab_UncPath
        // 
        resources.ApplyResources(this.Lab_UncPath, "Lab_UncPath");
        this.Lab_UncPath.Name = "Lab_UncPath";
        // 
        // Lab_Options
        // 
        resources.ApplyResources(this.Lab_Options, "Lab_Options");
        this.Lab_Options.Name = "Lab_Options";
        // 
        // Txt_Unc
        // 
        resources.ApplyResources(this.Txt_Unc, "Txt_Unc");
        this.Txt_Unc.Name = "Txt_Unc";
        // 
        // Lab_Common
        // 
        resources.ApplyResources(this.Lab_Common, "Lab_Common");
        this.Lab_Common.Name = "Lab_Common";
        // 
        // Btn_Browse
        // 
        resources.ApplyResources(this.Btn_Browse, "Btn_Browse");
        this.Btn_Browse.Name = "Btn_Browse";
        this.Btn_Browse.UseVisualStyleBackColor = true;
        this.Btn_Browse.Click += new System.EventHandler(this.Btn_Browse_Click);
        // 
        // Btn_NetApp
        // 
        resources.ApplyResources(this.Btn_NetApp, "Btn_NetApp");
        this.Btn_NetApp.Name = "Btn_NetApp";
        this.Btn_NetApp.TabStop = true;
        this.Btn_NetApp.UseVisualStyleBackColor = true;
        this.Btn_NetApp.CheckedChanged += new System.EventHandler(this.Btn_NetAppCheckedChanged);
        // 
        // picture
        // 
        this.picture.Image = FSCRLib.Properties.Resources.FileServers_32.ToBitmap();
        resources.ApplyResources(this.picture, "picture");
        this.picture.Name = "picture";
        this.picture.TabStop = false;
        // 
        // hline1
        // 
        resources.ApplyResources(this.hline1, "hline1");
        this.hline1.Name = "hline1";
        this.hline1.TabStop = false;
        // 
        // hline2
        // 
        resources.ApplyResources(this.hline2, "hline2");
        this.hline2.Name = "hline2";
        this.hline2.TabStop = false;
        // 
        // WindowsServerDlg
        // 
        this.AcceptButton = this.Btn_OK;
        resources.ApplyResources(this, "$this");
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.Btn_Cancel;
        this.Controls.Add(this.picture);
        this.Controls.Add(this.Btn_NetApp);
        this.Controls.Add(this.hline1);
        this.Controls.Add(this.hline2);
        this.Controls.Add(this.Btn_Browse);
        this.Controls.Add(this.Btn_AdvSettings);
        this.Controls.Add(this.Lab_Report);
        this.Controls.Add(this.Btn_Windows);
        this.Controls.Add(this.Btn_Share);
        this.Controls.Add(this.Chk_DowntimeReport);
        this.Controls.Add(this.Lab_SharePoint);
        this.Controls.Add(this.Chk_Disk);
        this.Controls.Add(this.Chk_Settings);
        this.Controls.Add(this.Chk_Security);
        this.Controls.Add(this.Lab_UncPath);
        this.Controls.Add(this.Lab_Options);
        this.Controls.Add(this.Txt_Unc);
        this.Controls.Add(this.Lab_Common);
        this.Controls.Add(this.Btn_Cancel);
        this.Controls.Add(this.Btn_OK);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "WindowsServerDlg";
        this.ShowInTaskbar = false;
        this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
        ((System.ComponentModel.ISupportInitialize)(this.picture)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }

}
