/*
 * Treats two AuditState values as equal when their Category matches, whatever their State, so hash
 * sets keep one state per category.
 */
using System;
using System.Collections.Generic;

namespace FSCRLib.AuditConfigurator.Windows
{
    class AuditStateComparer : IEqualityComparer<AuditState>
    {
        #region IEqualityComparer<AuditState> Members

        public bool Equals(AuditState x, AuditState y)
        {
            // Any null argument compares unequal, including two nulls.
            if (x == null || y == null)
            {
                return false;
            }
            return x.Category == y.Category;
        }

        public int GetHashCode(AuditState obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            
            return obj.Category.GetHashCode();
        }

        #endregion
    }
}
