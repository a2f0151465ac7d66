/*
 * Lists the value-map kinds for IValueMapItem.ValueMapType, numbered 1 to 4 with no zero member.
 */
namespace SCMLib.EventLogManagement.EventTracing.PLA.Interop
{
	using System;
	using System.Runtime.InteropServices;

	[Guid("03837535-098B-11D8-9414-505054503030")]
    public enum ValueMapType
	{
		plaFlag = 2,
		plaFlagArray = 3,
		plaIndex = 1,
		plaValidation = 4
    }
}
