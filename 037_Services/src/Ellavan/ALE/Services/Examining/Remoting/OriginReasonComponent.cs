using Ellavan.ALE.DomainModel.Examining.Reasons;

namespace Ellavan.ALE.Services.Examining.Remoting
{
    public class OriginReasonComponent
    {
        public string Name { get; set; }

        public ProblemSeverity Severity { get; set; }

        public PotentialProblemComponent[] Issues { get; set; }
    }
}
