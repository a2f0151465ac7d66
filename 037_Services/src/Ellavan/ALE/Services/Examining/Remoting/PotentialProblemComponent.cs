using Ellavan.ALE.DomainModel.Examining.Reasons;

namespace Ellavan.ALE.Services.Examining.Remoting
{
    public class PotentialProblemComponent
    {
        public string Text { get; set; }

        public ProblemSeverity Severity { get; set; }
    }
}
