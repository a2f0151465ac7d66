/*
 * Builds a read-only text report inside a fixed dialog, and each constructor picks which report
 * fills the box. One constructor shows a supplied title text, one lists the directory partitions
 * whose object-level audit settings are wrong, and one summarises the audit configuration
 * assistant's outcome per domain controller. Two further fill methods turn per-controller audit
 * policy results and security event log results into text. The close button doubles as the Escape
 * key, and clicked links in the text are launched as processes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using Ellavan.ADA.Common.Audit;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.Exchange2010.AALChecker;
using Ellavan.ADA.Common;

/// <summary>
/// Reports for UI
/// </summary>
public sealed partial class AuditReportForm : Form
{
    #region Data

    /// <summary>
    /// Per-controller audit policy results read by FillInRtfBox; it must be non-null before that
    /// method runs.
    /// </summary>
    private List<AuditPolicyResult> _result = null;
    /// <summary>
    /// Per-controller security event log results read by FillInSecurityEventLogPolicyData; it must
    /// be non-null before that method runs.
    /// </summary>
    private List<AuditSecurityEventLogResult> _securityEventLogResult = null;
    /// <summary>
    /// Partition check outcome read by FillInOblectLevelRTx; only the second constructor sets it.
    /// </summary>
    private AuditOblectLevelSettings _oblectLevel = null;

    /// <summary>
    /// Chooses between the two message layouts in FillInOblectLevelRTx; when false, the scope and
    /// include texts are printed before the partition warnings.
    /// </summary>
    private bool _isAuditCore = false;
    private string _objectsIncludeData = string.Empty;
    private string _objectsScopeData = string.Empty;

    #endregion

    #region Constructors

    /// <summary>
    /// AuditResultForm
    /// </summary>
    /// <param name="result"></param>
    public AuditReportForm(IDisplayNameProvider result, string title)
    {
        // Must run first because it creates richTextBox and btnOk, which every later line here
        // dereferences.
        InitializeComponent();

        Text = title;
        // Pressing Escape clicks btnOk, whose handler closes the form.
        this.CancelButton = this.btnOk;


        // Replaces the default progress text set in InitializeComponent with the provider's title.
        this.richTextBox.Text = result.GetTitle();
        return;
    }


    public AuditReportForm(AuditOblectLevelSettings oblectLevel, bool isAuditCore, string objectsScopeData, string objectsIncludeData, string formtitle)
    {
        InitializeComponent();

        _isAuditCore = isAuditCore;
        _objectsScopeData = objectsScopeData;
        _objectsIncludeData = objectsIncludeData;

        // Fields are all assigned before FillInOblectLevelRTx, which reads them.
        _oblectLevel = oblectLevel;

        Text = formtitle;
        this.CancelButton = this.btnOk;
        FillInOblectLevelRTx();
    }


    /// <summary>
    /// AuditResultForm
    /// </summary>
    /// <param name="result"></param>
    public AuditReportForm(bool isOk, List<ServerCatalog> serversInScope, Dictionary<string, List<AALParamConfig>> deepCheckDictionary, Dictionary<string, string> aalWizardStringDictionary)
    {
        InitializeComponent();

        // Unlike the other constructors, this one sets its own icon and a fixed localized caption
        // instead of taking a title.
        this.Icon = LocalizedResources.GetApplicationIcon();
        this.Text = LocalizedStrings.GetMessage59();
        this.CancelButton = this.btnOk;

        FillInAALWizardRTb(isOk, serversInScope, deepCheckDictionary, aalWizardStringDictionary);
    }
    #endregion

    #region Methods

    /// <summary>
    /// forming report for AAL wizard
    /// </summary>
    /// <param name="isOk"></param>
    /// <param name="serversInScope"></param>
    /// <param name="deepCheckDictionary"></param>
    /// <param name="aalWizardStringDictionary"></param>
    private void FillInAALWizardRTb(bool isOk, List<ServerCatalog> serversInScope, Dictionary<string, List<AALParamConfig>> deepCheckDictionary, Dictionary<string, string> aalWizardStringDictionary)
    {
        // Builds the assistant summary into one string and writes it to the box once. If
        // cancelled, only the cancellation text is shown. If there are no servers in scope, a
        // no-data line is shown. Otherwise there is one formatted block per controller, then the
        // joined deep-check warnings. serversInScope is read only when isOk is true.
        this.richTextBox.Text = string.Empty;

        string result = string.Empty;

        //cancel
        if (!isOk)
        {
            result += LocalizedResources.AuditConfigurationAssistantWasCancelled();
        }
        //no AD or Exchange servers
        else if (serversInScope.Count <= 0)
        {
            result += LocalizedResources.AuditConfigurationAssistantNoData() + Environment.NewLine;
        }
        //fill in deepCheckDictionary
        else
        {
            // Each key is used as the controller name, passed as format argument 0, a newline as
            // argument 1 and the dictionary value as argument 2.
            foreach (KeyValuePair<string, string> serverCatalogKvp in aalWizardStringDictionary)
            {
                string installationDomainController = serverCatalogKvp.Key;
                result += string.Format(LocalizedStrings.GetMessage38(), installationDomainController, Environment.NewLine, serverCatalogKvp.Value);
            }

            AALBaseDataFormatter aalDataFormater = new AALBaseDataFormatter(new AALAuditWizardWarningBuilder());
            // Warnings are separated by newlines but none is added after the last one; an empty
            // warning list adds nothing.
            result += string.Join(Environment.NewLine, aalDataFormater.FormatStringWarnings(deepCheckDictionary).ToArray());
        }

        // Removes a single leading newline so the report does not open with a blank line; for
        // example "\r\nDC1 ..." becomes "DC1 ...". Any further leading newlines stay.
        if (result.StartsWith(Environment.NewLine))
        {
            result = result.Substring(Environment.NewLine.Length);
        }
        // The final note is added on every path, including cancellation, after one newline.
        result = result + Environment.NewLine + LocalizedStrings.GetFinalNote();
        this.richTextBox.Text = result;
        // Forces an immediate repaint so the text shows even if the caller is still busy.
        this.richTextBox.Update();
    }


    private void FillInOblectLevelRTx()
    {
        // The box stays empty when every partition is correct, because the text is written only
        // when flagError is set.
        this.richTextBox.Text = string.Empty;
        bool flagError = false;

        string message = String.Empty;

        // The core layout lists only the failing partitions. The other layout adds context lines
        // first: the scope text before a domain warning, and the include text once before any
        // configuration or schema warning.
        if (_isAuditCore)
        {
            if (!_oblectLevel.IsRightDomainSettings)
            {
                flagError = true;
                message = LocalizedResources.AuditConfigurationAssistantAuditForDomains() + Environment.NewLine;
            }

            if (!_oblectLevel.IsRightConfigurationSettings)
            {
                flagError = true;
                message = message + LocalizedResources.AuditConfigurationAssistantConfigDataPartition() + Environment.NewLine;
            }

            if (!_oblectLevel.IsRightSchemaSettings)
            {
                flagError = true;
                message = message + LocalizedResources.AuditConfigurationAssistantConfigSchemaPartition() + Environment.NewLine;
            }
            // The final note is added to the message even when nothing failed, but it is shown
            // only if flagError is true.
            message = message + Environment.NewLine + LocalizedStrings.GetFinalNote();

            if (flagError)
            {
                this.richTextBox.Text = message;
            }
        }
        else
        {
            if (!_oblectLevel.IsRightDomainSettings)
            {
                flagError = true;
                // Plain assignment is enough here because message is still empty at this point.
                message = _objectsScopeData + Environment.NewLine;
                message = message + LocalizedResources.AuditConfigurationAssistantAuditForDomains() + Environment.NewLine;
            }
            // The include text is written once even when both partitions fail. For example, with
            // the domain correct and only the schema wrong, the message is include text, newline,
            // schema warning, newline, blank line, then the final note.
            if (!_oblectLevel.IsRightConfigurationSettings || !_oblectLevel.IsRightSchemaSettings)
            {
                message = message + _objectsIncludeData + Environment.NewLine;
            }

            if (!_oblectLevel.IsRightConfigurationSettings)
            {
                flagError = true;
                message = message + LocalizedResources.AuditConfigurationAssistantConfigDataPartition() + Environment.NewLine;
            }
            if (!_oblectLevel.IsRightSchemaSettings)
            {
                flagError = true;
                message = message + LocalizedResources.AuditConfigurationAssistantConfigSchemaPartition() + Environment.NewLine;
            }
            message = message + Environment.NewLine + LocalizedStrings.GetFinalNote();

            if (flagError)
            {
                this.richTextBox.Text = message;
            }
        }
    }

    /// <summary>
    /// forming report for security event log policy
    /// </summary>
    private void FillInSecurityEventLogPolicyData()
    {
        AuditSecurityEventLogResult curSecurityEventLogResult;
        bool flagError;
        string message;

        // Appends one block per controller. A block whose result was gathered without an exception
        // is shown only if some check failed. A block for a result flagged as an exception is
        // always shown with its error.
        this.richTextBox.Text = String.Empty;

        foreach (AuditSecurityEventLogResult securityEventLogResult in _securityEventLogResult)
        {
            curSecurityEventLogResult = securityEventLogResult;

            flagError = false;
            message = String.Empty;

            if (!curSecurityEventLogResult.IsFlagException)
            {
                message += LocalizedStrings.GetDomainControllerLabel() + curSecurityEventLogResult.DomainController + Environment.NewLine;
                //policy was not found or errors appear
                if (!curSecurityEventLogResult.SecEventLogPolicy.IsFindDCPolicy)
                {
                    if (!flagError)
                    {
                        flagError = true;
                        message = message + curSecurityEventLogResult.SecEventLogPolicy.Error + Environment.NewLine;
                    }
                    message += Environment.NewLine;
                    flagError = true;
                }
                else
                {
                    //if group policy not empty check policy settings
                    if (!curSecurityEventLogResult.SecEventLogPolicy.IsPolicyEmpty)
                    {
                        if (!curSecurityEventLogResult.SecEventLogPolicy.IsPolicySettingsRight)
                        {
                            //check max size
                            if (curSecurityEventLogResult.SecEventLogPolicy.IsExistPolicyLogSizeMax)
                            {
                                if (!curSecurityEventLogResult.SecEventLogPolicy.IsPolicyLogSizeMax)
                                {
                                    flagError = true;
                                    message = message +
                                    String.Format(LocalizedStrings.GetMessage41(),
                                        curSecurityEventLogResult.SecEventLogPolicy.PolicyLogSizeMax, curSecurityEventLogResult.RegistryLogSizeMaxNew) + Environment.NewLine;
                                }
                            }
                            else
                            {
                                if (!curSecurityEventLogResult.IsRegistryLogSizeMax)
                                {

                                    flagError = true;
                                    message = message +
                                    String.Format(LocalizedStrings.GetMessage41(),
                                        curSecurityEventLogResult.RegistryLogSizeMax, curSecurityEventLogResult.RegistryLogSizeMaxNew) + Environment.NewLine;
                                }
                            }

                            //check retention 
                            if (curSecurityEventLogResult.SecEventLogPolicy.IsExistPolicyRetention)
                            {
                                if (!curSecurityEventLogResult.SecEventLogPolicy.IsPolicyRetention)
                                {
                                    flagError = true;
                                    message = message +
                                        LocalizedStrings.GetMessage42() + Environment.NewLine;
                                }
                            }
                            else
                            {
                                if (!curSecurityEventLogResult.IsRegistryRetention)
                                {
                                    flagError = true;
                                    message = message +
                                        LocalizedStrings.GetMessage42() + Environment.NewLine;
                                }
                            }
                            // If IsPolicySettingsRight is false but neither sub-check fails,
                            // flagError stays false and the block is dropped despite this blank
                            // line.
                            message += Environment.NewLine;
                        }
                    }
                    else
                    {
                        // With an empty group policy, only registry values are checked. In this
                        // branch a size failure uses a message without size numbers.
                        if (!curSecurityEventLogResult.IsRegistrySettingsRight)
                        {
                            if (!curSecurityEventLogResult.IsRegistryLogSizeMax)
                            {
                                flagError = true;
                                message = message +
                                LocalizedStrings.GetMessage40() + Environment.NewLine;
                            }

                            if (!curSecurityEventLogResult.IsRegistryRetention)
                            {
                                flagError = true;
                                message = message +
                                    LocalizedStrings.GetMessage42() + Environment.NewLine;
                            }
                            message += Environment.NewLine;
                        }
                    }
                }

                // The controller label line alone never marks an error, so controllers with
                // correct settings produce no output.
                if (flagError)
                {
                    this.richTextBox.Text += message;
                }
                continue;
            }


            //wrong answer
            this.richTextBox.Text += LocalizedStrings.GetDomainControllerLabel() + curSecurityEventLogResult.DomainController + Environment.NewLine;
            this.richTextBox.Text += curSecurityEventLogResult.Error + Environment.NewLine;
        }
    }

    /// <summary>
    /// forming report for audit policy
    /// </summary>
    private void FillInRtfBox()
    {
        AuditPolicyResult curResult;
        bool flagError;
        string message;

        // Builds one block per controller from three audit checks plus any error text. Each failed
        // check formats its message with the current value or account name. A block is appended
        // only when at least one check failed or an error exists, and each block ends with a blank
        // line.
        this.richTextBox.Text = String.Empty;

        foreach (AuditPolicyResult result in this._result)
        {
            curResult = result;

            flagError = false;
            message = string.Empty;

            if (!curResult.FlagException)
            {
                message = LocalizedStrings.GetDomainControllerLabel() + curResult.DomainController + Environment.NewLine;

                if (!curResult.AuditAccountManagement)
                {
                    flagError = true;
                    message = message + String.Format(LocalizedStrings.GetMessage02(), curResult.AuditAccountManagementValue) + Environment.NewLine;
                }
                if (!curResult.AuditDirectoryServiceAccess)
                {
                    flagError = true;
                    message = message + String.Format(LocalizedStrings.GetMessage05(), curResult.AuditDirectoryServiceAccessValue) + Environment.NewLine;
                }

                if (!curResult.ManageAuditingAndSecurityLog)
                {
                    flagError = true;
                    message = message + String.Format(LocalizedStrings.GetMessage14(), curResult.AccountName) + Environment.NewLine;
                }

                // A non-empty error alone is enough to show the block even when all three checks
                // passed.
                if (!String.IsNullOrEmpty(curResult.Error))
                {
                    flagError = true;
                    message = message + curResult.Error + Environment.NewLine;
                }
                message += Environment.NewLine;
                if (flagError)
                {
                    this.richTextBox.Text += message;
                }
                continue;
            }

            //wrong answer
            richTextBox.Text += LocalizedStrings.GetDomainControllerLabel() + curResult.DomainController + Environment.NewLine;
            richTextBox.Text += curResult.Error + Environment.NewLine;
            richTextBox.Text += Environment.NewLine;
        }
    }
    #endregion

    #region Events
    /// <summary>
    /// BtnOk_Click
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BtnOk_Click(object sender, EventArgs e)
    {
        this.Close();
    }

    /// <summary>
    /// RichTextBox LinkClicked
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void RichTextBox1_LinkClicked(object sender, LinkClickedEventArgs e)
    {
        // Passes the clicked link text straight to Process.Start, which opens it with the program
        // associated with it.
        System.Diagnostics.Process.Start(e.LinkText);
    }
    #endregion
}
