/*
 * Runs SQL text and stored procedures with SqlParameter lists and an output parameter, returning
 * an object, and starts transactions; implementations are disposable.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Ellavan.Spa.Common.Database;

namespace Ellavan.Spa.Core.Database
{
    public interface IDBExecutor : IDisposable
    {
        void ExecuteCommand(string query);
        object ExecuteCommand(string query, IEnumerable<SqlParameter> parameters, SqlParameter outParameter);
        object ExecuteStoredProcedure(string procedureName, IEnumerable<SqlParameter> parameters, SqlParameter outParameter);
		ITransaction StartTransaction();
	}
}
