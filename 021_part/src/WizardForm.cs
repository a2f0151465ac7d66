/*
 * Hosts a sequence of wizard pages in one dialog, showing one page at a time inside a frame panel
 * and driving the Back, Next, Done and Cancel buttons. Pages are kept in a list reached through
 * GetPages; on load the form sizes every page to the largest one and shows the first. Navigation
 * picks the name of a neighbouring page, lets the current page's hook cancel or change that name,
 * then activates the page by name, and the page itself may still refuse activation. UpdateButtons
 * sets which buttons work, and many public fields hold settings and results beside the tasks given
 * to the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Ellavan.ADA.Common;
using PrivaLio.GPO;
using Ellavan.ADA.Common.Audit;
using Ellavan.ADA.Common.Exchange2010;
using AALChecker = Ellavan.ADA.Common.Exchange2010.AALChecker;

public sealed class WizardForm : Form
{
    /// <summary>
    /// Exposed only through GetCurrentTask and SetCurrentTask; this class never reads it itself.
    /// </summary>
    private CTaskInfo m_runningTask;

    private CTaskInfo m_stoppingTask;

    /// <summary>
    /// The page now shown; null until a page is first activated, and restored to the earlier page
    /// when activation is cancelled.
    /// </summary>
    private WizardPage2 m_currentTUIControl;

    private System.Windows.Forms.Panel pnlButtons;

    private System.Windows.Forms.Button btnDone;

    private System.Windows.Forms.Button btnNext;

    private System.Windows.Forms.Button btnBack;

    private System.Windows.Forms.Button btnCancel;

    private FixedHeightControl pnlSpacer;

    private System.Windows.Forms.Panel pnlFrameHolder;

    private System.Windows.Forms.PictureBox pnlImage;

    /// <summary>
    /// With bRevert false, GetSystemMenu returns the window menu handle that EnableMenuItem then
    /// changes.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

    [DllImport("user32.dll")]
    private static extern int EnableMenuItem(IntPtr hMenu, int wIDEnableItem, int wEnable);

    /// <summary>
    /// Read and written only through GetStatusText and SetStatusText.
    /// </summary>
    string LastConfigurationErrorTrace = string.Empty;

    private List<DomainControllerAuditData> m_DomainControllerAuditData = new List<DomainControllerAuditData>();

    /// <summary>
    /// Reached through GetAuditDataBackup and SetAuditDataBackup, not through a method named after
    /// the field.
    /// </summary>
    private List<DomainControllerAuditData> m_DomainControllerAuditDataPermissionError = new List<DomainControllerAuditData>();

    List<CTaskInfo> m_tasksAfterConfigure = new List<CTaskInfo>();

    /// <summary>
    /// The page list; GetPages returns this same list rather than a copy, so pages added through it
    /// are what Load and navigation use.
    /// </summary>
    private IList<WizardPage2> m_TaskUIControls = new List<WizardPage2>();

    /// <summary>
    /// Starts true and is reached through GetAllowNext and SetAllowNext.
    /// </summary>
    private bool m_ContinueOnError = true;

    /// <summary>
    /// Public settings and results start as false, empty strings, empty collections or null, and
    /// can be read or set directly by code holding the form.
    /// </summary>
    public bool SkipDomainCheck = false;
    public bool ReadOnlyMode = false;
    public string PolicyName = string.Empty;
    public string PolicyDescription = string.Empty;
    public string PolicyOwner = string.Empty;
    public System.Collections.ArrayList ExcludedItems = new System.Collections.ArrayList();

    public Policy BasePolicy = null;
    public Dictionary<string, string> TemplateValues = new Dictionary<string, string>();
    public Dictionary<string, PolicyDCTemplateFile> DomainControllerTemplates = null;

    public string ExportPath = string.Empty;
    public string ImportPath = string.Empty;
    public string ReportTitle = string.Empty;
    public System.Collections.ArrayList SelectedItems = new System.Collections.ArrayList();

    public Policy ActivePolicy = null;
    public Dictionary<string, PolicyDCTemplateFile> ActiveTemplates = null;
    public System.Collections.ArrayList WarningList = new System.Collections.ArrayList();
    public System.Collections.ArrayList ErrorList = new System.Collections.ArrayList();
    public Dictionary<string, string> OptionValues = new Dictionary<string, string>();

    public List<AuditLogonEventsData> LogonEvents = new List<AuditLogonEventsData>();
    public List<AuditLogonEventsData> FailedLogonEvents = new List<AuditLogonEventsData>();

    public bool HasLogonAudit = false;
    public List<AuditPolicyResult> PolicyResults = new List<AuditPolicyResult>();
    public List<AuditPolicyResult> ExpectedPolicyResults = new List<AuditPolicyResult>();
    public bool IncludeSecurityLog = false;
    public bool IncludeAuditPolicy = false;
    public bool IncludeLogonEvents = false;
    public bool IncludeDomainControllers = false;
    public bool IsScanComplete = false;
    public AuditOblectLevelSettings ObjectLevelSettings = new AuditOblectLevelSettings();
    public bool IncludeObjectAccess = false;
    public bool IsElevated = false;
    public bool HasErrors = false;
    public List<AuditSecurityEventLogResult> SecurityLogResults = new List<AuditSecurityEventLogResult>();
    public List<DomainControllerData> DomainControllers = new List<DomainControllerData>();
    public List<AuditSecurityEventLogResult> SecurityLogResultsBackup = new List<AuditSecurityEventLogResult>();
    public List<DomainControllerData> DomainControllersBackup = new List<DomainControllerData>();

    public bool IsExchangeEnabled = false;
    public bool IncludeExchangeChecks = false;
    public bool IncludeAalChecks = false;

    public Dictionary<string, List<AALChecker.AALParamConfig>> AalParameterConfigs = new Dictionary<string, List<AALChecker.AALParamConfig>>();
    public bool IsAalEnabled = false;
    public bool IsAdminMode = false;

    public string OutputFolder = string.Empty;
    public string LogFilePath = string.Empty;

    public bool IsRunning = false;
    public bool IsCancelRequested = false;
    public bool IsPaused = false;
    public bool IsSaved = false;
    public bool IsDirty = false;

    // The object-level audit page's scope: the whole container tree or its first level, whether the
    // container holds no objects, and the scope and include data it is checked against.
    public bool CheckContainerRecoursive = false;
    public bool IsEmptyContainer = false;
    public string ADChangesIsAvailable = string.Empty;
    public string WatchForAGPMObjects = string.Empty;
    public string AlertsSettings = string.Empty;
    public string ComputerSettings = string.Empty;

    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// The pages to show must be in the list returned by GetPages before the form loads, because
    /// Load only lays out and shows pages that are already there.
    /// </summary>
    public WizardForm(IEnumerable<CTaskInfo> tasks, string configureType, bool isValidating)
    {
        InitializeComponent();
        pnlImage.Image = (Image)LocalizedResources.ku();

        // Both values go into static fields, so they are shared by every WizardForm and replaced
        // by each new one.
        WizardForm.StartupTitle = configureType;
        WizardForm.StartMinimized = isValidating;
        // The tasks are copied into the form's own list, so changes to the passed sequence later
        // do not affect it.
        m_tasksAfterConfigure.AddRange(tasks);
    }

    public static string StartupTitle = string.Empty;

    public static bool StartMinimized = false;

    public CTaskInfo GetCurrentTask()
    {
        CTaskInfo result = m_runningTask;
        return result;
    }

    public void SetCurrentTask(CTaskInfo value)
    {
        m_runningTask = value;
    }

    public CTaskInfo GetPendingTask()
    {
        CTaskInfo result = m_stoppingTask;
        return result;
    }

    public void SetPendingTask(CTaskInfo value)
    {
        m_stoppingTask = value;
    }

    public IList<CTaskInfo> GetTasks()
    {
        IList<CTaskInfo> result = m_tasksAfterConfigure;
        return result;
    }

    public string GetStatusText()
    {
        string result = LastConfigurationErrorTrace;
        return result;
    }

    public void SetStatusText(string value)
    {
        LastConfigurationErrorTrace = value;
    }

    public List<DomainControllerAuditData> GetAuditData()
    {
        List<DomainControllerAuditData> result = m_DomainControllerAuditData;
        return result;
    }

    public void SetAuditData(List<DomainControllerAuditData> value)
    {
        m_DomainControllerAuditData = value;
    }

    public List<DomainControllerAuditData> GetAuditDataBackup()
    {
        List<DomainControllerAuditData> result = m_DomainControllerAuditDataPermissionError;
        return result;
    }

    public void SetAuditDataBackup(List<DomainControllerAuditData> value)
    {
        m_DomainControllerAuditDataPermissionError = value;
    }

    public IList<WizardPage2> GetPages()
    {
        IList<WizardPage2> result = m_TaskUIControls;
        return result;
    }

    public bool GetAllowNext()
    {
        bool result = m_ContinueOnError;
        return result;
    }

    public void SetAllowNext(bool value)
    {
        m_ContinueOnError = value;
    }

    /// <summary>
    /// The status value is used directly as a page index: a status whose integer value is 2 shows
    /// the third page, and with only two pages it throws ArgumentOutOfRangeException.
    /// </summary>
    public void ApplyAction(OperationStatus status)
    {
        LoadTUIFrame((int)status);
    }

    public void UpdateButtons(PageState state)
    {
        btnBack.Enabled = (state & PageState.Back) != 0;
        btnCancel.Enabled = (state & PageState.Cancel) != 0;

        // Done and Next sit at the same position, so only one is shown at a time; AcceptButton
        // follows the visible one so Enter triggers it.
        if ((state & PageState.Finish) != 0)
        {
            btnDone.Visible = true;
            btnDone.Enabled = true;
            btnNext.Visible = false;
            btnNext.Enabled = false;
            AcceptButton = btnDone;
        }
        else
        {
            btnDone.Visible = false;
            btnDone.Enabled = false;
            btnNext.Visible = true;
            btnNext.Enabled = (state & PageState.Next) != 0;
            AcceptButton = btnNext;
        }
    }

    public void DisableCloseButton()
    {
        // Differs from EnableCloseButton only in the last argument, 1 here and 0 there; the handle
        // must exist, which reading Handle ensures.
        EnableMenuItem(GetSystemMenu(this.Handle, false), 61536, 1);
    }

    public void EnableCloseButton()
    {
        EnableMenuItem(GetSystemMenu(this.Handle, false), 61536, 0);
    }

    private void WizardForm_Load(object sender, EventArgs e)
    {
        // With no pages there is nothing to size or show, so only the buttons are set.
        if (m_TaskUIControls.Count > 0)
        {
            UpdateLayout();
            LoadTUIFrame(0);
        }
        else
            UpdateButtons(PageState.None);
    }

    private void LoadTUIFrame(int index)
    {
        // Guards both ApplyAction and the first page shown on load against indexes outside the
        // page list.
        if (index < 0 || index >= m_TaskUIControls.Count)
        {
            throw new ArgumentOutOfRangeException(StringLookup.fi(2068682708));
        }

        LoadTUIFrame(m_TaskUIControls[index]);
    }

    private void LoadTUIFrame(WizardPage2 page)
    {
        WizardPage2 previousControl = m_currentTUIControl;

        // A page is added to the frame panel the first time it is shown and kept there afterwards;
        // later calls only change visibility.
        if (!pnlFrameHolder.Controls.Contains(page))
        {
            pnlFrameHolder.Controls.Add(page);
        }

        page.Visible = true;
        m_currentTUIControl = page;

        // The page is made current before OnSetActive so it runs as the shown page; if it sets
        // Cancel, it is hidden again and the earlier page stays current.
        CancelEventArgs cancelEventArgs = new CancelEventArgs();
        page.OnSetActive(cancelEventArgs);
        if (cancelEventArgs.Cancel)
        {
            page.Visible = false;
            m_currentTUIControl = previousControl;
        }

        // Hides every listed page except the one that ended up current, whether the new page or
        // the restored one.
        foreach (WizardPage2 control in m_TaskUIControls)
        {
            if (!object.ReferenceEquals(control, m_currentTUIControl))
            {
                control.Visible = false;
            }
        }
    }

    private void LoadTUIFrame(string name)
    {
        // Looks pages up by their Name; with duplicate names the first in the list wins, and a
        // missing name throws.
        WizardPage2 page = GetPageByName(name);
        if (page == null)
        {
            throw new Exception(string.Format(LocalizedStrings.GetMessage51(), name));
        }

        LoadTUIFrame(page);
    }

    private void UpdateLayout()
    {
        // Width starts at the button panel's width so pages are never narrower than the buttons;
        // height starts at zero.
        Size pageSize = new Size(pnlButtons.Width, 0);

        foreach (WizardPage2 page in m_TaskUIControls)
        {
            if (page.Width > pageSize.Width)
            {
                pageSize.Width = page.Width;
            }

            if (page.Height > pageSize.Height)
            {
                pageSize.Height = page.Height;
            }
        }

        // Example: pages of 400x300 and 520x280 with a 497-wide button panel both become 520x300.
        foreach (WizardPage2 page in m_TaskUIControls)
        {
            page.Size = pageSize;
        }

        // The form's extra size beyond the frame panel is kept, so the form grows or shrinks by
        // exactly the change in page size.
        Size border = Size - pnlFrameHolder.Size;
        Size = pageSize + border;
    }

    private void btnNext_Click(object sender, EventArgs e)
    {
        // The target page name is worked out first, then the current page's hook may set Cancel or
        // change the name before the form navigates.
        TextCancelEventArgs args = SwitchFrame(1);
        m_currentTUIControl.OnBack(args);
        NavigateTo(args);
    }

    /// <summary>
    /// Compares by reference; returns -1 when no page is current or the current page is not in the
    /// list.
    /// </summary>
    private int GetTUIControlIndex()
    {
        WizardPage2 tUIControl = GetTUIControl();
        int num = 0;
        while (num < m_TaskUIControls.Count)
        {
            if (object.ReferenceEquals(tUIControl, m_TaskUIControls[num]))
            {
                return num;
            }
            num++;
        }
        return -1;
    }

    private WizardPage2 GetTUIControl()
    {
        WizardPage2 result = m_currentTUIControl;
        return result;
    }

    private WizardPage2 GetPageByName(string name)
    {
        foreach (WizardPage2 page in m_TaskUIControls)
        {
            if (page.Name == name)
            {
                return page;
            }
        }

        return null;
    }

    private TextCancelEventArgs SwitchFrame(int relativeDistance)
    {
        int index = GetTUIControlIndex();
        // A target outside the list falls back to the current index, so Next on the last of three
        // pages (2 + 1 = 3) names the last page again.
        int targetIndex = index + relativeDistance;
        if (targetIndex < 0 || targetIndex >= m_TaskUIControls.Count)
        {
            targetIndex = index;
        }

        WizardPage2 page = m_TaskUIControls[targetIndex];
        // Cancel starts false, so navigation goes ahead unless a page hook sets it.
        TextCancelEventArgs args = new TextCancelEventArgs();
        args.SetText(page.Name);
        args.Cancel = false;
        return args;
    }

    private void NavigateTo(TextCancelEventArgs args)
    {
        // Navigates by the text, not by index, so a hook that rewrites the name sends the wizard
        // to a different page.
        if (!args.Cancel)
        {
            LoadTUIFrame(args.GetText());
        }
    }

    private void btnBack_Click(object sender, EventArgs e)
    {
        // Same order as Next with a step of -1: a hook on the current page sees the args before
        // NavigateTo acts on them.
        TextCancelEventArgs args = SwitchFrame(-1);
        m_currentTUIControl.OnNext(args);
        NavigateTo(args);
    }

    /// <summary>
    /// Done and Cancel both simply close the form; neither sets a dialog result here.
    /// </summary>
    private void btnDone_Click(object sender, EventArgs e)
    {
        Close();
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        Close();
    }

    private void WizardForm_FormClosing(object sender, FormClosingEventArgs e)
    {
    }

    /// <summary>
    /// Passes the args to the current page, so a page must be shown first or this throws
    /// NullReferenceException.
    /// </summary>
    protected void ForwardClosing(CancelEventArgs e)
    {
        m_currentTUIControl.OnHelp(e);
    }

    protected override void Dispose(bool disposing)
    {
        // Disposes designer-owned components; the pages and controls are disposed through the base
        // Form.
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout: the frame panel fills the top 497x316, the spacer and button panel sit
    /// below it, and Done and Next share one spot.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardForm));
        this.pnlButtons = new System.Windows.Forms.Panel();
        this.btnDone = new System.Windows.Forms.Button();
        this.btnNext = new System.Windows.Forms.Button();
        this.btnBack = new System.Windows.Forms.Button();
        this.btnCancel = new System.Windows.Forms.Button();
        this.pnlFrameHolder = new System.Windows.Forms.Panel();
        this.pnlImage = new System.Windows.Forms.PictureBox();
        this.pnlSpacer = new FixedHeightControl();
        this.pnlButtons.SuspendLayout();
        this.pnlFrameHolder.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.pnlImage)).BeginInit();
        this.SuspendLayout();
        // 
        // pnlButtons
        // 
        this.pnlButtons.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.pnlButtons.Controls.Add(this.btnDone);
        this.pnlButtons.Controls.Add(this.btnNext);
        this.pnlButtons.Controls.Add(this.btnBack);
        this.pnlButtons.Controls.Add(this.btnCancel);
        this.pnlButtons.Location = new System.Drawing.Point(0, 315);
        this.pnlButtons.Name = "pnlButtons";
        this.pnlButtons.Size = new System.Drawing.Size(497, 40);
        this.pnlButtons.TabIndex = 0;
        // 
        // btnDone
        // 
        this.btnDone.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.btnDone.Location = new System.Drawing.Point(315, 7);
        this.btnDone.Name = "btnDone";
        this.btnDone.Size = new System.Drawing.Size(75, 23);
        this.btnDone.TabIndex = 1;
        this.btnDone.Text = "Done";
        this.btnDone.UseVisualStyleBackColor = true;
        this.btnDone.Click += new System.EventHandler(this.btnDone_Click);
        // 
        // btnNext
        // 
        this.btnNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.btnNext.Location = new System.Drawing.Point(315, 7);
        this.btnNext.Name = "btnNext";
        this.btnNext.Size = new System.Drawing.Size(75, 23);
        this.btnNext.TabIndex = 0;
        this.btnNext.Text = "Ne&xt";
        this.btnNext.UseVisualStyleBackColor = true;
        this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
        // 
        // btnBack
        // 
        this.btnBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.btnBack.Location = new System.Drawing.Point(234, 7);
        this.btnBack.Name = "btnBack";
        this.btnBack.Size = new System.Drawing.Size(75, 23);
        this.btnBack.TabIndex = 3;
        this.btnBack.Text = "&Back";
        this.btnBack.UseVisualStyleBackColor = true;
        this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
        // 
        // btnCancel
        // 
        this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.btnCancel.Location = new System.Drawing.Point(411, 7);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 2;
        this.btnCancel.Text = "&Cancel";
        this.btnCancel.UseVisualStyleBackColor = true;
        this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
        // 
        // pnlFrameHolder
        // 
        this.pnlFrameHolder.Controls.Add(this.pnlImage);
        this.pnlFrameHolder.Location = new System.Drawing.Point(0, 0);
        this.pnlFrameHolder.Name = "pnlFrameHolder";
        this.pnlFrameHolder.Size = new System.Drawing.Size(497, 316);
        this.pnlFrameHolder.TabIndex = 2;
        // 
        // pnlImage
        // 
        this.pnlImage.BackColor = System.Drawing.SystemColors.Control;
        this.pnlImage.Image = ((System.Drawing.Image)(LocalizedResources.ku()));
        this.pnlImage.Location = new System.Drawing.Point(0, 0);
        this.pnlImage.Margin = new System.Windows.Forms.Padding(0);
        this.pnlImage.Name = "pnlImage";
        this.pnlImage.Size = new System.Drawing.Size(166, 315);
        this.pnlImage.TabIndex = 43;
        this.pnlImage.TabStop = false;
        // 
        // pnlSpacer
        // 
        this.pnlSpacer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.pnlSpacer.Location = new System.Drawing.Point(0, 314);
        this.pnlSpacer.Name = "pnlSpacer";
        this.pnlSpacer.Size = new System.Drawing.Size(486, 2);
        this.pnlSpacer.TabIndex = 1;
        this.pnlSpacer.SetTabStop(false);
        // 
        // WizardForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BackColor = System.Drawing.SystemColors.Control;
        this.ClientSize = new System.Drawing.Size(497, 355);
        this.Controls.Add(this.pnlSpacer);
        this.Controls.Add(this.pnlButtons);
        this.Controls.Add(this.pnlFrameHolder);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "WizardForm";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "Ellavan Auditor";
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WizardForm_FormClosing);
        this.Load += new System.EventHandler(this.WizardForm_Load);
        this.pnlButtons.ResumeLayout(false);
        this.pnlFrameHolder.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.pnlImage)).EndInit();
        this.ResumeLayout(false);
    }
}
