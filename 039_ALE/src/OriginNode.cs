/*
 * Builds a tree node for one origin reason whose children are its distinct problems, each keyed by
 * text and severity. The same issues can be passed to MergeIssues more than once; issues whose
 * text is already shown are not added again.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.ALE.DomainModel.Examining.Reasons;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Helpers;

internal sealed class OriginNode : ListItemBase<ProblemEntry>
{
    internal OriginNode(OriginReason reason)
        : base(reason.Description)
    {
        reason.Issues.Distinct(_GetEqualityComparer()).ForEach(_FillIssue);
    }

    internal void MergeIssues(IEnumerable<PotentialProblem> issues)
    {
        // Existing children are matched by text only. An issue with the same text but a different
        // severity is therefore skipped.
        issues.Distinct(_GetEqualityComparer()).Where(i => Nodes.All(n => n.Name != i.Text))
            .ForEach(_FillIssue);
    }

    static DelegateComparer<PotentialProblem> _GetEqualityComparer()
    {
        return new DelegateComparer<PotentialProblem>((x, y) => x.Severity == y.Severity && string.Equals(x.Text, y.Text),
                                                            obj => obj.Text.GetHashCode() ^ obj.Severity.GetHashCode());
    }

    void _FillIssue(PotentialProblem issue)
    {
        Nodes.Add(new ProblemEntry(issue.Text, issue.Severity));
    }
}
