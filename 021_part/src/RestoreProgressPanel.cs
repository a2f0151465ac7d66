/*
 * Shows a progress page in a restore wizard while a background thread builds the list of AD
 * changes, then marks the page finished and moves the wizard on. When the page becomes active, it
 * starts a one-second timer and a worker thread chosen by restore mode. In Rollback mode the
 * worker compares a backup snapshot with a fresh or stored dump; in tombstone mode it collects the
 * changes between the backup time and the restore point. The worker fills the shared `changes`
 * list and the `setOk` flag. The timer callback moves to the UI thread and, once the worker has
 * ended, disposes the timer and either advances or reports an error. On Next the collected list is
 * handed to the wizard.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.GroupPolicy;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;
using ELMLib.Impersonation;
using Ellavan.Common.Services.IO;
using Ellavan.ADA.Common;
using PrivaLio.DataBase.AD;
using Thread = System.Threading.Thread;
using Trace = System.Diagnostics.Trace;
using Ellavan.ADA.Common.IO;
using Ellavan.ADA.Common.Snapshot;
using sessioninterfaces;

public sealed class RestoreProgressPanel : ContainerHost
{
	private Label label1;
	private ProgressBar progressBar1;
	private Label labelInfo;
	/// <summary>
	/// Written by the worker thread and read later by Step3CAD_CommitData; it is replaced by
	/// reference each time the change list is rebuilt.
	/// </summary>
	private ArrayList changes = new ArrayList();

	/// <summary>
	/// Created each time the page is activated and disposed by ChangeLabel once the worker thread
	/// has ended.
	/// </summary>
	private System.Threading.Timer timer1 = null;
	private System.Threading.Thread AsychWorkThread = null;
	/// <summary>
	/// ChangeLabel reads this only after the worker is no longer alive; a worker that leaves
	/// through its outer catch sets it false.
	/// </summary>
	private bool setOk = false;

	private System.ComponentModel.IContainer components = null;

	public RestoreProgressPanel()
	{
		timer1 = null;

		InitializeComponent();
	}

	/// <summary>
	/// Rollback worker. Both temp paths are created before the try so that the finally block
	/// deletes the copies on success and on failure alike.
	/// </summary>
	private void SaveADdump()
	{
		bool loadOnline;
		ADChanges changesBuilt;
		ADChangeBuilder builder;
		int i;
		var sessionId = string.Empty;
		string ltsDumpPath, adDataFile;
		ADChanges filteredByObjectTypeChanges;
		ADChangeComparer comparer;

		string domainHost = string.Empty;

		var newAdLtsDumpPath = string.Empty;
		var newAdOnlineDumpFilePath = System.IO.Path.GetTempFileName();
		var oldAdOnlineDumpFilePath = System.IO.Path.GetTempFileName();

		ltsDumpPath = GetWizard().GetRestoreSource();
		adDataFile = GetWizard().GetBackupPath();
		try
		{
			// When a backup is selected or the restore is confirmed, the live domain is dumped now
			// and used as the comparison target; otherwise the stored restore source is used.
			loadOnline = GetWizard().IsBackupSelected() || GetWizard().IsRestoreConfirmed();

			if (loadOnline)
			{
				// Supplies the distinguished name, used as the session id, and the DNS host name
				// that the dump needs.
				ReadDomainConfiguration(GetWizard().GetTaskInfo().DomainName, ref sessionId, ref domainHost);

				newAdOnlineDumpFilePath = ADSnapshot.GetDataFileName(
					System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"ADAudit\ADAssessment\Data\"),
					sessionId);
				// The second dump file sits beside the first with ".csv" appended, so "X" gives
				// "X.csv".
				newAdLtsDumpPath = newAdOnlineDumpFilePath + ".csv";
				Trace.TraceInformation(@"Going to save AD dump to [{0}] for domain [{1}]", newAdOnlineDumpFilePath, sessionId);

				var ltsLocalPath_ = Ellavan.ADA.Common.EllavanLists.FileFolderOperations.GetDataFolderForManagedObject(
																						eSessionProvider.espADCR,
																						EllaVanFolders.Data,
																						GetWizard().GetTaskInfo().DomainName);

				AddumperCallerSingleton.Instance.SaveADDump(domainHost, sessionId, ltsLocalPath_, newAdOnlineDumpFilePath, newAdLtsDumpPath);

				Trace.TraceInformation(@"Successfully saved AD dump to [{0}] for domain [{1}]", newAdOnlineDumpFilePath, sessionId);

				ltsDumpPath = newAdOnlineDumpFilePath;
			}
			else if (GetWizard().GetTaskInfo().LongTermStorageSettings.UseCustomCredentials)
			{
				var impersonator = new NetworkTokenProvider(GetWizard().GetTaskInfo().LongTermStorageSettings.UserName, GetWizard().GetTaskInfo().LongTermStorageSettings.Password);

				ImpersonatorInvoker.TryImpersonate(
					() => RetryFileHelper.CopyFileWithRetry(GetWizard().GetRestoreSource(), newAdOnlineDumpFilePath),
					impersonator);

				ltsDumpPath = newAdOnlineDumpFilePath;
			}

			builder = new ADChangeBuilder(GetWizard().GetTaskInfo().DomainName);
			builder.isRestoreWizard = true;
			changesBuilt = null;
			// Both filters apply: the rollback wizard filter for this domain and the
			// database-modified filter.
			IPropertiesFilter rollbackingPropertiesFilter = new CompositePropertiesFilter(new List<IPropertiesFilter>
				{
					new RollbackWizardFilter(GetWizard().GetTaskInfo().DomainName),
					new DatabaseModifiedPropertiesFilter()
				});

			builder.PropertiesFilter = rollbackingPropertiesFilter;

			// The backup file gets the same impersonated copy when custom credentials are set, so
			// both sides of the comparison are local files.
			if (GetWizard().GetTaskInfo().LongTermStorageSettings.UseCustomCredentials)
			{
				var impersonator = new NetworkTokenProvider(GetWizard().GetTaskInfo().LongTermStorageSettings.UserName, GetWizard().GetTaskInfo().LongTermStorageSettings.Password);
				ImpersonatorInvoker.TryImpersonate(
					() => RetryFileHelper.CopyFileWithRetry(GetWizard().GetBackupPath(), oldAdOnlineDumpFilePath),
					impersonator);

				adDataFile = oldAdOnlineDumpFilePath;
			}

			// The backup is passed first and the comparison target second.
			changesBuilt = builder.Compare2(adDataFile, ltsDumpPath);
			// Runs from the end so that RemoveAt does not shift records that have not been checked
			// yet.
			for (i = changesBuilt.changes.Count - 1; i >= 0; i--)
			{
				var rec = (ADChangeElem)changesBuilt.changes[i];

				//removing filtered out records if any
				if (string.IsNullOrEmpty(rec.strObjectType))
					changesBuilt.changes.RemoveAt(i);
			}

			// `changes` refers to the same list as changesBuilt.changes, so this sort and the
			// later processing act on one list.
			changes = changesBuilt.changes;
			comparer = new ADChangeComparer();
			changes.Sort(comparer);

			builder.ProcessPropNames(changesBuilt, true, false);
			ADChangeNormalizer.SplitMultiValueDetails(changesBuilt.changes);
			FillMemberOfProperty(builder, changesBuilt);
			// Exchange post-processing has its own catch: a failure there is only logged, the
			// sorted list from above is kept and the run still ends with setOk true.
			try
			{
				// Exchange server changes are split off and pruned, the rest are filtered, then
				// both are merged back and sorted again.
				filteredByObjectTypeChanges = ProcessChangesMethods.SplitChangesByObjectType(OBJECT_TYPE.EXCHANGESERVER, changesBuilt);
				filteredByObjectTypeChanges = ProcessChangesMethods.RemoveUnnecessaryEcrChanges(filteredByObjectTypeChanges);
				ProcessChangesMethods.FilterExchangeChanges(changesBuilt, GetWizard().GetTaskInfo().DomainName, true);
				changesBuilt = ProcessChangesMethods.UniteChanges(filteredByObjectTypeChanges, changesBuilt, true);

				changes = changesBuilt.changes;
				changes.Sort(comparer);
			}
			catch (Exception ex)
			{
				Trace.TraceError("exception [{0}] occured while FillChangesFilter", ex.ToString());
			}
		}
		catch (Exception se)
		{
			Trace.TraceError("Exception in OnVisibleChanged method. Message is [" + se.Message + "], trace is [" + se.StackTrace + "]");
			MessageBox.Show(LocalizedResources.ReadLtsSnapshotProblem() + se.Message, LocalizedResources.RestoreWizardCaption(), MessageBoxButtons.OK, MessageBoxIcon.Error);
			GetWizard().GetIncludedItems().Add(LocalizedResources.ReadLtsSnapshotProblem() + se.Message);
			setOk = false;
			return;
		}
		finally
		{
			FileHelper.DeleteFileSafe(oldAdOnlineDumpFilePath);
			FileHelper.DeleteFileSafe(newAdOnlineDumpFilePath);
		}

		setOk = true;
	}

	public static void ReadDomainConfiguration(string domainName, ref string sessionName, ref string hostName)
	{
		ResultPropertyCollection properties = null;
		try
		{
			var adEntry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry("LDAP://" + domainName);
			string[] propertiesToLoad = { "dnsHostName", "distinguishedName" };
			var adSearcher = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(adEntry, "(&(objectCategory=domainDNS))", propertiesToLoad, SearchScope.Base);
			properties = adSearcher.FindOne().Properties;

			if (properties.Contains("dnsHostName"))
				hostName = properties["dnsHostName"][0].ToString();

			if (properties.Contains("distinguishedName"))
			{
				sessionName = properties["distinguishedName"][0].ToString();
				if (sessionName.Length > 0)
				{
					if (sessionName[sessionName.Length - 1] == '/')
						sessionName = sessionName.Remove(sessionName.Length - 1);
				}
			}

			if (hostName.Length == 0 || sessionName.Length == 0)
			{
				Trace.TraceWarning(@"DnsHostName and DistinguishedName properties are empty");
				throw new Exception("Can't get a domain's DnsHostName and DistinguishedName properties");
			}
		}
		catch (COMException ex)
		{
			Trace.TraceInformation(string.Format("Caught COMException: {0}", ex));
			throw new Exception(String.Format("LDAP connection failure. Path is [{1}]. Error is {0}", ex.Message, domainName), ex);
		}
	}

	/// <summary>
	/// Visits every detail of every change so the builder can map its property values for the
	/// restore wizard.
	/// </summary>
	private void FillMemberOfProperty(ADChangeBuilder builder, ADChanges chs)
	{
		foreach (ADChangeElem change in chs.changes)
		{
			foreach (ADChangeDetails det in change.arrDetails)
			{
				builder.MapPropertyValuesForRestoreWizard(det);
			}
		}
	}

	/// <summary>
	/// Used to re-enter ChangeLabel on the UI thread.
	/// </summary>
	private delegate void ProgressUpdateHandler(object sender);

	/// <summary>
	/// Timer callback that runs on a thread-pool thread every 1000 ms. Invoke blocks until the
	/// UI-thread call has returned, so the page is updated at most about one second after the
	/// worker ends.
	/// </summary>
	private void ChangeLabel(object sender)
	{
		if (progressBar1.InvokeRequired)
		{
			ProgressUpdateHandler sh = new ProgressUpdateHandler(ChangeLabel);
			Invoke(sh, new Object[] { sender });
			return;
		}

		if (!AsychWorkThread.IsAlive)
		{
			timer1.Dispose();

			// On success the bar switches from marquee to a full block bar, and the next buttons
			// depend on whether a restore is already pending.
			if (setOk)
			{
				progressBar1.Style = ProgressBarStyle.Blocks;
				progressBar1.Value = 100;
				label1.Text = Strings.ProgressTitleText();
				labelInfo.Text = Strings.ProgressMessageText();

				if (!ADCR.RestoreWizard.Wizard.HasPendingRestore)
					ApplyStep(PageButtons.AquiringDataChanges);
				else
					GetWizard().ApplyPageButtons(PageButtons.DiffView);
			}
			else
			{
				// On failure the restoring flag is cleared before the wizard navigates to its
				// error handling.
				GetWizard().SetRestoring(false);
				GetWizard().NavigateByAction(ErrorKind.Error);
			}
		}
	}

	/// <summary>
	/// Registered through AddSetActive. It resets the labels and bar, disables the page buttons
	/// while leaving Close enabled, starts the timer and then starts the worker.
	/// </summary>
	private void Step3CAD_VisibleChanged(object sender, CancelEventArgs e)
	{
		Trace.TraceInformation("Step3CAD_VisibleChanged");

		if (ADCR.RestoreWizard.Wizard.HasPendingRestore)
			GetWizard().Visible = true;

		labelInfo.Text = LocalizedResources.Step4COnprogress();
		progressBar1.Value = 0;
		progressBar1.Style = ProgressBarStyle.Marquee;
		ApplyStep(PageButtons.Nothing);
		GetWizard().EnableCloseButton();

		// A due time of 0 makes the first tick fire at once; later ticks follow every 1000 ms.
		timer1 = new System.Threading.Timer(ChangeLabel, null, 0, 1000);

		label1.Text = Strings.InfoDialogTitle();

		// A worker thread is created for Rollback and RestoreFromTombstone.
		switch (GetWizard().GetRestoreState())
		{
			case RestoreMode.Rollback:
				{
					AsychWorkThread = new System.Threading.Thread(SaveADdump);
					break;
				}
			case RestoreMode.RestoreFromTombstone:
				{
					// Tombstone worker. Unlike the rollback worker, it applies no property filter,
					// multi-value split or member-of mapping; it only processes property names and
					// Exchange changes.
					AsychWorkThread = new System.Threading.Thread(
						() =>
						{
							ADChanges changesBuilt = null;
							try
							{
								var changesBuilder = new ADChangeBuilder(GetWizard().GetTaskInfo().DomainName);
								changesBuilt = new ADChanges();
								var tombstoneObjBuilder = new TombstoneObjBuilder(
									GetWizard().GetTaskInfo().DomainName);
								changes = tombstoneObjBuilder.GetChanges(
									GetWizard().GetBackupTime(),
									GetWizard().GetRestorePointTime());
								changesBuilt.changes.AddRange(changes);

								var comparer = new ADChangeComparer();
								changes.Sort(comparer);

								changesBuilder.ProcessPropNames(changesBuilt, true, false);

								// If this step fails, `changes` stays the list returned by the
								// tombstone builder.
								try
								{
									var filteredByObjectTypeChanges = new ADChanges();
									filteredByObjectTypeChanges = ProcessChangesMethods.SplitChangesByObjectType(OBJECT_TYPE.EXCHANGESERVER, changesBuilt);
									filteredByObjectTypeChanges = ProcessChangesMethods.RemoveUnnecessaryEcrChanges(filteredByObjectTypeChanges);
									ProcessChangesMethods.FilterExchangeChanges(changesBuilt, GetWizard().GetTaskInfo().DomainName, true);
									changesBuilt = ProcessChangesMethods.UniteChanges(filteredByObjectTypeChanges, changesBuilt, true);
									changes = changesBuilt.changes;
									changes.Sort(comparer);
								}
								catch (Exception ex)
								{
									Trace.TraceError("exception [{0}] occured while FillChangesFilter", ex.ToString());
								}
							}
							catch (Exception se)
							{
								MessageBox.Show(LocalizedResources.ReadLtsSnapshotProblem() + se.Message, LocalizedResources.RestoreWizardCaption(), MessageBoxButtons.OK, MessageBoxIcon.Error);
								GetWizard().GetIncludedItems().Add(LocalizedResources.ReadLtsSnapshotProblem() + se.Message);
								setOk = false;
								return;
							}

							setOk = true;
						});
					break;
				}
		}

		AsychWorkThread.Start();
	}

	/// <summary>
	/// Registered through AddNext; it passes the current change list to the wizard as the selected
	/// items.
	/// </summary>
	private void Step3CAD_CommitData(object sender, CancelWithMessageEventArgs e)
	{
		ApplyStep(PageButtons.Nothing);
		GetWizard().SetSelectedItems(changes);
	}

	/// <summary>
	/// Disposes only the designer container; the timer is disposed by ChangeLabel.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	#region Component Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		label1 = new Label();
		progressBar1 = new ProgressBar();
		labelInfo = new Label();
		SuspendLayout();

		label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0xCC);
		label1.Location = new System.Drawing.Point(197, 35);
		label1.Name = "label1";
		label1.Size = new System.Drawing.Size(287, 48);
		label1.TabIndex = 36;
		label1.Text = GUIStrings.Step5aCliPageTitle;

		progressBar1.Anchor = ((AnchorStyles.Top | AnchorStyles.Left)
					| AnchorStyles.Right);
		progressBar1.Location = new System.Drawing.Point(200, 135);
		progressBar1.Name = "progressBar1";
		progressBar1.Size = new System.Drawing.Size(583, 28);
		progressBar1.Style = ProgressBarStyle.Marquee;
		progressBar1.TabIndex = 37;

		labelInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0xCC);
		labelInfo.Location = new System.Drawing.Point(197, 108);
		labelInfo.Name = "labelInfo";
		labelInfo.Size = new System.Drawing.Size(556, 15);
		labelInfo.TabIndex = 38;
		labelInfo.Text = GUIStrings.Step5aCliPageLabel;

		AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		Controls.Add(labelInfo);
		Controls.Add(progressBar1);
		Controls.Add(label1);
		Name = "RestoreProgress";
		Size = new System.Drawing.Size(784, 509);
		AddSetActive(new CancelEventHandler(Step3CAD_VisibleChanged));
		AddNext(new ValueChangedHandler(Step3CAD_CommitData));
		ResumeLayout(false);
	}

	#endregion
}
