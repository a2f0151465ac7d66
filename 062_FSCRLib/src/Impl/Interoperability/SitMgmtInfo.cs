/*
 * Run-request subclasses, each adding the typed payload for one SitMgmt mode: convert, enumerate
 * or remove.
 */
namespace FSCRLib.Impl.Interoperability
{
	internal class SitMgmtConvertInfo : InteropInfo
	{
		public SitMgmtConvertType SitMgmtConvert;
	}

	internal class SitMgmtEnumInfo : InteropInfo
	{
		public SitMgmtEnumType SitMgmtEnum;
	}

	internal class SitMgmtRemoveInfo : InteropInfo
	{
		public SitMgmtRemoveType SitMgmtRemove;
	}
}
