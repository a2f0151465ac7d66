using System.Globalization;
using System.Resources;

/// <summary>
/// The collector's message texts (its resx accessor; the table was not shipped, see stubs/IUTResourceStrings).
/// </summary>
internal static class ResourceStrings
{
    private static ResourceManager resourceMan;

    internal static ResourceManager ResourceManager
    {
        get
        {
            if (resourceMan == null)
                resourceMan = new ResourceManager("Ellavan.IUT.Collector.ResourceStrings", typeof(ResourceStrings).Assembly);
            return resourceMan;
        }
    }

    internal static CultureInfo Culture { get; set; }

    internal static string ErrorCaption() { return ResourceManager.GetString("ErrorCaption", Culture); }
    internal static string LocalizedString001() { return ResourceManager.GetString("LocalizedString001", Culture); }
    internal static string LocalizedString002() { return ResourceManager.GetString("LocalizedString002", Culture); }
    internal static string LocalizedString003() { return ResourceManager.GetString("LocalizedString003", Culture); }
    internal static string LocalizedString004() { return ResourceManager.GetString("LocalizedString004", Culture); }
    internal static string LocalizedString005() { return ResourceManager.GetString("LocalizedString005", Culture); }
    internal static string LocalizedString007() { return ResourceManager.GetString("LocalizedString007", Culture); }
    internal static string LocalizedString008() { return ResourceManager.GetString("LocalizedString008", Culture); }
    internal static string LocalizedString009() { return ResourceManager.GetString("LocalizedString009", Culture); }
    internal static string LocalizedString010() { return ResourceManager.GetString("LocalizedString010", Culture); }
    internal static string LocalizedString011() { return ResourceManager.GetString("LocalizedString011", Culture); }
    internal static string LocalizedString012() { return ResourceManager.GetString("LocalizedString012", Culture); }
    internal static string LocalizedString013() { return ResourceManager.GetString("LocalizedString013", Culture); }
    internal static string LocalizedString014() { return ResourceManager.GetString("LocalizedString014", Culture); }
    internal static string LocalizedString015() { return ResourceManager.GetString("LocalizedString015", Culture); }
    internal static string LocalizedString016() { return ResourceManager.GetString("LocalizedString016", Culture); }
    internal static string LocalizedString017() { return ResourceManager.GetString("LocalizedString017", Culture); }
    internal static string LocalizedString018() { return ResourceManager.GetString("LocalizedString018", Culture); }
    internal static string LocalizedString019() { return ResourceManager.GetString("LocalizedString019", Culture); }
    internal static string LocalizedString020() { return ResourceManager.GetString("LocalizedString020", Culture); }
    internal static string LocalizedString021() { return ResourceManager.GetString("LocalizedString021", Culture); }
    internal static string LocalizedString030() { return ResourceManager.GetString("LocalizedString030", Culture); }
    internal static string LocalizedString034() { return ResourceManager.GetString("LocalizedString034", Culture); }
    internal static string LocalizedString039() { return ResourceManager.GetString("LocalizedString039", Culture); }
    internal static string LocalizedString040() { return ResourceManager.GetString("LocalizedString040", Culture); }
    internal static string LocalizedString041() { return ResourceManager.GetString("LocalizedString041", Culture); }
    internal static string LocalizedString042() { return ResourceManager.GetString("LocalizedString042", Culture); }
    internal static string LocalizedString043() { return ResourceManager.GetString("LocalizedString043", Culture); }
    internal static string LocalizedString044() { return ResourceManager.GetString("LocalizedString044", Culture); }
    internal static string LocalizedString045() { return ResourceManager.GetString("LocalizedString045", Culture); }
    internal static string LocalizedString050() { return ResourceManager.GetString("LocalizedString050", Culture); }
    internal static string LocalizedString052() { return ResourceManager.GetString("LocalizedString052", Culture); }
    internal static string LocalizedString065() { return ResourceManager.GetString("LocalizedString065", Culture); }
    internal static string LocalizedString066() { return ResourceManager.GetString("LocalizedString066", Culture); }
    internal static string LocalizedString067() { return ResourceManager.GetString("LocalizedString067", Culture); }
    internal static string LocalizedString068() { return ResourceManager.GetString("LocalizedString068", Culture); }
    internal static string LocalizedString070() { return ResourceManager.GetString("LocalizedString070", Culture); }
    internal static string LocalizedString071() { return ResourceManager.GetString("LocalizedString071", Culture); }
    internal static string LocalizedString096() { return ResourceManager.GetString("LocalizedString096", Culture); }
    internal static string LocalizedString097() { return ResourceManager.GetString("LocalizedString097", Culture); }
    internal static string LocalizedString109() { return ResourceManager.GetString("LocalizedString109", Culture); }
    internal static string LocalizedString110() { return ResourceManager.GetString("LocalizedString110", Culture); }
    internal static string LocalizedString111() { return ResourceManager.GetString("LocalizedString111", Culture); }
    internal static string LocalizedString112() { return ResourceManager.GetString("LocalizedString112", Culture); }
    internal static string LocalizedString114() { return ResourceManager.GetString("LocalizedString114", Culture); }
    internal static string LocalizedString118() { return ResourceManager.GetString("LocalizedString118", Culture); }
    internal static string LocalizedString122() { return ResourceManager.GetString("LocalizedString122", Culture); }
    internal static string LocalizedString127() { return ResourceManager.GetString("LocalizedString127", Culture); }
    internal static string LocalizedString129() { return ResourceManager.GetString("LocalizedString129", Culture); }
}

namespace Resources
{
    /// <summary>
    /// The report, licence and profile texts, from the same table.
    /// </summary>
    internal static class Strings
    {
        internal static string AUDITSETUP_ERROR_IN_LOGFILE { get { return global::ResourceStrings.ResourceManager.GetString("AUDITSETUP_ERROR_IN_LOGFILE", global::ResourceStrings.Culture); } }
        internal static string AUDITSETUP_WARNING_IN_LOGFILE { get { return global::ResourceStrings.ResourceManager.GetString("AUDITSETUP_WARNING_IN_LOGFILE", global::ResourceStrings.Culture); } }
        internal static string ERRORS { get { return global::ResourceStrings.ResourceManager.GetString("ERRORS", global::ResourceStrings.Culture); } }
        internal static string EXPIRES_AT_TODAY { get { return global::ResourceStrings.ResourceManager.GetString("EXPIRES_AT_TODAY", global::ResourceStrings.Culture); } }
        internal static string IUT_TARGET_ERROR { get { return global::ResourceStrings.ResourceManager.GetString("IUT_TARGET_ERROR", global::ResourceStrings.Culture); } }
        internal static string MessageProfileDeleteConfirmation { get { return global::ResourceStrings.ResourceManager.GetString("MessageProfileDeleteConfirmation", global::ResourceStrings.Culture); } }
        internal static string NOT_AVAILABLE { get { return global::ResourceStrings.ResourceManager.GetString("NOT_AVAILABLE", global::ResourceStrings.Culture); } }
        internal static string TraceLicenseExpired { get { return global::ResourceStrings.ResourceManager.GetString("TraceLicenseExpired", global::ResourceStrings.Culture); } }
        internal static string TraceLicenseFreeware { get { return global::ResourceStrings.ResourceManager.GetString("TraceLicenseFreeware", global::ResourceStrings.Culture); } }
        internal static string TraceLicenseUnavailable { get { return global::ResourceStrings.ResourceManager.GetString("TraceLicenseUnavailable", global::ResourceStrings.Culture); } }
        internal static string WARNING { get { return global::ResourceStrings.ResourceManager.GetString("WARNING", global::ResourceStrings.Culture); } }
    }
}

/// <summary>
/// The obfuscator's string lookup, which was not shipped: it returns the id as invariant text and decodes nothing.
/// </summary>
internal static class ResourceStrings2
{
    internal static string bn(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}

internal static class Logging
{
    /// <summary>
    /// Starts the trace lines about the licence.
    /// </summary>
    internal const string LicTracePrefix = "License: ";
}
