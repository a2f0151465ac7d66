/*
 * Wraps a named savepoint on a given connection as a TransactionBase. The constructor runs the
 * opening statement, and Commit and Rollback each run their own statement built from the same
 * name. Disposing without a successful commit rolls back. Each statement uses a short-lived
 * SQLiteCommand disposed in finally, so a failing statement still frees its command.
 */
using System;
using System.Data.SQLite;
using System.Globalization;

namespace FSCRLib.SQLiteWrappers
{
    internal class SQLiteSavepoint : TransactionBase
    {
        private SQLiteConnection connection;
        private string name;
        private bool committed;

        public SQLiteSavepoint(SQLiteConnection connection)
        {
            this.connection = connection;
            // The name includes a new GUID, so nested savepoints on one connection do not collide.
            // The invariant culture keeps the text independent of thread culture.
            name = string.Format(CultureInfo.InvariantCulture, v.mv(912330531), Guid.NewGuid().ToString(v.mv(912388444)));
            Begin();
        }

        private void Begin()
        {
            SQLiteCommand command = new SQLiteCommand(string.Format(CultureInfo.InvariantCulture, v.mv(912330710), name), connection);
            try
            {
                command.ExecuteNonQuery();
            }
            finally
            {
                ((IDisposable)command).Dispose();
            }
        }

        public override void Commit()
        {
            SQLiteCommand command = new SQLiteCommand(string.Format(CultureInfo.InvariantCulture, v.mv(912330690), name), connection);
            try
            {
                command.ExecuteNonQuery();
            }
            finally
            {
                ((IDisposable)command).Dispose();
            }

            // The flag is set only after the statement succeeds. A failed commit leaves it false,
            // so Dispose will still attempt Rollback.
            committed = true;
        }

        public override void Rollback()
        {
            // Calling Rollback after a successful Commit throws InvalidOperationException.
            if (committed)
            {
                throw new InvalidOperationException();
            }

            SQLiteCommand command = new SQLiteCommand(string.Format(CultureInfo.InvariantCulture, v.mv(912330748), name), connection);
            try
            {
                command.ExecuteNonQuery();
            }
            finally
            {
                ((IDisposable)command).Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only an uncommitted savepoint is rolled back. Any exception from Rollback propagates
            // out of Dispose.
            if (disposing && !committed)
            {
                Rollback();
            }
        }
    }
}
