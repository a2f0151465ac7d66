using System.Collections.Generic;
using GPReportingLib.CommandLine;

namespace GPReportingLib
{
    /// <summary>
    /// Reports on or backs up the selected Group Policy objects of one domain into a folder.
    /// </summary>
    public interface IGroupPolicyReportFactory
    {
        IEnumerable<GroupPolicyResult> GenerateHtmlReport(PolicyIdCmdArgumentContainer objPolicyIdContainer, string strHtmlDirectoryPath);

        IEnumerable<GroupPolicyResult> CreateGpoBackup(PolicyIdCmdArgumentContainer objPolicyIdContainer, string strBackupDirectoryPath);
    }
}
