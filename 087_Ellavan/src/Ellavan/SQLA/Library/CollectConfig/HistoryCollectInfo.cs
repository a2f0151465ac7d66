using System;

namespace Ellavan.SQLA.Library.CollectConfig
{
    /// <summary>
    /// Per-server state of the backup/restore history collection: when it last collected.
    /// </summary>
    [Serializable]
    public class HistoryCollectInfo : CollectInfo
    {
    }
}
