/*
 * Fills the final page of an audit configuration wizard with a summary of the check.
 * WizardComplete is hooked to page activation through AddSetActive in InitializeComponent. It
 * reads flags, lists and per-controller results from the parent wizard returned by
 * GetParentWizard, and writes only to this page's labels and read-only text box. In admin mode it
 * shows a label and hides the text box. Otherwise it appends sections in a fixed order: warnings,
 * errors, and then either a short saved summary or detailed sections for the running,
 * cancel-requested, paused and dirty flags. It always ends by navigating to the finish state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Ellavan.ADA.Common.Audit;
using Ellavan.ADA.Common.Exchange2010.AALChecker;

/// <summary>
/// Wizard page showing the results of the audit configuration check
/// </summary>
public sealed partial class AuditResultsForm : ComponentHost2
{
	/// <summary>
	/// These controls are created and laid out from resources in InitializeComponent, so they are
	/// null until the constructor has run it.
	/// </summary>
	private Label label1;
	private Label label2;
	private TextBox resultTextBox;
	private Label informUserLabel;

	public AuditResultsForm()
	{
		InitializeComponent();
	}

	#region SAM
	/// <summary>
	/// Builds the page text by appending to resultTextBox in several passes. Each area is either a
	/// one-line GetMessage83 status line that pairs a title with a status text, or a GetMessage88
	/// header naming the area followed by per-item detail lines. The title pairs are GetMessage77
	/// with mh, GetMessage92 with mg, GetMessage91 with mf, and GetMessage76 with me.
	/// </summary>
	private void WizardComplete(object sender, CancelEventArgs cerEventArgs)
	{
		// Both controls start hidden, and the mode branch below shows only the one it fills.
		informUserLabel.Visible = false;
		resultTextBox.Visible = false;
		var wizard = GetParentWizard();
		// lineBreak and lineEnd are the two separators used for every appended line in the
		// sections below.
		string lineBreak = StringLookup.fi(2068680909);
		string lineEnd = StringLookup.fi(2068681125);

		// label1 gets GetMessage90 only when the wizard allows Next and the warning list is empty.
		// Otherwise it gets GetMessage82.
		if (wizard.GetAllowNext() && wizard.WarningList.Count == 0)
		{
			label1.Text = LocalizedStrings.GetMessage90();
		}
		else
		{
			label1.Text = LocalizedStrings.GetMessage82();
		}

		// In admin mode no result text is built. The label shows OutputFolder only when
		// LogFilePath equals one of the four looked-up strings; if there is no match, the label
		// keeps its existing text.
		if (wizard.IsAdminMode)
		{
			informUserLabel.Visible = true;
			if (wizard.LogFilePath == StringLookup.fi(2068680831))
			{
				informUserLabel.Text = wizard.OutputFolder;
			}
			if (wizard.LogFilePath == StringLookup.fi(2068680813))
			{
				informUserLabel.Text = wizard.OutputFolder;
			}
			if (wizard.LogFilePath == StringLookup.fi(2068681115))
			{
				informUserLabel.Text = wizard.OutputFolder;
			}
			if (wizard.LogFilePath == StringLookup.fi(2068681097))
			{
				informUserLabel.Text = wizard.OutputFolder;
			}
		}
		else
		{
			resultTextBox.Visible = true;
			informUserLabel.Visible = false;

			// Blank or whitespace-only warnings are skipped. A warning is normalised so that it
			// ends with a separator: one already ending in lineEnd is kept as is, one ending in
			// lineBreak gets a second lineBreak, and any other gets lineEnd appended.
			if (wizard.WarningList != null && wizard.WarningList.Count > 0)
			{
				string errorsText = string.Empty;
				foreach (string errorLine in wizard.WarningList)
				{
					if (errorLine.Trim() != string.Empty)
					{
						if (errorLine.EndsWith(lineEnd))
						{
							errorsText += errorLine;
						}
						else if (errorLine.EndsWith(lineBreak))
						{
							errorsText = errorsText + errorLine + lineBreak;
						}
						else
						{
							errorsText = errorsText + errorLine + lineEnd;
						}
					}
				}
				// The warnings header is written only if at least one non-blank warning produced
				// text.
				if (errorsText.Trim() != string.Empty)
				{
					resultTextBox.Text += StringLookup.fi(2068681128);
					resultTextBox.Text += errorsText;
				}
			}

			// Each entry of ErrorList goes on its own line under the errors header, and one extra
			// lineBreak closes the block.
			if (wizard.ErrorList != null && wizard.ErrorList.Count > 0)
			{
				resultTextBox.Text += StringLookup.fi(2068681200);
				foreach (string warningLine in wizard.ErrorList)
				{
					resultTextBox.Text = resultTextBox.Text + warningLine + lineBreak;
				}
				resultTextBox.Text += lineBreak;
			}

			// The short summary is used only when the wizard is saved and none of the running,
			// cancel-requested, paused or dirty flags is set. In that case each enabled area gets
			// a single GetMessage83 line.
			if (wizard.IsSaved && !wizard.IsRunning && !wizard.IsCancelRequested && !wizard.IsPaused && !wizard.IsDirty)
			{
				if (wizard.HasLogonAudit)
				{
					resultTextBox.Text += string.Format(LocalizedStrings.GetMessage83(), LocalizedStrings.GetMessage77(), LocalizedResources.mh());
				}
				if (wizard.IncludeAuditPolicy)
				{
					resultTextBox.Text += string.Format(LocalizedStrings.GetMessage83(), LocalizedStrings.GetMessage92(), LocalizedResources.mg());
				}
				if (wizard.IsElevated)
				{
					resultTextBox.Text += string.Format(LocalizedStrings.GetMessage83(), LocalizedStrings.GetMessage91(), LocalizedResources.mf());
				}
				if (wizard.IncludeExchangeChecks)
				{
					resultTextBox.Text += string.Format(LocalizedStrings.GetMessage83(), LocalizedStrings.GetMessage76(), LocalizedResources.me());
				}
			}
			else
			{
				// The four flag blocks below are independent ifs, so more than one area section
				// can be appended in turn.
				if (wizard.IsRunning)
				{
					// When IncludeSecurityLog is set, detail is skipped and the policy area gets a
					// GetMessage89 status line instead.
					if (!wizard.IncludeSecurityLog)
					{
						bool policyHasProblems = false;
						List<AuditPolicyResult> policyResults = new List<AuditPolicyResult>();
						// Expected policy results are included only outside read-only mode.
						policyResults.AddRange(wizard.PolicyResults);
						if (!wizard.ReadOnlyMode)
						{
							policyResults.AddRange(wizard.ExpectedPolicyResults);
						}
						foreach (AuditPolicyResult result in policyResults)
						{
							// The first result with any of these flags or an exception is enough
							// to mark a problem, so the loop stops there.
							if (result.IsSetAuditAccountManagement || result.IsSetAuditDirectoryServiceAccess || result.IsSetManageAuditingAndSecurityLog || result.FlagException)
							{
								policyHasProblems = true;
								break;
							}
						}
						// Successful and failed logon events are searched together. Any entry
						// whose setting differs from its original value also marks a problem, even
						// when no policy result is flagged.
						IEnumerable<AuditLogonEventsData> logonEvents = wizard.LogonEvents.Concat<AuditLogonEventsData>(wizard.FailedLogonEvents);
						policyHasProblems = policyHasProblems || logonEvents.Any(eventsData => eventsData.AuditLogonEventsSetting != eventsData.AuditLogonEventsSettingOriginalValue);

						if (policyHasProblems)
						{
							resultTextBox.Text += string.Format(LocalizedStrings.GetMessage88(), LocalizedStrings.GetMessage77());
							foreach (AuditPolicyResult policyResult in policyResults)
							{
								bool showResult = false;
								// Logon data is matched to a policy result by controller name,
								// ignoring case. As a result, logon changes are printed only
								// beneath a policy result whose DomainController matches.
								AuditLogonEventsData logonData = logonEvents.FirstOrDefault(eventsData => eventsData.DomainControllerName.Equals(policyResult.DomainController, StringComparison.OrdinalIgnoreCase));
								// A result with FlagException is always listed. Otherwise it is
								// listed if it has an error text, any of the three set flags, or
								// matching logon data with no exception and a changed setting.
								if (!policyResult.FlagException)
								{
									if (!string.IsNullOrEmpty(policyResult.Error))
									{
										showResult = true;
									}
									if (policyResult.IsSetAuditAccountManagement)
									{
										showResult = true;
									}
									if (policyResult.IsSetAuditDirectoryServiceAccess)
									{
										showResult = true;
									}
									if (policyResult.IsSetManageAuditingAndSecurityLog)
									{
										showResult = true;
									}
									showResult = showResult || logonData != null && !logonData.FlagException && logonData.AuditLogonEventsSettingOriginalValue != logonData.AuditLogonEventsSetting;
								}
								else
								{
									showResult = true;
								}

								if (showResult)
								{
									// The controller name line comes first, followed by its error
									// or the old-to-new value lines for each flagged setting.
									resultTextBox.Text = resultTextBox.Text + policyResult.DomainController + lineBreak;
									if (!policyResult.FlagException)
									{
										if (!string.IsNullOrEmpty(policyResult.Error))
										{
											resultTextBox.Text = resultTextBox.Text + policyResult.Error + lineBreak;
										}
										if (policyResult.IsSetAuditAccountManagement)
										{
											resultTextBox.Text += string.Format(LocalizedStrings.GetMessage84(), policyResult.AuditAccountManagementValue, policyResult.AuditAccountManagementNewValue);
										}
										if (policyResult.IsSetAuditDirectoryServiceAccess)
										{
											resultTextBox.Text += string.Format(LocalizedStrings.GetMessage86(), policyResult.AuditDirectoryServiceAccessValue, policyResult.AuditDirectoryServiceAccessNewValue);
										}
										if (policyResult.IsSetManageAuditingAndSecurityLog)
										{
											resultTextBox.Text += string.Format(LocalizedStrings.GetMessage87(), policyResult.ManageAuditingAndSecurityLogValue, policyResult.ManageAuditingAndSecurityLogNewValue);
										}
									}
									else
									{
										resultTextBox.Text = resultTextBox.Text + policyResult.Error + lineBreak;
									}

									if (logonData != null)
									{
										// For logon data, an exception shows only the error text.
										// A changed setting shows the original and new values,
										// each mapped to display text through
										// PolicySettingsMessageMapper.
										if (logonData.FlagException)
										{
											resultTextBox.Text = resultTextBox.Text + logonData.Error + lineBreak;
										}
										else if (logonData.AuditLogonEventsSettingOriginalValue != logonData.AuditLogonEventsSetting)
										{
											string logonText = string.Format(LocalizedStrings.GetMessage85(), PolicySettingsMessageMapper.GetDisplayString(logonData.AuditLogonEventsSettingOriginalValue), PolicySettingsMessageMapper.GetDisplayString(logonData.AuditLogonEventsSetting));
											resultTextBox.Text += logonText;
										}
									}
								}
							}
						}
						else
						{
							resultTextBox.Text += string.Format(LocalizedStrings.GetMessage83(), LocalizedStrings.GetMessage77(), LocalizedResources.mh());
						}
					}
					else
					{
						resultTextBox.Text += string.Format(LocalizedStrings.GetMessage83(), LocalizedStrings.GetMessage77(), LocalizedStrings.GetMessage89());
					}
				}

				if (wizard.IsCancelRequested)
				{
					// When IncludeObjectAccess is set, object-level detail is skipped and a
					// GetMessage89 status line is written instead.
					if (!wizard.IncludeObjectAccess)
					{
						AuditOblectLevelSettings objectSettings = wizard.ObjectLevelSettings;
						// With domain, configuration and schema all correct, only the mg status
						// line is written. Otherwise the header is followed by one line per
						// incorrect area.
						if (objectSettings.IsRightDomainSettings && objectSettings.IsRightConfigurationSettings && objectSettings.IsRightSchemaSettings)
						{
							resultTextBox.Text += string.Format(LocalizedStrings.GetMessage83(), LocalizedStrings.GetMessage92(), LocalizedResources.mg());
						}
						else
						{
							if (!objectSettings.IsRightDomainSettings || !objectSettings.IsRightConfigurationSettings || !objectSettings.IsRightSchemaSettings)
							{
								resultTextBox.Text += string.Format(LocalizedStrings.GetMessage88(), LocalizedStrings.GetMessage92());
							}
							if (!objectSettings.IsRightDomainSettings)
							{
								// Each incorrect area shows one of two resource texts, depending
								// on whether its IsSetRight flag is set.
								if (!objectSettings.IsSetRightDomainSettings)
								{
									resultTextBox.Text = resultTextBox.Text + LocalizedResources.lx() + lineBreak;
								}
								else
								{
									resultTextBox.Text = resultTextBox.Text + LocalizedResources.ly() + lineBreak;
								}
							}
							if (!objectSettings.IsRightConfigurationSettings)
							{
								if (!objectSettings.IsSetRightConfigurationSettings)
								{
									resultTextBox.Text = resultTextBox.Text + LocalizedResources.lv() + lineBreak;
								}
								else
								{
									resultTextBox.Text = resultTextBox.Text + LocalizedResources.lw() + lineBreak;
								}
							}
							// Schema detail appears only when IsShowSchemaInfo is set, so an
							// incorrect schema can produce the header with no schema line under
							// it.
							if (objectSettings.IsShowSchemaInfo)
							{
								if (!objectSettings.IsRightSchemaSettings)
								{
									if (!objectSettings.IsSetRightSchemaSettings)
									{
										resultTextBox.Text = resultTextBox.Text + LocalizedResources.lz() + lineBreak;
									}
									else
									{
										resultTextBox.Text = resultTextBox.Text + LocalizedResources.ma() + lineBreak;
									}
								}
							}
						}
					}
					else
					{
						resultTextBox.Text += string.Format(LocalizedStrings.GetMessage83(), LocalizedStrings.GetMessage92(), LocalizedStrings.GetMessage89());
					}
				}

				if (wizard.IsPaused)
				{
					// When IsExchangeEnabled is set, or the wizard reports HasErrors, the event
					// log area gets a single status line instead of per-controller detail.
					if (!wizard.IsExchangeEnabled)
					{
						if (wizard.HasErrors)
						{
							resultTextBox.Text += string.Format(LocalizedStrings.GetMessage83(), LocalizedStrings.GetMessage91(), LocalizedResources.mf());
						}
						else
						{
							List<DomainControllerData> controllers = new List<DomainControllerData>();
							// Backup controllers are included only outside read-only mode,
							// mirroring how the policy results list is built.
							controllers.AddRange(wizard.DomainControllers);
							if (!wizard.ReadOnlyMode)
							{
								controllers.AddRange(wizard.DomainControllersBackup);
							}
							bool eventLogHasProblems = false;
							string overwriteAsNeededText = LocalizedStrings.GetSectionTitleB();
							string overwriteByDaysText = LocalizedStrings.GetSectionTitleC();
							string doNotOverwriteText = LocalizedStrings.GetSectionTitleA();
							int failedCount = 0;
							foreach (DomainControllerData controller in controllers)
							{
								if (controller.IfException)
								{
									failedCount++;
								}
							}
							// The area is a problem if every controller failed or if any working
							// controller needs a size or retention change. For example, with 3 of
							// 3 failed, failedCount is not below Count, so the problem path is
							// taken. With an empty list, 0 is not below 0, so the header is
							// printed with no controller lines.
							if (failedCount < controllers.Count)
							{
								bool needsChanges = false;
								foreach (DomainControllerData controller in controllers)
								{
									if (!controller.IfException && (controller.ResultValues.IfNeedSetMaxSize || controller.ResultValues.IfNeedSetRetention))
									{
										needsChanges = true;
										break;
									}
								}
								if (needsChanges)
								{
									eventLogHasProblems = true;
								}
							}
							else
							{
								eventLogHasProblems = true;
							}

							if (eventLogHasProblems)
							{
								resultTextBox.Text += string.Format(LocalizedStrings.GetMessage88(), LocalizedStrings.GetMessage91());
								foreach (DomainControllerData controller in controllers)
								{
									// A failed controller is listed with its name and exception
									// message. A working one is listed only if it needs a change
									// and at least one settings line was produced.
									if (controller.IfException)
									{
										resultTextBox.Text = resultTextBox.Text + controller.DomainControllerName + lineBreak;
										resultTextBox.Text = resultTextBox.Text + controller.ExcMessage + lineBreak;
									}
									else
									{
										string controllerText = string.Empty;
										string settingsText = string.Empty;
										if (controller.ResultValues.IfNeedSetMaxSize || controller.ResultValues.IfNeedSetRetention)
										{
											controllerText = controllerText + controller.DomainControllerName + lineBreak;
											// With an empty policy, the current value column uses
											// GetMessage70. The new retention maps 0 to
											// overwrite-as-needed, -1 to do-not-overwrite, and any
											// other value, such as 7, to overwrite-by-days.
											if (controller.PolicyValues.IfPolicyEmpty)
											{
												string newRetention = string.Empty;
												if (controller.ResultValues.IfNeedSetRetention)
												{
													if (controller.ResultValues.Retention == 0)
													{
														newRetention = overwriteAsNeededText;
													}
													else if (controller.ResultValues.Retention == -1)
													{
														newRetention = doNotOverwriteText;
													}
													else
													{
														newRetention = overwriteByDaysText;
													}
													settingsText += string.Format(LocalizedStrings.GetMessage81(), LocalizedStrings.GetMessage70(), newRetention);
												}
												if (controller.ResultValues.IfNeedSetMaxSize)
												{
													settingsText += string.Format(LocalizedStrings.GetMessage79(), LocalizedStrings.GetMessage70(), controller.ResultValues.MaxSize.ToString());
												}
											}
											else
											{
												string newRetention = string.Empty;
												string currentRetention = string.Empty;
												if (controller.ResultValues.IfNeedSetRetention)
												{
													// When the policy retention equals -5, the current
													// value column uses GetMessage70, as in the
													// empty-policy case. Otherwise the current value is
													// mapped with the same 0 / -1 / other rule as the
													// new one.
													if (controller.PolicyValues.Retention != -5)
													{
														if (controller.PolicyValues.Retention == 0)
														{
															currentRetention = overwriteAsNeededText;
														}
														else if (controller.PolicyValues.Retention == -1)
														{
															currentRetention = doNotOverwriteText;
														}
														else
														{
															currentRetention = overwriteByDaysText;
														}
														if (controller.ResultValues.Retention == 0)
														{
															newRetention = overwriteAsNeededText;
														}
														else if (controller.ResultValues.Retention == -1)
														{
															newRetention = doNotOverwriteText;
														}
														else
														{
															newRetention = overwriteByDaysText;
														}
														settingsText += string.Format(LocalizedStrings.GetMessage81(), currentRetention, newRetention);
													}
													else
													{
														if (controller.ResultValues.Retention == 0)
														{
															newRetention = overwriteAsNeededText;
														}
														else if (controller.ResultValues.Retention == -1)
														{
															newRetention = doNotOverwriteText;
														}
														else
														{
															newRetention = overwriteByDaysText;
														}
														settingsText += string.Format(LocalizedStrings.GetMessage81(), LocalizedStrings.GetMessage70(), newRetention);
													}
												}
												if (controller.ResultValues.IfNeedSetMaxSize)
												{
													// Maximum size uses the same pattern: a policy size
													// of -5 pairs GetMessage70 with the new size, while
													// any other value pairs the old and new numbers
													// through GetMessage80.
													if (controller.PolicyValues.MaxSize == -5)
													{
														settingsText += string.Format(LocalizedStrings.GetMessage79(), LocalizedStrings.GetMessage70(), controller.ResultValues.MaxSize.ToString());
													}
													else
													{
														settingsText += string.Format(LocalizedStrings.GetMessage80(), controller.PolicyValues.MaxSize.ToString(), controller.ResultValues.MaxSize.ToString());
													}
												}
											}
											if (!string.IsNullOrEmpty(settingsText))
											{
												controllerText += settingsText;
												resultTextBox.Text += controllerText;
											}
										}
									}
								}
							}
							else
							{
								resultTextBox.Text += string.Format(LocalizedStrings.GetMessage83(), LocalizedStrings.GetMessage91(), LocalizedResources.mf());
							}
						}
					}
					else
					{
						resultTextBox.Text += string.Format(LocalizedStrings.GetMessage83(), LocalizedStrings.GetMessage91(), LocalizedStrings.GetMessage89());
					}
				}

				if (wizard.IsDirty)
				{
					// When IncludeExchangeChecks is set, one status line is written, with me or ls
					// depending on IncludeAalChecks.
					if (wizard.IncludeExchangeChecks)
					{
						resultTextBox.Text += string.Format(LocalizedStrings.GetMessage83(), LocalizedStrings.GetMessage76(), wizard.IncludeAalChecks ? LocalizedResources.me() : LocalizedResources.ls());
					}
					else
					{
						bool hasRemoveFailures = false;
						bool hasAddFailures = false;
						// The add and remove failure flags are gathered across all servers, so
						// every server below gets the same message template.
						foreach (KeyValuePair<string, List<AALParamConfig>> serverParams in wizard.AalParameterConfigs)
						{
							foreach (AALParamConfig paramConfig in serverParams.Value)
							{
								if (paramConfig.whatToDo == WhatToDo.Add && !paramConfig.successConfigure)
								{
									hasAddFailures = true;
								}
								else if (paramConfig.whatToDo == WhatToDo.Remove && !paramConfig.successConfigure)
								{
									hasRemoveFailures = true;
								}
							}
						}

						// With AAL checks included and no remove failures, a GetMessage89 status
						// line replaces the per-server list.
						if (wizard.IncludeAalChecks && !hasRemoveFailures)
						{
							resultTextBox.Text += string.Format(LocalizedStrings.GetMessage83(), LocalizedStrings.GetMessage76(), LocalizedStrings.GetMessage89());
						}
						else
						{
							string exchangeText = string.Empty;
							foreach (KeyValuePair<string, List<AALParamConfig>> serverParams in wizard.AalParameterConfigs)
							{
								string serverName = serverParams.Key;
								// Each server gets GetMessage53 when there are no failures at all.
								// If any add failure exists it gets GetMessage54; with only remove
								// failures it gets GetMessage55.
								if (!hasRemoveFailures && !hasAddFailures)
								{
									exchangeText += string.Format(LocalizedStrings.GetMessage53(), serverName);
								}
								else
								{
									string serverText = string.Format(LocalizedStrings.GetMessage55(), serverName);
									if (hasAddFailures)
									{
										serverText = string.Format(LocalizedStrings.GetMessage54(), serverName);
									}
									exchangeText += serverText;
								}
							}
							// An empty AalParameterConfigs yields no text, so neither the header
							// nor any server line is written.
							if (exchangeText.Length > 0)
							{
								resultTextBox.Text += string.Format(LocalizedStrings.GetMessage88(), LocalizedStrings.GetMessage76());
								resultTextBox.Text += exchangeText;
							}
						}
					}
				}
				// Trim removes the leading and trailing separators left by the appended sections.
				resultTextBox.Text = resultTextBox.Text.Trim();
			}
		}
		// Navigation to the finish state happens on every path, including admin mode.
		NavigateTo(PageState.Finish);
	}
	#endregion
}
