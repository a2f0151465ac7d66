/*
 * Holds one schedule record as public string fields, each starting as an empty string rather than
 * null. The overridden detailsType names its kind, so code holding a SQLAgentDetail can tell it
 * apart.
 */
using Ellavan.SQLA.Library.SQLSnapshot.Common;
using Ellavan.SQLA.Common.ScopeProvider;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    public class SQLAgentJobsSchedulesDetail : SQLAgentDetail
    {
        #region private properties
        #endregion
        #region public properties
        public string schedule_id = string.Empty;
        public string schedule_uid = string.Empty;
        public string owner_name = string.Empty;
        public string enabled = string.Empty;
        public string schedule_type = string.Empty;
        public string settings = string.Empty;
        public string date_created = string.Empty;
        public string date_modified = string.Empty;

        public SQLAgentJobsSchedulesDetail()
        {
        }
        /// <summary>
        /// Fixed for this class; callers branch on this value.
        /// </summary>
        public override Common.DetailsType detailsType
        {
            get { return DetailsType.SQLAgent_Jobs_Schedules; }
        }
        #endregion
    }
}
