/*
 * Wizard page that lets the user pick where an Active Directory restore comes from: a stored
 * snapshot of a managed domain, or a domain named in the second, editable list and checked over
 * LDAP. On activation it lists every managed domain that has at least one snapshot. When the
 * domain list changes, it fills the snapshot list with the snapshots that fall inside the wizard's
 * start and end times. When Next is pressed, the chosen mode either takes the snapshot picked in
 * the list or searches for the snapshots nearest the wizard's backup and restore point times, then
 * writes those times and the snapshot file paths back into the wizard. The steps read the domain's
 * task through GetWizard().GetTaskInfo() only after EstablishGptmpyGetSnapshotsCollection has made
 * it current, and the snapshot list shares its indexes with timesOfSelectedSnapshots.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.DirectoryServices;
using System.Linq;
using System.Windows.Forms;

using ADCR.RestoreWizard;
using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;
using Ellavan.ADA.Workflow.Common;

/// <summary>
/// Handlers are wired in InitializeComponent: set-active, Next and Back go through the
/// ContainerHost registration methods, and the rest through control events.
/// </summary>
public sealed class RestoreSourcePage : ContainerHost
{
    private RadioButton LTARadioButton;
    private RadioButton TombstoneRadioButton;
    private ComboBox DCListComboBox;
    private ComboBox TargetDCListComboBox;
    private Label label1;
    private Label label2;
    private Label label6;
    private ComboBox snapShotSelectionComboBox;
    private CheckBox restoreATTCheckbox;
    private Label label3;
    private Label lblAvailableSnapshots;
    /// <summary>
    /// Results of FindChosenSnapshotFromUiChoices, where DateTime.MinValue means none was found.
    /// latestYoungerThanGp is the latest snapshot at or before the backup time, and
    /// lastSnapshotOlderThanGpSnapshot is the one at or after it. The two Lsla fields hold the same
    /// for the restore point time.
    /// </summary>
    private DateTime lastSnapshotOlderThanGpLslaSnapshot = DateTime.MinValue;
    private DateTime latestYoungerThanGp = DateTime.MinValue;
    private DateTime latestYoungerThanGpLslaSnapshot = DateTime.MinValue;
    private DateTime lastSnapshotOlderThanGpSnapshot = DateTime.MinValue;
    /// <summary>
    /// Until OnAvailableSnapshotsConfirmed sets this,
    /// DisplayAvailableSnapshotsAccordingToUiChoiceMade hides the snapshot controls and returns,
    /// including when ListAllManagedDomains selects the first domain. Nothing resets it afterwards.
    /// </summary>
    private bool CmbAvailableSnapshotSelectionComplete = false;
    /// <summary>
    /// Sorted UTC times, shown in the same order as local-time strings in
    /// snapShotSelectionComboBox; AdvanceWizardPage turns the combo's SelectedIndex into a time
    /// through this list.
    /// </summary>
    private List<DateTime> timesOfSelectedSnapshots = new List<DateTime>();
    private IContainer components = null;


    public RestoreSourcePage()
        {
	        InitializeComponent();
        }

    /// <summary>
    /// Rebuilds the domain lists each time the page is entered, before the base class handling
    /// runs.
    /// </summary>
    public override void OnSetActive(CancelEventArgs e)
    {
        ListAllManagedDomains(); 
        base.OnSetActive(e);
    }

    /// <summary>
    /// Clears and refills both domain lists from the wizard's tasks, adding a domain only when its
    /// repository holds at least one snapshot, then sets the mode radio buttons to match whether
    /// any were found.
    /// </summary>
    private void ListAllManagedDomains()
    {
        DCListComboBox.Items.Clear(); 
        TargetDCListComboBox.Items.Clear(); 
        foreach (CTaskInfo task in GetWizard().GetTaskInfos())
        {
            CTaskInfo taskInfo = task; 
            try
            {
                // Any() stops at the first snapshot; a domain whose lookup throws is logged by the
                // catch below and left out of both lists.
                bool tombstonePresent = taskInfo.LongTermStorageRepository.ActiveDirectory.GetActiveDirectorySnapshots().Any();
                if (tombstonePresent)
                {
                    DCListComboBox.Items.Add(taskInfo.DomainName);
                    TargetDCListComboBox.Items.Add(taskInfo.DomainName);
                }
                else
                {
                    Trace.TraceWarning("No snapshots exist for domain {0} - skipping.", taskInfo.DomainName);
                }
                // Runs on every pass, so the target list has a selection as soon as one domain is
                // added; because the list is Sorted, Items[0] is the alphabetically first domain,
                // not the first task.
                if (TargetDCListComboBox.Items.Count > 0)
                    TargetDCListComboBox.SelectedItem = TargetDCListComboBox.Items[0];
            }
            catch (Exception ex)
            {
                Trace.TraceError("DataProcessor OnWizardBack error", taskInfo, ex.ToString());
            }
        }

        // With no snapshot-bearing domain the page falls back to the second mode and locks the
        // domain list; otherwise the first domain is selected, which raises SelectedIndexChanged
        // and the snapshot refresh.
        if (DCListComboBox.Items.Count > 0)
        {
            DCListComboBox.SelectedItem = DCListComboBox.Items[0];
            LTARadioButton.Checked = true;
            TargetDCListComboBox.Enabled = false;
        }
        else
        {
            TombstoneRadioButton.Checked = true;
            DCListComboBox.Enabled = false;
        }
    }

    /// <summary>
    /// Gets the upper date and time boundary (the times are in local server time).
    /// </summary>
    private DateTime GetUpperDateTimeBoundaryLocalTime()
    {
        // Midnight at the start of the wizard's end date, built as an unspecified-kind value that
        // ToUniversalTime treats as local and converts to UTC. With the machine at UTC+2 and an
        // end time of 7 March 17:40, the result is 6 March 22:00 UTC.
        return new DateTime(
            GetWizard().GetEndTime().Year,
            GetWizard().GetEndTime().Month,
            GetWizard().GetEndTime().Day,
            0,
            0,
            0).ToUniversalTime();
    }

    /// <summary>
    /// Finds the first task whose domain matches case-insensitively and makes it the wizard's
    /// current task. It then prepares the shared connection factories, omit list and registry node
    /// for it, using the task's data processing account. Returns false when no task matches,
    /// leaving the current task as it was.
    /// </summary>
    private bool EstablishGptmpyGetSnapshotsCollection(string domain)
    {
        CTaskInfo taskSelected = null;
        bool managedDomainSelected = false; 
        foreach (CTaskInfo task in GetWizard().GetTaskInfos())
        {
            if (!(task.DomainName.Equals(domain, StringComparison.OrdinalIgnoreCase)))
                continue;

            managedDomainSelected = true;
            taskSelected = task; 
            GetWizard().SetTaskInfo(taskSelected);
            var cred = taskSelected.DataProcessingAccount;
            InitializationManager.InitializeSingletonAdConnectionFactories(taskSelected.ContainerId,
                ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid,
                taskSelected.ScopeItemId,
                cred.UserName,
                cred.Password,
            true);
            InitializationManager.InitializeOmitListManager(taskSelected.ContainerId, new Guid("{10276E96-6425-43FF-ABD0-43160B6CF5BB}"));
            RegistryKeysManager.Instance.InitializeMORegistryNode(domain);
            // Only the first matching task is used.
            break;
        }

        return managedDomainSelected; 
    }

    /// <summary>
    /// Refills the snapshot list for the domain chosen in DCListComboBox, keeping the earlier
    /// selection if its text is still present and otherwise selecting the latest snapshot.
    /// </summary>
    private void DisplayAvailableSnapshotsAccordingToUiChoiceMade()
    {
        Collection<SnapshotInformation> tombstoneSnapshotsAvailable = null;
        List<DateTime> snapShotListDateTime = null;

        // Nothing is shown when no domain qualifies or before the page has been activated once;
        // the controls are hidden and disabled instead.
        if (DCListComboBox.Items.Count < 1 || !CmbAvailableSnapshotSelectionComplete)
        {
            ShowHideSnapshotSelectionControls(false);

            return;
        }

        ShowHideSnapshotSelectionControls(true);

        EstablishGptmpyGetSnapshotsCollection(DCListComboBox.Text); 

        try
        {
            // Get all AD snapshots 
            tombstoneSnapshotsAvailable = GetWizard().GetTaskInfo().LongTermStorageRepository.ActiveDirectory.GetActiveDirectorySnapshots();
            // The filter keeps snapshots from the wizard's start time to its end time, both ends
            // inclusive and compared in UTC. For example, an end time of 5 March 00:00 still keeps
            // a snapshot taken exactly then.
            snapShotListDateTime = tombstoneSnapshotsAvailable.Select(x => x.TimeOfSnapshot).ToList();

            //filter snapshots
            timesOfSelectedSnapshots = FilterListOfAllSnapshotDatesByAdvancedFilter(snapShotListDateTime, GetWizard().GetStartTime().ToUniversalTime(), GetWizard().GetEndTime().ToUniversalTime(),
                true, true);
            // The ascending sort makes the last combo entry the latest snapshot and fixes the
            // index order shared with the combo.
            timesOfSelectedSnapshots.Sort();
            
            //get from the snapshots combobox
            string previousSelectedSnapshot = null;

            // The text of the current choice is saved because the items are rebuilt from scratch
            // and matched by string afterwards.
            if (snapShotSelectionComboBox.SelectedItem != null)
            {
                previousSelectedSnapshot = snapShotSelectionComboBox.SelectedItem.ToString();
            }

            snapShotSelectionComboBox.Items.Clear();
            if (timesOfSelectedSnapshots.Count >= 1)
            {
                bool bShownLocalDateTimeisUtc = false;

                foreach (DateTime snapshotUtcTime in timesOfSelectedSnapshots)
                {
                    // Shown in the machine's local time with default formatting, so matching the
                    // previous selection depends on the same culture and time zone.
                    DateTime localSnapshotTime = snapshotUtcTime.ToLocalTime();
                    string localSnapshotTimeAsString = localSnapshotTime.ToString();

                    snapShotSelectionComboBox.Items.Add(localSnapshotTimeAsString);

                    if (previousSelectedSnapshot != null && localSnapshotTimeAsString.EqualsCaseInsensitive(previousSelectedSnapshot))
                    {
                        // The item just added sits at Count - 1, which is also its index in
                        // timesOfSelectedSnapshots.
                        snapShotSelectionComboBox.SelectedIndex = snapShotSelectionComboBox.Items.Count - 1;
                        bShownLocalDateTimeisUtc = true;
                    }

                }

                // If the previous choice is gone, or there was none, the last and therefore latest
                // snapshot is selected.
                if (!bShownLocalDateTimeisUtc)
                    snapShotSelectionComboBox.SelectedIndex = snapShotSelectionComboBox.Items.Count - 1;

                Trace.TraceInformation("{0} snapshots Available to restore", timesOfSelectedSnapshots.Count);
            }
            else
            {
                // An empty range hides the controls, which also unchecks restoreATTCheckbox and so
                // sends the Next handler down the nearest-snapshot search.
                ShowHideSnapshotSelectionControls(false);
                Trace.TraceInformation("No snapshots available to restore");
            }
        }
        catch (Exception ex)
        {
            // Any failure while reading or filtering snapshots leaves the list as it stands and
            // hides the controls.
            Trace.TraceError(ex.ToString());
            ShowHideSnapshotSelectionControls(false);
        }
        return; 
    }

    /// <summary>
    /// Showing only enables the checkbox; the snapshot list stays disabled until the checkbox is
    /// checked. Hiding disables both and unchecks the checkbox.
    /// </summary>
    private void ShowHideSnapshotSelectionControls(bool showSnapshotSelectionControls)
    {
        if (showSnapshotSelectionControls)
        {
            restoreATTCheckbox.Enabled = true;
            if (restoreATTCheckbox.Checked == false)
            {
                snapShotSelectionComboBox.Enabled = false;
            }
        }
        else
        {
            snapShotSelectionComboBox.Enabled = false;
            restoreATTCheckbox.Enabled = false;
            restoreATTCheckbox.Checked = false;
        }
    }

    /// <summary>
    /// Used when the wizard already has a pending restore: builds the backup path and restore
    /// source from the repository folder and the file names for the wizard's backup and restore
    /// point times. Failures are only logged, so Next still proceeds.
    /// </summary>
    private void ApplyPendingRestorePaths()
    {
        try
        {
            var pathToFiles = GetWizard().GetTaskInfo().LongTermStorageRepository.ActiveDirectory.Path;
            GetWizard().GetTaskInfo().DomainName = Wizard.RestoreLogPath;
            Trace.TraceInformation(StringLookup.fi(2068694044) + pathToFiles);
            GetWizard().SetBackupPath(pathToFiles + @"/" + ADSnapshot.ConstructFileName(GetWizard().GetBackupTime()));
            GetWizard().SetRestoreSource(pathToFiles + @"/" + ADSnapshot.ConstructFileName(GetWizard().GetRestorePointTime()));
        }
        catch (Exception ex)
        {
            Trace.TraceWarning(StringLookup.fi(2068694067) + ex.ToString());
        }
    }

    /// <summary>
    /// Returns the text unchanged when it contains no " - "; otherwise the part before the first
    /// occurrence is kept and the replacement follows it.
    /// </summary>
    private static string ReplaceSeparator(string text, string replacement)
    {
        int separatorIndex = text.IndexOf(" - ");
        if (separatorIndex < 0)
            return text;

        string result = separatorIndex > 0 ? text.Substring(0, separatorIndex) : string.Empty;
        result += replacement;
        result += text.Substring(separatorIndex + 1);
        return result;
    }

    /// <summary>
    /// Used when no snapshot was picked explicitly. It finds the snapshots of the current task
    /// nearest the wizard's backup time and, unless a backup is selected, nearest the restore point
    /// time. It updates the wizard's times and asks the user when only a distant snapshot exists.
    /// Returns false to keep the wizard on this page.
    /// </summary>
    private bool FindChosenSnapshotFromUiChoices() 
    {
        Trace.TraceInformation("About to attempt to FindChosenSnapshotFromUiChoices");
        bool snapshotChosen = true;
       
        var snapshotsChoices = GetWizard().GetTaskInfo().LongTermStorageRepository.ActiveDirectory.GetActiveDirectorySnapshots();
        var snapShotListDateTime = snapshotsChoices.Select(x => x.TimeOfSnapshot).ToList<DateTime>();
        snapShotListDateTime.Sort();
        
        // With sorted times [1, 3, 5] and a backup time of 4, the first test last passes at 3 and
        // the second at 5. With a backup time of exactly 3, the first still ends at 3, but the
        // second also passes at index 2 and ends at 5, since later matches overwrite earlier ones.
        for (var snapShotIndex = 0; snapShotIndex < snapShotListDateTime.Count; snapShotIndex++)
        {
            if ((snapShotListDateTime[snapShotIndex] <= GetWizard().GetBackupTime()) && 
                ((snapShotIndex == (snapShotListDateTime.Count - 1)) || 
                (snapShotListDateTime[snapShotIndex + 1] >= GetWizard().GetBackupTime())))
            {
                latestYoungerThanGp = snapShotListDateTime[snapShotIndex]; // Might not be a match but it will be the closest 
            }

            if ((snapShotListDateTime[snapShotIndex] >= GetWizard().GetBackupTime()) && 
                ((snapShotIndex == 0) || 
                (snapShotListDateTime[snapShotIndex - 1] <= GetWizard().GetBackupTime())))
            {
                lastSnapshotOlderThanGpSnapshot = snapShotListDateTime[snapShotIndex];     // Might not be a match but it will be the closest  
            }
        }

        // The same search around the restore point time, run only when no backup is selected.
        if (!GetWizard().IsBackupSelected())
        {
            for (var snapShotIndex = 0; snapShotIndex < snapShotListDateTime.Count; snapShotIndex++)
            {
                // Need both less than or equal to and greater than or equal to to handle corner case scenario of snapshot matching time choice exactly 

                if ((snapShotListDateTime[snapShotIndex] <= GetWizard().GetRestorePointTime()) && ((snapShotIndex == (snapShotListDateTime.Count - 1)) || (snapShotListDateTime[snapShotIndex + 1] >= GetWizard().GetRestorePointTime())))
                    latestYoungerThanGpLslaSnapshot = snapShotListDateTime[snapShotIndex]; // Might not be a match but it will be the closest 

                if ((snapShotListDateTime[snapShotIndex] >= GetWizard().GetRestorePointTime()) && ((snapShotIndex == 0) || (snapShotListDateTime[snapShotIndex - 1] <= GetWizard().GetRestorePointTime())))
                    lastSnapshotOlderThanGpLslaSnapshot = snapShotListDateTime[snapShotIndex];
            }
        }

        // With no snapshot at or after the restore point, the restore point becomes today's local
        // midnight in UTC and is marked confirmed; otherwise it moves to that snapshot.
        if (lastSnapshotOlderThanGpLslaSnapshot == DateTime.MinValue && !GetWizard().IsBackupSelected())
        {
            GetWizard().SetRestorePointTime(DateTime.Now.Date.ToUniversalTime());
            GetWizard().SetRestoreConfirmed(true);
        }
        else if (!GetWizard().IsBackupSelected())
        {
            GetWizard().SetRestorePointTime(lastSnapshotOlderThanGpLslaSnapshot);
        }

        // A nearest earlier snapshot more than a day before the backup time needs the user's
        // consent. A backup time of 10 March 12:00 and a snapshot from 8 March 09:00 are 51 hours
        // apart, so the prompt appears: Yes adopts the snapshot and No keeps the page.
        if (GetWizard().GetBackupTime() - latestYoungerThanGp > new TimeSpan(24, 0, 0) && latestYoungerThanGp != DateTime.MinValue)
        {
            string chosenDate = GetWizard().GetStartTime().Date.ToShortDateString();
            string closestSnapshot = Shared_Methods.GetDateTimeStringRegional(latestYoungerThanGp.ToLocalTime());
            closestSnapshot = ReplaceSeparator(closestSnapshot, StringLookup.fi(2068694127));
            string msgText = string.Format(LocalizedResources.UiUseClosestSnapshot, chosenDate, closestSnapshot);
            if (MessageBox.Show(msgText, LocalizedResources.UiErrorMessageBox + " - " + LocalizedResources.TitleBarText, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
            {
                snapshotChosen = false;
            }
            else
            {
                GetWizard().SetBackupTime(latestYoungerThanGp);
            }
        }
        else if (latestYoungerThanGp == DateTime.MinValue && lastSnapshotOlderThanGpSnapshot < GetWizard().GetRestorePointTime())
        {
            // Reached when no snapshot lies at or before the backup time: the user is offered the
            // one after it, provided it is earlier than the restore point time.
            string chosenDate = GetWizard().GetStartTime().Date.ToShortDateString();
            string closestSnapshot = Shared_Methods.GetDateTimeStringRegional(lastSnapshotOlderThanGpSnapshot.ToLocalTime());
            closestSnapshot = ReplaceSeparator(closestSnapshot, StringLookup.fi(2068694127));
            string msgText = string.Format(LocalizedResources.UiUseClosestSnapshot, chosenDate, closestSnapshot);
            if (MessageBox.Show(msgText, LocalizedResources.UiErrorMessageBox + " - " + LocalizedResources.TitleBarText, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
            {
                snapshotChosen = false;
            }
            else
            {
                GetWizard().SetBackupTime(lastSnapshotOlderThanGpSnapshot);
            }
        }
        else if (latestYoungerThanGp == DateTime.MinValue && (lastSnapshotOlderThanGpSnapshot >= GetWizard().GetRestorePointTime() || lastSnapshotOlderThanGpSnapshot == DateTime.MinValue))
        {
            // With no usable snapshot on either side, the OK-only box returns OK, so the method
            // reports false and the page stays.
            string msgText = LocalizedResources.UiNoSnapshotAvailable;
            if (MessageBox.Show(msgText, LocalizedResources.UiErrorMessageBox + " - " + LocalizedResources.TitleBarText, MessageBoxButtons.OK, MessageBoxIcon.Exclamation) == DialogResult.OK)
            {
                snapshotChosen = false;
            }
        }
        else
        {
            // The nearest earlier snapshot is within a day, so it becomes the backup time without
            // asking.
            GetWizard().SetBackupTime(latestYoungerThanGp);
        }

        return snapshotChosen; 
    }

    /// <summary>
    /// Helpers for the filter below: inclusive makes a value equal to the boundary count as inside.
    /// </summary>
    private bool IsLaterThan(DateTime value, DateTime boundary, bool inclusive)
    {
        if (inclusive)
            return value >= boundary;
        return value > boundary;
    }

    private bool IsEarlierThan(DateTime value, DateTime boundary, bool inclusive)
    {
        if (inclusive)
            return value <= boundary;
        return value < boundary;
    }

    /// <summary>
    /// Keeps the input order and returns a new list; a null boundary leaves that side open. For
    /// example, times 1, 2, 3 with bounds 1 and 3, lower exclusive and upper inclusive, keep 2 and
    /// 3.
    /// </summary>
    private List<DateTime> FilterListOfAllSnapshotDatesByAdvancedFilter(List<DateTime> snapshotTimes, DateTime? lowerBoundary, DateTime? upperBoundary, bool includeLower, bool includeUpper)
    {
        List<DateTime> filteredTimes = new List<DateTime>();
        foreach (DateTime snapshotTime in snapshotTimes)
        {
            bool afterLower = lowerBoundary.HasValue ? IsLaterThan(snapshotTime, lowerBoundary.Value, includeLower) : true;
            if (afterLower && (!upperBoundary.HasValue || IsEarlierThan(snapshotTime, upperBoundary.Value, includeUpper)))
            {
                filteredTimes.Add(snapshotTime);
            }
        }
        return filteredTimes;
    }

    /// <summary>
    /// The upper side is left open, so the upper inclusive flag has no effect here.
    /// </summary>
    private List<DateTime> FilterSnapshotsLaterThan(List<DateTime> snapshotTimes, DateTime lowerBoundary, bool inclusive)
    {
        return FilterListOfAllSnapshotDatesByAdvancedFilter(snapshotTimes, lowerBoundary, null, inclusive, true);
    }

    /// <summary>
    /// Returns DateTime.MaxValue for an empty list; the only caller checks for emptiness first.
    /// </summary>
    private DateTime GetEarliestTime(List<DateTime> snapshotTimes)
    {
        DateTime earliest = DateTime.MaxValue;
        foreach (DateTime snapshotTime in snapshotTimes)
        {
            if (snapshotTime < earliest)
                earliest = snapshotTime;
        }
        return earliest;
    }

    /// <summary>
    /// Used when a snapshot was picked in the list: that snapshot becomes the backup time. The
    /// restore point becomes the earliest snapshot at or after midnight of the wizard's end date
    /// and strictly after the picked one. With the picked time 5 March 10:00, an end date of 7
    /// March, snapshots on 6 March, 7 March 02:00 and 8 March, and local time at UTC, the restore
    /// point is 7 March 02:00.
    /// </summary>
    private void AdvanceWizardPage()
    {
        // Relies on the combo and timesOfSelectedSnapshots sharing indexes; with nothing selected
        // the index is -1 and the lookup throws, which RestoreFromSnapshots catches.
        DateTime selectedSnapshotTime = timesOfSelectedSnapshots[snapShotSelectionComboBox.SelectedIndex];
        Trace.TraceInformation(StringLookup.fi(2068694418), selectedSnapshotTime);

        var snapshotsChoices = GetWizard().GetTaskInfo().LongTermStorageRepository.ActiveDirectory.GetActiveDirectorySnapshots();
        List<DateTime> laterSnapshots = snapshotsChoices.Select(x => x.TimeOfSnapshot).ToList();
        DateTime upperBoundary = GetUpperDateTimeBoundaryLocalTime();
        laterSnapshots = FilterSnapshotsLaterThan(laterSnapshots, upperBoundary, true);
        laterSnapshots = FilterSnapshotsLaterThan(laterSnapshots, selectedSnapshotTime, false);
        laterSnapshots.Sort();
        Trace.TraceInformation(StringLookup.fi(2068694436), laterSnapshots.Count);

        DateTime restorePointTime;
        // With no later snapshot, the restore point falls back to today's local midnight in UTC
        // and is marked confirmed, as in FindChosenSnapshotFromUiChoices.
        if (laterSnapshots.Count == 0)
        {
            restorePointTime = DateTime.Now.Date.ToUniversalTime();
            GetWizard().SetRestoreConfirmed(true);
        }
        else
        {
            restorePointTime = GetEarliestTime(laterSnapshots);
        }

        GetWizard().SetRestoreDates(timesOfSelectedSnapshots);
        GetWizard().SetBackupTime(selectedSnapshotTime);
        GetWizard().SetRestorePointTime(restorePointTime);
    }

    /// <summary>
    /// Snapshot files are addressed as the repository path, a forward slash and the file name
    /// ADSnapshot builds from a time; the backup time must already have been set by
    /// AdvanceWizardPage or FindChosenSnapshotFromUiChoices.
    /// </summary>
    private void ConstructPathsToSnapshotChosen()
    {
        var pathToFiles = GetWizard().GetTaskInfo().LongTermStorageRepository.ActiveDirectory.Path;
        GetWizard().SetBackupPath(pathToFiles + @"/" + ADSnapshot.ConstructFileName(GetWizard().GetBackupTime()));

        if (!GetWizard().IsBackupSelected())  //Need to construct the path to the lightweight snapshot as well 
        {
            GetWizard().SetRestoreSource(pathToFiles + @"/" + ADSnapshot.ConstructFileName(GetWizard().GetRestorePointTime()));
        }

    }

    /// <summary>
    /// Next handling for the snapshot mode. A checked restoreATTCheckbox means the list choice is
    /// used; otherwise the nearest-snapshot search runs and its answer decides whether the wizard
    /// moves on. Paths are built in both cases, even when the user declined.
    /// </summary>
    private bool RestoreFromSnapshots()
    {
        bool wizardFlowIteratesForward = true;

        GetWizard().SetRestoreState(RestoreMode.RestoreFromSnapshots);

        // Makes the selected domain's task current before anything reads
        // GetWizard().GetTaskInfo().
        EstablishGptmpyGetSnapshotsCollection(DCListComboBox.Text);

        try
        {
            var selectionCompletedConfirmedWizardStep = restoreATTCheckbox.Checked;

            if (selectionCompletedConfirmedWizardStep)
            {
                AdvanceWizardPage();
            }
            else
            {
               wizardFlowIteratesForward = FindChosenSnapshotFromUiChoices();
            }

            ConstructPathsToSnapshotChosen();

            Trace.TraceInformation("Selected Snapshot for Restore: {0}", GetWizard().GetRestoreState()); 
            Trace.TraceInformation("Selected domain {0}", GetWizard().GetRestoreSource()); 
            Trace.TraceInformation(@"About to call ""Shared_Methods.PopulateFromTestingThisistheDomainWeWant""", GetWizard().GetBackupPath());
            Trace.TraceInformation("Selected domain {0}", GetWizard().GetTaskInfo().DomainName);
        }
        catch (Exception ex)
        {
            // On failure, restoring is switched off, the message is shown and recorded in the
            // wizard's included items, and the error screen is requested. The return value stays
            // true, so Next is not cancelled here.
            Trace.TraceError(ex.Message);
            GetWizard().GetIncludedItems().Add(LocalizedResources.ErrorMessage + ex.Message);
            GetWizard().SetRestoring(false);
            GetWizard().GetIncludedItems().Add(LocalizedResources.ErrorMessage + ex.Message);
            MessageBox.Show(LocalizedResources.ErrorMessage + ex.Message, LocalizedResources.lblError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            GetWizard().NavigateByAction(ErrorKind.RequestDisplayErrorScreenState);
        }
  
        return wizardFlowIteratesForward;
    }

    /// <summary>
    /// Next handling for the second mode. It requires a domain name, makes that domain's task
    /// current and looks for a trustedDomain object under an LDAP path built from the name, using
    /// the shared connection factory. Each failure shows a warning and returns false, keeping the
    /// wizard on this page.
    /// </summary>
    private bool RestoreFromTombstoneMode()
    {
        bool nextSelected = true;

        GetWizard().SetRestoreState(RestoreMode.RestoreFromTombstone);
        string targetDC = TargetDCListComboBox.Text;
        string errorMessage;


        if (String.IsNullOrEmpty(targetDC))
        {
            string messageText = LocalizedResources.SelectDomain;

            if (MessageBox.Show(messageText, LocalizedResources.UiErrorMessageBox + " - " + LocalizedResources.TitleBarText, MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK)
            {
                nextSelected = false;
            }
        }

        // Built before the checks so that an unknown domain, an empty search and any exception all
        // report the same text.
        errorMessage = String.Format(LocalizedResources.UiNoDirectoryEntryFoundForDomain, targetDC); 

        if (nextSelected)
        {
            try
            {
                if (!EstablishGptmpyGetSnapshotsCollection(targetDC))
                {
                    // A name typed into the editable list that matches no managed task ends up in
                    // the catch below.
                    throw new Exception(errorMessage);
                }

                DirectoryEntry searchRoot = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry("LDAP://" + targetDC);
                DirectorySearcher searcher = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(searchRoot, "(objectclass=trustedDomain)");
                // FindOne returns null when nothing matches the filter.
                var result = searcher.FindOne();
                if (result == null && MessageBox.Show(errorMessage, LocalizedResources.UiErrorMessageBox + " - " + LocalizedResources.TitleBarText, MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK)
                {
                    nextSelected = false;
                }

            }
            catch (Exception ex)
            {
                Trace.TraceError("tp failed " + ex.Message + "   " + ex.StackTrace);
                if (MessageBox.Show(errorMessage, LocalizedResources.UiErrorMessageBox + " - " + LocalizedResources.TitleBarText, MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK)
                {
                    nextSelected = false;
                }
            }
        }

        if (nextSelected)
        {
            Trace.TraceInformation("Selected Snapshot for Restore: {0}", GetWizard().GetRestoreState());
            Trace.TraceInformation("Selected domain {0}", GetWizard().GetTaskInfo().DomainName); 
        }

        return nextSelected; 
    }

    /// <summary>
    /// Lifts the first-activation gate before refreshing, so the snapshot list loads from now on,
    /// and clears any earlier restore confirmation.
    /// </summary>
    private void OnAvailableSnapshotsConfirmed()
    {
        CmbAvailableSnapshotSelectionComplete = true;
        DisplayAvailableSnapshotsAccordingToUiChoiceMade();
        GetWizard().SetRestoreConfirmed(false);
    }

    /// <summary>
    /// Registered through AddSetActive. After refreshing the snapshot list and enabling Back, Next
    /// and Finish, a pending restore makes the page move on by itself as if Next had been clicked.
    /// </summary>
    private void OnPageSetActive(object sender, CancelEventArgs e)
    {
        OnAvailableSnapshotsConfirmed();
        Trace.TraceInformation(StringLookup.fi(2068694371));
        ApplyStep(PageButtons.Back | PageButtons.Next | PageButtons.Finish);
        if (Wizard.HasPendingRestore)
        {
            GetWizard().OnNextClick(null, null);
        }
    }

    /// <summary>
    /// CheckedChanged also fires for the button that loses its check, so only the newly checked one
    /// acts. Choosing snapshots with no qualifying domain shows a message and switches back to the
    /// other mode, which raises that button's handler.
    /// </summary>
    private void OnLtaRadioButtonCheckedChanged(object sender, EventArgs e)
    {
        if (!((RadioButton)sender).Checked)
            return;

        if (DCListComboBox.Items.Count <= 0)
        {
            MessageBox.Show(LocalizedResources.UiNoSnapshotsForAnyDomain, LocalizedResources.UiErrorMessageBox, MessageBoxButtons.OK, MessageBoxIcon.Information);
            TombstoneRadioButton.Checked = true;
        }
        else
        {
            TargetDCListComboBox.Enabled = false;
            DCListComboBox.Enabled = true;
            // The snapshot controls come back only if a list was already loaded.
            if (snapShotSelectionComboBox.Items.Count > 0)
            {
                ShowHideSnapshotSelectionControls(true);
            }
        }
    }

    private void OnTombstoneRadioButtonCheckedChanged(object sender, EventArgs e)
    {
        if (((RadioButton)sender).Checked)
        {
            TargetDCListComboBox.Enabled = true;
            DCListComboBox.Enabled = false;
            ShowHideSnapshotSelectionControls(false);
        }
    }

    /// <summary>
    /// Registered through AddNext; setting e.Cancel keeps the wizard on this page. A pending
    /// restore takes precedence over the selected mode.
    /// </summary>
    private void OnConfirmClicked(object sender, CancelWithMessageEventArgs e)
    {
        if (Wizard.HasPendingRestore)
        {
            ApplyPendingRestorePaths();
        }
        else if (LTARadioButton.Checked)
        {
            e.Cancel = !RestoreFromSnapshots();
        }
        else if (TombstoneRadioButton.Checked)
        {
            e.Cancel = !RestoreFromTombstoneMode();
        }
    }

    /// <summary>
    /// Registered through AddBack. Emptying the list means the next refresh has no earlier choice
    /// and selects the latest snapshot.
    /// </summary>
    private void OnWizardPageActivated(object sender, CancelWithMessageEventArgs e)
    {
        snapShotSelectionComboBox.Items.Clear();
        Trace.TraceInformation("in OnWizardPageActivated");
    }

    private void OnDcListComboBoxSelectedIndexChanged(object sender, EventArgs e)
    {
        DisplayAvailableSnapshotsAccordingToUiChoiceMade();
    }

    /// <summary>
    /// The snapshot list is usable only while this box is checked, and RestoreFromSnapshots reads
    /// the same box to choose between the listed snapshot and the nearest-snapshot search.
    /// </summary>
    private void restoreATTCheckbox_CheckedChanged(object sender, EventArgs e)
    {
        snapShotSelectionComboBox.Enabled = restoreATTCheckbox.Checked;
    }

    private void label1_Click(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Designer components are disposed only when called through Dispose(), not from a finalizer.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout and wiring. The domain list is a sorted drop-down list, while the target
    /// list is editable, which is why its Text is read. The snapshot list is not sorted, keeping
    /// its indexes aligned with timesOfSelectedSnapshots.
    /// </summary>
    private void InitializeComponent()
    {
        this.restoreATTCheckbox = new System.Windows.Forms.CheckBox();
        this.snapShotSelectionComboBox = new System.Windows.Forms.ComboBox();
        this.label6 = new System.Windows.Forms.Label();
        this.TargetDCListComboBox = new System.Windows.Forms.ComboBox();
        this.DCListComboBox = new System.Windows.Forms.ComboBox();
        this.TombstoneRadioButton = new System.Windows.Forms.RadioButton();
        this.LTARadioButton = new System.Windows.Forms.RadioButton();
        this.label1 = new System.Windows.Forms.Label();
        this.label2 = new System.Windows.Forms.Label();
        this.label3 = new System.Windows.Forms.Label();
        this.lblAvailableSnapshots = new System.Windows.Forms.Label();
        this.SuspendLayout();
        // 
        // restoreATTCheckbox
        // 
        this.restoreATTCheckbox.AutoSize = true;
        this.restoreATTCheckbox.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
        this.restoreATTCheckbox.Location = new System.Drawing.Point(214, 235);
        this.restoreATTCheckbox.Name = "restoreATTCheckbox";
        this.restoreATTCheckbox.Size = new System.Drawing.Size(189, 19);
        this.restoreATTCheckbox.TabIndex = 8;
        this.restoreATTCheckbox.Text = "Restore Active Time Tracker attributes";
        this.restoreATTCheckbox.UseVisualStyleBackColor = true;
        this.restoreATTCheckbox.CheckedChanged += new System.EventHandler(this.restoreATTCheckbox_CheckedChanged);
        // 
        // snapShotSelectionComboBox
        // 
        this.snapShotSelectionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.snapShotSelectionComboBox.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
        this.snapShotSelectionComboBox.FormattingEnabled = true;
        this.snapShotSelectionComboBox.Location = new System.Drawing.Point(234, 257);
        this.snapShotSelectionComboBox.Name = "snapShotSelectionComboBox";
        this.snapShotSelectionComboBox.Size = new System.Drawing.Size(277, 23);
        this.snapShotSelectionComboBox.TabIndex = 7;
        // 
        // label6
        // 
        this.label6.AutoSize = true;
        this.label6.Font = new System.Drawing.Font("Segoe UI", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
        this.label6.Location = new System.Drawing.Point(197, 35);
        this.label6.Name = "label6";
        this.label6.Size = new System.Drawing.Size(221, 30);
        this.label6.TabIndex = 6;
        this.label6.Text = "Recover Active Directory";
        // 
        // TargetDCListComboBox
        // 
        this.TargetDCListComboBox.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
        this.TargetDCListComboBox.FormattingEnabled = true;
        this.TargetDCListComboBox.Location = new System.Drawing.Point(323, 389);
        this.TargetDCListComboBox.Name = "TargetDCListComboBox";
        this.TargetDCListComboBox.Size = new System.Drawing.Size(188, 23);
        this.TargetDCListComboBox.Sorted = true;
        this.TargetDCListComboBox.TabIndex = 3;
        // 
        // DCListComboBox
        // 
        this.DCListComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.DCListComboBox.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
        this.DCListComboBox.FormattingEnabled = true;
        this.DCListComboBox.Location = new System.Drawing.Point(323, 188);
        this.DCListComboBox.Name = "DCListComboBox";
        this.DCListComboBox.Size = new System.Drawing.Size(188, 23);
        this.DCListComboBox.Sorted = true;
        this.DCListComboBox.TabIndex = 2;
        this.DCListComboBox.SelectedIndexChanged += new System.EventHandler(this.OnDcListComboBoxSelectedIndexChanged);
        // 
        // TombstoneRadioButton
        // 
        this.TombstoneRadioButton.AutoSize = true;
        this.TombstoneRadioButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
        this.TombstoneRadioButton.Location = new System.Drawing.Point(197, 310);
        this.TombstoneRadioButton.Name = "TombstoneRadioButton";
        this.TombstoneRadioButton.Size = new System.Drawing.Size(178, 19);
        this.TombstoneRadioButton.TabIndex = 1;
        this.TombstoneRadioButton.Text = "Recover from Backup Server";
        this.TombstoneRadioButton.UseVisualStyleBackColor = true;
        this.TombstoneRadioButton.CheckedChanged += new System.EventHandler(this.OnTombstoneRadioButtonCheckedChanged);
        // 
        // LTARadioButton
        // 
        this.LTARadioButton.AutoSize = true;
        this.LTARadioButton.Checked = true;
        this.LTARadioButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
        this.LTARadioButton.Location = new System.Drawing.Point(197, 108);
        this.LTARadioButton.Name = "LTARadioButton";
        this.LTARadioButton.Size = new System.Drawing.Size(251, 19);
        this.LTARadioButton.TabIndex = 0;
        this.LTARadioButton.TabStop = true;
        this.LTARadioButton.Text = "Recover from Ellavan Activity Monitor Server";
        this.LTARadioButton.UseVisualStyleBackColor = true;
        this.LTARadioButton.CheckedChanged += new System.EventHandler(this.OnLtaRadioButtonCheckedChanged);
        // 
        // label1
        // 
        this.label1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
        this.label1.Location = new System.Drawing.Point(214, 140);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(540, 32);
        this.label1.TabIndex = 4;
        this.label1.Text = "Recover from the state of a domain controller as known by the backup server";
        this.label1.Click += new System.EventHandler(this.label1_Click);
        // 
        // label2
        // 
        this.label2.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
        this.label2.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
        this.label2.Location = new System.Drawing.Point(214, 342);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(540, 32);
        this.label2.TabIndex = 5;
        this.label2.Text = "This method is significantly slower than the recommended approach. It is prefer" +
"red only if the backup server has been compromised";
        // 
        // label3
        // 
        this.label3.AutoSize = true;
        this.label3.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
        this.label3.Location = new System.Drawing.Point(214, 191);
        this.label3.Name = "label3";
        this.label3.Size = new System.Drawing.Size(96, 15);
        this.label3.TabIndex = 9;
        this.label3.Text = "Time of snapshot:";
        // 
        // lblAvailableSnapshots
        // 
        this.lblAvailableSnapshots.AutoSize = true;
        this.lblAvailableSnapshots.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
        this.lblAvailableSnapshots.Location = new System.Drawing.Point(214, 393);
        this.lblAvailableSnapshots.Name = "lblAvailableSnapshots";
        this.lblAvailableSnapshots.Size = new System.Drawing.Size(96, 15);
        this.lblAvailableSnapshots.TabIndex = 10;
        this.lblAvailableSnapshots.Text = "Time of snapshot:";
        // 
        // RestoreSourcePage
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.lblAvailableSnapshots);
        this.Controls.Add(this.label3);
        this.Controls.Add(this.restoreATTCheckbox);
        this.Controls.Add(this.snapShotSelectionComboBox);
        this.Controls.Add(this.label6);
        this.Controls.Add(this.TargetDCListComboBox);
        this.Controls.Add(this.DCListComboBox);
        this.Controls.Add(this.TombstoneRadioButton);
        this.Controls.Add(this.LTARadioButton);
        this.Controls.Add(this.label1);
        this.Controls.Add(this.label2);
        this.Name = "ChooseSourceAndAction";
        this.Size = new System.Drawing.Size(784, 509);
        this.AddSetActive(new System.ComponentModel.CancelEventHandler(this.OnPageSetActive));
        this.AddNext(new ValueChangedHandler(this.OnConfirmClicked));
        this.AddBack(new ValueChangedHandler(this.OnWizardPageActivated));
        this.ResumeLayout(false);
        this.PerformLayout();

    }
}
