namespace GPReportingLib
{
    /// <summary>
    /// Creates the report factory for a domain, reached through any DC, a DC of the given mode or the named DC.
    /// </summary>
    public interface IGroupPolicyReportFactoryCreator
    {
        IGroupPolicyReportFactory CreateFactory(string domain);

        IGroupPolicyReportFactory CreateFactory(string domain, DCMode mode);

        IGroupPolicyReportFactory CreateFactory(string domain, string dcName);
    }
}
