/*
 * Keeps one configuration's state-in-time snapshot store in step with its container settings and
 * with update commands read from configuration storage. Start arms a periodic timer. Under a
 * per-configuration sync handle, it then reads the container and state configuration, marks the
 * run in progress and may run a first synchronization. Refresh reads the pending command and acts
 * on it: a stop command cancels the running update, while any other command works out which
 * container snapshot sessions to upload or delete, applies them and persists the resulting status.
 * The timer and UpdateDisplayState both go through Sync, which skips its work when the handle is
 * held elsewhere. The state configuration, the container list and the cancellation source are
 * shared fields that these paths replace and read.
 */
#region
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using Ellavan.AuditCore;
using Ellavan.WSA;
using Ellavan.WSA.Common;
using SCMLib.StateInTime.Library.Common.Configuration;
using SCMLib.StateInTime.Library.Common.ConfigurationProvider;
using SCMLib.StateInTime.Library.Common.Helper;
using SCMLib.StateInTime.Library.Common.Threading;
using SCMLib.StateInTime.Library.EllavanLogging;
using SCMLib.StateInTime.Library.SnapshotSync;
using SCMLib.StateInTime.StorageAudit;
using SCMLib.StateInTime.StorageAuditConfiguration;
using SCMLib.StaticReports;
using StateInTimeResources = SCMLib.Properties.StateInTimeResources;

#endregion

namespace SCMLib.StateInTime.StorageAudit
{
    /// <summary>
    /// Status reported by IsRunning and GetState comes from the in-memory
    /// StateInTimeStateConfiguration, which is null until ReadInitialConfiguration has run, so a
    /// fresh instance reports NotStarted.
    /// </summary>
    internal class AuditedSystemStateInTimeManager : IAuditedSystemStateInTimeManager
    {
        private readonly IConfigServer configServer;
        /// <summary>
        /// Parsed with new Guid(...) each time a sync handle is created or container configuration
        /// is read, so a value not in Guid format makes those calls throw FormatException.
        /// </summary>
        private readonly string configurationId;
        private readonly ITraceLogger tracer;
        /// <summary>
        /// Replaced on each ReadInitialConfiguration. Upload, delete, error reporting and
        /// Synchronyze all resolve container ids against this last-read list, while Sync reads its
        /// own fresh copy and leaves this field unchanged.
        /// </summary>
        private IEnumerable<IContainerConfiguration> containerConfiguration;
        private StateInTimeConfigurator stateInTimeConfigurator;
        private StateInTimeStateConfiguration stateInTimeStateConfiguration;
        private readonly ILongTermArchiveSnapshotReader longTermArchiveSnapshotReader;
        /// <summary>
        /// Called directly by the upload and delete paths; Synchronyze and Sync reach it only
        /// through CreateAuditDatabaseSnapshotReader, which first filters out disabled containers.
        /// </summary>
        private readonly Func<IContainerConfiguration, IAuditDatabaseSnapshotReader> auditDatabaseSnapshotReaderFactory;

        private readonly IHealthLogger healthLogger;

        private IEnumerable<IContainerConfiguration> ContainerConfiguration
        {
            get { return containerConfiguration; }
            set { containerConfiguration = value; }
        }

        private StateInTimeConfigurator StateInTimeConfigurator
        {
            get { return stateInTimeConfigurator; }
            set { stateInTimeConfigurator = value; }
        }

        private StateInTimeStateConfiguration StateInTimeStateConfiguration
        {
            get { return stateInTimeStateConfiguration; }
            set { stateInTimeStateConfiguration = value; }
        }

        /// <summary>
        /// Timer interval in milliseconds: 600000 ms is 10 minutes. It is read only when the
        /// constructor creates the timer, so ChangeSyncInterval affects instances built afterwards,
        /// not timers that already exist.
        /// </summary>
        private static double SyncInterval = 600000;

        /// <summary>
        /// The system snapshot cancellation token source.
        /// </summary>
        private ICancellationTokenSource systemSnapshotCancellationTokenSource;

        private readonly System.Timers.Timer syncTimer;
        private readonly IBulkStateManagerProvider bulkStateManagerProvider;
        private readonly IRefrashableConfigurationProvider refrashableConfigurationProvider;

        public AuditedSystemStateInTimeManager(IConfigServer configServer, string configurationId,
            ILongTermArchiveSnapshotReader longTermArchiveSnapshotReader,
            Func<IContainerConfiguration, IAuditDatabaseSnapshotReader> auditDatabaseSnapshotReaderFactory,
            IHealthLogger healthLogger, ITraceLogger tracer, IRefrashableConfigurationProvider configurationProvider,
            IBulkStateManagerProvider bulkStateManagerProvider)
        {
            this.configServer = configServer;
            this.configurationId = configurationId;
            this.longTermArchiveSnapshotReader = longTermArchiveSnapshotReader;
            this.auditDatabaseSnapshotReaderFactory = auditDatabaseSnapshotReaderFactory;
            this.healthLogger = healthLogger;
            this.tracer = tracer;
            this.refrashableConfigurationProvider = configurationProvider;
            this.bulkStateManagerProvider = bulkStateManagerProvider;
            var contiguratutor = new StateInTimeConfigurator(configurationId, configServer, tracer);
            StateInTimeConfigurator = contiguratutor;
            syncTimer = new System.Timers.Timer(SyncInterval);
            // The timer is only wired here and does not run until StartSyncTimer is called from
            // Start.
            syncTimer.Elapsed += OnTimedEvent;
        }

        private void StartSyncTimer()
        {
            // The Enabled check makes repeated Start or Stop calls harmless.
            if (!syncTimer.Enabled)
            {
                syncTimer.Start();
            }
        }

        private void StopSyncTimer()
        {
            if (syncTimer.Enabled)
            {
                syncTimer.Stop();
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread. The timer is stopped while
        /// Sync runs so a slow sync cannot overlap the next tick, and the finally block re-arms it
        /// whether Sync completed, skipped or threw.
        /// </summary>
        private void OnTimedEvent(Object sender, ElapsedEventArgs e)
        {
            try
            {
                tracer.TraceInformation("Sit sync timer event is raised started.");
                syncTimer.Stop();
                Sync();
                tracer.TraceInformation(
                    "Sit sync has been dropped because of container is being updated by Report module");
            }
            catch (Exception ex)
            {
                tracer.TraceError(string.Format("Sit periodic synhronyzation failed", ex));
            }
            finally
            {
                syncTimer.Start();
            }
        }

        private void Sync()
        {
            // A zero timeout means that if Start or a command run currently holds this
            // configuration's sync handle, the periodic sync is skipped rather than waiting for
            // it.
            using (var globalManagerHandle = SitConfigurationSync.CreateSitSyncHandle(new Guid(configurationId)))
            {
                if (!globalManagerHandle.TryMakeSingleInstance(TimeSpan.Zero))
                {
                    tracer.TraceInformation("State in time sync is skipped since update state command is running");
                    return;
                }

                // The provider is refreshed first so the reader below sees current container
                // settings instead of cached ones.
                refrashableConfigurationProvider.Refresh();

                var containerConfigurationReader = new ContainerConfigurationReader(refrashableConfigurationProvider);
                var newContainerConfiguration = containerConfigurationReader.Read(new Guid(configurationId));

                // Built around the current in-memory state object, with a reader factory that
                // yields null for containers whose reporting or state in time is disabled.
                SnapshotConfigurationSync sync =
                    new SnapshotConfigurationSync(StateInTimeStateConfiguration, longTermArchiveSnapshotReader,
                        loadAuditDatabaseSnapshotReader(), tracer);

                sync.Synchronyze(newContainerConfiguration, refrashableConfigurationProvider.GetAuditArchiveSettings());
                // Marks the run Completed and persists the whole state object once synchronization
                // returns; an exception from Synchronyze skips both lines and propagates to the
                // caller.
                StateInTimeStateConfiguration.Status = StateInTimeState.Completed;
                StateInTimeConfigurator.UpdateState(StateInTimeStateConfiguration);
            }
        }

        public void Start()
        {
            try
            {
                StartSyncTimer();
                tracer.TraceInformation("State in time " + configurationId + "; reading config");
                using (var globalManagerHandle = SitConfigurationSync.CreateSitSyncHandle(new Guid(configurationId)))
                {
                    // Unlike the zero timeout in Sync, this passes -1 ms, the value .NET uses for
                    // an unbounded wait, and its result is not used to skip the work that follows.
                    globalManagerHandle.TryMakeSingleInstance(new TimeSpan(0, 0, 0, 0, -1));

                    ReadInitialConfiguration();
                    // Persists RunInProgress through the configurator, but only when ReadState
                    // returned a state object; otherwise UpdateState returns at once.
                    UpdateState(StateInTimeState.RunInProgress);

                    // When a state object was read, the line above has just set its status to
                    // RunInProgress, so HasUpdateState() is false. In that case the block runs
                    // only when the configurator reports no stored state configuration. When
                    // ReadState returned null, GetState reports NotStarted and HasUpdateState() is
                    // true.
                    if (!StateInTimeConfigurator.HasStateConfiguration() || !HasUpdateState())
                    {
                        try
                        {
                            // Synchronyze catches its own exceptions, so this catch handles
                            // failures raised by the status update and storage calls.
                            Synchronyze();
                            StateInTimeStateConfiguration.Status = StateInTimeState.Completed;
                            UpdateStateInStorage(StateInTimeConfigurator, StateInTimeStateConfiguration);
                        }
                        catch (Exception ex)
                        {
                            tracer.TraceError("Failed to execute command");
                            StateInTimeStateConfiguration.Status = StateInTimeState.Failed;
                            StateInTimeStateConfiguration.Description = ex.Message;
                            UpdateStateInStorage(StateInTimeConfigurator, StateInTimeStateConfiguration);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are traced and not rethrown, so a failed start leaves the already-started
                // timer running and gives the caller no exception.
                tracer.TraceError(string.Format("Failed to Start engine for configuration identificator {0}. Error {1}",
                    configurationId, ex));
            }
        }
        
        public void Stop()
        {
            // Only disarms the periodic timer; a command run already in progress is not cancelled
            // here.
            StopSyncTimer();
        }

        public bool IsRunning
        {
            // True only while the in-memory status is RunInProgress; a null state reports
            // NotStarted and therefore false.
            get { return GetState() == StateInTimeState.RunInProgress; }
        }

        internal static void ChangeSyncInterval(Double newInterval)
        {
            SyncInterval = newInterval;
        }

        private bool HasUpdateState()
        {
            return HasUpdateState(GetState());
        }

        /// <summary>
        /// NotStarted and StopInProgress count as states that still need the initial
        /// synchronization in Start; every other status returns false.
        /// </summary>
        private static bool HasUpdateState(StateInTimeState state)
        {
            switch (state)
            {
                case StateInTimeState.NotStarted:
                    return true;
                case StateInTimeState.StopInProgress:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Updates the status datetime.
        /// </summary>
        public void UpdateStatusDateTime()
        {
            // Does nothing until a state object has been read; the timestamp goes through the
            // configurator and is not stored on the in-memory state.
            if (StateInTimeStateConfiguration == null)
            {
                return;
            }

            StateInTimeConfigurator.UpdateStatusDateTime(DateTime.UtcNow);
        }
        
        public void UpdateDisplayState()
        {
            // Runs Sync synchronously on the caller's thread, with the same zero-timeout skip when
            // the sync handle is held.
            Sync();
        }

        private void UpdateState(StateInTimeState state)
        {
            UpdateState(state, string.Empty);
        }

        /// <summary>
        /// The description is always overwritten, so moving to a new status with the one-argument
        /// overload clears an earlier failure message. Only the status and description are
        /// persisted, not the whole state object.
        /// </summary>
        private void UpdateState(StateInTimeState state, String description)
        {
            if (StateInTimeStateConfiguration == null)
            {
                return;
            }

            StateInTimeStateConfiguration.Status = state;
            StateInTimeStateConfiguration.Description = description;
            StateInTimeConfigurator.UpdateState(StateInTimeStateConfiguration.Status, description);
        }

        private StateInTimeState GetState()
        {
            // A null state object is treated as NotStarted, which makes IsRunning false and
            // HasUpdateState true.
            return (StateInTimeStateConfiguration == null) ? StateInTimeState.NotStarted : StateInTimeStateConfiguration.Status;
        }

        private void ReadInitialConfiguration()
        {
            // Refreshes the provider before reading so the container list reflects current
            // storage; the state read afterwards may be null when none is stored.
            refrashableConfigurationProvider.Refresh();
            var containerConfigurationReader = new ContainerConfigurationReader(refrashableConfigurationProvider);
            this.ContainerConfiguration = containerConfigurationReader.Read(new Guid(configurationId));

            StateInTimeStateConfiguration = StateInTimeConfigurator.ReadState();
        }

        /// <summary>
        /// Entry point for a command read by Refresh. While a run is in progress, a stop command
        /// cancels it and any other command is rejected. Otherwise the command is applied under the
        /// sync handle and the final status is persisted with the command id.
        /// </summary>
        private void UpdateState(StateInTimeCommandConfiguration commandsConfiguration)
        {
            tracer.TraceInformation(
                string.Format("Command received updateCommandId {0} commandName {1}",
                    commandsConfiguration.UpdateCommandIdentificator, commandsConfiguration.CommandName));

            // Decided from this instance's in-memory status before the sync handle is taken, so a
            // second Refresh on another thread during a run reaches this branch.
            if (this.IsRunning)
            {
                if (commandsConfiguration.CommandName.Equals(StateInTimeConfigStorePaths.StopCommandName,
                    StringComparison.OrdinalIgnoreCase))
                {
                    tracer.TraceInformation("State in time; Stop update received");
                    // Returns immediately after requesting cancellation; the running update
                    // observes the token and finishes with status Stopped.
                    StopRefreshUpdate();
                }
                else
                {
                    var message = String.Format(
                        "State in time; Update state received. Update is skipped. Has already running update process. Command {0}, running command {1}",
                        commandsConfiguration.UpdateCommandIdentificator, StateInTimeStateConfiguration.UpdateCommandIdentificator);
                    tracer.TraceError(message);
                    Guid containerId;
                    // A health entry is written only when the command carries a container id that
                    // matches a container in the last-read list.
                    if (commandsConfiguration.TryGetContainerId(out containerId))
                    {

                        IContainerConfiguration container =
                            ContainerConfiguration.FirstOrDefault(cfg => cfg.Id == containerId);
                        if (container != null)
                        {
                            healthLogger?.LogContainerError(message, container.Id.ToString());
                        }
                    }
                }

                // A rejected command is not queued or persisted; nothing here records it in state
                // storage.
                return;
            }

            using (
                var globalStateInTimeHandle =
                    SitConfigurationSync.CreateSitSyncHandle(new Guid(configurationId)))
            {
                globalStateInTimeHandle.TryMakeSingleInstance(new TimeSpan(0, 0, 0, 0, -1));

                // Re-reads the containers and the stored state so the comparison below works from
                // storage rather than from earlier in-memory values.
                ReadInitialConfiguration();

                UpdateState(StateInTimeState.RunInProgress);
                // A fresh source for each run lets StopRefreshUpdate, called from another thread,
                // cancel just this run.
                systemSnapshotCancellationTokenSource = new SCMLib.ThreadManagement.CancellationTokenSource();
                try
                {
                    DifferentiateUpdateStates(StateInTimeStateConfiguration, commandsConfiguration,
                        systemSnapshotCancellationTokenSource.Token);
                    // Completed is set only in memory here; the finally block persists it.
                    StateInTimeStateConfiguration.Status = StateInTimeState.Completed;
                }
                catch (OperationCanceledException operationCanceledException)
                {
                    // After a stop command, StopRefreshUpdate has already set StopInProgress with
                    // an empty description, so the cancellation message is not recorded. A
                    // cancellation from any other source keeps its message. Either way the final
                    // status is Stopped.
                    if (StateInTimeStateConfiguration.Status != StateInTimeState.StopInProgress)
                    {
                        StateInTimeStateConfiguration.Description = operationCanceledException.Message;
                    }

                    StateInTimeStateConfiguration.Status = StateInTimeState.Stopped;
                }
                catch (Exception exception)
                {
                    tracer.TraceError(string.Format("State in time; failed to execute command. Error {0}", exception));
                    StateInTimeStateConfiguration.Status = StateInTimeState.Failed;
                    StateInTimeStateConfiguration.Description = exception.Message;
                    Guid containerId;
                    // With a matching container the error goes to that container's health entry,
                    // with no match to the common log, and without a container id nothing is
                    // written to the health logger.
                    if (commandsConfiguration.TryGetContainerId(out containerId))
                    {
                        var description = "State in time; failed to execute command " + exception.Message;
                        IContainerConfiguration container =
                            ContainerConfiguration.FirstOrDefault(cfg => cfg.Id == containerId);
                        if (container != null)
                        {
                            healthLogger.LogContainerError(description, container.Id.ToString());
                        }
                        else
                        {
                            healthLogger.LogCommonError(description);
                        }
                    }
                }
                finally
                {
                    // Runs after success, stop or failure: it synchronizes against the last-read
                    // containers, copies the command id onto the state, then persists the whole
                    // state, so every finished run records which command it handled.
                    Synchronyze();
                    UpdateStateInStorage(StateInTimeStateConfiguration, commandsConfiguration);
                    UpdateStateInStorage(this.StateInTimeConfigurator, StateInTimeStateConfiguration);
                }
            }
        }
        

        /// <summary>
        /// Exceptions are traced at information level and swallowed, so callers such as Start and
        /// the command path continue as if synchronization succeeded.
        /// </summary>
        private void Synchronyze()
        {
            try
            {
                // do the sync
                SnapshotConfigurationSync sync =
                    new SnapshotConfigurationSync(StateInTimeStateConfiguration, longTermArchiveSnapshotReader,
                        loadAuditDatabaseSnapshotReader(), tracer);
                // The provider is refreshed for the archive settings, but the container list
                // passed in is the field read earlier, not a fresh read.
                refrashableConfigurationProvider.Refresh();
                sync.Synchronyze(ContainerConfiguration, refrashableConfigurationProvider.GetAuditArchiveSettings());
            }
            catch (Exception exception)
            {
                tracer.TraceInformation(string.Format("Failed to synchronize state in time database. Error {0}",
                    exception));
                
                return;
            }
        }

        /// <summary>
        /// Loads the audit database snapshots.
        /// </summary>
        /// <returns>
        /// The audit database snapshot reader factory.
        /// </returns>
        private Func<IContainerConfiguration, IAuditDatabaseSnapshotReader> loadAuditDatabaseSnapshotReader()
        {
            // Returns the method group, so each call yields a new delegate bound to this
            // instance's CreateAuditDatabaseSnapshotReader.
            return CreateAuditDatabaseSnapshotReader;
        }

        private IAuditDatabaseSnapshotReader CreateAuditDatabaseSnapshotReader(IContainerConfiguration container)
        {
            // Returns null for a container with either reporting or state in time disabled; only
            // containers with both enabled reach the injected factory.
            if (!container.Reporting.Enabled || !container.StateInTime.Enabled)
            {
                return null;
            }

            return auditDatabaseSnapshotReaderFactory(container);
        }

        /// <summary>
        /// Refreshes the update.
        /// </summary>
        public void Refresh()
        {
            // When no command configuration is stored, nothing happens. Otherwise the command is
            // handled synchronously on the caller's thread, which can take as long as the whole
            // upload and delete run.
            if (!StateInTimeConfigurator.HasUpdateCommandConfiguration())
            {
                tracer.TraceInformation("Command configuration not found for the configuration id " + configurationId);
                return;
            }

            var updateCommand = StateInTimeConfigurator.ReadUpdateCommand();
            UpdateState(updateCommand);
        }

        /// <summary>
        /// Stops the state in time engine.
        /// </summary>
        private void StopRefreshUpdate()
        {
            // Cancel the system snapshot synchronization process.
            UpdateState(StateInTimeState.StopInProgress);
            // The status is set before cancelling so that the cancellation catch in the command
            // run sees StopInProgress; the null-conditional covers a stop that arrives before any
            // run has created a source.
            systemSnapshotCancellationTokenSource?.Cancel();
        }

        private static void UpdateStateInStorage(StateInTimeStateConfiguration state,
            StateInTimeCommandConfiguration commandsConfiguration)
        {
            // Changes only the in-memory state object; the other overload writes it to storage.
            state.UpdateCommandIdentificator = commandsConfiguration.UpdateCommandIdentificator;
        }

        private static void UpdateStateInStorage(IStateInTimeConfigurator configurator, StateInTimeStateConfiguration state)
        {
            configurator.UpdateState(state);
        }

        /// <summary>
        ///     Differentiates the update states.
        /// </summary>
        /// <param name="stateConfiguration">The state configuration.</param>
        /// <param name="commandConfiguration">The command configuration.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        private void DifferentiateUpdateStates(StateInTimeStateConfiguration stateConfiguration,
            StateInTimeCommandConfiguration commandConfiguration, ICancellationToken cancellationToken)
        {
            // The comparer matches the stored state against the command's configuration and
            // exposes the container sessions to upload and to delete.
            var configurationComparer = new StateInTimeConfigurationComparer();
            tracer.TraceInformation("State in time; Command update");

            tracer.TraceInformation(string.Format("State in time; Command update; stateConfiguration {0}",
                stateConfiguration));
            tracer.TraceInformation(string.Format("State in time; Command update; commands configuration {0}",
                commandConfiguration));

            // Identify modifications in state configuration and command configuration.
            configurationComparer.IdentifyModifications(stateConfiguration, commandConfiguration);

            var stateUploadContainersSnapshots = configurationComparer.SnapshotsForUpload;
            tracer.TraceInformation("State in time; WAS session added");
            stateUploadContainersSnapshots.ForEach(state => tracer.TraceInformation(state.ToString()));

            var stateDeleteContainersSnapshots = configurationComparer.SnapshotsForDelete;
            tracer.TraceInformation("State in time; WAS session deleted");
            stateDeleteContainersSnapshots.ForEach(state => tracer.TraceInformation(state.ToString()));

            // Uploads and deletes share the cancellation token, so a stop can interrupt either
            // phase.
            UploadChangesToContainerDatabase(stateUploadContainersSnapshots, stateDeleteContainersSnapshots,
                stateConfiguration,
                cancellationToken);
        }

        private void UploadChangesToContainerDatabase
        (
            IEnumerable<StateInTimeContainerInfo> stateUploadContainersSnapshots,
            IEnumerable<StateInTimeContainerInfo> stateDeleteContainersSnapshots,
            StateInTimeStateConfiguration stateConfiguration, ICancellationToken cancellationToken)
        {
            // Holds one bulk initiator per container id for the whole call, so several upload
            // entries for the same container share it.
            var loadedContaines = new Dictionary<Guid, SCMLib.StaticReports.IBulkInitiator>();
            try
            {
                // Entries without sessions are skipped, and ToList materializes the sequence so
                // List.ForEach can run the lambda per entry.
                stateUploadContainersSnapshots
                    .Where(s => s.Sessions.Any())
                    .ToList()
                    .ForEach(
                        snapshotContainerInfo =>
                        {
                            // Containers missing from the last-read configuration are skipped
                            // without any trace or error.
                            var container = this.ContainerConfiguration.FirstOrDefault(cfg => cfg.Id == snapshotContainerInfo.ContainerGuid);

                            if (container != null)
                            {
                                // For example, two upload entries for container A and one for B
                                // create two initiators, one each for A and B; A's second entry
                                // reuses the first initiator.
                                if (!loadedContaines.ContainsKey(container.Id))
                                {
                                    var bulk = bulkStateManagerProvider.GetBulkInitiator(container.Reporting);

                                    loadedContaines.Add(container.Id, bulk);
                                }

                                // This two-argument overload calls the injected factory directly,
                                // without the enabled check that CreateAuditDatabaseSnapshotReader
                                // applies.
                                IAuditDatabaseSnapshotReader auditDatabase = this.loadAuditDatabaseSnapshotReader(container, stateConfiguration);

                                this.UpdateSnapshotContainer(auditDatabase, container, snapshotContainerInfo, loadedContaines[container.Id], cancellationToken);
                            }
                        });

                // Deletes run only after every upload has finished, and they do not use a bulk
                // initiator.
                stateDeleteContainersSnapshots
                    .ToList()
                    .ForEach(
                        snapshotContainerInfo =>
                        {
                            var container = this.ContainerConfiguration.FirstOrDefault(cfg => cfg.Id == snapshotContainerInfo.ContainerGuid);
                            if (container != null)
                            {
                                IAuditDatabaseSnapshotReader auditDatabase = this.loadAuditDatabaseSnapshotReader(container, stateConfiguration);
                                this.DeleteSnapshotContainer(auditDatabase, container, snapshotContainerInfo, cancellationToken);
                            }
                        });
            }
            finally
            {
                // Runs on success, cancellation or failure, so every initiator created for this
                // call is disposed.
                DisposeHelper.DisposeNoThrow(loadedContaines.Values.Cast<IDisposable>());
            }
        }
        
        private IAuditDatabaseSnapshotReader loadAuditDatabaseSnapshotReader(IContainerConfiguration container, StateInTimeStateConfiguration stateInTime)
        {
            // Always returns the factory's reader, whichever state object is passed.
            return this.auditDatabaseSnapshotReaderFactory(container);
        }

                
        /// <summary>
        ///     Updates the snapshot container.
        /// </summary>
        /// <param name="auditDatabaseSnapshotReader">The audit database snapshot reader.</param>
        /// <param name="containerConfiguration">The container configuration.</param>
        /// <param name="stateInTimeContainerInfo">The state in time container information.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        private void UpdateSnapshotContainer
        (
            IAuditDatabaseSnapshotReader auditDatabaseSnapshotReader,
            IContainerConfiguration containerConfiguration,
            StateInTimeContainerInfo stateInTimeContainerInfo,
            IBulkInitiator bulkStateManager,
            ICancellationToken cancellationToken
        )
        {
            try
            {
                // Sessions are uploaded one at a time in the order the container info lists them,
                // each with the container's shared bulk initiator.
                foreach (var uploadSession in stateInTimeContainerInfo.Sessions)
                {
                    tracer.TraceInformation(string.Format("State in time; upload session {0}",
                        uploadSession.SessionDateTime));
                    auditDatabaseSnapshotReader.UploadContainerDatabaseSession(containerConfiguration,
                        longTermArchiveSnapshotReader, uploadSession.SessionDateTime, bulkStateManager,
                        cancellationToken);
                    // Cancellation is checked only after a session's upload returns. A stop during
                    // session two of three lets that upload finish, then throws before session
                    // three.
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            catch (OperationCanceledException)
            {
                // Rethrown unchanged so the command run can tell a stop from a failure and record
                // Stopped rather than Failed.
                throw;
            }
            catch (Exception exception)
            {
                // Any other error is wrapped with the resource heading on its own line followed by
                // the original message; that text becomes the state's failure description.
                throw new Exception(StateInTimeResources.UploadSessionErrorHeading + Environment.NewLine + exception.Message, exception);
            }
        }

        /// <summary>
        ///     Deletes the snapshot container.
        /// </summary>
        /// <param name="auditDatabaseSnapshotReader">The audit database snapshot reader.</param>
        /// <param name="containerConfiguration">The container configuration.</param>
        /// <param name="stateInTimeContainerInfo">The state in time container information.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        private void DeleteSnapshotContainer
        (
            IAuditDatabaseSnapshotReader auditDatabaseSnapshotReader,
            IContainerConfiguration containerConfiguration,
            StateInTimeContainerInfo stateInTimeContainerInfo,
            ICancellationToken cancellationToken
        )
        {
            try
            {
                // Deletes each listed session in order for the given container.
                foreach (StateInTimeSessionInfo sessionInfo in stateInTimeContainerInfo.Sessions)
                {
                    tracer.TraceInformation(string.Format("State in time; delete session {0}",
                        sessionInfo.SessionDateTime));
                    auditDatabaseSnapshotReader.DeleteContainerDatabaseSession(containerConfiguration,
                        sessionInfo.SessionDateTime);
                    // As with uploads, a cancellation takes effect between sessions, never during
                    // one.
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // Wrapped like upload errors, using the delete heading, with the original
                // exception kept as the inner exception.
                throw new Exception(StateInTimeResources.DeleteSessionErrorHeading + Environment.NewLine + exception.Message, exception);
            }
        }
    }
}
