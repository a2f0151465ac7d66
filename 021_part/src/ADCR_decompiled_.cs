/*
 * Drives a wizard page that lets the user pick an Active Directory domain from the wizard's tasks
 * and, on leaving the page, turns that choice into the parent wizard's working state. OnSetActive
 * fills the domain list, the combo box and check box handlers keep the skip flag consistent with
 * the forest root domain, and OnPageLeave runs the checks in stages: forest membership,
 * root-domain confirmation, domain parameters, Group Policy selection and domain controller lists.
 * Each stage either stops the page with a message or records failure through SetFailureState.
 * DialogFactory hands out event sources, and DialogHost shows and closes a modal wait form built
 * from its stored settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Windows.Forms;
using Ellavan.ADA.Common;
using PrivaLio;
using PrivaLio.GPO;
using Ellavan.ADA.Workflow.Common;

/// <summary>
/// rootDomainName and currentDomainName start empty and stay empty when a directory lookup fails;
/// an empty value makes every later root-domain comparison fall through to the non-root path.
/// </summary>
public sealed class DomainSelectionForm : ComponentHost2
{
	private Label headerLabel;

	private Label infoLabel;

	private LinkLabel helpLinkLabel;

	private Label domainLabel;

	private ComboBox domainComboBox;

	private Label hintLabel;

	private CheckBox rootDomainCheckBox;

	private Label noteLabel;

	private Label warningLabel;

	/// <summary>
	/// Set only by LoadForestRootDomain, which OnPageLeave calls, so the combo box handlers see an
	/// empty value until the page has been left once.
	/// </summary>
	private string rootDomainName = string.Empty;

	private string currentDomainName = string.Empty;

	private Forest forest = null;

	private Domain currentDomain = null;

	private IContainer components = null;

	/// <summary>
	/// Runs the designer setup first so the controls exist before any handler can fire. A failure
	/// in any directory lookup is swallowed, leaving currentDomainName empty. When the current
	/// domain's name differs, ignoring case, from the environment variable read here, the
	/// lowercased variable wins. If that variable is unset, ToLower throws and the catch keeps
	/// whatever name was already assigned.
	/// </summary>
	public DomainSelectionForm()
	{
		InitializeComponent();
		try
		{
			currentDomain = Domain.GetCurrentDomain();
			if (!string.IsNullOrEmpty(currentDomain.Name))
			{
				currentDomainName = currentDomain.Name;
				if (string.Compare(currentDomainName, Environment.GetEnvironmentVariable(StringLookup.fi(2068688638)), ignoreCase: true) != 0)
				{
					currentDomainName = Environment.GetEnvironmentVariable(StringLookup.fi(2068688638)).ToLower();
				}
			}
			else
			{
				currentDomainName = Environment.GetEnvironmentVariable(StringLookup.fi(2068688638)).ToLower();
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Keeps the previous root name when the forest cannot be read or its root name is empty.
	/// </summary>
	private void LoadForestRootDomain()
	{
		try
		{
			forest = Forest.GetCurrentForest();
			if (!string.IsNullOrEmpty(forest.RootDomain.Name))
			{
				rootDomainName = forest.RootDomain.Name;
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Rebuilds the list on each activation and removes repeats ignoring case, keeping the first
	/// spelling seen. Example: tasks for "Corp.local", "corp.LOCAL" and "dev.local" give two items,
	/// "Corp.local" and "dev.local". The item equal to WizardForm.StartupTitle is preselected,
	/// otherwise the first item.
	/// </summary>
	private void OnSetActive(object sender, CancelEventArgs e)
	{
		List<string> list = new List<string>();
		domainComboBox.Items.Clear();
		for (int i = 0; i < GetParentWizard().GetTasks().Count; i++)
		{
			CTaskInfo cTaskInfo = GetParentWizard().GetTasks()[i];
			if (!list.Contains(cTaskInfo.DomainName.ToLower()))
			{
				list.Add(cTaskInfo.DomainName.ToLower());
				domainComboBox.Items.Add(cTaskInfo.DomainName);
			}
		}
		for (int j = 0; j < domainComboBox.Items.Count; j++)
		{
			if (!string.IsNullOrEmpty(WizardForm.StartupTitle) && WizardForm.StartupTitle.Equals(domainComboBox.Items[j].ToString(), StringComparison.OrdinalIgnoreCase))
			{
				domainComboBox.SelectedIndex = j;
				break;
			}
		}
		// With an empty task list nothing is selected, and OnPageLeave then reports the missing
		// selection.
		if (domainComboBox.SelectedIndex < 0 && domainComboBox.Items.Count > 0)
		{
			domainComboBox.SelectedIndex = 0;
		}
		NavigateTo(PageState.Ready);
	}

	/// <summary>
	/// Validates and commits the selection in order. Early input problems show a message box and
	/// keep the page. Later directory or policy failures call SetFailureState and disable Next.
	/// Every stop calls NavigateTo(PageState.None) and passes a text to e.SetText.
	/// </summary>
	private void OnPageLeave(object sender, TextCancelEventArgs e)
	{
		string errorMessage = string.Empty;
		Cursor current = null;
		bool failed = false;
		// Clearing a disabled box fires OnRootDomainCheckedChanged, which resets SkipDomainCheck
		// for a non-root choice.
		if (!rootDomainCheckBox.Enabled)
		{
			rootDomainCheckBox.Checked = false;
		}
		// Matches the task by the trimmed combo text, ignoring case; a null result stops the page
		// here.
		CTaskInfo cTaskInfo = GetParentWizard().GetTasks().FirstOrDefault(IsSelectedDomainTask);
		if (string.IsNullOrEmpty(domainComboBox.Text) || cTaskInfo == null)
		{
			MessageBox.Show(this, LocalizedResources.tg(), LocalizedStrings.GetMessage68(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
			NavigateTo(PageState.None);
			e.SetText(StringLookup.fi(2068680831));
			return;
		}
		AccountCredentials dataProcessingAccount = cTaskInfo.DataProcessingAccount;
		// Connection factories are set up with the task's processing account before any forest or
		// domain query below.
		InitializationManager.InitializeSingletonAdConnectionFactories(cTaskInfo.ContainerId, Ellavan.ADA.ActiveDirectory.ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid, cTaskInfo.ScopeItemId, dataProcessingAccount.UserName, dataProcessingAccount.Password, true);
		GetParentWizard().SetCurrentTask(cTaskInfo);
		LoadForestRootDomain();
		if (!string.IsNullOrEmpty(domainComboBox.Text))
		{
			DomainCollection domainCollection = null;
			bool flag = false;
			try
			{
				forest = Forest.GetCurrentForest();
				domainCollection = forest.Domains;
				// Any exception while listing the forest's domains leaves flag false, so the
				// domain is treated as outside the forest.
				foreach (Domain item in domainCollection)
				{
					if (string.Compare(item.Name, domainComboBox.Text.Trim(), ignoreCase: true) == 0)
					{
						flag = true;
						break;
					}
				}
			}
			catch (Exception)
			{
			}
			// A domain outside the current forest always stops the page. When GetDomainParameters
			// succeeds a fixed warning is shown; when it throws, its message is shown. The cursor
			// is restored on both paths.
			if (!flag)
			{
				current = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;
				try
				{
					string serverDomainPath = string.Empty;
					string serverDomainSysVolPath = string.Empty;
					AD_Utils.GetDomainParameters(domainComboBox.Text, ref serverDomainPath, ref serverDomainSysVolPath);
					MessageBox.Show(this, LocalizedResources.rk(), LocalizedStrings.GetMessage68(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
					NavigateTo(PageState.None);
					e.SetText(StringLookup.fi(2068680831));
					Cursor.Current = current;
				}
				catch (Exception ex)
				{
					MessageBox.Show(this, ex.Message, LocalizedStrings.GetMessage68(), MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
					NavigateTo(PageState.None);
					e.SetText(StringLookup.fi(2068680831));
					Cursor.Current = current;
				}
				return;
			}
		}
		// Asks only when the root domain is chosen but the machine belongs to another domain; the
		// default button is No, and No keeps the page. The message box is evaluated last, so it
		// appears only when every earlier test holds.
		if (!string.IsNullOrEmpty(rootDomainName) && !string.IsNullOrEmpty(currentDomainName) && !string.IsNullOrEmpty(domainComboBox.Text) && string.Compare(domainComboBox.Text, rootDomainName, ignoreCase: true) == 0 && string.Compare(rootDomainName, currentDomainName, ignoreCase: true) != 0 && MessageBox.Show(this, LocalizedResources.tp(), LocalizedStrings.GetMessage68(), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.No)
		{
			NavigateTo(PageState.None);
			e.SetText(StringLookup.fi(2068680831));
			return;
		}
		current = Cursor.Current;
		Cursor.Current = Cursors.WaitCursor;
		try
		{
			string serverDomainPath = string.Empty;
			string serverDomainSysVolPath = string.Empty;
			// The wizard keeps its earlier ImportPath and ReportTitle when either resolved value
			// comes back empty.
			AD_Utils.GetDomainParameters(domainComboBox.Text, ref serverDomainPath, ref serverDomainSysVolPath);
			if (!string.IsNullOrEmpty(serverDomainPath))
			{
				GetParentWizard().ImportPath = serverDomainPath;
			}
			if (!string.IsNullOrEmpty(serverDomainSysVolPath))
			{
				GetParentWizard().ReportTitle = serverDomainSysVolPath;
			}
		}
		catch (Exception ex2)
		{
			failed = true;
			errorMessage = ex2.Message;
		}
		Cursor.Current = current;
		if (failed)
		{
			GetParentWizard().SetAllowNext(false);
			SetFailureState(errorMessage);
			NavigateTo(PageState.None);
			e.SetText(StringLookup.fi(2068681029));
		}
		else
		{
			// ExportPath holds the chosen domain name and drives the policy lookup and template
			// paths below.
			GetParentWizard().ExportPath = domainComboBox.Text;
			try
			{
				// For the root domain the wizard is put in read-only mode and the root's own
				// parameters fill PolicyDescription and PolicyOwner. For any other domain all
				// three policy fields hold the root name, which the later base-policy and
				// excluded-controller lookups take as input.
				if (string.Compare(domainComboBox.Text, rootDomainName, ignoreCase: true) == 0)
				{
					string serverDomainPath = string.Empty;
					string serverDomainSysVolPath = string.Empty;
					GetParentWizard().ReadOnlyMode = true;
					GetParentWizard().PolicyName = rootDomainName;
					AD_Utils.GetDomainParameters(GetParentWizard().PolicyName, ref serverDomainPath, ref serverDomainSysVolPath);
					GetParentWizard().PolicyDescription = serverDomainPath;
					GetParentWizard().PolicyOwner = serverDomainSysVolPath;
				}
				else
				{
					GetParentWizard().ReadOnlyMode = false;
					GetParentWizard().PolicyName = rootDomainName;
					GetParentWizard().PolicyOwner = rootDomainName;
					GetParentWizard().PolicyDescription = rootDomainName;
				}
			}
			catch (Exception ex3)
			{
				errorMessage = ex3.Message;
				GetParentWizard().SetAllowNext(false);
				SetFailureState(errorMessage);
				NavigateTo(PageState.None);
				e.SetText(StringLookup.fi(2068681029));
				GetParentWizard().IsSaved = true;
				NavigateTo(PageState.None);
				return;
			}
			bool flag3 = false;
			string text = string.Empty;
			string text2 = string.Empty;
			try
			{
				// Maps policy ID to name for the chosen domain, tracing and skipping policies
				// created with an error. A repeated ID makes Add throw, and an empty map throws;
				// both end in flag3.
				Dictionary<string, string> dictionary = new Dictionary<string, string>();
				foreach (Policy item2 in GroupPolicyLocator.GetDomainControllersPolicies(GetParentWizard().ExportPath))
				{
					if (!item2.CreatedWithError)
					{
						dictionary.Add(item2.Policy_ID, item2.Policy_Name);
					}
					else
					{
						Trace.TraceWarning(StringLookup.fi(2068688618), item2.Policy_Name, item2.Error);
					}
				}
				if (dictionary.Count == 0)
				{
					throw new Exception(LocalizedResources.lf());
				}
				if (dictionary != null && dictionary.Count > 0)
				{
					ItemSelectionForm selectionForm = new ItemSelectionForm(GetParentWizard().ExportPath, dictionary);
					selectionForm.Text = GetParentWizard().Text;
					// Cancelling the picker keeps the page, clears IsSaved and skips every later
					// step.
					if (DialogResult.OK == selectionForm.ShowDialog(this))
					{
						GetParentWizard().ActivePolicy = new Policy(GetParentWizard().ExportPath, selectionForm.GetSelectedItem());
					}
					else
					{
						NavigateTo(PageState.None);
						e.SetText(StringLookup.fi(2068680831));
						GetParentWizard().IsSaved = false;
						NavigateTo(PageState.None);
						return;
					}
				}
				else
				{
					throw new Exception(string.Format(LocalizedResources.oc(), GetParentWizard().ExportPath));
				}
				// text becomes the active policy's ID and feeds the option strings and templates;
				// an empty ID is treated as failure.
				if (GetParentWizard().ActivePolicy != null)
				{
					text = ((GetParentWizard().ActivePolicy.Policy_ID == null) ? string.Empty : GetParentWizard().ActivePolicy.Policy_ID);
				}
				Trace.TraceInformation(StringLookup.fi(2068688447) + text);
				if (string.IsNullOrEmpty(text))
				{
					throw new Exception(string.Format(LocalizedResources.oa(), GetParentWizard().ActivePolicy.Policy_Name, GetParentWizard().ExportPath));
				}
			}
			catch (Exception ex4)
			{
				flag3 = true;
				errorMessage = ex4.Message;
			}
			// A base policy from the root domain is chosen only for a non-root domain with
			// SkipDomainCheck set, and only when the active policy step succeeded. BasePolicy
			// first gets a provisional value, replaced by the user's pick.
			if (!GetParentWizard().ReadOnlyMode && !flag3)
			{
				try
				{
					if (GetParentWizard().SkipDomainCheck)
					{
						GetParentWizard().BasePolicy = new Policy(GetParentWizard().PolicyName, StringResources.GetFirstText());
						Dictionary<string, string> dictionary2 = new Dictionary<string, string>();
						foreach (Policy item3 in GroupPolicyLocator.GetDomainControllersPolicies(GetParentWizard().PolicyName))
						{
							if (!item3.CreatedWithError)
							{
								dictionary2.Add(item3.Policy_ID, item3.Policy_Name);
							}
							else
							{
								Trace.TraceWarning(StringLookup.fi(2068688618), item3.Policy_Name, item3.Error);
							}
						}
						if (dictionary2.Count == 0)
						{
							throw new Exception(LocalizedResources.lf());
						}
						if (dictionary2 != null && dictionary2.Count > 0)
						{
							ItemSelectionForm selectionForm2 = new ItemSelectionForm(GetParentWizard().PolicyName, dictionary2);
							selectionForm2.Text = GetParentWizard().Text;
							if (DialogResult.OK == selectionForm2.ShowDialog(this))
							{
								GetParentWizard().BasePolicy = new Policy(GetParentWizard().PolicyName, selectionForm2.GetSelectedItem());
							}
							else
							{
								NavigateTo(PageState.None);
								e.SetText(StringLookup.fi(2068680831));
								GetParentWizard().IsSaved = false;
								NavigateTo(PageState.None);
								return;
							}
						}
						else
						{
							throw new Exception(string.Format(LocalizedResources.oc(), GetParentWizard().PolicyName));
						}
						if (GetParentWizard().BasePolicy != null)
						{
							text2 = GetParentWizard().BasePolicy.Policy_ID;
						}
						Trace.TraceInformation(StringLookup.fi(2068688424) + text2);
						// With no ID, the policy's own error text is included when it was created
						// with an error and has a message; otherwise a generic message with the
						// policy and root names is used.
						if (string.IsNullOrEmpty(text2))
						{
							if (GetParentWizard().BasePolicy.CreatedWithError)
							{
								if (!string.IsNullOrEmpty(GetParentWizard().BasePolicy.Error))
								{
									throw new Exception(string.Format(LocalizedResources.ob(), GetParentWizard().BasePolicy.Policy_Name, GetParentWizard().PolicyName, GetParentWizard().BasePolicy.Error));
								}
							}
							throw new Exception(string.Format(LocalizedResources.oa(), GetParentWizard().BasePolicy.Policy_Name, GetParentWizard().PolicyName));
						}
					}
				}
				catch (Exception ex5)
				{
					errorMessage = ex5.Message;
					GetParentWizard().SetAllowNext(false);
					SetFailureState(errorMessage);
					NavigateTo(PageState.None);
					e.SetText(StringLookup.fi(2068681029));
					GetParentWizard().IsSaved = true;
					NavigateTo(PageState.None);
					return;
				}
			}
			if (flag3)
			{
				GetParentWizard().SetAllowNext(false);
				SetFailureState(errorMessage);
				NavigateTo(PageState.None);
				e.SetText(StringLookup.fi(2068681029));
			}
			else
			{
				// Fills SelectedItems with the chosen domain's controllers using the paths
				// resolved earlier; an empty result is raised as a failure and recorded in flag4.
				bool flag4 = false;
				try
				{
					GetParentWizard().SelectedItems.Clear();
					AD_Utils.GetDCList_Reliable(GetParentWizard().ImportPath, GetParentWizard().ReportTitle, GetParentWizard().SelectedItems);
					string arg = StringLookup.fi(2068688462);
					int count = GetParentWizard().SelectedItems.Count;
					Trace.TraceInformation(arg + count.ToString());
					if (GetParentWizard().SelectedItems == null || GetParentWizard().SelectedItems.Count == 0)
					{
						throw new Exception(StringLookup.fi(2068688772));
					}
				}
				catch (Exception ex6)
				{
					flag4 = true;
					errorMessage = ex6.Message;
				}
				// Root-domain controllers go into ExcludedItems through PolicyDescription and
				// PolicyOwner. A failure here returns at once, so its message replaces any error
				// already held from flag4.
				if (!GetParentWizard().ReadOnlyMode)
				{
					try
					{
						if (GetParentWizard().SkipDomainCheck)
						{
							GetParentWizard().ExcludedItems.Clear();
							AD_Utils.GetDCList_Reliable(GetParentWizard().PolicyDescription, GetParentWizard().PolicyOwner, GetParentWizard().ExcludedItems);
							string arg2 = StringLookup.fi(2068688811);
							int count = GetParentWizard().ExcludedItems.Count;
							Trace.TraceInformation(arg2 + count.ToString());
							if (GetParentWizard().ExcludedItems == null || GetParentWizard().ExcludedItems.Count == 0)
							{
								throw new Exception(StringLookup.fi(2068688874));
							}
						}
					}
					catch (Exception ex7)
					{
						errorMessage = ex7.Message;
						GetParentWizard().SetAllowNext(false);
						SetFailureState(errorMessage);
						NavigateTo(PageState.None);
						e.SetText(StringLookup.fi(2068681029));
						GetParentWizard().IsSaved = true;
						NavigateTo(PageState.None);
						return;
					}
				}
				if (flag4)
				{
					GetParentWizard().SetAllowNext(false);
					SetFailureState(errorMessage);
					NavigateTo(PageState.None);
					e.SetText(StringLookup.fi(2068681029));
				}
				else
				{
					// Each controller name keys one option string and one template built from
					// ExportPath, ReportTitle and the active policy ID. Add throws
					// ArgumentException on a repeated name, and no handler in this method catches
					// it.
					GetParentWizard().OptionValues.Clear();
					GetParentWizard().ActiveTemplates = new Dictionary<string, PolicyDCTemplateFile>();
					foreach (string item4 in GetParentWizard().SelectedItems)
					{
						string text3 = StringLookup.fi(2068688698) + item4 + StringLookup.fi(2068688675) + GetParentWizard().ExportPath + StringLookup.fi(2068688722) + text;
						text3 += StringLookup.fi(2068688707);
						GetParentWizard().OptionValues.Add(item4, text3);
						GetParentWizard().ActiveTemplates.Add(item4, new PolicyDCTemplateFile(GetParentWizard().ExportPath, GetParentWizard().ReportTitle, text));
					}
					// The same layout is built for root-domain controllers against the base
					// policy, but only when that policy was chosen above.
					if (!GetParentWizard().ReadOnlyMode && GetParentWizard().SkipDomainCheck)
					{
						GetParentWizard().TemplateValues.Clear();
						GetParentWizard().DomainControllerTemplates = new Dictionary<string, PolicyDCTemplateFile>();
						foreach (string item5 in GetParentWizard().ExcludedItems)
						{
							string text4 = StringLookup.fi(2068688698) + item5 + StringLookup.fi(2068688675) + GetParentWizard().PolicyName + StringLookup.fi(2068688722) + text2;
							text4 += StringLookup.fi(2068688707);
							GetParentWizard().TemplateValues.Add(item5, text4);
							GetParentWizard().DomainControllerTemplates.Add(item5, new PolicyDCTemplateFile(GetParentWizard().PolicyName, GetParentWizard().PolicyOwner, text2));
						}
					}
					GetParentWizard().IsSaved = true;
					NavigateTo(PageState.None);
				}
			}
		}
		// Reached after success and after the flag3 or flag4 failure paths. PolicyName holds the
		// root name whenever the commit step ran, so this picks the task for the root domain.
		// FirstOrDefault yields null when no task matches, and that null is passed on.
		if (string.IsNullOrEmpty(GetParentWizard().PolicyName))
		{
			return;
		}
		try
		{
			GetParentWizard().SetPendingTask(GetParentWizard().GetTasks().FirstOrDefault(IsRootDomainTask));
		}
		catch (Exception ex8)
		{
			Trace.TraceError(StringLookup.fi(2068687003), ex8.ToString());
		}
	}

	/// <summary>
	/// Resets the wizard's feature flags, turns admin mode on, and stores the message in
	/// OutputFolder, where the rest of the wizard can read it. LogFilePath gets the same looked-up
	/// text that the page uses as its name and stop text.
	/// </summary>
	private void SetFailureState(string message)
	{
		GetParentWizard().SetAllowNext(false);
		GetParentWizard().HasLogonAudit = false;
		GetParentWizard().IncludeAuditPolicy = false;
		GetParentWizard().IsElevated = false;
		GetParentWizard().IsAalEnabled = false;
		GetParentWizard().IsAdminMode = true;
		GetParentWizard().OutputFolder = message;
		GetParentWizard().LogFilePath = StringLookup.fi(2068680831);
	}

	/// <summary>
	/// Marks the link visited even when starting the process fails; that failure is ignored.
	/// </summary>
	private void OnHelpLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
	{
		helpLinkLabel.LinkVisited = true;
		try
		{
			Process.Start(StringResources.GetThirdText());
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// For the root domain a check is undone after an information box, which fires this handler
	/// again with Checked false and changes nothing. For other domains the box is copied straight
	/// into SkipDomainCheck.
	/// </summary>
	private void OnRootDomainCheckedChanged(object sender, EventArgs e)
	{
		if (string.Compare(domainComboBox.Text, rootDomainName, ignoreCase: true) == 0)
		{
			if (rootDomainCheckBox.Checked)
			{
				MessageBox.Show(this, LocalizedStrings.GetMessage103(), LocalizedStrings.GetMessage68(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
				rootDomainCheckBox.Checked = false;
			}
		}
		else
		{
			GetParentWizard().SkipDomainCheck = rootDomainCheckBox.Checked;
		}
	}

	/// <summary>
	/// Before the first page leave rootDomainName is empty, so this does nothing.
	/// </summary>
	private void OnDomainSelectedIndexChanged(object sender, EventArgs e)
	{
		if (!string.IsNullOrEmpty(domainComboBox.Text) && !string.IsNullOrEmpty(rootDomainName))
		{
			string strB = domainComboBox.Text.Trim();
			if (string.Compare(rootDomainName, strB, ignoreCase: true) == 0)
			{
				rootDomainCheckBox.Checked = false;
			}
		}
	}

	/// <summary>
	/// Enables the box for any non-root text; nothing in this class disables it.
	/// </summary>
	private void OnDomainTextChanged(object sender, EventArgs e)
	{
		if (!string.IsNullOrEmpty(domainComboBox.Text) && !string.IsNullOrEmpty(rootDomainName))
		{
			string strB = domainComboBox.Text.Trim();
			if (string.Compare(rootDomainName, strB, ignoreCase: true) == 0)
			{
				rootDomainCheckBox.Checked = false;
			}
			else
			{
				rootDomainCheckBox.Enabled = true;
			}
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// The combo box is a drop-down list, so its text is always one of the items added in
	/// OnSetActive. OnSetActive and OnPageLeave are registered with the host through AddSetActive
	/// and AddBack.
	/// </summary>
	private void InitializeComponent()
	{
		ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(DomainSelectionForm));
		headerLabel = new Label();
		infoLabel = new Label();
		helpLinkLabel = new LinkLabel();
		domainLabel = new Label();
		domainComboBox = new ComboBox();
		hintLabel = new Label();
		rootDomainCheckBox = new CheckBox();
		noteLabel = new Label();
		warningLabel = new Label();
		SuspendLayout();
		componentResourceManager.ApplyResources(headerLabel, StringLookup.fi(2068680967));
		headerLabel.Name = StringLookup.fi(2068680967);
		componentResourceManager.ApplyResources(infoLabel, StringLookup.fi(2068680968));
		infoLabel.Name = StringLookup.fi(2068680968);
		componentResourceManager.ApplyResources(helpLinkLabel, StringLookup.fi(2068687062));
		helpLinkLabel.Name = StringLookup.fi(2068687062);
		helpLinkLabel.TabStop = true;
		helpLinkLabel.LinkClicked += OnHelpLinkClicked;
		componentResourceManager.ApplyResources(domainLabel, StringLookup.fi(2068687046));
		domainLabel.Name = StringLookup.fi(2068687046);
		domainComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
		domainComboBox.FormattingEnabled = true;
		componentResourceManager.ApplyResources(domainComboBox, StringLookup.fi(2068687048));
		domainComboBox.Name = StringLookup.fi(2068687048);
		domainComboBox.SelectedIndexChanged += OnDomainSelectedIndexChanged;
		domainComboBox.TextChanged += OnDomainTextChanged;
		componentResourceManager.ApplyResources(hintLabel, StringLookup.fi(2068687992));
		hintLabel.Name = StringLookup.fi(2068687992);
		componentResourceManager.ApplyResources(rootDomainCheckBox, StringLookup.fi(2068687078));
		rootDomainCheckBox.Name = StringLookup.fi(2068687078);
		rootDomainCheckBox.UseVisualStyleBackColor = true;
		rootDomainCheckBox.CheckedChanged += OnRootDomainCheckedChanged;
		componentResourceManager.ApplyResources(noteLabel, StringLookup.fi(2068686879));
		noteLabel.Name = StringLookup.fi(2068686879);
		componentResourceManager.ApplyResources(warningLabel, StringLookup.fi(2068688337));
		warningLabel.Name = StringLookup.fi(2068688337);
		componentResourceManager.ApplyResources(this, StringLookup.fi(2068681041));
		base.Controls.Add(warningLabel);
		base.Controls.Add(noteLabel);
		base.Controls.Add(rootDomainCheckBox);
		base.Controls.Add(hintLabel);
		base.Controls.Add(domainComboBox);
		base.Controls.Add(helpLinkLabel);
		base.Controls.Add(domainLabel);
		base.Controls.Add(infoLabel);
		base.Controls.Add(headerLabel);
		base.Name = StringLookup.fi(2068680831);
		AddSetActive(OnSetActive);
		AddBack(OnPageLeave);
		ResumeLayout(performLayout: false);
		PerformLayout();
	}

	/// <summary>
	/// Compares against the trimmed combo text so that stray spaces do not block the match.
	/// </summary>
	private bool IsSelectedDomainTask(CTaskInfo taskInfo)
	{
		return taskInfo.DomainName.EqualsCaseInsensitive(domainComboBox.Text.Trim());
	}

	/// <summary>
	/// Matches tasks to PolicyName ignoring case.
	/// </summary>
	private bool IsRootDomainTask(CTaskInfo taskInfo)
	{
		return taskInfo.DomainName.Equals(GetParentWizard().PolicyName, StringComparison.OrdinalIgnoreCase);
	}
}
/// <summary>
/// The parameterless overload returns a BackgroundTask; the other returns an AsyncOperation built
/// from the title, message and owner.
/// </summary>
internal static class DialogFactory
{
	public static IEventSource<T> CreateDialog<T>()
	{
		IEventSource<T> async = new BackgroundTask<T>();
		return async;
	}

	public static IEventSource<T> CreateDialog<T>(string title, string message, IWin32Window owner)
	{
		IEventSource<T> async = new AsyncOperation<T>(title, message, owner);
		return async;
	}
}
/// <summary>
/// Stores a file name, an initial directory and an owner. Reset turns them into a modal wait form,
/// using the file name as title and the directory as message.
/// </summary>
public sealed class DialogHost : IFileDialog
{
	private WaitForm waitForm = null;

	private string fileName = string.Empty;

	private string initialDirectory = string.Empty;

	private IWin32Window owner = null;

	public DialogHost()
	{
	}

	public string GetFileName()
	{
		return fileName;
	}

	public void SetFileName(string value)
	{
		fileName = value;
	}

	public string GetInitialDirectory()
	{
		return initialDirectory;
	}

	public void SetInitialDirectory(string value)
	{
		initialDirectory = value;
	}

	public IWin32Window GetOwner()
	{
		return owner;
	}

	public void SetOwner(IWin32Window value)
	{
		owner = value;
	}

	/// <summary>
	/// The wait form is created once, so later setter calls do not change its title or message.
	/// ShowDialog blocks until the form is closed.
	/// </summary>
	public void Reset()
	{
		if (GetWaitForm() == null)
		{
			CreateWaitForm(GetFileName(), GetInitialDirectory());
		}
		ShowWaitForm(GetOwner());
	}

	/// <summary>
	/// Throws ArgumentException when Reset has never created the wait form.
	/// </summary>
	public void Close()
	{
		CloseWaitForm();
	}

	/// <summary>
	/// True only while a wait form exists and is visible.
	/// </summary>
	public bool Validate()
	{
		return GetWaitForm()?.Visible ?? false;
	}

	private WaitForm GetWaitForm()
	{
		return waitForm;
	}

	private void SetWaitForm(WaitForm value)
	{
		waitForm = value;
	}

	private void CreateWaitForm(string title, string message)
	{
		SetWaitForm(new WaitForm());
		GetWaitForm().Text = title;
		GetWaitForm().SetMessage(message);
	}

	private void EnsureWaitForm()
	{
		if (GetWaitForm() == null)
		{
			throw new ArgumentException();
		}
	}

	private void ShowWaitForm(IWin32Window dialogOwner)
	{
		EnsureWaitForm();
		GetWaitForm().ShowDialog(dialogOwner);
	}

	private void CloseWaitForm()
	{
		EnsureWaitForm();
		GetWaitForm().Close();
	}
}
