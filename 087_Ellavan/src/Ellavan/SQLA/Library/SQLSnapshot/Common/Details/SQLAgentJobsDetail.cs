/*
 * Holds one SQL Agent job for the snapshot details. It has string fields for the job's settings
 * and notification options, plus a list of schedules, and its detailsType is fixed to
 * SQLAgent_Job.
 */
using System.Collections.Generic;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    public class SQLAgentJobsDetail : SQLAgentDetail
    {
        public SQLAgentJobsDetail()
        {

        }

        /// <summary>
        /// Возвращает тип деталей
        /// </summary>
        public override DetailsType detailsType
        {
            get
            {
                return DetailsType.SQLAgent_Job;
            }
        }

        /// <summary>
        /// All string fields default to empty, so a job with unread columns shows empty text
        /// instead of null.
        /// </summary>
        public string job_id = string.Empty;

        public string enabled = string.Empty;

        public string description = string.Empty;

        public string category_name = string.Empty;

        public string owner_name = string.Empty;

        public string notify_level_eventlog = string.Empty;

        public string notify_level_email = string.Empty;

        public string notify_level_netsend = string.Empty;

        public string notify_level_page = string.Empty;

        public string notify_email_operator = string.Empty;

        public string notify_netsend_operator = string.Empty;

        public string notify_page_operator = string.Empty;

        public string delete_level = string.Empty;

        public string create_date_utc = string.Empty;

        public string modify_date_utc = string.Empty;

        public string version_number = string.Empty;

        /// <summary>
        /// Starts as an empty list rather than null, so callers can add schedule entries directly.
        /// </summary>
        public List<string> schedules = new List<string>();
    }
}
