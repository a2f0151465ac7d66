// Stands in for the Active DS type library interop (Interop.ActiveDs, generated from activeds.tlb on
// Windows): the LargeInteger object that a DirectoryEntry hands out for 64-bit attributes. Only the
// members 072 Ellavan.PEA.Library calls: HighPart and LowPart, read through COM IDispatch.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ActiveDs
{
    [ComImport, Guid("9068270B-0939-11D1-8BE1-00C04FD8D503"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IADsLargeInteger
    {
        [DispId(2)]
        int HighPart { get; set; }

        [DispId(3)]
        int LowPart { get; set; }
    }

    [ComImport, Guid("927971F5-0939-11D1-8BE1-00C04FD8D503"), ClassInterface(ClassInterfaceType.None)]
    public class LargeIntegerClass : IADsLargeInteger
    {
        [DispId(2)]
        public virtual extern int HighPart
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set;
        }

        [DispId(3)]
        public virtual extern int LowPart
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set;
        }
    }
}
