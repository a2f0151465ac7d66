/*
 * Interfaces for handling each collected Detail and for fetching snapshot tasks, where GetTask
 * returns a bool and hands the task out.
 */
using Ellavan.SQLA.Library.SQLSnapshot.Common;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

namespace Ellavan.SQLA.Library.SQLSnapshot.Interfaces {
    public interface ISnapshotDetailProcessor {
        void ProcessDetail(Detail detail);
    }

    public interface ISnapshotTaskProvider {
        bool GetTask(out Ellavan.SQLA.Library.SQLSnapshot.Common.SnapshotTask.SnapshotTask task);
    }
}
