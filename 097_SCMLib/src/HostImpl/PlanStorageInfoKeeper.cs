/*
 * Keeps a per-plan registry of audit item queues and activity summary storages under a spool
 * directory, and keeps the uploader's set of storage uploaders in step with it. Update is where a
 * plan's storage is created or refreshed. A first call builds the storage options, registers the
 * plan with the uploader and moves it into the active map, while later calls only refresh
 * settings. LoadPlanStorages and GetUnknownPlanStorage feed Update at start-up. CleanPlanStorages
 * later closes summaries and purges plans that have left the plan list once their queue is empty.
 * The lock on newPlanStorages_ guards configuration in Update and the cleanup steps, while
 * activePlanStorages_ has its own lock for lookups.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Collections.Generic;
using SCMLib.ServerSessions.Listeners;
using SCMLib.HostImpl.AuditArchive;
using SCMLib.Streams.Util;
using Ellavan.AuditCore;
using SCMLib.HostImpl;
using SCMLib.TaskInfo.Version3;

namespace SCMLib.HostImpl
{
    /// <summary>
    /// Класс хранит сведения о кэше item-хранилищ
    /// </summary>
    class PlanStorageInfoKeeper : IDisposable
    {
        /// <summary>
        /// Хранит item - хранилища
        /// </summary>
        Dictionary<string, PlanStorageInfo> activePlanStorages_ = new Dictionary<string, PlanStorageInfo>(StringComparer.Ordinal);
        /// <summary>
        /// Holds a plan's storage between its creation in Update and its move to
        /// activePlanStorages_. Outside Update it holds an entry only if configuration threw before
        /// the move. Its lock also guards storage configuration and cleanup.
        /// </summary>
        Dictionary<string, PlanStorageInfo> newPlanStorages_ = new Dictionary<string, PlanStorageInfo>(StringComparer.Ordinal);
        /// <summary>
        /// Объект который следит за разгребанием хранилищ аудита, хвастом обработанных и разложенных по архиву
        /// </summary>
        AuditArchive.Uploader<Ellavan.AuditCore.IACNode> uploader_;
        /// <summary>
        /// признак того, что объект уже освобожден
        /// </summary>
        bool isDisposed;

        /// <summary>
        /// The uploader is not disposed by this class; Dispose releases only the plan storages.
        /// </summary>
        public PlanStorageInfoKeeper(AuditArchive.Uploader<Ellavan.AuditCore.IACNode> uploader)
        {
            uploader_ = uploader;
        }

        /// <summary>
        /// Ensures the storage for WsaHelper.UnknownPlanId exists and returns it. On first creation
        /// activity summaries are off; for an existing entry the same call also switches its
        /// summary flag off and refreshes its settings. A failed lookup right after Update is
        /// reported as InvalidOperationException.
        /// </summary>
        public IPlanStorageInfo GetUnknownPlanStorage(string spoolPath, int uploadBulkChunkSize, TwinStorageSettings queue, TwinStorageSettings summary, IErrorListener listener)
        {
            this.Update(WsaHelper.UnknownPlanId, spoolPath, uploadBulkChunkSize, false, queue, summary, listener);
            IPlanStorageInfo result;
            if (!TryFindPlanStorageInfo(WsaHelper.UnknownPlanId, out result))
            {
                throw new InvalidOperationException();
            }
            return result;
        }

        /// <summary>
        /// Загружает все необработанные item - хранилища для ранее существовавших планов
        /// </summary>
        public void LoadPlanStorages(string spoolPath, ICollection<string> planIDs, int uploadBulkChunkSize, TwinStorageSettings queue, TwinStorageSettings summary, IErrorListener listener)
        {
            // Each subdirectory of the activity queue directory is named after a plan id. Only
            // leftover queues of plans absent from planIDs are registered, with summaries off, so
            // their items are still uploaded and CleanPlanStorages can purge them once drained.
            // Example: subfolders A and B with planIDs {A} register B only.
            var queueDir = HostServices.GetActivityQueueDir(spoolPath);
            // если в spool с item-ами нет папки, значит item-ов для обработки нет
            if (!Directory.Exists(queueDir))
            {
                return;
            }
            // Ordinal comparison matches the dictionaries, so ids that differ only in case count
            // as distinct plans.
            var idSet = new HashSet20<string>(StringComparer.Ordinal);
            idSet.Put(planIDs);
            foreach (var path in Directory.GetDirectories(queueDir))
            {
                var planId = new DirectoryInfo(path).Name;
                if (!idSet.Contains(planId))
                {
                    Update(planId, spoolPath, uploadBulkChunkSize, false, queue, summary, listener);
                }
            }
        }

        /// <summary>
        /// Creates or refreshes a plan's storage. On the first call for planId the storage is
        /// created with activitySummaryEnabled, and both twin storages get options built from the
        /// queue and summary settings. A new bulk writer is then registered with the uploader
        /// through AddStorageUploader, and the entry moves from newPlanStorages_ to
        /// activePlanStorages_. For an already active plan it instead rewrites the summary flag,
        /// error listeners and chunk sizes, and calls UpdateStorageUploader with the new bulk size.
        /// </summary>
        public void Update(string planId, string spoolPath, int uploadBulkChunkSize, bool activitySummaryEnabled, TwinStorageSettings queue, TwinStorageSettings summary, IErrorListener listener)
        {
            PlanStorageInfo info;
            // isActive picks the branch below and is true only when the plan was already in
            // activePlanStorages_.
            bool isActive = true;
            lock (activePlanStorages_)
            {
                if (!activePlanStorages_.TryGetValue(planId, out info))
                {
                    info = null;
                    isActive = false;
                }
            }
            if (info == null)
            {
                lock (newPlanStorages_)
                {
                    // A plan left in newPlanStorages_ by an earlier failed setup reuses that
                    // object instead of getting a second one.
                    if (!newPlanStorages_.TryGetValue(planId, out info))
                    {
                        info = new PlanStorageInfo(planId, activitySummaryEnabled);
                        newPlanStorages_.Add(planId, info);
                    }

                }
            }
            if (isActive)
            {
                lock (newPlanStorages_)
                {
                    // Only settings are refreshed here; storage paths, read directions and the
                    // bulk writer stay as first built. The error handlers from first creation must
                    // be StorageErrorHandler instances, because a failed as-cast gives null and
                    // the ErrorListener assignment then throws NullReferenceException.
                    info.EnableActivitySummary = activitySummaryEnabled;
                    //Получатель событий по storage
                    (info.ActivitySummaryStorageOption.ErrorHandler as StorageErrorHandler).ErrorListener = listener;
                    (info.ActivityQueueStorageOption.ErrorHandler as StorageErrorHandler).ErrorListener = listener;
                    //Размер порции компиляции
                    info.ActivityQueueStorage.MoveChunkSize = queue.ReaderStorageBlockAr;
                    // MoveChunkSize takes the reader block size, the same as in the options built
                    // on first creation.
                    info.ActivityQueueStorage.ReaderChunkSize = queue.ReaderStorageBlockAr;
                    info.ActivityQueueStorage.WriterChunkSize = queue.WriterStorageBlockAr;
                    if (info.EnableActivitySummary)
                    {
                        // Summary chunk sizes are refreshed only while summaries are enabled; when
                        // disabled they keep their previous values.
                        info.ActivitySummaryStorage.MoveChunkSize = summary.ReaderStorageBlockAr;
                        info.ActivitySummaryStorage.ReaderChunkSize = summary.ReaderStorageBlockAr;
                        info.ActivitySummaryStorage.WriterChunkSize = summary.WriterStorageBlockAr;
                    }
                    //Обновляем Очередь хранилищ для разгребки
                    var options = new UploadOutputOptions() { BulkSize = uploadBulkChunkSize };
                    // The plan's existing uploader is updated in place with the new bulk size and
                    // listener instead of being registered again.
                    uploader_.UpdateStorageUploader(planId, options, listener, false);
                }
            }
            else
            {
                lock (newPlanStorages_)
                {
                    // The summary storage is read forward and never auto-moves items, while the
                    // item queue below is read in reverse and moves items automatically. Both live
                    // in per-plan subfolders named after planId under their spool directories.
                    info.ActivitySummaryStorageOption = new TwinStorageManagerOptions() // Настройки хранилища сводок
                    {
                        Path = HostServices.GetActivitySummaryDir(spoolPath).Combine(planId), // Путь к хранилищу сводок
                        ErrorHandler = new ActivitySummaryQueueErrorHandler(listener),        // Ошибки
                        ReverseRead = false,                                                  // Направление чтения (прямое)
                        MoveChunkSize = summary.ReaderStorageBlockAr,                         //из стораджа сводок s->t
                        ReaderChunkSize = summary.ReaderStorageBlockAr,                       //из стораджа сводок 
                        WriterChunkSize = summary.WriterStorageBlockAr,                       //в активити хранилище
                        AutoMoveItems = false                                                 // Активити сводки только читаются
                    };
                    info.ActivityQueueStorageOption = new TwinStorageManagerOptions()
                    {
                        Path = HostServices.GetActivityQueueDir(spoolPath).Combine(planId),   // Путь к хранилищу item-ов
                        ErrorHandler = new AuditArchiveQueueErrorHandler(listener),           // Ошибки
                        ReverseRead = true,                                                   // Направление чтения
                        MoveChunkSize = queue.ReaderStorageBlockAr,                           //из activity items s->t
                        ReaderChunkSize = queue.ReaderStorageBlockAr,                         //из activity items
                        WriterChunkSize = queue.WriterStorageBlockAr,                         // В processing
                        AutoMoveItems = true                                                 // Item-хранилище автоматически обрабатывает item-ы
                    };

                    //Обновляем Очередь хранилищ для разгребки
                    var options = new UploadOutputOptions() { BulkSize = uploadBulkChunkSize };
                    // Each plan gets a fresh bulk writer, stored on info and passed to
                    // AddStorageUploader together with the queue I/O and bulk size.
                    info.AuditUploadOutput = new AuditArchive.AuditArchiveBulkWriter();
                    uploader_.AddStorageUploader(planId, info.ActivityQueueIo, options, info.AuditUploadOutput, listener);

                    //Обновляем Кэш
                    newPlanStorages_.Remove(planId);
                    // The entry reaches the active map only after registration with the uploader.
                    // If setup throws earlier, the entry stays in newPlanStorages_, is not found
                    // by lookups, and a later Update for the plan finds it there and configures it
                    // again.
                    lock (activePlanStorages_)
                    {
                        activePlanStorages_.Add(planId, info);
                    }
                }
            }
        }
        /// <summary>
        /// Очищает ставшие неактуальными item и activity summary - хранилища
        /// </summary>
        public void CleanPlanStorages(string spoolPath, ICollection<string> planIDs)
        {
            // Works on a snapshot of the active storages because entries are removed from
            // activePlanStorages_ inside the loop, and changing a Dictionary while enumerating its
            // Values would throw.
            List<PlanStorageInfo> activePlanStorages;
            var idSet = new HashSet<string>(planIDs, StringComparer.Ordinal);
            lock (newPlanStorages_)
            {
                activePlanStorages = new List<PlanStorageInfo>(activePlanStorages_.Values);
            }

            foreach (var info in activePlanStorages)
            {
                // The unknown-plan storage never expires; any other plan expires when its id is
                // missing from planIDs. Example: planIDs {A} makes active plan B expired but keeps
                // A.
                var isExpired = !idSet.Contains(info.PlanId) && info.PlanId != WsaHelper.UnknownPlanId;
                try
                {
                    // For plans without summaries, CloseActivitySummary is attempted on every
                    // pass, and the summary folders are removed only when it returns true.
                    if (!info.EnableActivitySummary)
                    {
                        lock (newPlanStorages_)
                        {
                            // Если план не имеет активити сводок, то их можно очистить сразу, не дожидаясь полного разгребания
                            if (info.CloseActivitySummary())
                            {
                                Tracer.TraceFormatInfo($"PlanStorageInfoKeeper.CleanPlanStorages - discarded all service information from plan = '{info.PlanId}'");
                                RemoveActivitySummaryFolders(spoolPath, info.PlanId);
                            }
                        }
                    }
                    // Если план был удален - очищаем item-хранилищe, если план неактивен или все-равно не был инициализирован
                    if (isExpired)
                    {
                        // An expired plan loses its summary at once, but its queue storage is
                        // kept, and its items still uploaded, until a later pass finds it empty.
                        // Only then is it unregistered from the uploader, disposed, deleted from
                        // disk and dropped from the map, in that order.
                        lock (newPlanStorages_)
                        {
                            info.CloseActivitySummary();
                            RemoveActivitySummaryFolders(spoolPath, info.PlanId);
                            // Выключаем разгребку
                            if (info.ActivityQueueStorage.IsEmpty)
                            {
                                Tracer.TraceFormatInfo($"PlanStorageInfoKeeper.CleanPlanStorages - plan = '{info.PlanId}' is not exists & empty, purged");
                                uploader_.RemoveStorageUploader(info.PlanId);
                                info.Dispose();
                                RemoveActivityQueueFolders(spoolPath, info.PlanId);
                                activePlanStorages_.Remove(info.PlanId);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure for one plan is traced and the loop goes on with the next plan, so
                    // one broken storage does not stop cleanup of the others. The plan is tried
                    // again on the next call if it is still in the map.
                    Tracer.TraceFormatInfo("PlanStorageInfoKeeper.CleanPlanStorages - plan {0} cleanup error {1}", info.PlanId, ex);
                }
            }
        }

        /// <summary>
        /// Public form of the lookup that hands the storage out as IPlanStorageInfo. planStorage is
        /// null when the id is not active, so plans still in newPlanStorages_ are not found.
        /// </summary>
        public bool TryFindPlanStorageInfo(string id, out IPlanStorageInfo planStorage)
        {
            planStorage = null;
            PlanStorageInfo item;
            if (TryFindPlanStorageInfo(id, out item))
            {
                planStorage = item;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Находит PlanStorageInfo по идентификатору
        /// </summary>
        private bool TryFindPlanStorageInfo(string id, out PlanStorageInfo planStorage)
        {
            // Reads take only the activePlanStorages_ lock, so a lookup can run while another
            // thread holds the newPlanStorages_ lock for configuration.
            lock (activePlanStorages_)
            {
                return activePlanStorages_.TryGetValue(id, out planStorage);
            }
        }

        /// <summary>
        /// Удаляет каталоги для накопления summary для конкретного плана
        /// </summary>
        private void RemoveActivitySummaryFolders(string spoolPath, string planId)
        {
            // Deletes the plan's summary folder recursively. A missing folder is a no-op, and a
            // failed delete is only traced, not rethrown.
            Exception exception;
            // Разгребаем sumary очередь
            var dir = HostServices.GetActivitySummaryDir(spoolPath).Combine(planId);
            // Очищаем хранилище sumary по-умолчанию
            if (Directory.Exists(dir))
            {
                try
                {
                    Directory.Delete(dir, true);
                }
                catch (Exception ex)
                {
                    exception = ex;
                    Tracer.TraceFormatInfo("PlanStorageInfoKeeper.RemoveActivitySummaryFolders - can't remove directory '{0}', path='{1}', error '{2}'",
                        planId, dir, exception);
                }
            }
        }

        /// <summary>
        /// Удаляет каталоги для накопления активити item
        /// </summary>
        private void RemoveActivityQueueFolders(string spoolPath, string planId)
        {
            Exception exception;
            // Same pattern as the summary removal, applied to the plan's item queue folder; within
            // this class it runs only after the queue storage was disposed.
            var dir = HostServices.GetActivityQueueDir(spoolPath).Combine(planId);
            // Очищаем хранилище activity item-ов 
            if (Directory.Exists(dir))
            {
                try
                {
                    Directory.Delete(dir, true);
                }
                catch (Exception ex)
                {
                    exception = ex;
                    Tracer.TraceFormatInfo("PlanStorageInfoKeeper.RemoveActivityQueueFolders - can't remove directory '{0}', path='{1}', error '{2}'",
                              planId, dir, exception);
                }
            }

        }

        /// <summary>
        /// Disposes each storage in activePlanStorages_ once; repeated calls do nothing, and with
        /// disposing false only the flag is set. Entries stay in the map after disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    foreach (var item in activePlanStorages_.Values)
                    {
                        item.Dispose();
                    }
                }
                isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
