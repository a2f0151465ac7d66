using System;

namespace SCMLib.StaticReports.DataBase.SitImportOptions
{
	[Serializable]
	public class BulkImportLimits
	{
		/// <summary>
		/// Byte cap for one ACL bulk batch: 100 * 1024 * 1024 = 104,857,600.
		/// </summary>
		int confSecurityAclMaxBulkSize = 100*1024*1024; //100Mb

		int confSecurityAclBulkCount = 5000;

		int confObjectsMaxBulkSize = 100*1024*1024; //100Mb

		int confObjectsBulkCount = 5000;

		int confSecurityBulkCount = 50000;

		public int ConfSecurityAclMaxBulkSize
		{
			get { return confSecurityAclMaxBulkSize; }
			set { confSecurityAclMaxBulkSize = value; }
		}

		public int ConfSecurityAclBulkCount
		{
			get { return confSecurityAclBulkCount; }
			set { confSecurityAclBulkCount = value; }
		}


		public int ConfObjectsMaxBulkSize
		{
			get { return confObjectsMaxBulkSize; }
			set { confObjectsMaxBulkSize = value; }
		}

		public int ConfObjectsBulkCount
		{
			get { return confObjectsBulkCount; }
			set { confObjectsBulkCount = value; }
		}

		public int ConfSecurityBulkCount
		{
			get { return confSecurityBulkCount; }
			set { confSecurityBulkCount = value; }
		}
}
}
