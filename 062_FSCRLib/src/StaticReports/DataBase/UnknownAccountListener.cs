/*
 * Converts each account reported as unknown into security names and passes them to the snapshot
 * database manager, with one update call per account.
 */
namespace FSCRLib.StaticReports.DataBase
{
	internal class UnknownAccountListener : IUnknownAccountListener
	{
		private SnapshotDatabaseManager2 manager;

		public UnknownAccountListener(SnapshotDatabaseManager2 manager)
		{
			this.manager = manager;
		}

		public void OnUnknownAccount(AccountData account)
		{
			manager.UpdateSecurityNames(ImportConverter.ConvertToSecurityNames(new AccountData[1] { account }));
		}
	}
}
