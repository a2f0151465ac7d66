/*
 * Wizard page for object-level audit settings. Activating the page resets its flags and the
 * wizard's ObjectLevelSettings; button3 checks the current settings and, on failure, enables
 * button2, which applies settings automatically. Both buttons put the wizard into an error state
 * when AuditClass reports an exception, and OnBack reads the flags before cancelling.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Audit;

public sealed class ObjectLevelAuditForm : ComponentHost2
{
    Label label1 = null;

    Label label2 = null;

    Label lb_RestartType;

    Button button2 = null;
    Button button3 = null;

    private Label label3;

    /// <summary>
    /// Holds the result of the last check or apply.
    /// </summary>
    bool bStarted = false;

    /// <summary>
    /// True once button2 has been clicked, whatever its outcome.
    /// </summary>
    bool bChanged = false;

    /// <summary>
    /// True once button3 has been clicked.
    /// </summary>
    bool bSessionContinue = false;

    public ObjectLevelAuditForm()
    {
        InitializeComponent();
    }

    private void OnSetActive(object sender, System.ComponentModel.CancelEventArgs e)
    {
        try
        {
            bChanged = false;
            bSessionContinue = false;
            bStarted = false;
            lb_RestartType.Text = LocalizedStrings.GetMessage102();
            GetParentWizard().ObjectLevelSettings = new AuditOblectLevelSettings();
            button2.Enabled = false;
            NavigateTo(PageState.Active);
        }
        catch (Exception)
        {
        }
    }

    private void OnBack(object sender, TextCancelEventArgs e)
    {
        // IncludeObjectAccess is set when no button was clicked, or when only a check ran and
        // found the settings not in place; after an apply it is left unchanged. Every branch
        // requests cancel and leaves the page.
        if (!bSessionContinue && !bChanged)
        {
            GetParentWizard().IncludeObjectAccess = true;
            GetParentWizard().IsCancelRequested = true;
            NavigateTo(PageState.None);
        }
        else if (bSessionContinue && !bChanged)
        {
            if (!bStarted)
                GetParentWizard().IncludeObjectAccess = true;
            GetParentWizard().IsCancelRequested = true;
            NavigateTo(PageState.None);
        }
        else
        {
            NavigateTo(PageState.None);
            GetParentWizard().IsCancelRequested = true;
        }
    }

    #region Cleanup

    System.ComponentModel.IContainer components = null;
    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
    #endregion
    private void InitializeComponent()
    {
        var resources = new System.ComponentModel.ComponentResourceManager(typeof(ObjectLevelAuditForm));
        this.label1 = new System.Windows.Forms.Label();
        this.label2 = new System.Windows.Forms.Label();
        this.lb_RestartType = new System.Windows.Forms.Label();
        this.button2 = new System.Windows.Forms.Button();
        this.button3 = new System.Windows.Forms.Button();
        this.label3 = new System.Windows.Forms.Label();
        this.SuspendLayout();
        // 
        // label1
        // 
        resources.ApplyResources(this.label1, "label1");
        this.label1.Name = "label1";
        // 
        // label2
        // 
        resources.ApplyResources(this.label2, "label2");
        this.label2.Name = "label2";
        this.label2.Tag = LocalizedStrings.GetMessage93();
        // 
        // lb_RestartType
        // 
        resources.ApplyResources(this.lb_RestartType, "lb_RestartType");
        this.lb_RestartType.Name = "lb_RestartType";
        // 
        // button2
        // 
        resources.ApplyResources(this.button2, "button2");
        this.button2.Name = "button2";
        this.button2.UseVisualStyleBackColor = true;
        this.button2.Click += new System.EventHandler((o, e) =>
        {
            bChanged = true;
            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            
            bool result = false;

            result = AuditClass.AutoSetObjectLevelAuditSettings(GetParentWizard().CheckContainerRecoursive, GetParentWizard().ADChangesIsAvailable,
                GetParentWizard().WatchForAGPMObjects, GetParentWizard().ObjectLevelSettings,
                GetParentWizard().AlertsSettings, GetParentWizard().ComputerSettings);
            if (result == true)
            {
                if ((!GetParentWizard().CheckContainerRecoursive && GetParentWizard().IsEmptyContainer)
                    || GetParentWizard().CheckContainerRecoursive)
                    MessageBox.Show(this, LocalizedResources.mb(), LocalizedStrings.GetMessage68(), MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);

                if (!GetParentWizard().CheckContainerRecoursive && !GetParentWizard().IsEmptyContainer)
                    MessageBox.Show(this, LocalizedResources.ly(), LocalizedStrings.GetMessage68(), MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                bStarted = true;
                GetParentWizard().HasLogonAudit = true;
                button2.Enabled = false;
            }
            else
            {
                bStarted = false;
                GetParentWizard().HasLogonAudit = false;
                if (AuditClass.IsException == true)
                {
                    GetParentWizard().SetAllowNext(false);
                    GetParentWizard().HasLogonAudit = false;
                    GetParentWizard().IncludeAuditPolicy = false;
                    GetParentWizard().IsAdminMode = true;
                    GetParentWizard().OutputFolder = AuditClass.ExMessage;
                    GetParentWizard().LogFilePath = "Warning!!!";
                    NavigateTo(PageState.None);
                    GetParentWizard().ApplyAction(OperationStatus.Error);
                }
                else
                {
                    if (string.IsNullOrEmpty(AuditClass.ExMessage) == false)
                        MessageBox.Show(this, AuditClass.ExMessage, LocalizedStrings.GetMessage68(), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    bStarted = false;
                    GetParentWizard().HasLogonAudit = false;
                    button2.Enabled = false;
                }
            }
            Cursor.Current = oldCursor;
        });
        // 
        // button3
        // 
        resources.ApplyResources(this.button3, "button3");
        this.button3.Name = "button3";
        this.button3.UseVisualStyleBackColor = true;
        this.button3.Click += new System.EventHandler((o, e) =>
        {
            bSessionContinue = true;
            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            bool result = false;
            result = AuditClass.CheckObjectLevelAuditSettings(GetParentWizard().IsEmptyContainer, GetParentWizard().CheckContainerRecoursive, GetParentWizard().ADChangesIsAvailable,
                GetParentWizard().WatchForAGPMObjects, GetParentWizard().ObjectLevelSettings,
                GetParentWizard().AlertsSettings, GetParentWizard().ComputerSettings);
            bStarted = result;
            if (result == false)
            {
                if (AuditClass.IsException == false)
                {
                    button2.Enabled = true;
                    var objec = new AuditReportForm(GetParentWizard().ObjectLevelSettings, GetParentWizard().CheckContainerRecoursive, GetParentWizard().WatchForAGPMObjects, GetParentWizard().ADChangesIsAvailable, LocalizedResources.tr());
                    objec.ShowDialog(this);
                }
                else
                {
                    GetParentWizard().SetAllowNext(false);
                    GetParentWizard().HasLogonAudit = false;
                    GetParentWizard().IncludeAuditPolicy = false;
                    GetParentWizard().IsAdminMode = true;
                    GetParentWizard().OutputFolder = AuditClass.ExMessage;
                    GetParentWizard().LogFilePath = "Warning!!!";
                    NavigateTo(PageState.None);
                    GetParentWizard().ApplyAction(OperationStatus.Error);
                }
            }
            else
            {
                if((!GetParentWizard().CheckContainerRecoursive && GetParentWizard().IsEmptyContainer) || GetParentWizard().CheckContainerRecoursive)
                    MessageBox.Show(this, LocalizedResources.mg(), LocalizedStrings.GetMessage68(), MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);

                if(!GetParentWizard().CheckContainerRecoursive && !GetParentWizard().IsEmptyContainer)
                    MessageBox.Show(this, LocalizedResources.mj(), LocalizedStrings.GetMessage68(), MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);

                GetParentWizard().HasLogonAudit = true;
            }
            Cursor.Current = oldCursor;
        });
        // 
        // label3
        // 
        resources.ApplyResources(this.label3, "label3");
        this.label3.Name = "label3";
        this.label3.Tag = LocalizedResources.sr();
        // 
        // ObjectLevelAuditForm
        // 
        resources.ApplyResources(this, "$this");
        this.Controls.Add(this.label3);
        this.Controls.Add(this.button3);
        this.Controls.Add(this.button2);
        this.Controls.Add(this.lb_RestartType);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.label1);
        this.Name = "AuditObjectLevelWithoutAlerts";
        AddSetActive(new System.ComponentModel.CancelEventHandler(this.OnSetActive));
        AddBack(new SelectionChangedHandler(this.OnBack));
        this.ResumeLayout(false);
    }
}
