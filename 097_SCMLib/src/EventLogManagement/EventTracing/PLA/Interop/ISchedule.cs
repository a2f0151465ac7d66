/*
 * Declares the COM interface through which a schedule's start date, end date, start time and days
 * of the week are read and written. The runtime's COM interop supplies every accessor, so there is
 * no managed implementation.
 */
namespace SCMLib.EventLogManagement.EventTracing.PLA.Interop
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	/// <summary>
	/// ComImport makes calls go through the COM object's method table in declaration order, so
	/// members must not be reordered.
	/// </summary>
	[Guid("0383753A-098B-11D8-9414-505054503030"), ComImport, TypeLibType(((short) 0x1040))]
    public interface ISchedule
	{
		/// <summary>
		/// The three date and time properties are plain objects marshaled as VARIANTs, so their
		/// concrete types depend on the COM side.
		/// </summary>
		[DispId(0x60020000)]
		object StartDate { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60020000)] get; [DispId(0x60020000), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }
		[DispId(0x60020002)]
		object EndDate { [DispId(0x60020002), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [DispId(0x60020002), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }
		[DispId(0x60020004)]
		object StartTime { [DispId(0x60020004), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [DispId(0x60020004), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }
		/// <summary>
		/// Days takes WeekDays bits, so plaMonday | plaFriday gives 0x22.
		/// </summary>
		[ComAliasName("WeekDays"), DispId(0x60020006)]
		SCMLib.EventLogManagement.EventTracing.PLA.Interop.WeekDays Days { [DispId(0x60020006), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60020006)] set; }
    }
}
