/*
 * SitMgmt payloads: convert inherits remove's fields and adds a result path, while enum extends a
 * base type with pipe path, LTS and managed object id.
 */
using FSCRLib.ConfServer;

namespace FSCRLib.Impl.Interoperability
{
	internal class SitMgmtConvertType : SitMgmtRemoveType
	{
		[TranslateMember]
		internal string ResultPath;
	}

	internal class SitMgmtEnumType : SitMgmtBaseType
	{
		[TranslateMember]
		internal string PipePath;
		[TranslateMember]
		internal string LTS;

		[TranslateMember]
		internal string ManagedObjectID;
	}
}
