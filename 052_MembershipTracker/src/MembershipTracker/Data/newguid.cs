/*
 * Provides a zero-argument SQLite scalar function named newguid, which returns a fresh random Guid
 * as its 16-byte array form.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;

namespace MembershipTracker.Data
{
    [SQLiteFunction(Name = "newguid", Arguments = 0, FuncType = FunctionType.Scalar)]
    public class newguid : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return Guid.NewGuid().ToByteArray();
        }

    }
}
