namespace Ellavan.Vma.Common.Logging
{
    /// <summary>
    /// Event log category of a LogEventInfo. Written from its callers.
    /// </summary>
    public enum Category
    {
        Common = 1
    }
}
