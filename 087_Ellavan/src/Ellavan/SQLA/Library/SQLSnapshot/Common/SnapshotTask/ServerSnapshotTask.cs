namespace Ellavan.SQLA.Library.SQLSnapshot.Common.SnapshotTask
{
    /// <summary>
    /// Capture task scoped to the task's server as a whole.
    /// </summary>
    public class ServerSnapshotTask : SnapshotTask
    {
    }
}
