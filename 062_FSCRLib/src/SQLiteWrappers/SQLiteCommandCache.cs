/*
 * Hands out prepared SQLiteCommand objects for one connection, keyed by their SQL text, so a
 * repeated statement reuses one prepared command. Dispose releases the cached commands.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace FSCRLib.SQLiteWrappers
{
    internal class SQLiteCommandCache : IDisposable
    {
        private SQLiteConnection connection;

        private Dictionary<string, SQLiteCommand> commands = new Dictionary<string, SQLiteCommand>();

        internal SQLiteCommandCache(SQLiteConnection connection)
        {
            this.connection = connection;
        }

        internal SQLiteCommand GetSqlCommand(string sql)
        {
            return GetSqlCommand(sql, true);
        }

        internal SQLiteCommand GetSqlCommand(string sql, bool cache)
        {
            SQLiteCommand command;
            // A command already in the cache is returned even when cache is false; the flag only
            // affects newly built commands. Uncached commands are never disposed here, so the
            // caller owns them.
            if (!commands.TryGetValue(sql, out command))
            {
                command = new SQLiteCommand(sql, connection);
                command.Prepare();
                if (cache)
                {
                    commands[sql] = command;
                }
            }

            // Parameters are cleared on every handout. Without this, values bound by the previous
            // user of a shared command would carry into the next execution.
            command.Parameters.Clear();
            return command;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only commands that were cached are disposed. After Clear, the cache can be
                // filled again.
                foreach (SQLiteCommand command in commands.Values)
                {
                    command.Dispose();
                }

                commands.Clear();
            }
        }
    }
}
