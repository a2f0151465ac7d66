/*
 * Supplies the base change processor with an archive writer wrapped in the retrying proxy, and
 * with the bulk node count, both drawn from the archive configuration. The proxy calls
 * WriterTimeoutGetter after each failed write. Only errors matching the one checked error code are
 * retried, with a delay that grows exponentially until the configured retry count is used up.
 */
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive.Storages;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Logging;
using System;
using System.Threading;

namespace Ellavan.Vma.ChangeProcessing
{
    public class ChangeProcessor : ChangeProcessorBase
    {
        private readonly AuditArchiveConfiguration _auditArchiveConfiguration;

        public ChangeProcessor(string bufferPath, string bufferName, string folderName
            , AuditArchiveConfiguration archiveConfiguration
            , IErrorHandler errorHanlder
            , IHealthDataProvider healthProvider
            , CancellationToken cancellationToken)
            : base(bufferPath, bufferName, folderName, errorHanlder, healthProvider, cancellationToken)
        {
            _auditArchiveConfiguration = archiveConfiguration;
        }

        protected override IAuditArchiveGenericWriter CreateWriter()
        {
            var writer = AuditArchiveWriterFactory.GetInstance();
            // Uses the token-based proxy constructor, so cancelling the token cuts a retry wait
            // short.
            return new AuditArchiveWriterProxy(writer, cancellationToken) {TimeoutGetter = WriterTimeoutGetter};
        }

        protected override int GetBulkNodeCount() => _auditArchiveConfiguration.BulkNodeCount;

        /// <summary>Gets timeout.</summary>
        /// <param name="tryCounter">Try counter.</param><param name="ex">Exception raised during the last execution attempt.</param>
        /// <param name="configuration">The configuration containing the settings for timeout calculation.</param>
        /// <returns>Timeout [in milliseconds], or -1 if no more execution attempts are expected.</returns>
        private static int GetTimeout(int tryCounter, Exception ex, AuditArchiveConfiguration configuration) =>
            IsErrorIndicatingSpaceShortage(ex)
                ? GetTimeout(tryCounter, configuration)
                : -1;

        private static int GetTimeout(int tryCounter, AuditArchiveConfiguration configuration)
        {
          if (tryCounter <= 0)
          {
            return 0;
          }

          if (tryCounter > configuration.CopyRetryCount)
          {
            return -1;
          }

          // For example, a delay of 500, a multiplier of 2 and a retry count of 3 give waits of
          // 500, 1000 and 2000 ms after attempts 1 to 3. The fourth failure then gets -1 and is
          // rethrown. A counter of zero or less yields 0.
          return (int)(configuration.CopyRetryDelayMilliseconds * Math.Pow(configuration.CopyRetryDelayMultiplier, tryCounter - 1));
        }

    private static bool IsErrorIndicatingSpaceShortage(Exception ex)
    {
      // Any exception other than Hrx, and any Hrx with a different code, is not retried.
      if (!(ex is Hrx hrx))
        return false;

      return hrx.ErrorCode == -2147219709;
    }

    private int WriterTimeoutGetter(int tryCounter, Exception ex) =>
      GetTimeout(tryCounter, ex, _auditArchiveConfiguration);
  }
}
