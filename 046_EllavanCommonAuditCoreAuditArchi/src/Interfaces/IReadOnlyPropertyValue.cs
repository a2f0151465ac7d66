namespace Ellavan.Common.AuditCore.AuditArchive.Interfaces
{
    /// <summary>
    /// Represents a property name and its single value
    /// </summary>
    public interface IReadOnlyPropertyValue
    {
        string Name { get; }
        string Value { get; }
    }
}
