/*
 * Wraps a domain Computer as a list item, labelled with its ToString text, and exposes whether it
 * is a phone.
 */
using Ellavan.ALE.DomainModel.Network;

internal sealed class ComputerListItem : ListItemBase<ResultNode>
{
    private readonly Computer domainComputer;

    internal ComputerListItem(Computer computer)
        : base(computer.ToString())
    {
        this.domainComputer = computer;
    }

    public bool IsPhone
    {
        get { return domainComputer.IsPhone(); }
    }
}
