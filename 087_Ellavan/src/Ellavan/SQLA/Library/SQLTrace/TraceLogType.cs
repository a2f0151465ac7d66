/*
 * Trace log modes: All, Filtered or Stmt, numbered 0 to 2.
 */
namespace Ellavan.SQLA.Library.SQLTrace {
    public enum TraceLogType {
        All = 0,
        Filtered = 1,
        Stmt = 2
    }
}
