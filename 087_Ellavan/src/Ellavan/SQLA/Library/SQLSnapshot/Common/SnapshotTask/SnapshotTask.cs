/*
 * Base for snapshot work items: each task carries the kind of detail to collect and the server
 * provider to use, both set through plain settable properties.
 */
using Ellavan.SQLA.Common.ScopeProvider;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common.SnapshotTask
{
    public abstract class SnapshotTask
    {
        #region private properties
        private DetailsType detailsType;
        private IServer serverProvider;
        #endregion
        #region public properties
        public DetailsType Type { get { return detailsType; } set { detailsType = value; } }
        public IServer Server { get { return serverProvider; } set { serverProvider = value; } }
        #endregion
    }
}
