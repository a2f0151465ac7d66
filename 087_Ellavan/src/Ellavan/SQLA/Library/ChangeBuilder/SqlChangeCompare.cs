/*
 * Orders changes by change-type name, then by object guid string, then by time, so equal types and
 * objects end up next to each other.
 */
using System;
using System.Collections.Generic;
using Ellavan.SQLA.Library.Common;
using Ellavan.SQLA.Library.SQLTrace;

namespace Ellavan.SQLA.Library.ChangeBuilder
{
    public class SqlChangeCompare : IComparer<SQLChange>
    {
        public int Compare(SQLChange sqlce1, SQLChange sqlce2)
        {
            // Types compare by their names as strings, not enum values, so ctAdd sorts before
            // ctModify and ctRemove.
            int result = sqlce1.ctChangeType.ToString().CompareTo(sqlce2.ctChangeType.ToString());
            if (result == 0)
                result = sqlce1.strObjectGuid.CompareTo(sqlce2.strObjectGuid);
            if (result == 0)
                result = sqlce1.when.CompareTo(sqlce2.when);
            return result;
        }
    }

    
}
