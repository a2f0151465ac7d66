/*
 * Serializable record of one property change: its name, old and new values, a flag for each side
 * being empty, a multi flag and the report wording.
 */
using System;

namespace Ellavan.SQLA.Library.Common
{
    [Serializable]
    public class SQLChangeDetail
    {
        public string strPropName;
        public string strOldVal;
        public bool bOldEmpty;
        public string strNewVal;
        public bool bNewEmpty;
        public bool bMulti;
        public ReportChangeType ReportChangeType;        
    }
}
