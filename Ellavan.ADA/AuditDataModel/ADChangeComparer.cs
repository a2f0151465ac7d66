using System;
using System.Collections;
using PrivaLio.DataBase.AD;

namespace Ellavan.ADA.AuditDataModel
{
    /// <summary>Orders changed objects by path, then by type (case-insensitive).</summary>
    public class ADChangeComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            var a = (ADChangeElem)x;
            var b = (ADChangeElem)y;
            int result = string.Compare(a.strObjectPath, b.strObjectPath, StringComparison.OrdinalIgnoreCase);
            return result != 0 ? result : string.Compare(a.strObjectType, b.strObjectType, StringComparison.OrdinalIgnoreCase);
        }
    }
}
