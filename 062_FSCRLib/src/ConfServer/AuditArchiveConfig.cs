/*
 * Nests the translated storage settings: LongTermStorage holds ActiveStorage, which holds the
 * Account, Password and StoragePath strings, and both nested objects are created up front so
 * neither is null before a read.
 */
namespace FSCRLib.ConfServer
{
	internal class AuditArchiveConfig
	{
		// Fields
		[TranslateMember]
		internal LongTermStorageType LongTermStorage = new LongTermStorageType();

		// Nested Types
		internal class LongTermStorageType
		{
			// Fields
			[TranslateMember]
			internal ActiveStorageType ActiveStorage = new ActiveStorageType();

			// Nested Types
			internal class ActiveStorageType
			{
				// Fields
				[TranslateMember]
				internal string Account;
				[TranslateMember]
				internal string Password;
				[TranslateMember]
				internal string StoragePath;
			}
		}
	}
}
