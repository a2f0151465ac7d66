namespace sessioninterfaces
{
    /// <summary>
    /// Licensing and database identity for one provider; every member is read-only.
    /// </summary>
    public interface IChangeReporterProviderLicInfo
    {
        string[] ProductCodes { get; }
        string ProductName { get; }
        int DB_productCode { get; }
        string ProductCode { get; }
        int DBversion { get; }
        object ExternalValue { get; }
        string DBScriptName { get; }
    }
}
