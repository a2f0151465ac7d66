namespace SCMLib.EventLogManagement.EventTracing.PLA.Interop
{
    using System.Runtime.InteropServices;

    // The PLA interfaces the shipped interop names but does not declare; none of their members is
    // called, so they carry no slots.

    /// <summary>
    /// A set of name/value items the PLA service returns for validation results.
    /// </summary>
    [Guid("03837534-098B-11D8-9414-505054503030"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [ComImport]
    public interface IValueMap
    {
    }

    /// <summary>
    /// The data management settings of a data collector set.
    /// </summary>
    [Guid("03837541-098B-11D8-9414-505054503030"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [ComImport]
    public interface IDataManager
    {
    }
}
