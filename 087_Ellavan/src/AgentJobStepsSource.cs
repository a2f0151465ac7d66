/*
 * Reads the SQL Agent job steps of one server through the command repository and yields one
 * SQLAgentJobStepsDetail for each step whose path is not omitted. Enumeration is lazy, so the
 * query runs only when the caller starts iterating. The command and reader are disposed when
 * iteration ends or the enumerator is disposed.
 */
using System.Collections.Generic;
using System.Data;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

internal sealed class AgentJobStepsSource : TitledDetailProvider {
    public AgentJobStepsSource(string serverName, Ellavan.SQLA.Library.TxtConfig.OmitStoreList omitStoreList, Ellavan.SQLA.Library.DatabaseManagment.ICommandRepository commandRepository, Ellavan.Spa.Common.CancellationToken cancellationToken)
        : base(serverName, omitStoreList, commandRepository, cancellationToken)
    {
    }

    override protected string GetSnapshotObjectType() { return "SQL Agent Job Steps"; }
    override protected IEnumerable<Detail> EnumerateDetails() {
        string prefix = ServerName + @"\SQLAgent Job\";
        using (IDbCommand cmd = CommandRepository.GetSQLAgentJobSteps())
        using (IDataReader reader = cmd.ExecuteReader()) {
            while (reader.Read()) {
                SQLAgentJobStepsDetail detail = new SQLAgentJobStepsDetail();
                detail.server = ServerName;
                detail.job_name = reader["job_name"].ToString();
                detail.name = reader["step_name"].ToString();
                // Example: server SRV, job Backup and step Copy give SRV\SQLAgent Job\Backup\Copy.
                // The omit check uses this path before any other column is read.
                string path = prefix + detail.job_name + @"\" + detail.name;
                if (IsOmitted(path)) continue;
                detail.path = path;
                // Every column is stored as text, so a database NULL becomes an empty string
                // through DBNull.ToString.
                detail.step_id = reader["step_id"].ToString();
                detail.subsystem = reader["subsystem"].ToString();
                detail.cmdexec_success_code = reader["cmdexec_success_code"].ToString();
                detail.on_success_action = reader["on_success_action"].ToString();
                detail.on_fail_action = reader["on_fail_action"].ToString();
                detail.retry_attempts = reader["retry_attempts"].ToString();
                detail.retry_interval = reader["retry_interval"].ToString();
                detail.output_file_name = reader["output_file_name"].ToString();
                detail.step_uid = reader["step_uid"].ToString();
                yield return detail;
            }
        }
    }

}
