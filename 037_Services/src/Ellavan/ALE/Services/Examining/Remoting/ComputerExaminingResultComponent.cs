using Ellavan.ALE.DomainModel.Network.Configurations;
using Ellavan.ALE.Services.Network.Configurations;

namespace Ellavan.ALE.Services.Examining.Remoting
{
    /// <summary>
    /// What one computer's examination sends back from the Executor: the errors logged there and the
    /// issues found, computers and phones apart.
    /// </summary>
    public class ComputerExaminingResultComponent
    {
        public string[] Errors { get; set; }

        public IssuesComponent<CommonConfiguration>[] ComputerIssues { get; set; }

        public IssuesComponent<PhoneConfiguration>[] PhoneIssues { get; set; }
    }
}
