namespace ELMLib
{
	/// <summary>
	/// Texts of the mails and health records (the resx accessor was not shipped).
	/// </summary>
	internal static class resources
	{
		/// <summary>{0} the module, {1} the managed object.</summary>
		internal static string Email_Subject
		{
			get { return "{0}: {1} collection state"; }
		}

		/// <summary>{0} the recipient, {1} the failure.</summary>
		internal static string ERR_EMAIL_COLLECTSTATE_FAIL_001
		{
			get { return "Failed to send the collection state email to {0}: {1}"; }
		}

		/// <summary>{0} the failure.</summary>
		internal static string E_KEY_BROWSESQL_4
		{
			get { return "Failed to import events to the database: {0}"; }
		}
	}

	internal static class Strings
	{
		/// <summary>{0} the managed object.</summary>
		internal static string DBImportErrorsMutexName
		{
			get { return "Global\\ELM_DBImportErrors_{0}"; }
		}
	}

	internal static class Constants
	{
		internal const string ModuleName = "Event Log Manager";
	}
}

namespace ELMLib.Properties
{
	internal static class Resources
	{
		internal static string MessageBoxWarningTitle
		{
			get { return "Warning"; }
		}

		internal static string messageToolWindowAccess
		{
			get { return "The report tool window cannot be accessed."; }
		}

		internal static string messageToolErrorAccessFile
		{
			get { return "Cannot access the report status file: "; }
		}

		internal static string messageToolInterrupted
		{
			get { return "The report tool was interrupted."; }
		}
	}
}
