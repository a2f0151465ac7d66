/*
 * Serializable per-server collection record that adds a database-exists flag to CollectInfo.
 */
using System;

namespace Ellavan.SQLA.Library.CollectConfig
{
    [Serializable]
    public class DmlCollectInfo : CollectInfo
    {
        public bool IsDbExist { get; set; }
    }
}
