/*
 * Declares the COM interface of one value-map entry: a key, a description, an enabled flag, a
 * value and a ValueMapType. Each is readable and writable through runtime-supplied interop
 * accessors.
 */
namespace SCMLib.EventLogManagement.EventTracing.PLA.Interop
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	[Guid("03837533-098B-11D8-9414-505054503030"), TypeLibType(((short) 0x10c0)), ComImport]
    public interface IValueMapItem
	{
		[DispId(0x60020000)]
		string Description { [DispId(0x60020000), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60020000)] set; }
		/// <summary>
		/// Enabled is a boolean marshaled as a COM VARIANT_BOOL.
		/// </summary>
		[DispId(0x60020002)]
		bool Enabled { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60020002)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60020002)] set; }
		[DispId(0x60020004)]
		string Key { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60020004)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60020004)] set; }
		/// <summary>
		/// Value is an object marshaled as a VARIANT, so its concrete type depends on what the COM
		/// side stores, and callers must cast after reading.
		/// </summary>
		[DispId(0x60020006)]
		object Value { [DispId(0x60020006), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [DispId(0x60020006), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }
		/// <summary>
		/// ValueMapType uses the enum whose members are 1 to 4, so a zero value matches no named
		/// member.
		/// </summary>
		[DispId(0x60020008), ComAliasName("ValueMapType")]
		SCMLib.EventLogManagement.EventTracing.PLA.Interop.ValueMapType ValueMapType { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60020008)] get; [DispId(0x60020008), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }
    }
}
