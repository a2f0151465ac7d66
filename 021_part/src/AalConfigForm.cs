using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Ellavan.ADA.Common.Exchange2010.AALChecker;

/// <summary>
/// The audit wizard's Exchange page: with its box checked, Next checks the admin-audit-log
/// configuration of the Exchange server named (and sets what it lacks) before the wizard goes on;
/// the results page reports each setting.
/// </summary>
public sealed class AalConfigForm : ComponentHost2
{
    private readonly CheckBox configureCheckBox = new CheckBox();
    private readonly Label serverLabel = new Label();
    private readonly TextBox serverTextBox = new TextBox();

    public AalConfigForm()
    {
        Name = "AalConfigForm";
        Size = new Size(497, 316);
        configureCheckBox.Text = "Check and configure Exchange admin audit logging";
        configureCheckBox.Location = new Point(20, 20);
        configureCheckBox.AutoSize = true;
        configureCheckBox.CheckedChanged += (sender, e) => serverTextBox.Enabled = configureCheckBox.Checked;
        serverLabel.Text = "Exchange server:";
        serverLabel.Location = new Point(20, 60);
        serverLabel.AutoSize = true;
        serverTextBox.Location = new Point(20, 80);
        serverTextBox.Width = 300;
        serverTextBox.Enabled = false;
        Controls.Add(configureCheckBox);
        Controls.Add(serverLabel);
        Controls.Add(serverTextBox);

        AddSetActive(OnSetActive);
        AddBack(OnForward);
        AddNext(OnBackward);
    }

    private void OnSetActive(object sender, CancelEventArgs e)
    {
        NavigateTo(PageState.Default);
    }

    // WizardForm's Next button calls the page's OnBack handlers (and Back its OnNext).
    private void OnForward(object sender, TextCancelEventArgs e)
    {
        WizardForm wizard = GetParentWizard();
        wizard.IsDirty = true;
        wizard.IncludeExchangeChecks = configureCheckBox.Checked;
        wizard.AalParameterConfigs.Clear();
        if (!configureCheckBox.Checked || serverTextBox.Text.Trim().Length == 0)
        {
            return;
        }

        string server = serverTextBox.Text.Trim();
        Cursor current = Cursor.Current;
        Cursor.Current = Cursors.WaitCursor;
        try
        {
            var configurator = new AdminAuditLogConfigurator();
            List<AALParamConfig> configs = configurator.Check(server);
            configurator.Apply(server, configs);
            wizard.AalParameterConfigs[server] = configs;
            wizard.IncludeAalChecks = true;
            wizard.IsAalEnabled = configs.TrueForAll(c => c.whatToDo == WhatToDo.None || c.successConfigure);
        }
        catch (Exception ex)
        {
            Trace.TraceError("Admin audit log of [{0}]: {1}", server, ex);
            wizard.IncludeAalChecks = false;
            MessageBox.Show(this, ex.Message, LocalizedStrings.GetMessage68(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            Cursor.Current = current;
        }
    }

    private void OnBackward(object sender, TextCancelEventArgs e)
    {
        NavigateTo(PageState.Default);
    }
}
