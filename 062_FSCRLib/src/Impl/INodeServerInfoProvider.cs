/*
 * Indexes a map from UNC path to entry by each path's server part, ignoring case, and answers
 * per-server questions from it: credentials, impersonation tokens, share lists, NetApp or Isilon
 * source settings and server type. The base class builds the server-to-paths index once, in its
 * constructor. The lookups that need one path per server use the first path recorded for that
 * server to reach the per-path data in unc2Be or unc2Cred. NodeServerInfoProvider hands
 * server-type questions to a NodeServerTypeProvider built over the same map, which caches each
 * answer.
 */
using System;
using System.Collections.Generic;
using System.Net;

using FSCRLib.StaticReports.DataBase;
using FSCRLib.TaskInfo;

namespace FSCRLib.Impl
{
  internal abstract class NodeServerBaseProvider
  {
    #region Members

    /// <summary>
    /// Holds the dictionary reference passed to the constructor, keyed by UNC path; it is shared
    /// with the caller, not duplicated.
    /// </summary>
    protected IDictionary<string, BaseEntry> unc2Be;
    /// <summary>
    /// Maps a server part to its UNC paths, in the order the keys of unc2Be were enumerated; the
    /// case-insensitive comparer puts paths whose server parts differ only in case into one list.
    /// </summary>
    protected Dictionary<string, ICollection<string>> server2Unc = new Dictionary<string, ICollection<string>>(StringComparer.OrdinalIgnoreCase);

    #endregion

    #region Methods

    #region NodeEdition Build

    /// <summary>
    /// The index is built once here, so keys added to baseEntriesDict later are seen through unc2Be
    /// but are never added to server2Unc.
    /// </summary>
    public NodeServerBaseProvider(IDictionary<String, BaseEntry> baseEntriesDict)
    {
      unc2Be = baseEntriesDict;

      foreach (string uncPath in baseEntriesDict.Keys)
      {
        string serverPart = ShareAnalysis.ShareHelper.GetServerPart(uncPath);

        if (!server2Unc.TryGetValue(serverPart, out ICollection<String> resourceCollection))
        {
          // A list is created only just before a path is added to it, so every list in server2Unc
          // holds at least one path.
          resourceCollection = new List<string>();
          server2Unc[serverPart] = resourceCollection;
        }

        resourceCollection.Add(uncPath);
      }
    }
    #endregion NodeEdition Build

    /// <summary>
    /// Returns the first path added for the server in the constructor; because no list is ever
    /// empty, null means only that the server name is unknown.
    /// </summary>
    protected String FindFirstUncPath(String resourceName)
    {
      String firstUncPath = default;

      if (!server2Unc.TryGetValue(resourceName, out ICollection<String> uncCollection))
      {
        return null;
      }

      foreach (string uncPath in uncCollection)
      {
        firstUncPath = uncPath;
        break;
      }

      return firstUncPath;
    }

    #endregion
  }

  internal class NodeServerInfoProvider : NodeServerBaseProvider, INodeServerInfoProvider, INodeServerTypeProvider2
  {
    #region Members

    /// <summary>
    /// Keyed by UNC path like unc2Be; credentials are looked up through a server's first path.
    /// </summary>
    protected IDictionary<String, CredentialInfo> unc2Cred;
    private NodeServerTypeProvider serverTypeProvider;

    #endregion

    #region Methods

    #region NodeEdition Build

    public NodeServerInfoProvider(IDictionary<String, BaseEntry> unc2Be, IDictionary<String, CredentialInfo> unc2Cred)
      : base(unc2Be)
    {
      this.unc2Cred = unc2Cred;
      // Built without a default credential, so only its two-argument GetServerType can be used;
      // its cache lasts for the life of this instance.
      serverTypeProvider = new NodeServerTypeProvider(unc2Be);
    }

    #endregion NodeEdition Build

    #region INodeServerInfoProvider Members

    public NetworkCredential GetCredentials(String serverName)
    {
      return GetLastCredentials(serverName);
    }

    /// <summary>
    /// Only the server's first path is consulted: if that path has no entry in unc2Cred, this
    /// throws even when other paths of the same server have one. An unknown server also throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    protected NetworkCredential GetLastCredentials(String serverName)
    {
      var some = (String)null;

      if ((some = FindFirstUncPath(serverName)) != null)
      {
        if (unc2Cred.TryGetValue(some, out CredentialInfo credentialInfo))
        {
          return credentialInfo.Credential;
        }
      }

      throw new ArgumentOutOfRangeException(nameof(serverName), serverName);
    }

    /// <summary>
    /// Scans every entry linearly and returns the first NetApp source whose ServerName matches
    /// ignoring case, or null; the cast to WindowsFileServerSource is how ServerName is read.
    /// </summary>
    public sessioninterfaces.ComputerCollectionTypes.NetAppFileServerSource GetNetAppSettings(String serverName)
    {
      foreach (BaseEntry baseEntry in unc2Be.Values)
      {
        var netAppEntity = baseEntry as NetAppEntry;

        if (netAppEntity == null)
        {
          continue;
        }

        var netAppSource = (sessioninterfaces.ComputerCollectionTypes.NetAppFileServerSource)netAppEntity.SharedObject.Source;

        if (StringComparer.OrdinalIgnoreCase.Equals(((sessioninterfaces.ComputerCollectionTypes.WindowsFileServerSource)netAppSource).ServerName, serverName))
        {
          return netAppSource;
        }
      }

      return null;
    }

    /// <summary>
    /// Same scan as GetNetAppSettings, but over Isilon entries.
    /// </summary>
    public sessioninterfaces.ComputerCollectionTypes.IsilonFileServerSource GetIsilonSettings(String serverName)
    {
      foreach (BaseEntry baseEntry in unc2Be.Values)
      {
        var isilonEntity = baseEntry as IsilonEntry;

        if (isilonEntity == null)
        {
          continue;
        }

        var isilonSource = (sessioninterfaces.ComputerCollectionTypes.IsilonFileServerSource)isilonEntity.SharedObject.Source;

        if (StringComparer.OrdinalIgnoreCase.Equals(((sessioninterfaces.ComputerCollectionTypes.WindowsFileServerSource)isilonSource).ServerName, serverName))
        {
          return isilonSource;
        }
      }

      return null;
    }

    public ICollection<String> GetShareByServer(String serverName)
    {
      // Returns a new list, so the caller can change it without touching the index; the Dictionary
      // indexer throws KeyNotFoundException for an unknown server.
      return new List<string>(server2Unc[serverName]);
    }

    /// <summary>
    /// Unlike GetCredentials, this scans the keys of unc2Cred directly, so any credential path of
    /// the server can match; the first match in dictionary enumeration order wins.
    /// </summary>
    public ImpersonationToken GetToken(String serverName)
    {
      // find first path that belongs to the server
      foreach (string uncPath in unc2Cred.Keys)
      {
        if (StringComparer.OrdinalIgnoreCase.Equals(ShareAnalysis.ShareHelper.GetServerPart(uncPath), serverName))
        {
          return unc2Cred[uncPath].Token;
        }
      }

      throw new ArgumentOutOfRangeException("serverName", serverName);
    }

    public INodeServerTypeProvider GetServerTypeProvider(NetworkCredential defaultCredential)
    {
      // Each call gets a new provider with its own empty cache, and with a default credential so
      // that its one-argument GetServerType works.
      return new NodeServerTypeProvider(unc2Be, defaultCredential);
    }

    public ServerType GetServerType(String serverName, NetworkCredential additionalCredential)
    {
      return serverTypeProvider.GetServerType(serverName, additionalCredential);
    }

    #endregion
    #endregion
  }
}
