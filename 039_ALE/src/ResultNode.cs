/*
 * Base view-model node with a display name fixed at construction.
 */
using Ellavan.ALE.ViewModels.Common;

internal class ResultNode : ViewModelBase
{
    readonly string _name;

    internal ResultNode(string name)
    {
        _name = name;
    }

    public string Name
    {
        get { return _name; }
    }
}
