namespace Ellavan.Common.Wmi
{
    /// <summary>
    /// Namespace and class under which records that are not read through WMI are kept in a
    /// snapshot, so they sit beside the WMI classes: registry data under root\default (where
    /// StdRegProv is).
    /// </summary>
    public static class RootClassNames
    {
        public const string Registry = @"root\default";
        public const string WinRegData = "WinRegData";
    }
}
