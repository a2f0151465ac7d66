/*
 * Gets a domain controller name for a domain from the provider of the shared DomainConfiguration
 * singleton, optionally forcing rediscovery. If the directory object is not found, it traces the
 * error and returns an empty string; other exceptions reach the caller.
 */
using System;
using System.DirectoryServices.ActiveDirectory;
using Ellavan.ADA.Common;

/*
 * Declaration and definition of non-UI helper methods
 */
internal sealed class DomainControllerResolver
{
    public static string ResolveDomainController(String DomainName, Boolean ForceRediscovery)
    {         
        string defaultDC = string.Empty;
        try
        {
            Ellavan.ADA.Common.DomainConfiguration dc = Ellavan.ADA.Common.Singleton<Ellavan.ADA.Common.DomainConfiguration>.Instance;
            defaultDC = dc.DomainControllersProvider.GetDomainController(DomainName, ForceRediscovery);
        }
        catch (ActiveDirectoryObjectNotFoundException exc)
        {
            System.Diagnostics.Trace.TraceError(String.Format("Common Get DC: {0}", exc.ToString()));
        }

        return defaultDC;
    }
}
