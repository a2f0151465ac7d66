/*
 * Immutable pair of a problem text and its severity; OriginReason keeps a list of these and
 * derives its own severity from them.
 */
namespace Ellavan.ALE.DomainModel.Examining.Reasons
{
    public class PotentialProblem
    {
        private readonly string _text;
        private readonly ProblemSeverity _severity;

        public PotentialProblem(string text, ProblemSeverity severity)
        {
            _text = text;
            _severity = severity;
        }

        public string Text => _text;

        public ProblemSeverity Severity => _severity;
    }
}
