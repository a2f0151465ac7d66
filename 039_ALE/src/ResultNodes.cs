using System.Collections.ObjectModel;
using Ellavan.ALE.DomainModel.Examining.Reasons;

/// <summary>
/// A result node with child nodes, shown as a branch of the results tree.
/// </summary>
internal class ListItemBase<T> : ResultNode
{
    private readonly ObservableCollection<T> nodes = new ObservableCollection<T>();

    internal ListItemBase(string name)
        : base(name)
    {
    }

    public ObservableCollection<T> Nodes
    {
        get { return nodes; }
    }
}

/// <summary>
/// One problem under an origin: its text and severity.
/// </summary>
internal sealed class ProblemEntry : ResultNode
{
    private readonly ProblemSeverity severity;

    internal ProblemEntry(string text, ProblemSeverity severity)
        : base(text)
    {
        this.severity = severity;
    }

    public ProblemSeverity Severity
    {
        get { return severity; }
    }
}

/// <summary>
/// An error message, in the error list or under a computer that could not be examined.
/// </summary>
internal sealed class ErrorEntry : ResultNode
{
    internal ErrorEntry(string message)
        : base(message)
    {
    }
}

/// <summary>
/// A titled group of settings on the settings page.
/// </summary>
internal sealed class SettingGroup : ListItemBase<ResultNode>
{
    internal SettingGroup(string title)
        : base(title)
    {
    }
}
