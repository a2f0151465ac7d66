/*
 * Adapts a SQLiteTransaction to TransactionBase and forwards Commit and Rollback to it. On Dispose
 * it disposes the transaction and then invokes an optional callback, letting the creator react
 * when the transaction ends.
 */
using System.Data.SQLite;

namespace FSCRLib.SQLiteWrappers
{
    internal class SQLiteTransactionWrapper : TransactionBase
    {
        private SQLiteTransaction transaction;
        private DisposeCallback disposeCallback;

        internal SQLiteTransactionWrapper(SQLiteTransaction transaction, DisposeCallback callback)
        {
            this.transaction = transaction;
            disposeCallback = callback;
        }

        public override void Commit()
        {
            transaction.Commit();
        }

        public override void Rollback()
        {
            transaction.Rollback();
        }

        protected override void Dispose(bool disposing)
        {
            // Work is done only on the disposing path, which TransactionBase.Dispose always takes
            // with true.
            if (!disposing)
            {
                return;
            }

            if (transaction != null)
            {
                transaction.Dispose();
            }

            // The callback runs after the transaction has been disposed. Each null check allows
            // that part to be absent.
            if (disposeCallback != null)
            {
                disposeCallback();
            }
        }

        public delegate void DisposeCallback();
    }
}
