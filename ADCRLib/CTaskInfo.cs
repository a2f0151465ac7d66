using System;
using System.Collections;

namespace ADCRLib
{
	/// <summary>
	/// The settings of one domain's change reporter task, saved as XML (TaskInfoXMLManager).
	/// The address lists hold the addresses as strings.
	/// </summary>
	[Serializable]
	public class CTaskInfo
	{
		public string strDomainName;

		public string strSmtpServer;
		public int nSmtpPort;
		public string strSmtpUser;
		public string strSmtpPass;
		public bool bUseAuth;
		public string strUserName;
		public string strUserPassword;
		public bool bUseSSL;
		public bool bUseSSLImplicit;

		public ArrayList lstAdminAddrs;
		public ArrayList lstPolicyAdminAddrs;
		public ArrayList lstExchangeAdminAddrs;

		public string strSavePath;
		public bool bSaveHistory;
		public int iMonthsToSave;
		public bool bSaveToDB;
	}
}
