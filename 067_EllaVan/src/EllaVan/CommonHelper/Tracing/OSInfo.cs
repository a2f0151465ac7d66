using System;
using Microsoft.Win32;

namespace EllaVan.CommonHelper.Tracing
{
    /// <summary>
    /// Version, name, edition and service pack of the running OS; name and edition come from the
    /// registry's CurrentVersion key and are null where it is missing.
    /// </summary>
    internal static class OSInfo
    {
        private const string CurrentVersionKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        public static int MajorVersion => Environment.OSVersion.Version.Major;

        public static int MinorVersion => Environment.OSVersion.Version.Minor;

        public static string Name => Registry.GetValue(CurrentVersionKey, "ProductName", null) as string;

        public static string Edition => Registry.GetValue(CurrentVersionKey, "EditionID", null) as string;

        public static string ServicePack => Environment.OSVersion.ServicePack;
    }
}
