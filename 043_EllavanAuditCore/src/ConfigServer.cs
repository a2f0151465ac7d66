using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Collections;
using System.Collections.Generic;

using Ellavan.AuditCore;
using Ellavan.AuditCore.Internal;

namespace Ellavan.AuditCore
{
  #region ConfigServer interfaces
//
// ConfigServer errors
public static class ConfigServerHrCodes
{
  /// <summary>
  /// Zero is success; the other codes below are failure HRESULTs with the high bit set, so the
  /// unchecked cast turns them into negative ints.
  /// </summary>
  public const int S_OK = unchecked((int)0x00000000);  // just to document
  public const int EC_STORAGE_MISSING_PARENT_NODE   =  unchecked((int) 0x80040303);
  public const int EC_STORAGE_INVALID_NODE_PATH     =  unchecked((int) 0x80040304);
  public const int EC_STORAGE_INVALID_FILTER        =  unchecked((int) 0x80040305);
  public const int EC_CFGSERVICE_UNKNOWN_SUBSCRIPTION_ID = unchecked((int)0x80040801); // Unknown subscription ID
  public const int EC_CFGSERVICE_DUPLICATE_SUBSCRIPTION_ID = unchecked((int)0x80040802); // Subscription with the same ID already exists
}

//
// The way data should be stored
public enum EnumStoreMode : int
{
  esmUpdate         = 0,
  esmUpdateModified = 1,
  esmOverride       = 2,
  esmReplace        = 3,
}

//
// Group of operations applied together
public interface IOperationsGroup : IDisposable
{
  void Apply();
}

public interface IConfigServer
{
  #region Transaction groups
  //
  // Separate operations with ConfigServer to atomic groups
  //
  // Create group
  IOperationsGroup CreateGroup();
  #endregion

  #region Store
  //
  // Store node into configuration store
  //  Parameters:
  //    node  - Configuration data to be stored to config server
  //    emode - The way data should be stored: update, replace, override, etc
  void Store(IACNode node, EnumStoreMode mode);

  // Store group of objects simultaneously
  //  Parameters:
  //    nodes - Data to be stored to config server
  //    emode - The way data should be stored: update, replace, override, etc
  void Store(ICollection<IACNode> nodes, EnumStoreMode mode);

  // Store single object as a part of transaction group.
  //  Parameters:
  //    node  - Node to be stored
  //    emode - The way data should be stored: update, replace, override, etc
  //    grp   - Operations group, created by CreateGroup
  void Store(IACNode node, EnumStoreMode mode, IOperationsGroup grp);

  // Store group of nodes simultanuously as a part of operations group
  //  Parameters:
  //    nodes - List of nodes to be stored
  //    emode - The way data should be stored: update, replace, override, etc
  //    grp   - Operations group, created by CreateGroup
  void Store(ICollection<IACNode> nodes, EnumStoreMode mode, IOperationsGroup grp);
  #endregion

  #region Deletion
  //
  // Delete nodes from config server by path to a node
  //
  // Example:
  //  store:[["node_path":"configuration/ac/subnodes/servername/"]
  //  behavior:
  //  DeleteByPath("configuration/ac/subnodes/");    // no effect, it is wring path to 'servername' node
  //  DeleteByPath("configuration/ac/subnodes/servername/");    // delete subtree beginning form 'servername' node
  //
  void DeleteByPath(string path);

  // Delete nodes from config server by path to parent of nodes, which should be removed from config server.
  //
  // Example:
  //  store:[["node_path":"configuration/ac/subnodes/servername/"]
  //  behavior:
  //  DeleteByParentPath("configuration/ac/subnodes/");    // delete subtree beginning from 'servername' node
  //  DeleteByParentPath("configuration/ac/subnodes/servername/");    // delete nothing, we do not know name of nodes to be deleted
  //  DeleteByParentPath("configuration/");  // delete whole configuration.
  //
  void DeleteByParentPath(string pathToParent);

  // Delete nodes from config server by filter
  void DeleteByFilter(IACNode nodeFilter);

  // Delete nodes from config server by path to a node as a part of group
  void DeleteByPath(string path, IOperationsGroup grp);

  // Delete nodes from config server by path to parent as a part of group
  void DeleteByParentPath(string pathToParent, IOperationsGroup grp);

  // Delete nodes from config server  by filter as a part of group
  void DeleteByFilter(IACNode nodeFilter, IOperationsGroup grp);
  #endregion

  #region Retrieve
  //
  // Retrieve data from configuration store
  //

  // Retrieve single node from config store, may throw exception (Ellavan.AuditCore.Hrx.S_StorageNodeNotExists) if node not found
  //  Parameters:
  //    path - Path to node to retrieve
  IACNode RetrieveByPath (string path);
  /// <summary>
  /// maxDepth limits how many levels below the node are returned.
  /// </summary>
  IACNode RetrieveByPath (string path, uint maxDepth);

  // Retrieve single node from config store or returns null in case if path does not exists
  //  Parameters:
  //    path - Path to node to retrieve
  IACNode RetrieveByPathIfExists (string path);
  IACNode RetrieveByPathIfExists (string path, uint maxDepth);

  // Retrive children of node
  ICollection<IACNode> RetrieveByParentPath(string pathToParent);
  ICollection<IACNode> RetrieveByParentPath(string pathToParent, uint maxDepth);

  // Retrieve nodes by filter
  ICollection<IACNode> RetrieveByFilter(IACNode nodeFilter);
  #endregion
}
#endregion  // ConfigServer interfaces

#region ConfigSubscription interfaces
/// <summary>
/// Flags enum: the combined members below are bitwise ORs of the single bits, e.g. 0x1 | 0x2 = 0x3
/// and 0x8 | 0x10 = 0x18.
/// </summary>
[Flags]
public enum EnumNodeModifyContent : int
{
  enmcNone              = 0x00000000,
  enmcNodeDeleted       = 0x00000001, // Node was marked as DELETED
  enmcNodeCreated       = 0x00000002, // Node was created or read first time
  enmcAttributesModified= 0x00000004, // Any of Attributes was modified or read first time
  enmcChildrenAdded     = 0x00000008, // One or more child was added or read first time
  enmcChildrenRemoved   = 0x00000010, // One or more child was removed
  /// <summary>
  /// Equals enmcNodeDeleted | enmcNodeCreated.
  /// </summary>
  enmcAddedDeleted      = 0x00000003, // Deleted || enmcNodeCreated
  /// <summary>
  /// Equals enmcChildrenAdded | enmcChildrenRemoved.
  /// </summary>
  enmcChildrenAddedDeleted= 0x00000018, // enmcItemsDeleted || enmcItemsAdded
  /// <summary>
  /// Equals every single bit above ORed together, 0x1F.
  /// </summary>
  enmcAllChanges        = 0x0000001F, // Deleted | enmcNodeCreated | enmcAttributesModified | enmcChildrenAdded|enmcChildrenRemoved
}

/// <summary>
/// Flags enum, so options may be combined with bitwise OR.
/// </summary>
[Flags]
public enum EnumSubscribeOptions : int
{
  ecsoNone         = 0,
  ecsoSendInitial  = 0x00000001, // Send node data without change information for those nodes, which already exist in config server
  ecsoSendModifiedData = 0x00000002, // Send actial node data with modification info
  ecsoRecursiveAddRemove= 0x00000004, // Listen adding/removing of sub-nodes
  ecsoSingleNotificationMode = 0x00000008,  // The subscription operates in single notification node, i. e. it is fired only once per subscribed node change.
}

public interface ISubscribeModification
{
  string            Path      { get; }
  EnumNodeModifyContent ModifyMask{get; }
  IACNode           ModifiedData { get; }
}

public delegate 
void SubscriptionCallback_t(IConfigServerSubscription subscription, bool bInitialData, IEnumerable<ISubscribeModification> modifyEnum);

public interface IConfigServerSubscription : IDisposable
{

  // Start subscription
  void  Start ();
  // Stop delayed processing loop
  void  Pause ();

  event SubscriptionCallback_t Triggered;


  //
  // Properties
  //

  // Id
  System.Guid              Id { get; }
}
#endregion

#region ConfigSubscriptionsMgr
public interface IConfigSubscriptionsMgr
{
  IConfigServerSubscription CreateSubscription(EnumSubscribeOptions ecso,
                                    EnumNodeModifyContent enmc,
                                    string sPath, uint nMaxDepth,
                                    SubscriptionCallback_t subscribeCb);
  IConfigServerSubscription CreateSubscription(EnumSubscribeOptions ecso,
                                    EnumNodeModifyContent enmc,
                                    string sPath,
                                    SubscriptionCallback_t subscribeCb);
  void RemoveSubscription(IConfigServerSubscription subscription);
}
#endregion // ConfigSubscriptionsMgr

}

// Wrapper classes
namespace Ellavan.AuditCore.Internal.ConfigServer
{
using Ellavan.AuditCore;

/// <summary>
/// Native signature of the change callback; the handles are only passed in, and the bool is
/// marshalled as a 4-byte Win32 BOOL.
/// </summary>
internal delegate 
int ModifyReportCallback_t([In] IntPtr hSubscription, [In, MarshalAs (UnmanagedType.Bool)] bool bInitialData, [In]  IntPtr hModifyContainer);

/// <summary>
/// Copies every child of the modification container into a list when constructed, so enumerating it
/// later does not touch the container again.
/// </summary>
internal class SubscribeModifyEnum : IEnumerable<ISubscribeModification>
{
  List<ISubscribeModification> m_modifyList;

  public SubscribeModifyEnum(IACNode modifyContainer)
  {
    // A null container is reported through the HRESULT path as E_POINTER, not as
    // ArgumentNullException.
    if (modifyContainer == null)
      Hrx.ThrowOnError(Hrx.E_POINTER);
    m_modifyList = new List<ISubscribeModification>();
    // Each child node becomes one modification, in child order.
    NodeUtils.ForEachChild(modifyContainer, delegate(IACNode modifyNode)
    { SubscribeModification modify = new SubscribeModification(modifyNode);
      m_modifyList.Add(modify);
      return;
    });
  }

  // Implements IEnumerable
  #region IEnumerable<ISubscribeModification> Members
  IEnumerator System.Collections.IEnumerable.GetEnumerator()
  { return m_modifyList.GetEnumerator(); }

  public IEnumerator<ISubscribeModification> GetEnumerator()
  { return m_modifyList.GetEnumerator(); }
 #endregion
}

/// <summary>
/// Snapshot of one change, read from the attributes of a single modification node.
/// </summary>
internal class SubscribeModification : ISubscribeModification
{
  string        m_sModifiedPath;
  EnumNodeModifyContent         m_modifyMask;
  IACNode       m_newData;

  public SubscribeModification(IACNode modifyNode)
  {
    if (modifyNode == null)
      Hrx.ThrowOnError (Hrx.E_POINTER);

    m_sModifiedPath = modifyNode.GetAttributeString("ModifiedNodePath");
    // The stored unsigned mask is cast straight to the flags enum; unknown bits are kept.
    m_modifyMask = (EnumNodeModifyContent) modifyNode.GetAttributeUInt32("ChangesMask");
    // The first child, if there is one, carries the node data; the property therefore may be null,
    // for example when the subscription did not ask for modified data.
    m_newData = modifyNode.CheckChildByIndex(0);
  }

  // ISubscribeModification Members
  public string Path { get { return m_sModifiedPath; } }
  public EnumNodeModifyContent ModifyMask { get { return m_modifyMask; } }
  public IACNode ModifiedData { get { return m_newData; } }
}


//=================================================================================================================

internal interface IOperationsGroupApplier
{
  void ApplyGroup(IOperationsGroup grp);
}


/// <summary>
/// Owns the native group handle; Dispose releases it, and Apply disposes after applying, so a group
/// can be applied only once.
/// </summary>
internal class COperationsGroupWrap : IOperationsGroup
{
  IOperationsGroupApplier m_applier;
  ComponentBaseHandle m_hOpGroup;

  public COperationsGroupWrap(IOperationsGroupApplier applier, ComponentBaseHandle hOpGroup)
  {
    m_applier = applier;
    m_hOpGroup = hOpGroup;
  }
  // IDisposable
  public virtual void Dispose()
  { m_hOpGroup.Dispose();
  }

  // IOperationsGroup
  public virtual void Apply()
  { if (m_applier == null)
      Hrx.ThrowOnError(Hrx.E_POINTER);
    Object o = m_applier;
    IOperationsGroupApplier applier = o as IOperationsGroupApplier;

    // The applier receives this wrapper and reads the native handle through GetHandle.
    applier.ApplyGroup(this);
    // Runs only when ApplyGroup returns; if it throws, the handle stays open until the caller
    // disposes the group.
    Dispose ();
  }

  public ComponentBaseHandle GetHandle() { return m_hOpGroup; }
}

/// <summary>
/// Builds filter nodes for the by-path and by-parent-path operations.
/// </summary>
public static class PathFilter
{
  public static IACNode MakeFilter(string path)
  { return MakeFilter(path, false);
  }

  /// <summary>
  /// int.MaxValue stands for no depth limit, so no MaxDepth attribute is written.
  /// </summary>
  public static IACNode MakeFilter(string path, bool bIsPathToParent)
  { return MakeFilter(path, bIsPathToParent, (uint)int.MaxValue);
  }

 public static IACNode MakeFilter(string path, bool bIsPathToParent, uint nMaxDepth)
 {
   IACNode filter= ACNodeFactory.CreateNode ("Filter", "FilterByPath");
   filter.SetAttribute("NodePath", path);
   filter.SetAttribute("IsParent", bIsPathToParent);
   // The attribute is written only for depths below int.MaxValue; any larger value is treated as
   // unlimited too.
   if (nMaxDepth < (uint)int.MaxValue)
      filter.SetAttribute("MaxDepth", nMaxDepth);
   return filter;
 }
}

}
