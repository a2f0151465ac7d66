namespace Ellavan.IUT.Library
{
	/// <summary>
	/// Texts and LDAP names of the OU and computer pickers.
	/// </summary>
	internal static class COMMONRES
	{
		public const string s_LabelText2 = "Select an organizational unit:";
		public const string s_Ok = "OK";
		public const string s_Cancel = "Cancel";
		public const string s_DataBrowserCaption = "Browse for Container";
		public const string s_DataBrowserHint = "Select an organizational unit.";
		public const string s_OU_CN = "organizationalUnit";
		public const string s_NetworkThieves = "Cannot browse the directory.";
		public const string s_dNSHostName = "dNSHostName";
		public const string s_displayname = "displayName";
		public const string s_objectClass = "objectClass";
		public const string s_objectClass_computer = "(objectClass=computer)";
		public const string s_CurUserAllRoot = "*";
		public const string s_CurUserMyRoot = "%USERPROFILE%";
		public const string s_OwnerData = "This path cannot be added.";
		public const string s_AlreadyExistPath = "This path is already in the list.";
		public const string s_CurUserAllRoot2 = "This path cannot be added with the other paths.";
		public const string s_AlreadyExistService = "This service is already in the list.";
		public const string s_CurUser_All_Check = "All folders";
		public const string s_CurUser_F_Check = "Favorites";
		public const string s_CurUser_H_Check = "Home folder";
		public const string s_CurUser_P_Check = "Profile";
	}

	/// <summary>
	/// Report and message texts.
	/// </summary>
	public static class GlobalLang
	{
		public const string MilsecondEmpty = "milliseconds";
		public const string NeverLogon = "Never logged on";
		public const string NotApplicable = "N/A";
	}

	/// <summary>
	/// Column names of the report template that ReportDirector fills itself.
	/// </summary>
	public static class ConstNames
	{
		public const string NAME = "Name";
		public const string ACC_CREATION_TIME = "AccountCreationTime";
		public const string ACC_LOGON_TIME = "LastLogonTime";
		public const string OOOMESSAGE = "OutOfOfficeMessage";
	}
}
