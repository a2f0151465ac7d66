/*
 * Lazily creates two process-wide singletons: a config server wrapper and a subscription manager
 * wrapper. Each factory asks ComponentsLib for the named instance "ConfigServer.Proxy" under its
 * own interface ID, wraps the returned handle and caches the wrapper in a static field. Callers
 * only use GetInstance; every later call returns the cached object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;

using Ellavan.AuditCore;
using Ellavan.AuditCore.Internal;
using Ellavan.AuditCore.Internal.ConfigServer;

namespace Ellavan.AuditCore
{
public static class ConfigServerFactory
{
  static object s_lock = new object();

  static readonly string s_csCfgSrvProxyInstanceName = "ConfigServer.Proxy";
  static readonly Guid s_guidCfgSrvIId = new Guid("8EF91B5E-1B76-4811-8A4F-DFA0328AD473");

  static IConfigServer s_configServer = null;

  /// <summary>
  /// Reads the cached field once without locking; only when it is null does it lock and re-check,
  /// so concurrent first callers create at most one wrapper.
  /// </summary>
  public static IConfigServer GetInstance ()
  { IConfigServer configServer = s_configServer;

    if (configServer == null)
    { lock (s_lock)
      { configServer = s_configServer != null ?
          s_configServer : InitializeInstance ();
      }
    }

    return configServer;
  }

  /// <summary>
  /// Runs only under s_lock. The library scope and proxy handle are both disposed on return, after
  /// the wrapper is built and cached.
  /// </summary>
  private static IConfigServer InitializeInstance()
  { using (ComponentsLib.Initialize())
    { using (ComponentBaseHandle hProxyInstance = ComponentsLib.GetNamedInstance (s_csCfgSrvProxyInstanceName, s_guidCfgSrvIId))
      { 
        IConfigServer configServer = new CConfigServerWrap (hProxyInstance);
        s_configServer = configServer;
      }
    
      return s_configServer;
    }
  }
}

public static class ConfigSubscriptionsMgrFactory
{ static readonly string s_csCfgSubscribeProxyInstanceName = "ConfigServer.Proxy";
  /// <summary>
  /// Same instance name as ConfigServerFactory, but a different interface ID.
  /// </summary>
  static readonly Guid s_guidCfgSubsribeIId = new Guid("B3BE9604-1352-4DAB-B413-D37764C0CE97");

  static object s_lock = new object();
  static IConfigSubscriptionsMgr s_cfgSubscribeMgr = null;

  public static IConfigSubscriptionsMgr GetInstance()
  { IConfigSubscriptionsMgr mgr = s_cfgSubscribeMgr;

    if (mgr != null)
    { return mgr; }

    // This class has its own lock, so the two singletons initialize independently of each other.
    lock (s_lock)
    { mgr = s_cfgSubscribeMgr!=null ?
        s_cfgSubscribeMgr : InitializeInstance();
    }
    return mgr;
  }

  private static IConfigSubscriptionsMgr InitializeInstance()
  { using (ComponentsLib.Initialize())
    { using (ComponentBaseHandle hProxyInstance = ComponentsLib.GetNamedInstance (s_csCfgSubscribeProxyInstanceName, s_guidCfgSubsribeIId))
      { IConfigSubscriptionsMgr subsribeMgr = new ConfigSubscriptionsMgrWrap(hProxyInstance);
        s_cfgSubscribeMgr = subsribeMgr;
      }
    
      return s_cfgSubscribeMgr;
    }
  }
}

}
