/*
 * Represents one cluster reached through WMI in its root\MSCluster namespace, and finds which
 * cluster owns a named resource. Every query goes through GetEntityInternal, which connects lazily
 * via Initialize on first use and then reuses the same scope. The association classes it returns
 * carry object paths that GetName cuts down to a bare name. The static search walks the clusters
 * ClusterHelper discovers in a domain and probes each with a fresh instance.
 */
using FSCRLib.ServerAnalysis;
using System;
using System.Collections.Generic;
using System.Management;
using System.Net;

namespace FSCRLib.ClusterManagement
{
  internal class Cluster
  {
    private string clusterName;
    private NetworkCredential networkCredentials;
    /// <summary>
    /// The connected scope and the flag that guards it; both are set only by Initialize.
    /// </summary>
    private ManagementScope scope;
    private bool isInitialized;

    public Cluster(string clusterName, NetworkCredential networkCredentials)
    {
      this.clusterName = clusterName;
      this.networkCredentials = networkCredentials;
    }

    public string ClusterName
    {
      get
      {
        return this.clusterName;
      }
    }

    /// <summary>
    /// Scans MSCluster_ResourceGroupToResource for the first association whose PartComponent name
    /// equals resourceName, ignoring case, and returns the name parsed from its GroupComponent.
    /// Returns null if none matches.
    /// </summary>
    public string FindActiveNodeByResource(string resourceName)
    {
      foreach (ManagementObject managementObject in new List<ManagementObject>((IEnumerable<ManagementObject>) this.GetEntityInternal("MSCluster_ResourceGroupToResource")))
      {
        if (string.Equals(Cluster.GetName((string) managementObject["PartComponent"]), resourceName, StringComparison.OrdinalIgnoreCase))
          return Cluster.GetName((string) managementObject["GroupComponent"]);
      }
      return (string) null;
    }

    /// <summary>
    /// Collects the PartComponent name of every MSCluster_ResourceGroupToPreferredNode association
    /// whose GroupComponent name equals resourceName, ignoring case. The list is empty when none
    /// match.
    /// </summary>
    public ICollection<string> FindNodesByResource(string resourceName)
    {
      List<string> stringList = new List<string>();
      foreach (ManagementObject managementObject in new List<ManagementObject>((IEnumerable<ManagementObject>) this.GetEntityInternal("MSCluster_ResourceGroupToPreferredNode")))
      {
        string str = Cluster.GetName((string) managementObject["GroupComponent"]);
        if (!StringComparer.OrdinalIgnoreCase.Equals(str, resourceName))
          continue;
        stringList.Add(Cluster.GetName((string) managementObject["PartComponent"]));
      }
      return (ICollection<string>) stringList;
    }

    /// <summary>
    /// For each discovered cluster, three WMI classes are probed in order, and the first match
    /// returns the probing instance. A cluster whose own name equals resourceName is accepted only
    /// after those three queries succeed, because a failed query sends the exception to listener
    /// and moves on to the next cluster. Null means no cluster matched or every probe failed.
    /// </summary>
    public static Cluster FindClusterNameByResource(string resourceName, string domainFqdn, NetworkCredential networkCredentials, DiscoveryMethod clusterDiscoveryMethod, IExceptionListener listener)
    {
      foreach (string clusterName in new ClusterHelper(clusterDiscoveryMethod).FindClustersInDomain(domainFqdn))
      {
        Tracer.TraceFormatInfo("Cluster:{0}", new object[1]{ (object) clusterName });
        Cluster manager = new Cluster(clusterName, networkCredentials);
        try
        {
          if (Cluster.FindByName(manager.GetEntityInternal("MSCluster_ResourceGroupToResource"), resourceName) != null)
            return manager;
          if (Cluster.FindByName(manager.GetEntityInternal("MSCluster_ResourceGroupToPreferredNode"), resourceName) != null)
            return manager;
          if (Cluster.FindName(manager.GetEntityInternal("Win32_ClusterShare"), resourceName) != null)
            return manager;
          if (StringComparer.OrdinalIgnoreCase.Equals(clusterName, resourceName))
          {
            Tracer.TraceFormatInfo("Cluster is queried.", new object[0]);
            return new Cluster(resourceName, networkCredentials);
          }
        }
        catch (Exception ex)
        {
          listener.OnError(ex);
        }
      }
      return (Cluster) null;
    }

    private static ManagementObject FindByName(IEnumerable<ManagementObject> entities, string name)
    {
      foreach (ManagementObject entity in entities)
      {
        Tracer.TraceFormatInfo(TraceLevel.Level50, "MO entity: {0}", new object[1]
        {
          (object) entity
        });
        if (StringComparer.OrdinalIgnoreCase.Equals((string) entity.GetPropertyValue("Name"), name))
        {
          ManagementObject managementObject = entity;
          return managementObject;
        }
      }
      return (ManagementObject) null;
    }

    private static ManagementObject FindName(IEnumerable<ManagementObject> entities, string name)
    {
      foreach (ManagementObject entity in entities)
      {
        Tracer.TraceFormatInfo(TraceLevel.Level50, "MO entity: {0}", new object[1]
        {
          (object) entity
        });
        // Unlike FindByName, this matches the name parsed from the GroupComponent path rather than
        // a Name property.
        string shareName = Cluster.GetName((string) entity["GroupComponent"]);
        if (StringComparer.OrdinalIgnoreCase.Equals(shareName, name))
          return entity;
      }
      return (ManagementObject) null;
    }

    private void Initialize()
    {
      if (this.isInitialized)
        return;
      // Connects with impersonation, privileges enabled and packet privacy. Explicit credentials
      // are set only when given; otherwise the connection uses the caller's identity.
      this.scope = new ManagementScope(Funcs.Formatter("\\\\{0}\\root\\MSCluster", new object[1]{ (object) this.clusterName }));
      ConnectionOptions connectionOptions = new ConnectionOptions();
      connectionOptions.Impersonation = ImpersonationLevel.Impersonate;
      connectionOptions.EnablePrivileges = true;
      connectionOptions.Authentication = AuthenticationLevel.PacketPrivacy;
      if (this.networkCredentials != null)
      {
        connectionOptions.Username = this.networkCredentials.UserName;
        connectionOptions.Password = this.networkCredentials.Password;
      }
      this.scope.Options = connectionOptions;
      this.scope.Connect();
      // The flag is set only after Connect returns, so a failed connection is retried on the next
      // query.
      this.isInitialized = true;
    }

    private ICollection<ManagementObject> GetEntityInternal(string entityType)
    {
      this.Initialize();
      List<ManagementObject> objectList = new List<ManagementObject>();
      ObjectQuery query = new ObjectQuery(Funcs.Formatter("SELECT * FROM {0}", new object[1]
      {
        (object) entityType
      }));
      ManagementObjectSearcher managementObjectSearcher = (ManagementObjectSearcher) null;
      ManagementObjectCollection managementObjectCollection = (ManagementObjectCollection) null;
      try
      {
        managementObjectSearcher = new ManagementObjectSearcher((ManagementScope) this.scope, query);
        managementObjectCollection = managementObjectSearcher.Get();
        // References are gathered into a list before the searcher and collection are disposed in
        // finally.
        foreach (ManagementObject managementObject in managementObjectCollection)
          objectList.Add(managementObject);
        return (ICollection<ManagementObject>) objectList;
      }
      finally
      {
        if (managementObjectSearcher != null)
          managementObjectSearcher.Dispose();
        if (managementObjectCollection != null)
          managementObjectCollection.Dispose();
      }
    }

    /// <summary>
    /// Takes the text between the first and second '=' and trims spaces and quotes, so
    /// MSCluster_Resource.Name="Disk1" gives Disk1. A path without '=' throws
    /// IndexOutOfRangeException, and a name that contains '=' is cut at it.
    /// </summary>
    private static string GetName(string entityPath)
    {
      string portion = entityPath;
      char[] chArray = new char[1]{ '=' };
      char[] charsToTrim = new char[2]{ ' ', '"' };
      return portion.Split(chArray)[1].Trim(charsToTrim);
    }
  }
}
