/*
 * Records the date of a configuration reporting session and uses DateTime.MinValue when no date is
 * given.
 */
using System;

namespace sessioninterfaces.SRSConfigurationReporting
{
    public class ConfRepSession : IConfRepSession
    {
        /// <summary>
        /// 采集日期
        /// </summary>
        private System.DateTime sessionDate = System.DateTime.MinValue;

        /// <summary>
        /// 构造函数.
        /// </summary>
        /// <param name="dtSessionDate">会话时间</param>
        public ConfRepSession(System.DateTime dtSessionDate){
            // The field initializer has already set MinValue, and this assignment replaces it with
            // the supplied date without any range check.
            this.sessionDate = dtSessionDate;
        }

        /// <summary>
        /// 构造函数.
        /// </summary>
        public ConfRepSession()
        {
            // Comparing SessionDate with DateTime.MinValue shows whether a real date was ever set
            // on a session built this way.
            this.sessionDate = System.DateTime.MinValue;
        }

        /// <summary>
        /// 扫描日期
        /// </summary>
        public System.DateTime SessionDate
        {
            get
            {
                return this.sessionDate;
            }
            set
            {
                this.sessionDate = value;
            }
        }
    }
}
