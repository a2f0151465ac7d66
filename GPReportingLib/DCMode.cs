namespace GPReportingLib
{
    /// <summary>
    /// How GPMC picks the domain controller; the values are GPMC's GPM_USE_PDC and GPM_USE_ANYDC flags.
    /// </summary>
    public enum DCMode
    {
        PDC = 0,
        AnyDC = 1
    }
}
