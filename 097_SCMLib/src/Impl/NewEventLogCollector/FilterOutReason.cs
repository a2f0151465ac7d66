// ReSharper disable once CheckNamespace

namespace SCMLib.Impl.NewEventLogCollector
{
    /// <summary>
    /// NotFiltred (0) is the default and means the event was kept.
    /// </summary>
    public enum FilterOutReason
    {
        NotFiltred,
        FromTimeBorder,
        ToTimeBorder,
        WrongEventId
    }
}
