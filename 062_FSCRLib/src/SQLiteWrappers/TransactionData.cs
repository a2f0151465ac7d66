/*
 * Public holder for an ITransaction. Code inside this assembly can commit or roll back through it,
 * while outside callers can only dispose it, which disposes the wrapped transaction.
 */
using System;

namespace FSCRLib.SQLiteWrappers
{
    public class TransactionData : IDisposable
    {
        private ITransaction transaction;

        public TransactionData(ITransaction tr)
        {
            transaction = tr;
        }

        internal void Commit()
        {
            transaction.Commit();
        }

        internal void Rollback()
        {
            transaction.Rollback();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A null transaction is tolerated when disposing, but Commit and Rollback do not check
            // for null.
            if (disposing && transaction != null)
            {
                transaction.Dispose();
            }
        }
    }
}
