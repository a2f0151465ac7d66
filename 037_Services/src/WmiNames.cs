/// <summary>
/// The WMI namespace that SystemInfoService queries.
/// </summary>
internal static class WMITypes
{
    public const string OperatingSystem = @"root\cimv2";
}

/// <summary>
/// WMI class and property names read by SystemInfoService (Win32_OperatingSystem and
/// Win32_TimeZone). The transition properties are a prefix (Standard, Daylight) plus a suffix.
/// </summary>
internal static class WMIPropertyTypes
{
    public const string Caption = "Win32_OperatingSystem";
    public const string Version = "Version";
    public const string SystemDrive = "SystemDrive";
    public const string CurrentTimeZoneAsRawValue = "Win32_TimeZone";
    public const string CurrentTimeZoneStandardName = "StandardName";
    public const string CurrentTimeZoneDaylightSavingTimeInMin = "DaylightName";
    public const string DaylightBias = "DaylightBias";
    public const string StandardBias = "StandardBias";
    public const string StandardHour = "Standard";
    public const string DaylightHour = "Daylight";
    public const string Hour = "Hour";
    public const string Minute = "Minute";
    public const string Second = "Second";
    public const string Month = "Month";
    public const string Day = "Day";
    public const string Quarter = "DayOfWeek";
}

internal static class WmiConstant
{
    public static class Namespace
    {
        public const string CIMV2 = @"root\cimv2";
    }
}
