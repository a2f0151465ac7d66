using System;
using System.Collections.Generic;
using System.Threading;
using Ellavan.AuditCore;
using FSCRLib.AuditArchive.PreSetups;
using FSCRLib.Impl;
using FSCRLib.Properties;
using FSCRLib.ServerSessions;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Readers;

namespace FSCRLib.AuditArchive
{
    /// <summary>
    /// Uploader listener options.
    /// </summary>
    [Serializable]

    public class UploadOutputOptions
    {
        private int bulkSize;
        private int retryOnBusyMaxCount;
        private int retryOnBusyDelayMs;
        private int retryOnBusyMultiplier;

        /// <summary>
        /// Bulk size.
        /// The speed of sending records to the remote storage.
        /// </summary>
        public int BulkSize { get { return bulkSize; } set { bulkSize = value; } }

        /// <summary>
        /// Retry on busy max count.
        /// </summary>
        public int RetryOnBusyMaxCount { get { return retryOnBusyMaxCount; } set { retryOnBusyMaxCount = value; } }

        /// <summary>
        /// Retry on busy delay milliseconds.
        /// </summary>
        public int RetryOnBusyDelayMs { get { return retryOnBusyDelayMs; } set { retryOnBusyDelayMs = value; } }

        /// <summary>
        /// Retry on busy multiplier.
        /// </summary>
        public int RetryOnBusyMultiplier { get { return retryOnBusyMultiplier; } set { retryOnBusyMultiplier = value; } }
    }

    /// <summary>
    /// Reads batches from a persistent queue on its own thread and passes them to the output,
    /// advancing the queue reader position only after the output has accepted the items.
    /// </summary>
    internal class Uploader<T> : ThreadWrapper, IDisposable
    {
        /// <summary>
        /// Collects written items and hands them to the owner's queue in groups, so that callers
        /// never touch the persistent queue one item at a time.
        /// </summary>
        class UploadOutput : IOutputConveyer<T>
        {
            private Uploader<T> owner;
            private int waitCount;
            private List<T> bulk = new List<T>();

            public UploadOutput(Uploader<T> owner, int waitCount)
            {
                this.owner = owner;
                // The batch threshold is taken from the exclusive-lock setting of the owner's
                // options, so a value of 100 there means groups of 100 items.
                this.waitCount = waitCount;
            }

            public void Write(T item)
            {
                lock (bulk)
                {
                    // The full batch is committed before the new item is added, so a batch holds
                    // at most waitCount items and the new item starts the next one.
                    if (bulk.Count >= this.waitCount)
                    {
                        commitBulk();
                    }

                    bulk.Add(item);
                }
            }

            private void commitBulk()
            {
                // The queue receives the live list, which is cleared straight after, so this
                // relies on Add having consumed the items before it returns.
                owner.addBulk(bulk);

                bulk.Clear();
            }

            /// <summary>
            /// Pushes a partial batch to the queue; an empty batch is skipped so the queue never
            /// receives an empty add.
            /// </summary>
            public void Flush()
            {
                lock (bulk)
                {
                    if (bulk.Count > 0)
                    {
                        commitBulk();
                    }
                }
            }
        }

        /// <summary>
        /// Options.
        /// </summary>
        class Options
        {
            /// <summary>
            /// Количество прочитанных сообщений, по достижении которого надо подчистить очередь
            /// </summary>
            private long clearCount = 1;

            /// <summary>
            /// Когда достигнем верхнего размера очереди, то выдернем <see cref="QueueDownSize"/> сообщений
            /// </summary>
            private long queueUpSize = long.MaxValue;

            /// <summary>
            /// Верхний размер очереди
            /// </summary>
            private long queueDownSize = 10 * 1024 * 1024; // 10 MB

            /// <summary>
            /// Интервал ожидания появлений сообщений при чтении из локальной очереди
            /// </summary>
            private long readInterval = 10;

            /// <summary>
            /// Интервал ожидания появлений сообщений из очереди 
            /// </summary>
            private long receiveInterval = 500;

            /// <summary>
            /// Когда очередь заполнена, и принято решение что надо очищать, следует выбрать то, что будем очищать.
            /// </summary>
            private FSCRLib.AuditArchive.Queue.OverwritePolicyType overwritePolicyType =
                Queue.OverwritePolicyType.Archive;

            /// <summary>
            /// Exclusive lock milliseconds.
            /// </summary>
            private int exclusiveLockMs = 100;

            /// <summary>
            /// Get clear count.
            /// </summary>
            /// <returns>Clear count.</returns>
            public long GetClearCount()
            {
                return clearCount;
            }

            /// <summary>
            /// Set clear count.
            /// </summary>
            /// <param name="clearCount">Clear count.</param>
            public void SetClearCount(long clearCount)
            {
                this.clearCount = clearCount;
            }

            /// <summary>
            /// Get queue up size.
            /// </summary>
            /// <returns>Queue up size.</returns>
            public long GetQueueUpSize()
            {
                return queueUpSize;
            }

            /// <summary>
            /// Set queue up size.
            /// </summary>
            /// <param name="queueUpSize">Queue up size.</param>
            public void SetQueueUpSize(long queueUpSize)
            {
                this.queueUpSize = queueUpSize;
            }

            /// <summary>
            /// Get queue down size.
            /// </summary>
            /// <returns>Queue down size.</returns>
            public long GetQueueDownSize()
            {
                return queueDownSize;
            }

            /// <summary>
            /// Set queue down size.
            /// </summary>
            /// <param name="queueDownSize">Queue down size.</param>
            public void SetQueueDownSize(long queueDownSize)
            {
                this.queueDownSize = queueDownSize;
            }

            /// <summary>
            /// Get read interval.
            /// При отсутствии данных для чтения просим подождать на это количество милисекунд прежде чем запросить данные снова
            /// </summary>
            /// <returns>Read interval.</returns>
            public long GetReadInterval()
            {
                return readInterval;
            }

            /// <summary>
            /// Set read interval.
            /// При отсутствии данных для чтения просим подождать на это количество милисекунд прежде чем запросить данные снова
            /// </summary>
            /// <param name="readInterval">Read interval.</param>
            public void SetReadInterval(long readInterval)
            {
                this.readInterval = readInterval;
            }

            /// <summary>
            /// Get receive interval.
            /// </summary>
            /// <returns>Receive interval.</returns>
            public long GetReceiveInterval()
            {
                return receiveInterval;
            }

            /// <summary>
            /// Set receive interval.
            /// </summary>
            /// <param name="receiveInterval">Receive interval.</param>
            public void SetReceiveInterval(long receiveInterval)
            {
                this.receiveInterval = receiveInterval;
            }

            /// <summary>
            /// Get overwrite policy type.
            /// </summary>
            /// <returns>Overwrite policy type.</returns>
            public Queue.OverwritePolicyType GetOverwritePolicyType()
            {
                return overwritePolicyType;
            }

            /// <summary>
            /// Set overwrite policy type.
            /// </summary>
            /// <param name="overwritePolicyType">Overwrite policy type.</param>
            public void SetOverwritePolicyType(Queue.OverwritePolicyType overwritePolicyType)
            {
                this.overwritePolicyType = overwritePolicyType;
            }
            /// <summary>
            /// Get exclusive lock milliseconds.
            /// </summary>
            /// <returns>Exclusive lock milliseconds.</returns>
            public int GetExclusiveLockMs()
            {
                return exclusiveLockMs;
            }

            /// <summary>
            /// Set exclusive lock milliseconds.
            /// </summary>
            /// <param name="exclusiveLockMs">Exclusive lock milliseconds.</param>
            public void SetExclusiveLockMs(int exclusiveLockMs)
            {
                this.exclusiveLockMs = exclusiveLockMs;
            }
        }

        /// <summary>
        /// Holds the defaults, since the shown code calls no setter on these options.
        /// </summary>
        private readonly Options options = new Options();

        private volatile FSCRLib.AuditArchive.Queue.PersistentQueue<T> queue;

        private IBulkOutputConveyer<T> output;

        private UploadOutputOptions outputOptions;

        private UploadOutput uploadOutput;

        private IServerErrorListener errorListener;

        // Номер попытки записи сообщения на сервер (нужен для бесконечных ретраев при availability == 0)
        private int failCounter;

        // Время, когда нужно повторить попытку отправки сообщения на сервер (нужен для бесконечных ретраев при availability == 0)
        private DateTime availabilityRetryTime = DateTime.MinValue;


        /// <summary>
        /// Если true, то объект был проверен на корректность своего состояния.
        /// Проверяются данные только один раз при создании объекта
        /// </summary>
        private bool checked_;

        /// <summary>
        /// Количество непрочитанных элементов в очереди на момент создания объекта.
        /// </summary>
        private long initialUnreadCount;

        /// <summary>
        /// Количество добавленных в очередь элементов.
        /// Считается только в куче, для проверки 
        /// </summary>
        private long enqueueCounter;

        private readonly object lockObject = new object();

        /// <summary>
        /// Количество загруженных из очереди элементов.
        /// Будет равен количеству добавленных в очередь только после первого запуска
        /// </summary>
        private long uploadCounter;

        private long uploaderSendingErrorCounter;

        /// <summary>
        /// Up to four non-write errors are tolerated (counter 0 to 3) before the exception escapes
        /// and ends the upload loop.
        /// </summary>
        private readonly int uploaderSendingErrorThreshold = 3;

        /// <summary>
        /// Items written to the output since the last flush; they are added to uploadCounter only
        /// once a flush succeeds.
        /// </summary>
        private long uploadCounterRemain;

        internal Uploader(
            FSCRLib.AuditArchive.Queue.PersistentQueue<T> queue,
            UploadOutputOptions outputOptions,
            IBulkOutputConveyer<T> output,
            IServerErrorListener serverErrorListener)
        {
            this.queue = queue;
            this.outputOptions = outputOptions;
            this.output = output;
            // The UploadOutput batch threshold comes from GetExclusiveLockMs, which is 100 by
            // default.
            uploadOutput = new UploadOutput(this, options.GetExclusiveLockMs());
            this.errorListener = serverErrorListener;
            // Captures the unread count now, so that CheckCounters can balance items that were
            // already in the queue before this instance existed.
            init();
        }

        /// <summary>
        /// Загружает результаты из очереди в хранилище
        /// </summary>
        protected override void ThreadRun()
        {
            try
            {
                uploadFromQueueToStorage();
            }
            catch (Exception e)
            {
                // Any exception that ends the loop is only traced here, so the thread finishes
                // without rethrowing.
                Tracer.TraceFormatInfo(Properties.Resources.UploaderThreadRunException, e);
            }
        }



        /// <summary>
        /// Метод запись данных синхронно
        /// </summary>
        private void uploadFromQueueToStorage()
        {
            CheckInvalidDir();
            while (!IsStopRequested)
            {
                try
                {
                    // While a busy-retry delay is pending, no read is attempted; a zero result
                    // covers both an empty queue and a tolerated error.
                    if (DateTime.UtcNow < availabilityRetryTime || deQueueAndSend(true) == 0)
                    {
                        // сообщений нет или была ошибка записи -  подождем 10 мс
                        Thread.CurrentThread.Join(10);
                        continue;
                    }
                    // A successful send resets the backoff, so the next busy error waits only the
                    // base delay again.
                    failCounter = 0;
                }
                catch (Exception exception)
                {
                    // Only this busy error code from the audit database is retried; every other
                    // failure is reported and stops the loop.
                    if (exception is OutputWriteException &&
                        exception.InnerException is Hrx err &&
                        err.ErrorCode == -2147219709/*0x80040503     Действие невозможно, пока сервер не до конца загружен. */)
                    {
                        Tracer.TraceFormatInfo(
                            TraceLevel.Level50,
                            "Error during writing to Audit Data base: TE database is busy, retry");

                        if (failCounter < outputOptions.RetryOnBusyMaxCount)
                        {
                            // Exponential backoff: with a delay of 1000 ms and a multiplier of 2,
                            // retries wait 1, 2, 4 ... seconds, i.e. 1000 * 2^failCounter.
                            var delay = TimeSpan.FromMilliseconds(
                                outputOptions.RetryOnBusyDelayMs *
                                Math.Pow(outputOptions.RetryOnBusyMultiplier, failCounter));
                            availabilityRetryTime = DateTime.UtcNow + delay;
                            Tracer.TraceFormatInfo(
                                TraceLevel.Level50,
                                "Sleeping for {0} seconds. Retry {1}/{2}",
                                delay.TotalSeconds,
                                failCounter + 1,
                                outputOptions.RetryOnBusyMaxCount);
                            failCounter++;
                            // The loop continues without sleeping; the time check at the top holds
                            // off reads until availabilityRetryTime.
                            continue;
                        }

                        // Once the retries are used up, execution falls through so the busy error
                        // is reported like any other failure and the loop ends.
                        Tracer.TraceFormatInfo(
                            "Increase max retry count (currently {0}) or catch it later",
                            outputOptions.RetryOnBusyMaxCount);
                    }

                    var message = Resources.AuditCoreWriteActivityRecordsError;
                    Tracer.TraceFormatInfo(message, exception);
                    errorListener.Add(new Error(
                        SeverityLevel.Error,
                        Funcs.MachineName,
                        Funcs.CurrentCultureFormatter(message, exception.Message)));
                    // Any error that reaches this point stops the upload thread for good.
                    break;
                }
            }

            CheckInvalidDir();
        }

        /// <summary>
        /// Метод выделения объекта, и проверки на корректность его состояния
        /// </summary>
        private void init()
        {
            lock (lockObject)
            {
                // The checked_ flag makes the unread-count snapshot happen only once, even if init
                // is called again.
                if (checked_)
                {
                    return;
                }

                //считаем того что там есть
                initialUnreadCount = queue.UnreadSize;

                checked_ = true;
            }
        }

        /// <summary>
        /// Сравнивает количество ранее загруженных, и добавленных сообщений
        /// </summary>
        /// <returns>true, если все корректно</returns>
        internal bool CheckCounters()
        {
            // Invariant: items enqueued plus items present at start must equal items uploaded plus
            // items still unread; if not, an error is reported.
            long uploadCount = enqueueCounter + initialUnreadCount;
            var queueSize = uploadCounter + queue.UnreadSize;
            if (uploadCount != queueSize)
            {
                Tracer.TraceFormatInfo(
                    Funcs.CurrentCultureFormatter(Resources.Uploader_CheckCounters_UploaderKeepMessages, uploadCount, queueSize));
                errorListener.Add(new Error(
                    SeverityLevel.Error,
                    errorListener.ServerName,
                    Funcs.CurrentCultureFormatter(
                        Resources.AuditCoreWriteActivityRecordsError,
                        (new InvalidOperationException()).Message)));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Проверка состояния аудит-репозитория.
        /// Метод может вызываться из разных потоков, и исполняться сколько угодно раз.
        /// </summary>
        private void CheckInvalidDir()
        {
            if (queue.CheckInvalidDir())
            {
                Tracer.TraceFormatInfo("Detected folder {0} is locked", queue.InvalidDirFullName);
            }
        }

        /// <summary>
        /// Return enqueue count.
        /// Для отладочной информации (формирования сравнения с ожидаемым количеством отправленных в очередь сообщений).
        /// </summary>
        /// <returns>Возвращает количество помещенных в очередь сообщений.</returns>
        public long EnqueueCounter { get { return enqueueCounter; } }

        /// <summary>
        /// Return upload count.
        /// Для отладочной информации (формирования сравнения с ожидаемым количеством загруженных из очереди записей).
        /// </summary>
        /// <returns>Возвращает количество загруженных из очереди записей.</returns>
        public long UploadCounter { get { return uploadCounter; } }

        /// <summary>
        /// Проверяет возможность выгрузки сообщения из очереди.
        /// При отсутствии сообщения, посылает информацию о выгрузке.
        /// </summary>
        /// <param name="closeForbidden"> Запрещено закрывать свой контекст. true, если READ - означает, что это readOnly-контекст. </param>
        /// <returns> Возвращает количество выданных наружу сообщений. 0 при отсутствии сообщения. </returns>
        private long deQueueAndSend(bool closeForbidden)
        {
            try
            {
                // Read and uploaded data is removed before each read, so the queue does not keep
                // growing with consumed records.
                queue.DeleteReadAndClean();

                return deQueueAndSend();
            }
            catch (OutputWriteException)
            {
                // Write failures are rethrown unchanged, so the caller's busy-retry logic can
                // inspect them.
                throw;
            }
            catch (Exception e)
            {
                string message = Resources.AuditCoreWriteActivityRecordsError;

                Tracer.TraceFormatInfo("{0}", e);
                errorListener.Add(new Error(SeverityLevel.Error, errorListener.ServerName, Funcs.CurrentCultureFormatter(message, e.Message)));

                // The error count is checked before it is incremented and is never reset in the
                // shown code, so the fifth such error is rethrown.
                if (uploaderSendingErrorCounter > uploaderSendingErrorThreshold)
                {
                    throw;
                }

                Tracer.TraceFormatInfo(Resources.Uploader_deQueueAndSend_ExecErrorSendingErrors, uploaderSendingErrorCounter, uploaderSendingErrorThreshold);
                uploaderSendingErrorCounter++;

                // The queue is closed after a tolerated error and zero is returned, so the loop
                // waits briefly and then tries again.
                queue.Close();
                return 0;
            }
        }

        /// <summary>
        /// Проверяет возможность выгрузки сообщения из очереди.
        /// При отсутствии сообщения, посылает информацию о выгрузке.
        /// </summary>
        /// <returns> Возвращает количество выданных наружу сообщений. 0 при отсутствии сообщения. </returns>
        private long deQueueAndSend()
        {
            if (!queue.TryReadNext(options.GetReceiveInterval(), out IInputProvider<T> input))
            {
                // When no data arrives within the receive interval, pending output is flushed and
                // the reader position committed, so a partial batch is not held indefinitely.
                flushIfControllerBulk();
                return 0;
            }
            return deQueueAndSend(new ConveyerToReader<T>(input));
        }

        private void flushIfControllerBulk()
        {
            if (output.BulkSize > 0)
            {
                try
                {
                    output.Flush();
                    // The pending count moves into uploadCounter only after Flush succeeds; if
                    // Flush throws, the items stay counted as pending.
                    uploadCounter += uploadCounterRemain;
                    uploadCounterRemain = 0;
                }
                catch (Exception e)
                {
                    throw new OutputWriteException(e.Message, e);
                }
            }

            // The position is committed even when the output does no bulking.
            queue.CommitReaderPosition();
        }

        /// <summary>
        /// Отправляет загруженные из очереди сообщения в лог
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private long deQueueAndSend(IEnumerable<T> result)
        {
            long count = 0;
            long temp = 0;

            foreach (var item in result)
            {
                try
                {
                    output.Write(item);
                    uploadCounterRemain++;
                    temp++;
                    count++;
                    // The output is flushed only once its buffer reaches the configured bulk size;
                    // with a BulkSize of 0 or less, every item triggers a flush.
                    if (output.BulkSize < outputOptions.BulkSize)
                    {
                        continue;
                    }
                    output.Flush();

                    uploadCounter += uploadCounterRemain;

                    // The reader advances only over items that have been flushed, so unflushed
                    // items are read again after a restart.
                    queue.IncrementReaderPosition(temp);

                    temp = 0;

                    // The reader position is persisted only once at least clearCount items have
                    // been flushed; the default of 1 commits on every flush.
                    if (uploadCounterRemain >= options.GetClearCount())
                    {
                        queue.CommitReaderPosition();
                    }

                    uploadCounterRemain = 0;
                }
                catch (Exception e)
                {
                    // Items already written are marked as read before the exception is wrapped,
                    // which keeps the reader position in step with what the output received.
                    queue.IncrementReaderPosition(temp);
                    throw new OutputWriteException(e.Message, e);
                }
            }

            // Items written but not yet flushed also advance the reader here; their upload count
            // stays pending until the next flush.
            queue.IncrementReaderPosition(temp);

            return count;
        }

        /// <summary>
        /// Размер очереди в байтах
        /// </summary>
        internal long QueueSize
        {
            get { return queue.QueueSize; }
        }

        /// <summary>
        /// Смещение считывателя в байтах
        /// </summary>
        internal long ReaderOffset
        {
            get { return queue.ReaderOffset; }
        }

        /// <summary>
        /// файл в котором находится считыватель
        /// </summary>
        internal long ReaderFile
        {
            get { return queue.ReaderFile; }
        }

        /// <summary>
        /// Размер всего объема файлов в байтах
        /// </summary>
        internal long FullSize
        {
            get { return queue.FullSize; }
        }

        /// <summary>
        /// Помещает в очередь сообщения
        /// </summary>
        /// <param name="items"> Добавляемые элементы. </param>
        private void addBulk(IList<T> items)
        {
            //exclusive resource
            queue.Add(items);
            // The counter is not updated under a lock here; the callers in this file only call
            // this from inside UploadOutput's lock.
            enqueueCounter += items.Count;
        }

        internal IOutputConveyer<T> GetOutput()
        {
            return uploadOutput;
        }

        #region IDisposable Members

        /// <summary>
        /// Release the object resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Release the object resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // Only the queue is released; the output and the error listener are not disposed here.
            if (queue != null)
            {
                queue.Dispose();
            }
        }

        #endregion
    }
}
