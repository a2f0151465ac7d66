/*
 * Caches Windows Authz client contexts and group memberships per node and account, so that
 * effective access can be evaluated for those accounts. GetContext and GetFilteredContext call
 * GetContextInfo, which builds each node's allowed-SID list on first use and caches a kc record
 * for each node and account pair. In S4u mode each record holds an Authz context that Authz
 * populates from the account SID. In Manual mode no context is cached; each call adds the computed
 * groups to a lazily built context for InitialSid. One lazily created resource manager backs every
 * context, and FreeContexts and Dispose release the native handles.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using FSCRLib.ServerAnalysis;
using FSCRLib.UFunctions;
using FSCRLib.StaticReports.AuthzWrapper;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace FSCRLib.StaticReports
{
class ContextKeeper2 : IDisposable
{
  /// <summary>
  /// Selects how contexts are built: Manual adds computed groups to the InitialSid context, while
  /// S4u lets Authz resolve membership from the account SID.
  /// </summary>
  public enum InitMode
  {
    Manual,
    S4u,
  }
  
  InitMode _initMode;
  /// <summary>
  /// Extra SIDs that are passed to GetFullMemberOfSet when computing the filtered membership in
  /// Manual mode.
  /// </summary>
  ICollection<SecurityIdentifier> _additionalAllowedSids = new List<SecurityIdentifier>();

  /// <summary>
  /// Defaults to the null SID until a caller sets InitialSid.
  /// </summary>
  SecurityIdentifier _initialSid = new SecurityIdentifier(WellKnownSidType.NullSid, null);

  /// <summary>
  /// Cache keyed first by node, then by account; FreeContexts empties it.
  /// </summary>
  Dictionary<BaseNode, Dictionary<AccountData, kc>> _nodeToUserToContext =
    new Dictionary<BaseNode, Dictionary<AccountData, kc>>();
  /// <summary>
  /// Per-node SID list passed to GetFullMemberOfSet; it is filled on the node's first lookup.
  /// </summary>
  Dictionary<BaseNode, List<SecurityIdentifier>> _nodeToAllowedSids =
    new Dictionary<BaseNode, List<SecurityIdentifier>>();
      
  /// <summary>
  /// Authz resource manager handle, created on demand by GetResourceManager and freed in Dispose.
  /// </summary>
  IntPtr RMHandle = IntPtr.Zero;
  /// <summary>
  /// Authz context for InitialSid.
  /// </summary>
  IntPtr InitialContext = IntPtr.Zero;
  
  /// <summary>
  /// Creates instance of ContextKeeper.
  /// </summary>
  /// <param name="initMode">Mode of initialization of contexts.</param>
  public ContextKeeper2(InitMode initMode)
  {
    this._initMode = initMode;
  }

  /// <summary>
  /// Creates instance of ContextKeeper.
  /// </summary>
  /// <param name="initMode">Mode of initialization of contexts.</param>
  /// <param name="additionalAllowedSids">Additional SIDs granting access to 
  /// non-domain-wide groups.</param>
  public ContextKeeper2(InitMode initMode, ICollection<SecurityIdentifier> additionalAllowedSids)
  {
    this._initMode = initMode;
    this._additionalAllowedSids = new List<SecurityIdentifier>(additionalAllowedSids);
  }
  
  /// <summary>
  /// Gets the SID of calling account.
  /// </summary>
  public SecurityIdentifier InitialSid
  {
    get { return _initialSid; }
    set
    {
      // Setting the SID frees any existing initial context, so the next Manual-mode call rebuilds
      // it from the new SID.
      _initialSid = value;
      ResetInitialContext();
    }
  }

  #region munipulation with AUTHZ-client context 
  
  /// <summary>
  /// Calculates full membership list for given account.
  /// </summary>
  /// <param name="node">Node associated with membership.</param>
  /// <param name="accountTable">Account table containing current account.</param>
  /// <param name="account">Account which membership is requested.</param>
  /// <returns>A list of SIDs of groups the account is member of.</returns>
  public ICollection<AccountData> GetFullMembership(BaseNode node, AccountTable accountTable,
      AccountData account)
  {
    return GetContextInfo(node, accountTable, account).GetFullMembership();
  }
  
  /// <summary>
  /// Gets AUTHZ-client context for known context and given user.
  /// </summary>
  /// <param name="node">Node to read context from.</param>
  /// <param name="accountTable">Account table associated with node.</param>
  /// <param name="account">User account to get context for.</param>
  /// <returns>AUTHZ-client context for given pair of node, known context and user.</returns>
  /// <remarks>ContextInfo object with context is managed by ContextKeeper. Don't dispose it
  /// unless you called FreeContexts method.</remarks>
  public IContextInfo GetContext(BaseNode node, AccountTable accountTable, 
      AccountData account)
  {
    // In Manual mode, a context is built fresh on each call and not stored in the cache, e.g.
    // membership {G1, G2} for account A yields groups {G1, G2, A} added to the initial context.
    kc ctx=GetContextInfo(node, accountTable, account);
    if(_initMode==InitMode.Manual)
    {
      List<AccountData> lstGroups=new List<AccountData>(ctx.GetFullMembership());
      // The account itself is added so that its own SID is enabled in the context, as well as its
      // groups.
      lstGroups.Add(account);
      return new ContextInfo2(account,
          CreateContextFromSidAndGroups(EnsureInitialContext(),
              lstGroups));
    }
    else
    {
      return ctx.context;  
    }
  }
  
  public IContextInfo GetFilteredContext(BaseNode node, AccountTable accountTable,
      AccountData account)
  {
    // Same as GetContext, except Manual mode uses the membership computed with the additional
    // allowed SIDs.
    kc ctx = GetContextInfo(node, accountTable, account);
    if (_initMode == InitMode.Manual)
    {
      var lstGroups = new List<AccountData>(ctx.GetFullFilteredMembership());
      lstGroups.Add(account);
      return new ContextInfo2(account,
          CreateContextFromSidAndGroups(EnsureInitialContext(),
              lstGroups));
    }
    else
    {
      return ctx.context;
    } }

  private kc GetContextInfo(BaseNode node, AccountTable accountTable,
      AccountData account)
  {
    Dictionary<AccountData, kc> dicAccountContextInfos;

    // The first lookup for a node creates its account map and its allowed-SID list: the node's
    // account-domain SID plus the null SID.
    if (!_nodeToUserToContext.TryGetValue(node, out dicAccountContextInfos))
    {
      dicAccountContextInfos = new Dictionary<AccountData, kc>();
      _nodeToUserToContext[node]=dicAccountContextInfos;

      List<SecurityIdentifier> allowedSids= new List<SecurityIdentifier>();
      allowedSids.Add(node.ServerData.AccountDomainSid);
      allowedSids.Add(new SecurityIdentifier(WellKnownSidType.NullSid, null));
      _nodeToAllowedSids[node] = allowedSids;
    }

    kc contextInfo;    
    if (!dicAccountContextInfos.TryGetValue(account, out contextInfo))
    {
      // Records are computed once per node and account, and later calls return the cached record.
      contextInfo = new kc();
      
      // Restore all groups for context info and full membership
      AccountTable fullMemberOf=account.GetFullMemberOfSet(accountTable, _nodeToAllowedSids[node]);
      contextInfo.SetFullMembership(fullMemberOf.Keys);


      if (_initMode == InitMode.Manual)
      {
        ICollection<AccountData> filtredSids=
            account.GetFullMemberOfSet(accountTable, _nodeToAllowedSids[node], _additionalAllowedSids).Keys;
        contextInfo.SetFilteredMembership(filtredSids);
      }
      else
      {
        // In S4u mode there is no separate filtering, so both lists hold the same membership.
        contextInfo.SetFilteredMembership(contextInfo.GetFullMembership());
      }
      
      // Getting context info
      try
      {
        if (_initMode == InitMode.Manual)
        {
          // Manual mode keeps no cached context, because GetContext and GetFilteredContext build
          // one per call.
          contextInfo.context = null;
        }
        else if (_initMode == InitMode.S4u)
        {
          // Default flags make Authz compute the account's token groups itself, unlike the
          // SkipTokenGroups path.
          contextInfo.context = new ContextInfo(account.CopyBinarySid(),
              CreateAndPopulateContextFromSid(account));
        }
      }
      catch (Exception e)
      {
        // A failure is only traced, and the record is still cached below, so a failed context is
        // not retried and stays null.
        Tracer.TraceFormatInfo("Can't calculate full context info for {0}", e);
      }      
      dicAccountContextInfos[account]=contextInfo;
    }
    return contextInfo;
  }

  /// <summary>
  /// Lazily creates the context for InitialSid with no token groups; this is the base that
  /// Manual-mode groups are added to.
  /// </summary>
  IntPtr EnsureInitialContext()
  {
    IntPtr res = InitialContext;
    if (res == IntPtr.Zero)
    {
      var acc = new AccountData(InitialSid, new SecurityIdentifier(WellKnownSidType.NullSid, null));
      res=InitialContext = CreateContextFromSid(acc.CopyBinarySid());
    }
    return res;
  }
  
  /// <summary>
  /// Frees the initial context if one exists and clears the field, so EnsureInitialContext will
  /// recreate it.
  /// </summary>
  void ResetInitialContext()
  {
    if (InitialContext != IntPtr.Zero)
    {
      NativeMethods.AuthzFreeContext(InitialContext);
      InitialContext = IntPtr.Zero;
    }
  }
  IntPtr CreateContextFromSid(AccountData account)
  {
    // The copied SID buffer is freed in the finally block once the Authz call has returned.
    IntPtr sidHandle = account.CopyBinarySid();
    try
    {
      return CreateContextFromSid(sidHandle);
    }
    finally
    {
      if (sidHandle != IntPtr.Zero)
      {
        Marshal.FreeHGlobal(sidHandle);
      }
    }
  }

  IntPtr CreateContextFromSid(IntPtr sid)
  {
    // Makes sure RMHandle exists before it is used below.
    GetResourceManager();
    LargeInteger largeInteger = new LargeInteger();
    IntPtr context;
    // SkipTokenGroups creates a context with no group lookup; groups are added later by
    // CreateContextFromSidAndGroups.
    if(!NativeMethods.AuthzInitializeContextFromSid(AuthzContextInitFlags.SkipTokenGroups,
              sid, RMHandle, ref largeInteger, new Luid(), IntPtr.Zero, out context))
    {
      throw new Win32Exception(Marshal.GetLastWin32Error());
    }
    return context;
  }
  
  /// <summary>
  /// The handle passed as sid is an existing Authz context, and a new context holding the extra
  /// groups is returned through the out parameter.
  /// </summary>
  IntPtr CreateContextFromSidAndGroups(IntPtr sid, ICollection<AccountData> groupsSids)
  {
    var groups = new List<SID_AND_ATTRIBUTES>();
    var pinHandleList = new List<GCHandle>();
    try
    {
      foreach(var groupSid in groupsSids)
      {
        var sidAndAttrib = new SID_AND_ATTRIBUTES();
        // Each binary SID is pinned so its address stays fixed during the native call, and each
        // pin is released in the finally block.
        GCHandle pinHandle=groupSid.PinBinarySid();
        pinHandleList.Add(pinHandle);
        sidAndAttrib.Sid=pinHandle.AddrOfPinnedObject();
        sidAndAttrib.Attributes = SidAttributes.SeGroupEnabled;
        groups.Add(sidAndAttrib);
      }
      SID_AND_ATTRIBUTES[] grArray=groups.ToArray();
      IntPtr context;


      // The same array is passed for restricted SIDs with a count of 0, so no restricted SIDs are
      // added.
      if (!NativeMethods.AuthzAddSidsToContext(sid, grArray, groupsSids.Count, grArray, 0, out context))
      {
        throw new Win32Exception(Marshal.GetLastWin32Error());
      }
           
      return context;
    }
    finally
    {
      foreach(var pinHandle in pinHandleList)
      {
        pinHandle.Free();
      }
    }
  }
  
  IntPtr CreateContextFromSidAndGroups(AccountData sid, ICollection<AccountData> groupsSids)
  {
    IntPtr sidHandle = IntPtr.Zero;
    try
    {
      // Builds a temporary base context for the account, which is freed in the finally block after
      // the grouped context is derived from it.
      sidHandle = CreateContextFromSid(sid);
      return CreateContextFromSidAndGroups(sidHandle, groupsSids);
    }
    finally
    {
      if (sidHandle != IntPtr.Zero)
      {
        NativeMethods.AuthzFreeContext(sidHandle);
      }
    }
  }
  
  IntPtr CreateAndPopulateContextFromSid(AccountData account)
  {
    GetResourceManager();
    LargeInteger largeInteger = new LargeInteger();
    IntPtr context;
    IntPtr sidHandle = IntPtr.Zero;
    try
    {
      sidHandle = account.CopyBinarySid();
      // Any non-zero SID buffer is freed in the finally block, whether this call succeeds or
      // throws.
      if(!NativeMethods.AuthzInitializeContextFromSid(AuthzContextInitFlags.Default,
              sidHandle, RMHandle, ref largeInteger, new Luid(), IntPtr.Zero, out context))
      {
        throw new Win32Exception(Marshal.GetLastWin32Error());
      }
      return context;
    }
    finally
    {
      if (sidHandle != IntPtr.Zero)
      {
        Marshal.FreeHGlobal(sidHandle);
      }
    }
  }
  
  void GetResourceManager()
  {
    // The resource manager is created once and then reused for every context.
    if (RMHandle != IntPtr.Zero)
    {
      return;
    }
    // NoAudit avoids the need for an audit-capable manager, and a failure is wrapped in
    // ResourceManagerException with the Win32 error as the inner exception.
    if(!NativeMethods.AuthzInitializeResourceManager(
        AuthzInitializeResourceManagerFlags.NoAudit,
        IntPtr.Zero,
        IntPtr.Zero,
        IntPtr.Zero,
        null,
        out RMHandle))
    {
      var ex=new Win32Exception(Marshal.GetLastWin32Error());
      throw new ResourceManagerException(
          "Exception occured while creating authz resource manager",
          ex);
    }
  }

  /// <summary>
  /// Releases all cached contexts.
  /// </summary>
  public void FreeContexts()
  {
    // Disposes each non-null cached context and then clears the maps; the per-node allowed-SID
    // lists are kept.
    foreach (BaseNode node in _nodeToUserToContext.Keys)
    {
      foreach (AccountData account in _nodeToUserToContext[node].Keys)
      {
        IContextInfo context = _nodeToUserToContext[node][account].context;
        if (context != null)
        {
          context.Dispose();
        }
      }
      _nodeToUserToContext[node].Clear();
    }
    _nodeToUserToContext.Clear();
  }
  
  #endregion
  #region Context Calculation Helpers

  /// <summary>
  /// Filters membership list for given object.
  /// </summary>
  /// <param name="sid">Local account SID.</param>
  /// <param name="group">Accounts to filter.</param>
  /// <returns>Filtered list of accounts.</returns>
  private ICollection<AccountData> FilterMembership(SecurityIdentifier sid,
      ICollection<AccountData> group)
  {
    // Keeps an account when its SID is not among the additional allowed SIDs, or when it equals
    // sid, e.g. with additional {X} and sid X, X is kept, while with sid Y, X is dropped.
    AccountData current=default(AccountData);
    var res=new LinkedList<AccountData>();
    foreach(var acc in group)
    {
      current = acc;
      var curSid = current.Sid;
      if(!_additionalAllowedSids.Contains(curSid) || curSid.Equals(sid))
      {
        res.AddLast(current);
      }
    }
    return res;
  }
  #endregion

  #region IDisposable implementation
  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }
  
  /// <summary>
  /// Managed cached contexts are disposed only when disposing is true, while the resource manager
  /// and initial context handles are released in either case.
  /// </summary>
  protected virtual void Dispose(bool disposing)
  {
    if (disposing)
    {
      FreeContexts();
    }
    if (RMHandle != IntPtr.Zero)
    {
      NativeMethods.AuthzFreeResourceManager(RMHandle);
      RMHandle = IntPtr.Zero;
    }
    ResetInitialContext();
  }

  #endregion
  /// <summary>
  /// Per-account cache record: the optional context plus the full and filtered membership lists.
  /// </summary>
  sealed class kc
  {
    public IContextInfo context;
    List<AccountData> full = new List<AccountData>();
    List<AccountData> filtered = new List<AccountData>();

    public ICollection<AccountData> GetFullMembership()
    {
      // Returns a read-only view, so callers cannot change the cached list.
      return full.AsReadOnly();
    }
    public void SetFullMembership(ICollection<AccountData> accData)
    {
      // Copies the input, so later changes to the source collection do not affect the cache.
      full = new List<AccountData>(accData);
    }
    public ICollection<AccountData> GetFullFilteredMembership()
    {
      return filtered.AsReadOnly();
    }
    public void SetFilteredMembership(ICollection<AccountData> accData)
    {
      filtered = new List<AccountData>(accData);
    }
  }
  
}
}
