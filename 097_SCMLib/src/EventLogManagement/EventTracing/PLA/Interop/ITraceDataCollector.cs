/*
 * Declares the COM interface for an event-tracing data collector. It extends IDataCollector with
 * buffer sizing, flushing, clock, session and stream settings, plus counters of buffers and events
 * written or lost. Every accessor is a runtime-supplied COM interop stub with no managed body.
 * Values cross as unsigned integers, booleans, a Guid, a ulong session ID, a string name, and the
 * ClockType and StreamMode enums.
 */
namespace SCMLib.EventLogManagement.EventTracing.PLA.Interop
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Dispatch IDs advance by two after each read/write property and by one after the read-only
	/// IsKernelTrace, which is why MaximumBuffers sits at 0x60030013. The values must match the COM
	/// type library, and member order fixes the interface's slot layout.
	/// </summary>
	[Guid("0383750B-098B-11D8-9414-505054503030"), TypeLibType(((short) 4160)), ComImport]
    public interface ITraceDataCollector : IDataCollector
	{
		[DispId(0x60030000)]
		uint BufferSize { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60030000)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60030000)] set; }
		/// <summary>
		/// Some setters carry a TypeLibFunc flag that the other setters lack: the counters
		/// BuffersLost, BuffersWritten, EventsLost, FreeBuffers and RealTimeBuffersLost, plus
		/// SessionId and SessionThreadId.
		/// </summary>
		[DispId(0x60030002)]
		uint BuffersLost { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60030002)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), TypeLibFunc(((short) 0x41)), DispId(0x60030002)] set; }
		[DispId(0x60030004)]
		uint BuffersWritten { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60030004)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), TypeLibFunc(((short) 0x41)), DispId(0x60030004)] set; }
		/// <summary>
		/// ClockType crosses as the ClockType enum, aliased to the type library's ClockType name.
		/// </summary>
		[DispId(0x60030006), ComAliasName("ClockType")]
		SCMLib.EventLogManagement.EventTracing.PLA.Interop.ClockType ClockType { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60030006)] get; [DispId(0x60030006), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }
		[DispId(0x60030008)]
		uint EventsLost { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60030008)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60030008), TypeLibFunc(((short) 0x41))] set; }
		/// <summary>
		/// ExtendedModes and FlushTimer are plain unsigned integers, and this interface gives no
		/// units or flag meanings for them.
		/// </summary>
		[DispId(0x6003000a)]
		uint ExtendedModes { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x6003000a)] get; [DispId(0x6003000a), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }
		[DispId(0x6003000c)]
		uint FlushTimer { [DispId(0x6003000c), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [DispId(0x6003000c), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }
		[DispId(0x6003000e)]
		uint FreeBuffers { [DispId(0x6003000e), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), TypeLibFunc(((short) 0x41)), DispId(0x6003000e)] set; }
		/// <summary>
		/// Guid crosses as a 16-byte System.Guid rather than as a string.
		/// </summary>
		[DispId(0x60030010)]
		Guid Guid { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60030010)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60030010)] set; }
		/// <summary>
		/// IsKernelTrace has only a getter, so it cannot be set through this interface.
		/// </summary>
		[DispId(0x60030012)]
		bool IsKernelTrace { [DispId(0x60030012), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
		/// <summary>
		/// MaximumBuffers, MinimumBuffers and NumberOfBuffers are separate unsigned counts, and
		/// nothing here checks that the minimum stays at or below the maximum.
		/// </summary>
		[DispId(0x60030013)]
		uint MaximumBuffers { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60030013)] get; [DispId(0x60030013), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }
		[DispId(0x60030015)]
		uint MinimumBuffers { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60030015)] get; [DispId(0x60030015), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }
		[DispId(0x60030017)]
		uint NumberOfBuffers { [DispId(0x60030017), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60030017)] set; }
		/// <summary>
		/// PreallocateFile and ProcessMode are booleans, marshaled through COM as VARIANT_BOOL.
		/// </summary>
		[DispId(0x60030019)]
		bool PreallocateFile { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60030019)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60030019)] set; }
		[DispId(0x6003001b)]
		bool ProcessMode { [DispId(0x6003001b), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [DispId(0x6003001b), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }
		[DispId(0x6003001d)]
		uint RealTimeBuffersLost { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x6003001d)] get; [TypeLibFunc(((short) 0x41)), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x6003001d)] set; }
		/// <summary>
		/// SessionId is a 64-bit unsigned value, unlike the 32-bit counters around it.
		/// </summary>
		[DispId(0x6003001f)]
		ulong SessionId { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x6003001f)] get; [TypeLibFunc(((short) 0x41)), DispId(0x6003001f), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }
		/// <summary>
		/// SessionName is the only string property in this interface.
		/// </summary>
		[DispId(0x60030021)]
		string SessionName { [DispId(0x60030021), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60030021)] set; }
		[DispId(0x60030023)]
		uint SessionThreadId { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60030023)] get; [DispId(0x60030023), TypeLibFunc(((short) 0x41)), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }
		/// <summary>
		/// StreamMode crosses as the StreamMode enum, aliased like ClockType.
		/// </summary>
		[ComAliasName("StreamMode"), DispId(0x60030025)]
		SCMLib.EventLogManagement.EventTracing.PLA.Interop.StreamMode StreamMode { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60030025)] get; [DispId(0x60030025), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }
    }
}
