using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrivaLio.DataBase.CRVM;

namespace Ellavan.Vma.Common
{
    /// <summary>
    /// CRVM Changes Sorter
    /// 
    /// It sorts by CRVMChangeElem property strObjectPath in ordinal order
    /// After that:
    /// Elements are sorted by the name of ctChangeType in ordinal order
    /// 
    ///  After that:
    /// Elements sorted by when in ascending order
    /// </summary>
    internal class ChangeComparer : IComparer
    {
        /// <summary>
        /// Orders by object path, then by change type name, then by time. Both arguments must be
        /// CRVMChangeElem or the casts throw.
        /// </summary>
        public int Compare(object x, object y)
        {
            int cmp = String.Compare(((CRVMChangeElem)x).strObjectPath, ((CRVMChangeElem)y).strObjectPath, StringComparison.Ordinal);

            // Compares the enum's name text, not its numeric value.
            if (cmp == 0)
                cmp = String.Compare(((CRVMChangeElem)x).ctChangeType.ToString(), ((CRVMChangeElem)y).ctChangeType.ToString(), StringComparison.Ordinal);

            if (cmp == 0)
                cmp = ((CRVMChangeElem)x).when.CompareTo(((CRVMChangeElem)y).when);

            return cmp;
        }
    }

    /// <summary>
    /// CRVM Change Details Sorter
    /// 
    /// It sorts by CRVMChangeDetails:
    ///  - sorts by crvmch.strPropName in asscending order
    ///  - after that sorts by crvmch.num
    ///  - 1 order poperties placed first
    /// </summary>
    internal class ChangeDetailsComparer : IComparer
    {
        private string m_objectClass;
        private CRVMObjectHandler m_OH;

        public ChangeDetailsComparer(string strObjectClass, CRVMObjectHandler OH)
        {
            m_objectClass = strObjectClass;
            m_OH = OH;
        }

        /// <summary>
        /// Properties that match FirstOrderProps come before all others. After that, ordering is by
        /// property name and then by num.
        /// </summary>
        public int Compare(object x, object y)
        {
            // With no handler, no property counts as first-order.
            var isX1Order = m_OH?.FirstOrderProps.Any(i => CRVMObjectHandler.IsMatch(m_objectClass + "." + ((CRVMChangeDetails)x).strPropNameVMWare, i, true)) == true;
            var isY1Order = m_OH?.FirstOrderProps.Any(i => CRVMObjectHandler.IsMatch(m_objectClass + "." + ((CRVMChangeDetails)y).strPropNameVMWare, i, true)) == true;
            if (isX1Order && !isY1Order)
                return -1;
            if (!isX1Order && isY1Order)
                return 1;

            // Only the first-order test uses strPropNameVMWare; the alphabetical order uses
            // strPropName.
            int cmp = String.Compare(((CRVMChangeDetails)x).strPropName, ((CRVMChangeDetails)y).strPropName, StringComparison.Ordinal);
            if (cmp == 0)
            {
                if (((CRVMChangeDetails)x).num > ((CRVMChangeDetails)y).num)
                    cmp = 1;
                if (((CRVMChangeDetails)x).num < ((CRVMChangeDetails)y).num)
                    cmp = -1;
            }

            return cmp;
        }
    }
}
