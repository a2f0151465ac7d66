using System;
using System.ServiceProcess;
using System.DirectoryServices;
using Ellavan.IUT.Library.Factories;

namespace Ellavan.IUT.Library.ADInactUserTracker
{
	/// <summary>
	/// Values of the sAMAccountType attribute used to tell user objects from computer objects; None
	/// means neither.
	/// </summary>
	public enum sAMAccountType
	{
		User = 805306368,
		Computer = 805306369,
		None = 0
	}

	/// <summary>
	/// Records a domain controller that could not be reached, along with the error text.
	/// </summary>
	public struct SFailedDCInfo
	{
		public String sDCName; // domain controller name
		public String sError; // error message: The specified domain either does not exist or could not be contacted.
	}
}
