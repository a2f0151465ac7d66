/*
 * Names the fixed identifier strings for the snapshot, logon, DML and restore-backup notifiers.
 */
namespace Ellavan.SQLA.Helper.CS.ChangeProcessing.Common {
	public static class NotifierId {
		public const string Snapshot = "SnapshotNotifier";
		public const string Logon = "LogonNotifier";
		public const string Dml = "DmlNotifier";
		public const string RestoreBackup = "RestoreBackupNotifier";
	}
}
