/*
 * Lists the stream modes for ITraceDataCollector.StreamMode; plaBoth (3) equals plaFile (1) |
 * plaRealTime (2).
 */
namespace SCMLib.EventLogManagement.EventTracing.PLA.Interop
{
	using System;
	using System.Runtime.InteropServices;

	[Guid("0383750E-098B-11D8-9414-505054503030")]
    public enum StreamMode
	{
		plaBoth = 3,
		plaBuffering = 4,
		plaFile = 1,
		plaRealTime = 2
    }
}
