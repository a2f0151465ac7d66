/*
 * Edits one alert rule in a modal dialog: the constructor copies the rule's values into the
 * controls, and OK validates them and writes them back into the same Rule object. Filters are
 * edited on cloned copies, so the rule's filter list changes only when OK succeeds, while template
 * edits are written to the rule as soon as the template editor returns OK. The rule-enabled
 * checkbox and the non-full-version state both decide which controls are enabled. The
 * isFreeVerWindowShowed flag keeps the non-full-version lockout in place when the checkbox is
 * toggled later.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using ELMLib.Forms;
using System.ComponentModel;
using ELMLib;
using PrivaLio;
using EllavanFilters = ELMLib.Filter;
namespace EventManager
{
    public partial class RuleProp : Form
    {
        private readonly Rule mRule;
        private readonly TaskInfo mTaskInfo;
        private List<string> mExistingRuleNames;
        /// <summary>
        /// Working copies of the rule's filters, shown in m_flFilters and assigned to the rule only
        /// in okBtnClick.
        /// </summary>
        private List<EllavanFilters> mFilters;
        private bool isFreeVerWindowShowed;

        public RuleProp(Rule rule, TaskInfo ti)
        {
            mRule = rule;
            mTaskInfo = ti;
            // Must run before FillControls, because the controls it fills are created here.
            InitializeComponent();
            FillControls();
        }

        /// <summary>
        /// Names that the entered name must not match, ignoring case; a null list skips the
        /// duplicate check.
        /// </summary>
        public List<string> ExistingNames
        {
            get
            {
                return mExistingRuleNames;
            }
            set
            {
                mExistingRuleNames = value;
            }
        }

        public bool IsFreeVerWindowShowed
        {
            get { return isFreeVerWindowShowed; }
            // Setting true locks the non-full-version controls; setting false only clears the flag
            // and enables nothing again.
            set 
            { 
                isFreeVerWindowShowed = value;
                if (isFreeVerWindowShowed)
                    SetUIForFreeVer();
            }
        }

        private void FillControls()
        {
            c_useCustomRecipients.Checked = false;

            m_tbRuleName.Text = mRule.Name;
            m_cbEnabled.Checked = mRule.Enabled;
            m_tbRuleDescription.Text = mRule.Description;
            rbUseDefaultRecipients.Checked = mRule.UseDefaultAdmin;
            // In a non-full version, checking this raises its handler, which shows a warning and
            // switches back to default recipients.
            c_useCustomRecipients.Checked = !mRule.UseDefaultAdmin;
            // NumericUpDown throws if the stored value is outside the designer range of 1 to 999.
            nUD_AlertsPerMassage.Value = mRule.AlertsPerMassage;
            nUD_AlertsPerMassage.Enabled = mRule.Enabled;
            // Emails are joined with ";", for example "a@x;b@y", which is the format okBtnClick
            // splits again.
            m_tbRecepients.Text = String.Join(";", mRule.AdminEmails.ToArray());
            mFilters = new List<EllavanFilters>(mRule.IncludingFilters.Count);
            foreach (var filter in mRule.IncludingFilters)
            {
                mFilters.Add((EllavanFilters)filter.Clone());
            }

            m_tbRuleName.Enabled = m_cbEnabled.Checked;
            m_tbRuleDescription.Enabled = m_cbEnabled.Checked;
            rbUseDefaultRecipients.Enabled = m_cbEnabled.Checked;
            m_flFilters.Enabled = m_cbEnabled.Checked;
            c_useCustomRecipients.Enabled = m_cbEnabled.Checked;
            buttonTemplateEditor.Enabled = m_cbEnabled.Checked;

            // The recipients box only follows the enabled state when custom recipients are
            // selected; otherwise the radio handlers have already set it.
            if (c_useCustomRecipients.Checked)
                m_tbRecepients.Enabled = m_cbEnabled.Checked;

            m_flFilters.Initialaze(mFilters, EncodedStringTable.GetString(-1020367614), true);
            m_flFilters.FiltersListViewControl.Columns[1].Width = 300; //on init event column has width as header name because all fields unavailable(disabled)
        }

        private bool DataVerificated()
        {
            if (string.IsNullOrEmpty(m_tbRuleName.Text.Trim()))
            {
                MessageBox.Show(Messages.GetMessage032(),
                    ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (mExistingRuleNames != null)
            {
                foreach (string ruleName in mExistingRuleNames)
                {
                    // Compares the untrimmed text, so "Rule" and "rule" clash but "Rule " and
                    // "Rule" do not.
                    if (ruleName.Equals(m_tbRuleName.Text, StringComparison.OrdinalIgnoreCase))//case insesitive
                    {
                        MessageBox.Show(Messages.GetMessage031(),
                            ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
            }

            if (rbUseDefaultRecipients.Checked)
            {
                // An empty first SMTP address only gives a warning; saving still goes ahead.
                if (mTaskInfo.SmtpSettings.Emails.Count > 0 &&
                    string.IsNullOrEmpty(mTaskInfo.SmtpSettings.Emails[0]))
                {
                    MessageBox.Show(Messages.GetMessage092(), 
                        ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else if (c_useCustomRecipients.Checked)
            {
                if (string.IsNullOrEmpty(m_tbRecepients.Text))
                {
                    MessageBox.Show(Messages.GetMessage043(),
                        ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                // The whole text, including any ";" separators, goes to the check as one string.
                if (!AD_Utils.IsValidEmail(m_tbRecepients.Text))
                {
                    MessageBox.Show(this, Messages.GetMessage035(),
                     ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            return true;
        }

        private void okBtnClick(object sender, EventArgs e)
        {
            if (!DataVerificated())
            {
                return;
            }

            mRule.IncludingFilters = mFilters;
            mRule.UseDefaultAdmin = rbUseDefaultRecipients.Checked;
            // With default recipients the rule's existing AdminEmails list is left as it was.
            if (!rbUseDefaultRecipients.Checked)
            {
                // Empty parts are dropped, so "a@x;;b@y;" gives two addresses.
                mRule.AdminEmails = new List<string>(m_tbRecepients.Text.
                                                        Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries));
            }
            mRule.AlertsPerMassage = (int)nUD_AlertsPerMassage.Value;
            mRule.Name = m_tbRuleName.Text;
            mRule.Type = RuleType.RuleCategory;
            mRule.Description = m_tbRuleDescription.Text;

            mRule.Enabled = m_cbEnabled.Checked;
            // Each filter's Enabled flag is set to match the rule's enabled state.
            foreach (EllavanFilters filter in mRule.IncludingFilters)
                filter.Enabled = m_cbEnabled.Checked;

            // Tells the caller that the rule was changed; the Cancel path leaves the DialogResult
            // set by the designer.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void cancelBtnClick(object sender, EventArgs e)
        {
            Close();
        }

        private void useCustomRecepients_CheckedChanged(object sender, EventArgs e)
        {
            // Resetting Checked to false raises this handler again, but with Checked false the
            // nested branch does nothing.
            if (!ProductInfo.GetProductInfo().IsFullVersion)
            {
                if (c_useCustomRecipients.Checked)
                {
                    c_useCustomRecipients.Checked = false;//someone can do this without UI
                    string message = Messages.GetMessage073();
                    MessageBox.Show(message, ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    SetUIForFreeVer();
                    rbUseDefaultRecipients.Checked = true;
                }
            }
            else
                m_tbRecepients.Enabled = c_useCustomRecipients.Checked;
        }

        private void rbUseDefaultRecipients_CheckedChanged(object sender, EventArgs e)
        {
            // Both radio buttons share panel1, so checking either one unchecks the other; reading
            // the custom button covers both cases.
            m_tbRecepients.Enabled = c_useCustomRecipients.Checked;
        }

        private void SetUIForFreeVer()
        {
            c_useCustomRecipients.Enabled = false;
            m_tbRecepients.Enabled = false;
            buttonTemplateEditor.Enabled = false;
            // Recording the lockout here stops m_cbEnabled_CheckedChanged from enabling these
            // controls again.
            isFreeVerWindowShowed = true;
            m_flFilters.IsFreeVerWindowShowed = true;
        }

        private void m_cbEnabled_CheckedChanged(object sender, EventArgs e)
        {
            m_tbRuleName.Enabled = m_cbEnabled.Checked;
            m_tbRuleDescription.Enabled = m_cbEnabled.Checked;
            rbUseDefaultRecipients.Enabled = m_cbEnabled.Checked;
            m_flFilters.Enabled = m_cbEnabled.Checked;
            nUD_AlertsPerMassage.Enabled = m_cbEnabled.Checked;
            // When the lockout is active, the same restricted controls are disabled again whatever
            // the checkbox state is.
            if (isFreeVerWindowShowed == false)
            {
                c_useCustomRecipients.Enabled = m_cbEnabled.Checked;
                buttonTemplateEditor.Enabled = m_cbEnabled.Checked;
                if (c_useCustomRecipients.Checked)
                    m_tbRecepients.Enabled = m_cbEnabled.Checked;
            }
            else
                SetUIForFreeVer();
        }

        private void OnEditAlertTemplate(object sender, EventArgs e)
        {
            if (!ProductInfo.GetProductInfo().IsFullVersion)
            {
                string message = Messages.GetMessage073();
                MessageBox.Show(message, ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                SetUIForFreeVer();
            }
            else
            {
                AlertTemplateEditor editTeml = new AlertTemplateEditor();
                editTeml.TemplateSubject = mRule.CustomTemplate.Subject;
                editTeml.TemplateBody = mRule.CustomTemplate.Body;
                // Subject and body are copied back only on OK, straight into mRule, so cancelling
                // this dialog later does not undo them.
                if (editTeml.ShowDialog() == DialogResult.OK)
                {
                    mRule.CustomTemplate.Subject = editTeml.TemplateSubject;
                    mRule.CustomTemplate.Body = editTeml.TemplateBody;
                }
            }
        }
    }
}
