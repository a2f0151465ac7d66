/*
 * Holds one SQL Agent job step as plain string fields for the snapshot details and identifies
 * itself through detailsType.
 */
namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    public class SQLAgentJobStepsDetail : SQLAgentDetail
    {
        public SQLAgentJobStepsDetail()
        {

        }

        /// <summary>
        /// Возвращает тип деталей
        /// </summary>
        public override DetailsType detailsType
        {
            get
            {
                // Always SQLAgent_Job_Step, which lets consumers tell this detail apart from the
                // others by type.
                return DetailsType.SQLAgent_Job_Step;
            }
        }

        /// <summary>
        /// Every field starts as an empty string, so unset values read as empty rather than null.
        /// </summary>
        public string job_name = string.Empty;
        public string step_id = string.Empty;
        public string subsystem = string.Empty;
        public string cmdexec_success_code = string.Empty;
        public string on_success_action = string.Empty;
        public string on_fail_action = string.Empty;
        public string retry_attempts = string.Empty;
        public string retry_interval = string.Empty;
        public string output_file_name = string.Empty;
        public string step_uid = string.Empty;
    }
}
