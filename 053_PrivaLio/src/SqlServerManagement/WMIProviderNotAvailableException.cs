/*
 * Identifies failures whose exact type is FileNotFoundException with Source
 * "COMRegistrationServices" and rethrows them as WMIProviderNotAvailableException, keeping the
 * original as its inner exception.
 */
using System;

namespace PrivaLio.SqlServerManagement
{
	public partial class WMIProviderNotAvailableException : Exception
	{
		static readonly string COMNotAvailableErrorSource = "COMRegistrationServices";

		public static bool CheckProviderNotAvailable(Exception exc)
		{
			if (typeof(System.IO.FileNotFoundException) == exc.GetType()
				&& COMNotAvailableErrorSource == exc.Source)
				return true;

			return false;
		}

		public static void ThrowExceptionProviderNotAvailable(Exception exc)
		{
			throw new WMIProviderNotAvailableException(MessageCatalog.ExceptionBodyWMIProviderNotAvailable(), exc);
		}
	}
}
