/*
 * Wraps a transaction in a using scope so that it is rolled back on Dispose unless Commit has run
 * first.
 */
using System;

namespace Ellavan.Spa.Common.Database
{
    public sealed class AutoTransaction : IDisposable
    {
        private ITransaction transaction;

        public AutoTransaction(ITransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.transaction = transaction;
        }

        public void Commit()
        {
            this.transaction.Commit();
            // Clearing the field marks the transaction as finished so Dispose skips the rollback.
            // If Commit throws, the field stays set and Dispose still rolls back.
            this.transaction = null;
        }

        public void Dispose()
        {
            if (this.transaction != null)
            {
                this.transaction.Rollback();
                this.transaction = null;
            }
        }
    }
}
