/*
 * Runs database setup on an open SQLite connection and reports the outcome as a bool instead of
 * throwing. It requires a file at the stored path, executes a first statement built from that path
 * and a resolved name, and registers a custom SQLite function. If a probe statement on that name
 * succeeds, four more statements run in one transaction that is committed only when all succeed.
 * Any failure is traced and becomes false. The registration flag decides whether the final drop
 * statement runs.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;

sealed class SqliteDatabaseInitializer
{
    /// <summary>
    /// Used both as the path tested with File.Exists and as text spliced into the first statement.
    /// </summary>
    string __connectionString = String.Empty;
    public SqliteDatabaseInitializer(string connectionString)
    {
        __connectionString = connectionString;
    }

    public bool InitializeDatabase(DbConnection connection)
    {
        bool returnSuccess = false;
        string functionName, query;
        // Declared outside the try blocks so the inner catch can roll it back and the finally can
        // dispose it.
        DbTransaction transaction = null;
        // Set only after registration succeeds, so the outer finally issues the drop only in that
        // case.
        bool isFunctionRegistered = false;
        // The resolved name held here is reused in every statement and is passed to
        // TestFeatureSupport as the table name.
        query = StringResolver.GetString(1705627845);
        functionName = string.Empty;
        try
        {
            // Returns false before touching the connection when no file exists. The outer finally
            // still runs, but it does nothing because no function was registered.
            if (!File.Exists(__connectionString)) return false;
            SqliteHelper.ExecuteNonQuery(connection, StringResolver.GetString(1705627855) + __connectionString + StringResolver.GetString(1705627815) + query + ";");
            SQLiteFunction.RegisterFunction(typeof(MembershipTracker.Data.newguid));
            isFunctionRegistered = true;
            // When the probe fails, no transaction starts and returnSuccess stays false.
            if (TestFeatureSupport(connection, query))
            {
                transaction = connection.BeginTransaction();
                try
                {
                    try
                    {
                        SqliteHelper.ExecuteNonQuery(connection, StringResolver.GetString(1705627803));

                        // functionName holds the text of each statement before it runs, so the
                        // catch can trace which one failed.
                        functionName = StringResolver.GetString(1705628531);
                        functionName = functionName + StringResolver.GetString(1705628459) + query + StringResolver.GetString(1705628573);
                        System.Diagnostics.Trace.TraceInformation("Executing: " + functionName);
                        SqliteHelper.ExecuteNonQuery(connection, functionName);
                        System.Diagnostics.Trace.TraceInformation("Executed: " + functionName);

                        functionName = "Denormalization";
                        System.Diagnostics.Trace.TraceInformation("Executing: " + functionName);
                        SqliteHelper.ExecuteNonQuery(connection, functionName);
                        System.Diagnostics.Trace.TraceInformation("Executed: " + functionName);

                        functionName = StringResolver.GetString(1705628412);
                        functionName = functionName + StringResolver.GetString(1705629041) + query + StringResolver.GetString(1705628950);
                        System.Diagnostics.Trace.TraceInformation("Executing: " + functionName);
                        SqliteHelper.ExecuteNonQuery(connection, functionName);
                        System.Diagnostics.Trace.TraceInformation("Executed: " + functionName);

                        functionName = StringResolver.GetString(1705629174);
                        functionName = functionName + StringResolver.GetString(1705629094) + query + StringResolver.GetString(1705628798);
                        functionName = functionName + StringResolver.GetString(1705628735);
                        System.Diagnostics.Trace.TraceInformation("Executing: " + functionName);
                        SqliteHelper.ExecuteNonQuery(connection, functionName);
                        System.Diagnostics.Trace.TraceInformation("Executed: " + functionName);

                        // Commit runs only after all four statements have succeeded. returnSuccess
                        // is set afterwards, so a failing commit still leaves false.
                        transaction.Commit();
                        returnSuccess = true;
                    }
                    catch (Exception e)
                    {
                        // Rolls back, traces the error and the failing statement, then rethrows
                        // with throw; so the outer catch turns it into false with the stack trace
                        // intact.
                        if (transaction != null)
                        {
                            transaction.Rollback();
                        }
                        System.Diagnostics.Trace.TraceInformation("SQLite Upsert - Problem: " + e.ToString());
                        System.Diagnostics.Trace.TraceInformation("SQLite Error Function: " + functionName);

                        throw;
                    }
                }
                finally
                {
                    if (transaction != null)
                    {
                        transaction.Dispose();
                    }
                }
            }
        }
        catch (Exception e)
        {
            System.Diagnostics.Trace.TraceInformation("SQLite Upsert - Problem: " + e.ToString());
            returnSuccess = false;
        }
        finally
        {
            // Errors from the drop are swallowed so cleanup cannot change the returned result.
            try
            {
                if (isFunctionRegistered)
                {
                    SqliteHelper.ExecuteNonQuery(connection, "DROP FUNCTION " + query + ";");
                }
            }
            catch (Exception)
            {
            }
        }
        return returnSuccess;
    }

    /// <summary>
    /// Reports whether the probe statement formatted with tableName executes without error. Any
    /// exception, including connection errors, is traced and yields false.
    /// </summary>
    private bool TestFeatureSupport(DbConnection connection, string tableName)
    {
        bool returnResult = false;
        try
        {
            string query = string.Format(StringResolver.GetString(1705628815), tableName);
            SqliteHelper.ExecuteNonQuery(connection, query);
            returnResult = true;
        }
        catch (Exception e)
        {
            System.Diagnostics.Trace.TraceInformation("Invalid database version: " + e.ToString());
            returnResult = false;
        }
        return returnResult;
    }
}
