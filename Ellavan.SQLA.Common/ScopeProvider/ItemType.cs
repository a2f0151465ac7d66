namespace Ellavan.SQLA.Common.ScopeProvider
{
    /// <summary>
    /// Kind of a configured scope item.
    /// </summary>
    public enum ItemType
    {
        Server,
        AvailabilityGroup
    }
}
