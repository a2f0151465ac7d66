/*
 * Finds the kind of file server behind a server name: Windows, NetApp, Celerra or Isilon. It first
 * checks the entry type of the server's first UNC path, and if that gives no answer it probes the
 * server with a credential, falling back to Windows when the probe fails. Each result, including
 * the fallback, is cached per server name, ignoring case, under a lock. The lookup and the probe
 * run outside the lock, so concurrent callers may probe the same server, and the last write to the
 * cache is the one kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using FSCRLib.DataCollectors;
using FSCRLib.TaskInfo;

namespace FSCRLib.Impl
{
  internal class NodeServerTypeProvider : NodeServerBaseProvider, INodeServerTypeProvider
  {
    #region Members

    /// <summary>
    /// Null when the one-argument constructor was used.
    /// </summary>
    private NetworkCredential defaultCredential;
    private readonly Dictionary<string, ServerType> serverName2ServerType = new Dictionary<string, ServerType>(StringComparer.OrdinalIgnoreCase);

    #endregion

    #region Methods

    #region NodeEdition Build

    public NodeServerTypeProvider(IDictionary<String, BaseEntry> unc2Be)
      : base(unc2Be)
    {
      // do nothing
    }

    public NodeServerTypeProvider(IDictionary<String, BaseEntry> unc2Be, NetworkCredential credential)
      : base(unc2Be)
    {
      this.defaultCredential = credential;
    }

    #endregion NodeEdition Build

    #region INodeServerTypeProvider Members

    /// <summary>
    /// Works only on a provider built with a credential; otherwise it throws
    /// InvalidOperationException.
    /// </summary>
    public ServerType GetServerType(String serverName)
    {
      if (defaultCredential == null)
      {
        throw new InvalidOperationException();
      }

      return GetServerType(serverName, defaultCredential);
    }

    public ServerType GetServerType(String serverName, NetworkCredential credential)
    {
      ServerType serverType;

      // The lock covers only dictionary access, so a slow probe does not block callers asking
      // about other servers.
      lock (serverName2ServerType)
      {
        if (serverName2ServerType.TryGetValue(serverName, out serverType))
        {
          return serverType;
        }
      }

      if (!TryGetServerType(serverName, out serverType))
      {
        Tracer.TraceFormatInfo("Failed to retrieve the server type from private configs, probing for it. Server '{0}'", serverName);
          
        try
        {
          // The probe runs inside HangingMethodWrapper with the limit 30u; any exception it raises
          // falls through to the Windows fallback.
          new HangingMethodWrapper(() =>
          {
            serverType = Prober.ProbeServerType(serverName, credential);
          }, 30u).Execute();
        }
        catch (Exception ex)
        {
          Tracer.TraceFormatInfo("Probed server error. Server '{0}'. Reason '{1}'. Setting server as Windows", serverName, ex.Message);
          serverType = ServerType.Windows;
        }
      }

      lock (serverName2ServerType)
      {
          // The fallback is cached as well, so this instance does not probe a failed server again.
          serverName2ServerType[serverName] = serverType;
      }

      return serverType;
    }

    /// <summary>
    /// Only the server's first path is checked. An unknown server, a path missing from unc2Be, or
    /// an entry of another type returns false, which sends the caller to the probe; serverType is
    /// left as Windows in that case.
    /// </summary>
    private Boolean TryGetServerType(String serverName, out ServerType serverType)
    {
      serverType = ServerType.Windows;
      BaseEntry baseEntry;

      var firstPath = FindFirstUncPath(serverName);

      if (firstPath != null)
      {
        if (unc2Be.TryGetValue(firstPath, out baseEntry))
        {
          if (baseEntry is WindowsEntry)
          {
            serverType = ServerType.Windows;
          }
          else if (baseEntry is NetAppEntry)
          {
            serverType = ServerType.NetApp;
          }
          else if (baseEntry is CelerraEntry)
          {
            serverType = ServerType.Celerra;
          }
          else if (baseEntry is IsilonEntry)
          {
            serverType = ServerType.Isilon;
          }
          else
          {
            return false;
          }

          return true;
        }
      }

      return false;
    }


    #endregion
    #endregion
  }
}
