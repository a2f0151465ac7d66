/*
 * Shared base for the transaction wrappers. Dispose calls the subclass's Dispose(true) and
 * suppresses finalization, while Commit and Rollback are left to the subclasses.
 */
using System;

namespace FSCRLib.SQLiteWrappers
{
    internal abstract class TransactionBase : ITransaction, IDisposable
    {
        public abstract void Commit();
        public abstract void Rollback();
        protected abstract void Dispose(bool disposing);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
