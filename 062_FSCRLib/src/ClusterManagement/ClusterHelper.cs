/*
 * Discovers cluster names in a domain by browsing through RapApi or by an LDAP SPN search,
 * according to the DiscoveryMethod given at construction. Results are de-duplicated ignoring case
 * and cached per domain name for the life of the instance. A repeated call for the same domain
 * therefore makes no network query.
 */
using FSCRLib.ClusterManagement.Wrapper;
using FSCRLib.ServerAnalysis;
using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Permissions;

namespace FSCRLib.ClusterManagement
{
  internal class ClusterHelper
  {
    public const string ClusterSpn = "MSServerCluster/{0}";
    public const string ClusterApiSpn = "MSServerClusterMgmtAPI/{0}";
    public const string ClusterResourceSpn = "MSClusterVirtualServer/{0}";
    private DiscoveryMethod clusterDiscoveryMethod = DiscoveryMethod.RapAndLdap;
    private Dictionary<string, List<string>> clusterCache = new Dictionary<string, List<string>>((IEqualityComparer<string>) StringComparer.OrdinalIgnoreCase);

    public ClusterHelper(DiscoveryMethod clusterDiscoveryMethod)
    {
      this.clusterDiscoveryMethod = clusterDiscoveryMethod;
    }

    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    public ICollection<string> FindClustersInDomain(string domainFqdn)
    {
      List<string> stringList;
      // Cache keys ignore case, and only a completed lookup is cached. An exception from the
      // single-method modes propagates and nothing is stored.
      if (this.clusterCache.TryGetValue(domainFqdn, out stringList))
        return (ICollection<string>) stringList;
      stringList = new List<string>();
      // The domain is resolved before the switch, so it must be reachable even in RapApi mode.
      Domain domain = Domain.GetDomain(new System.DirectoryServices.ActiveDirectory.DirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, domainFqdn));
      switch (this.clusterDiscoveryMethod)
      {
        case DiscoveryMethod.RapApi:
          stringList.AddRange((IEnumerable<string>) ClusterHelper.SearchClustersByRap());
          break;
        case DiscoveryMethod.LdapRequest:
          stringList.AddRange((IEnumerable<string>) ClusterHelper.SearchClustersByLdap(domain));
          break;
        // In the combined mode each source is tried independently. A failure is traced, and the
        // names from the other source are still used.
        case DiscoveryMethod.RapAndLdap:
          try
          {
            stringList.AddRange((IEnumerable<string>) ClusterHelper.SearchClustersByRap());
          }
          catch (Exception ex)
          {
            Tracer.TraceFormatInfo("Unable to query cluster list via SV TYPES: {0}", new object[1]
            {
              (object) ex
            });
          }
          try
          {
            stringList.AddRange((IEnumerable<string>) ClusterHelper.SearchClustersByLdap(domain));
            break;
          }
          catch (Exception ex)
          {
            Tracer.TraceFormatInfo("Unable to query cluster list via LDAP: {0}", new object[1]
            {
              (object) ex
            });
            break;
          }
      }
      // Duplicates collapse into dictionary keys and the first spelling seen survives, so
      // ["NODE1", "node1", "CL2"] caches NODE1 and CL2. Any discovery method not handled above
      // caches an empty list.
      Dictionary<string, int> dictionary = new Dictionary<string, int>((IEqualityComparer<string>) StringComparer.OrdinalIgnoreCase);
      foreach (string key in stringList)
        dictionary[key] = 1;
      this.clusterCache[domainFqdn] = new List<string>((IEnumerable<string>) dictionary.Keys);
      return (ICollection<string>) this.clusterCache[domainFqdn];
    }

    private static ICollection<string> SearchClustersByRap()
    {
      // Asks the server browse list for servers flagged with the cluster type.
      return RapApi.GetServerNameList(Sv101Types.SvTypeClusterNT);
    }

    private static ICollection<string> SearchClustersByLdap(Domain targetDomain)
    {
      string servicePrincipalName = Funcs.Formatter("MSServerCluster/{0}", new object[1]
      {
        (object) "*"
      });
      Domain domain = targetDomain;
      return (ICollection<string>) ADHelper.SearchServersBySpn(servicePrincipalName, domain);
    }
  }
}
