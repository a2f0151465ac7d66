using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace SCMLib.EventLogManagement.EventTracing.PLA.Interop
{
	#region CommitMode

	[Guid("0383751F-098B-11D8-9414-505054503030")]
	public enum CommitMode
	{
		plaCreateNew            = 0x1,
		plaModify               = 0x2,
		/// <summary>
		/// Equals 0x3; both bits set lets commit create the set or update an existing one.
		/// </summary>
		plaCreateOrModify       = (plaCreateNew | plaModify),
		plaUpdateRunningInstance = 0x0010,
		plaFlushTrace           = 0x0020,
		plaValidateOnly         = 0x1000,
	}
	#endregion

	#region DataCollectorSetStatus

	/// <summary>
	/// Status values are returned by the COM server; keep these numbers as they are.
	/// </summary>
	[Guid("0383750A-098B-11D8-9414-505054503030")]
	public enum DataCollectorSetStatus
	{
		plaStopped   = 0,
		plaRunning   = 1,
		plaCompiling = 2,
		plaPending   = 3,
		plaUndefined = 4,
	}
	#endregion

	#region AutoFormatPath
	/// <summary>
	/// Flag values may be combined, for example plaComputer | plaYearMonthDay gives 0x1002.
	/// </summary>
	[Guid("03837508-098B-11D8-9414-505054503030")] 
	public enum AutoPathFormat
	{
		plaNone                = 0x0000,
		plaPattern             = 0x0001,
		plaComputer            = 0x0002,
		plaMonthDayHour         = 0x0100,
		plaSerialNumber         = 0x0200,
		plaYearDayOfYear        = 0x0400,
		plaYearMonth            = 0x0800,
		plaYearMonthDay         = 0x1000,
		plaYearMonthDayHour     = 0x2000,
		plaMonthDayHourMinute   = 0x4000,
	}
	#endregion AutoFormatPath

	#region DataCollectorType
	/// <summary>
	/// Specifies the type of Data Collector.
	/// </summary>
	[Guid("03837504-098B-11D8-9414-505054503030")] 
	public enum DataCollectorType
	{
		/// <summary>
		/// The data collector is a Performance Counter data collector
		/// </summary>
		plaPerformanceCounter = 0x0000,
		/// <summary>
		/// The data collector is a Trace data collector
		/// </summary>
		plaTrace              = 0x0001,
		/// <summary>
		/// The data collector is a Configuration data collector
		/// </summary>
		plaConfiguration      = 0x0002,
		/// <summary>
		/// The data collector is an Alert data collector
		/// </summary>
		plaAlert              = 0x0003,
		/// <summary>
		/// The data collector is an ApiTrace data collector
		/// </summary>
		plaApiTrace           = 0x0004,
	}
	#endregion DataCollectorType
	
	#region ClockType
	/// <summary>
	/// The ClockType specifies the units used for scheduling.
	/// </summary>
	[Guid("0383750D-098B-11D8-9414-505054503030")] 
	public enum ClockType
	{
		/// <summary>
		/// Indicates that times are specified according to the GMT Universal Coordinated Time time using the format YYYY/MM/DD-HH:MM:SS
		/// </summary>
		plaTimeStamp   = 0x0000,
		/// <summary>
		/// Indicates that times are specified according to the high-resolution performance counter time using the format NNNNNNNNNN, where N indicates a digit from 0 to 9
		/// </summary>
		plaPerformance = 0x0001,
		/// <summary>
		/// Indicates that times are specified according to the local computer time using the format YYYY/MM/DD-HH:MM:SS
		/// </summary>
		plaSystem      = 0x0002,
		/// <summary>
		/// Cycle clock; no format is described alongside it here.
		/// </summary>
		plaCycle       = 0x0003,
	}
	#endregion ClockType

	//
	// Coclasses
	//

	#region DataCollectorSetCollection

	/// <summary>
	/// A collection of DataCollectorSets.
	/// </summary>
	[ComImport, Guid("03837525-098B-11D8-9414-505054503030"), ClassInterface(ClassInterfaceType.None), 
	TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl)]
	public class DataCollectorSetCollectionClass : IDataCollectorSetCollection, IEnumerable
	{
		[DispId(1)]
		public extern int Count{ [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; }
		/// <summary>
		/// DispId 0 is the default member, so the indexer maps to the COM default property.
		/// </summary>
		[DispId(0)]
		public extern IDataCollectorSet this[[In, MarshalAs(UnmanagedType.Struct)] object Index]{ [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] get; }
		/// <summary>
		/// DispId -4 is the standard COM enumerator id, which lets foreach work over the
		/// collection.
		/// </summary>
		[DispId(-4), MethodImpl(MethodImplOptions.InternalCall)]
		public extern IEnumerator GetEnumerator();
		[DispId(0x60020003), MethodImpl(MethodImplOptions.InternalCall)]
		public extern void Add([MarshalAs(UnmanagedType.Interface)] IDataCollectorSet set);
		[DispId(0x60020004), MethodImpl(MethodImplOptions.InternalCall)]
		public extern void Remove([MarshalAs(UnmanagedType.Struct)] object set);
		[DispId(0x60020005), MethodImpl(MethodImplOptions.InternalCall)]
		public extern void Clear();
		[DispId(0x60020006), MethodImpl(MethodImplOptions.InternalCall)]
		public extern void AddRange([MarshalAs(UnmanagedType.Interface)] IDataCollectorSetCollection sets);
		/// <summary>
		/// Fills this collection from the given server; filter narrows which sets are loaded.
		/// </summary>
		[DispId(0x60020007), MethodImpl(MethodImplOptions.InternalCall)]
		public extern void GetDataCollectorSets([In, MarshalAs(UnmanagedType.BStr)] string Server, [In, MarshalAs(UnmanagedType.BStr)] string filter);
	}
	#endregion  DataCollectorSetCollection (Coclass)
}
