/*
 * Groups the auditor's archive paths, retention periods, mail notification settings and account
 * details into nested objects created up front, so none of them is null before a read.
 */
namespace FSCRLib.ConfServer
{
	internal class AuditorConfig
	{
		// Fields
		[TranslateMember]
		internal ShortTermArchiveType ShortTermArchive = new ShortTermArchiveType();
		[TranslateMember]
		internal AuditArchiveType AuditArchive = new AuditArchiveType();
		/// <summary>
		/// The attribute is given "EmailNotifications", a name that differs from the MailSettings
		/// field.
		/// </summary>
		[TranslateMember("EmailNotifications")]
		internal MailSettingsType MailSettings = new MailSettingsType();
		[TranslateMember]
		internal AccountInfoType AccountInfo = new AccountInfoType();

		// Nested Types
		internal class AuditArchiveType
		{
			// Fields
			[TranslateMember]
			internal string Path;
			[TranslateMember]
			internal int RetentionPeriodForSessions;
			/// <summary>
			/// Unlike RetentionPeriodForSessions, which starts at 0, this starts at 360 and is
			/// marked MissingRead Preserve.
			/// </summary>
			[TranslateMember(MissingRead=TranslateMember.OnMissingRead.Preserve)]
			internal int RetentionPeriodForAuditedData = 360;
			[TranslateMember]
			internal bool UseCustomAccount;
		}

		internal class AccountInfoType
		{
			// Fields
			[TranslateMember]
			internal bool DefaultAccount;
			[TranslateMember]
			internal string UserName;
			[TranslateMember]
			internal string Password;
		}

		internal class MailSettingsType
		{
			// Fields
			[TranslateMember]
			internal string SmtpServer;
			/// <summary>
			/// PortNumber has no initializer and starts at 0.
			/// </summary>
			[TranslateMember]
			internal int PortNumber;
			[TranslateMember]
			internal string SenderAddress;
			[TranslateMember]
			internal bool SmtpAuthentication;
			[TranslateMember]
			internal string UserName;
			[TranslateMember]
			internal string Password;
			[TranslateMember]
			internal bool Ssl;
			[TranslateMember]
			internal bool ImplicitSsl;
		}

		internal class ShortTermArchiveType
		{
			// Fields
			[TranslateMember]
			internal string Path;
		}
	}
}
