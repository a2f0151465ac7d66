/*
 * Lists the schedule day bits for ISchedule.Days; plaEveryday (0x7f) is all seven day bits, 1
 * through 0x40, combined.
 */
namespace SCMLib.EventLogManagement.EventTracing.PLA.Interop
{
	using System;
	using System.Runtime.InteropServices;

	[Guid("0383753B-098B-11D8-9414-505054503030")]
    public enum WeekDays
	{
		plaEveryday = 0x7f,
		plaFriday = 0x20,
		plaMonday = 2,
		plaRunOnce = 0,
		plaSaturday = 0x40,
		plaSunday = 1,
		plaThursday = 0x10,
		plaTuesday = 4,
		plaWednesday = 8
    }
}
