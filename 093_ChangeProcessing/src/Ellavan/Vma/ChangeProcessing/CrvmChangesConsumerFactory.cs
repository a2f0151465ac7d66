/*
 * Builds the consumer that receives CRVM change sets for one task. GetConsumer checks taskInfo,
 * derives a TaskDescriptor from it and passes the task's archive configuration to CreateConsumer.
 * CreateConsumer builds a change handler through ChangeHandlerFactory and wraps it in a
 * ChangesConsumer with the descriptor, the session's generation time and the cancellation token.
 * The callback for buffered changes goes only to the handler.
 */
using System;
using System.Threading;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Logging;
using PrivaLio.DataBase.CRVM;

namespace Ellavan.Vma.ChangeProcessing
{
    public static class CrvmChangesConsumerFactory
    {
        public static ICrvmChangesConsumer GetConsumer(
            TaskInfo taskInfo,
            CrvmSession session,
            CancellationToken cancellationToken,
            IHealthDataProvider healthProvider,
            Action changesStoredToAuditCoreBuffer)
        {
            // Only taskInfo is checked here; the other arguments are passed on as given.
            if (taskInfo == null)
                throw new ArgumentNullException(nameof(taskInfo));

            var taskDescriptor = TaskDescriptor.FromTaskInfo(taskInfo);

            return CreateConsumer(
                taskDescriptor,
                taskInfo.AuditArchiveConfiguration,
                session,
                healthProvider,
                cancellationToken,
                changesStoredToAuditCoreBuffer
            );
        }

        /// <summary>
        /// Internal entry point for callers that already hold a descriptor and archive
        /// configuration instead of a TaskInfo.
        /// </summary>
        internal static ICrvmChangesConsumer CreateConsumer(
            TaskDescriptor taskDescriptor,
            AuditArchiveConfiguration auditArchiveConfiguration,
            CrvmSession session,
            IHealthDataProvider healthProvider,
            CancellationToken cancellationToken,
            Action changesStoredToAuditCoreBuffer)
        {
            return
                new ChangesConsumer(
                    ChangeHandlerFactory.CreateChangeHandler(
                        taskDescriptor,
                        session,
                        cancellationToken,
                        healthProvider,
                        auditArchiveConfiguration,
                        changesStoredToAuditCoreBuffer
                    ),
                    taskDescriptor,
                    session.DateTimeGenerated,
                    cancellationToken
                );
        }
    }
}
