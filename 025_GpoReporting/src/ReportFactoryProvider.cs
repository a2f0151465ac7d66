/*
 * Creates report factories for the command-line processor and passes the one generator given at
 * construction to every factory. The three overloads differ only in whether a DC mode, a DC name
 * or neither is forwarded.
 */
using GPReportingLib;

internal sealed class ReportFactoryProvider : IGroupPolicyReportFactoryCreator
{
    private readonly IGroupPolicyReportGenerator report;
    
    public ReportFactoryProvider(IGroupPolicyReportGenerator report)
    {
        this.report = report;
    }

    public IGroupPolicyReportFactory CreateFactory(string wsdlPath)
    {
        return new GpoReporting.GroupPolicyReportFactory(wsdlPath, this.report);
    }

    public IGroupPolicyReportFactory CreateFactory(string wsdlPath, DCMode mode)
    {
        return new GpoReporting.GroupPolicyReportFactory(wsdlPath, mode, this.report);
    }

    public IGroupPolicyReportFactory CreateFactory(string wsdlPath, string dcName)
    {
        return new GpoReporting.GroupPolicyReportFactory(wsdlPath, dcName, this.report);
    }
}
