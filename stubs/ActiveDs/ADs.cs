// Stands in for the Active DS type library interop (Interop.ActiveDs, generated from activeds.tlb on
// Windows): the directory object interfaces a DirectoryEntry's NativeObject hands out (IADs, IADsUser,
// IADsGroup). Only the members 097 SCMLib calls, read through COM IDispatch.
using System.Runtime.InteropServices;

namespace ActiveDs
{
    [ComImport, Guid("FD8256D0-FD15-11CE-ABC4-02608C9E7553"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IADs
    {
        [DispId(2)]
        string Name { get; }

        [DispId(10)]
        object Get(string bstrName);
    }

    [ComImport, Guid("3E37E320-17E2-11CF-ABC4-02608C9E7553"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IADsUser : IADs
    {
        [DispId(15)]
        string FullName { get; set; }

        [DispId(37)]
        bool AccountDisabled { get; set; }

        [DispId(43)]
        bool IsAccountLocked { get; set; }
    }

    [ComImport, Guid("27636B00-410F-11CF-B1FF-02608C9E7553"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IADsGroup : IADs
    {
        [DispId(15)]
        string Description { get; set; }
    }
}
