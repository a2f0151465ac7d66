/*
 * Computes the difference between the current state-in-time configuration and the commanded one as
 * two lists of containers with their sessions: the containers to upload and the containers to
 * delete. Containers are first matched as a whole with StateInTimeContainerEqualityComparer. Only
 * containers left unmatched on one side are then compared, session by session, with the container
 * that has the same guid on the other side. Results are appended to the two lists and never
 * cleared, so calling IdentifyModifications twice on one instance keeps the results of both calls.
 */
namespace SCMLib.StateInTime.StorageAudit
{
    using global::SCMLib.StateInTime.StorageAuditConfiguration;
    using System.Collections.Generic;
    using System.Linq;

    public class StateInTimeConfigurationComparer
    {
        /// <summary>
        /// The getters return these same list instances, so callers see later additions and can
        /// change the contents directly.
        /// </summary>
        private List<StateInTimeContainerInfo> snapshotsForUpload = new List<StateInTimeContainerInfo>();
        private List<StateInTimeContainerInfo> snapshotsForDelete = new List<StateInTimeContainerInfo>();

        public List<StateInTimeContainerInfo> SnapshotsForUpload
        {
            get
            {
                return this.snapshotsForUpload;
            }
        }

        private void SetSnapshotsForUpload(List<StateInTimeContainerInfo> value)
        {
            this.snapshotsForUpload = value;
        }

        public List<StateInTimeContainerInfo> SnapshotsForDelete
        {
            get
            {
                return this.snapshotsForDelete;
            }
        }

        private void SetSnapshotsForDelete(List<StateInTimeContainerInfo> value)
        {
            this.snapshotsForDelete = value;
        }

        public StateInTimeConfigurationComparer()
        { }

        public void IdentifyModifications(StateInTimeStateConfiguration sitState, StateInTimeCommandConfiguration sitCommand)
        {
            this.DefineStateModification(sitState, sitCommand);
        }

        private void DefineStateModification(StateInTimeStateConfiguration state, StateInTimeCommandConfiguration command)
        {
            // 1.Добавляем к спику базы, которые есть в конфигурации, но нет в состоянии.
            var containersToAdd = command.DatabaseContainers.Except(state.DatabaseContainers, new StateInTimeContainerEqualityComparer()).ToList();

            // 2.Добавляем к спику базы, которые есть в состоянии, но нет в конфиге.
            var containersToDelete = state.DatabaseContainers.Except(command.DatabaseContainers, new StateInTimeContainerEqualityComparer()).ToList();

            foreach (var containerToAdd in containersToAdd)
            {
                // Returns the sessions of the commanded container that the state's container with
                // the same guid lacks. If the state has no container with that guid, it returns
                // the full session list.
                var newSessions = this.IdentifyIncrementalModification(containerToAdd, state.DatabaseContainers).ToList();

                // A container without new sessions is dropped. For example, command container G
                // holds {Z, A, B} and state container G holds {Z, A}, with Z as the zero session.
                // The comparer treats the two as different, so G is uploaded with only {B}.
                if (newSessions.Any())
                {
                    var newContainerInfo = new StateInTimeContainerInfo()
                    {
                        ContainerGuid = containerToAdd.ContainerGuid,
                        ZeroSessionIdentificator = containerToAdd.ZeroSessionIdentificator
                    };

                    newContainerInfo.Sessions.AddRange(newSessions);

                    this.SnapshotsForUpload.Add(newContainerInfo);
                }
            }

            foreach (var containerToDelete in containersToDelete)
            {
                // This mirrors the upload step. It keeps the sessions of the state container that
                // the command's container with the same guid lacks, or all of its sessions if the
                // command has no such guid.
                var deleteSessions = this.IdentifyIncrementalModification(containerToDelete, command.DatabaseContainers).ToList();

                if (deleteSessions.Any())
                {
                    var deleteContainerInfo = new StateInTimeContainerInfo()
                    {
                        ContainerGuid = containerToDelete.ContainerGuid,
                        ZeroSessionIdentificator = containerToDelete.ZeroSessionIdentificator
                    };

                    deleteContainerInfo.Sessions.AddRange(deleteSessions);
                    this.SnapshotsForDelete.Add(deleteContainerInfo);
                }
            }
        }

        private IEnumerable<StateInTimeSessionInfo> IdentifySessionsWithoutZeroSessionIdentificator(StateInTimeContainerInfo targetContainer, IEnumerable<StateInTimeSessionInfo> sessions)
        {
            // Removes the session whose identifier equals the given container's zero session
            // identifier. Each side uses its own container's value.
            return sessions.Where(s => !s.Identificator.Equals(targetContainer.ZeroSessionIdentificator));
        }

        private IEnumerable<StateInTimeSessionInfo> IdentifyIncrementalModification(StateInTimeContainerInfo targetContainer, IEnumerable<StateInTimeContainerInfo> comparisonCollection)
        {
            return this.IdentifyContainerSessionsModification(targetContainer, comparisonCollection);
        }

        private IEnumerable<StateInTimeSessionInfo> IdentifyContainerSessionsModification(StateInTimeContainerInfo targetContainer, IEnumerable<StateInTimeContainerInfo> comparisonCollection)
        {
            // Containers are matched by guid, and the first match wins if the collection holds
            // duplicates.
            var comparisonContainer = comparisonCollection.FirstOrDefault(c => targetContainer.ContainerGuid.Equals(c.ContainerGuid));

            // идет сравнение БД-ок, которых нет в составе конфигурации - добавленных
            // или удаленных
            if (comparisonContainer == null)
            {
                // When the guid is absent on the other side, the whole session list is returned,
                // including the zero session.
                return targetContainer.Sessions;
            }

            // The zero session is dropped from both sides before the difference is taken. Because
            // Except is a set operation, duplicate sessions by StateInTimeSessionEqualityComparer
            // also appear only once in the result.
            return this.IdentifySessionsWithoutZeroSessionIdentificator(targetContainer, targetContainer.Sessions)
                .Except(
                    this.IdentifySessionsWithoutZeroSessionIdentificator(comparisonContainer, comparisonContainer.Sessions),
                    new StateInTimeSessionEqualityComparer());
        }
    }
}
