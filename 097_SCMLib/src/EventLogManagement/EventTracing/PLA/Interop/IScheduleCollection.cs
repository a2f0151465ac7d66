/*
 * Declares the COM collection of ISchedule objects. It counts, indexes and enumerates schedules,
 * adds or removes them singly, in bulk or all at once, and creates new schedule objects through
 * CreateSchedule.
 */
namespace SCMLib.EventLogManagement.EventTracing.PLA.Interop
{
	using System;
	using System.Collections;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	[Guid("0383753D-098B-11D8-9414-505054503030"), TypeLibType(((short) 0x10c0)), ComImport]
    public interface IScheduleCollection : IEnumerable
	{
        [DispId(1)]
        int Count { [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        /// <summary>
        /// Index is marshaled as a VARIANT, so the COM side decides which kinds of key it accepts.
        /// DispId 0 makes this the default member.
        /// </summary>
        [DispId(0)]
        ISchedule this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [DispId(0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        /// <summary>
        /// DispId -4 is the standard COM enumerator ID, which lets foreach over the collection
        /// reach the native enumerator.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(-4)]
        IEnumerator GetEnumerator();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x60020003)]
        void Add([MarshalAs(UnmanagedType.Interface)]
		ISchedule pSchedule);
        /// <summary>
        /// vSchedule is a VARIANT, like the indexer's argument.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x60020004)]
        void Remove([MarshalAs(UnmanagedType.Struct)]
		object vSchedule);
        [DispId(0x60020005), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Clear();
        /// <summary>
        /// The other collection is passed to COM as an interface pointer, not as a managed list.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x60020006)]
        void AddRange([MarshalAs(UnmanagedType.Interface)]
		IScheduleCollection pSchedules);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x60020007)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISchedule CreateSchedule();
    }
}
