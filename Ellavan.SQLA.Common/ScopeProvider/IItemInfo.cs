namespace Ellavan.SQLA.Common.ScopeProvider
{
    /// <summary>
    /// One configured scope item: a SQL Server or an availability group.
    /// </summary>
    public interface IItemInfo
    {
        string Name { get; }
        string Id { get; }
        IAccountInfo AccountInfo { get; }
        ItemType ItemType { get; }
        string ItemTypeDescription { get; }
        string AgName { get; }
    }
}
