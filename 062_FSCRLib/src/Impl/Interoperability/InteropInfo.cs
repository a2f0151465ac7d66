/*
 * Base run request: a RunMode selecting the operation, plus the raw argument text.
 */
using System;
using FSCRLib.ConfServer;

namespace FSCRLib.Impl.Interoperability
{
	public class InteropInfo
	{
        public RunMode RunMode;

	    public String RawArgs;
	}
    public enum RunMode
    {
        Activity,
        Sit,
        UploadQueue,
        SitMgmtEnum,
        SitMgmtRemove,
        SitMgmtConvert,
    }

}
