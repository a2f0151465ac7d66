/*
 * Distinguishes backup entries (0) from restore entries (1).
 */
namespace Ellavan.SQLA.Library.SQLHistory {
    public enum SQLHistoryTypes {
        Backup = 0,
        Restore = 1
    }
}
