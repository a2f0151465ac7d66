using System.Collections.Generic;
using System.Data;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Ellavan.SQLA.Library.DatabaseManagment;

namespace Security.Tests.SQLALibrary
{
    /// <summary>
    /// An ICommandRepository whose commands read the rows of the table given for the repository
    /// method that made them (an empty table for the others).
    /// </summary>
    class RowsRepository : RealProxy
    {
        readonly Dictionary<string, DataTable> tables;
        readonly DataTable rows;

        RowsRepository(Dictionary<string, DataTable> tables, DataTable rows, System.Type type) : base(type)
        {
            this.tables = tables;
            this.rows = rows;
        }

        public static ICommandRepository Create(Dictionary<string, DataTable> tables)
        {
            return (ICommandRepository)new RowsRepository(tables, null, typeof(ICommandRepository)).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            object result = null;
            if (rows == null)
            {
                DataTable table;
                result = new RowsRepository(null, tables.TryGetValue(call.MethodName, out table) ? table : new DataTable(), typeof(IDbCommand)).GetTransparentProxy();
            }
            else if (call.MethodName == "ExecuteReader")
                result = rows.CreateDataReader();
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }

        public static DataTable Table(string[] columns, params object[][] values)
        {
            var table = new DataTable();
            foreach (var column in columns)
                table.Columns.Add(column);
            foreach (var row in values)
                table.Rows.Add(row);
            return table;
        }
    }
}
