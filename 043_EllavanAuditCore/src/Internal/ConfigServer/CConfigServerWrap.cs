using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Ellavan.AuditCore;
using Ellavan.AuditCore.Internal.StorageAPI;

namespace Ellavan.AuditCore.Internal.ConfigServer
{
    #region CConfigServerWrap class

    /// <summary>
    /// The class wraps the component implementing the service storing and retrieving structured data.
    /// </summary>
    internal class CConfigServerWrap : IConfigServer, IDisposable, IOperationsGroupApplier
    {
        /// <summary>
        /// Max depth value defines retrieved node tree depth
        /// </summary>
        public const uint cnDefaultMaxDepth = int.MaxValue;

        /// <summary>
        /// Flag indicating if object has been disposed already
        /// </summary>
        private bool m_bDisposed;

        /// <summary>
        /// Reference to the component library capability
        /// </summary>
        private CompLibInitHandle m_hdlCLInit;

        /// <summary>
        /// Handle of the wrapped component
        /// </summary>
        private ComponentBaseHandle m_hdlConfigSvc;

        /// <summary>
        /// Maximal count of nodes to be loaded at a time
        /// </summary>
        private const uint cnMaxPortionSize = 100;

        /// <summary>
        /// Result code reported when the requested node is not found
        /// </summary>
        private const int cnHrNotFound = unchecked((int)0x80070490);

        /// <summary>
        /// Result code reported when the component handle is closed or invalid
        /// </summary>
        private const int cnHrInvalidHandle = unchecked((int)0x80000005);

        /// <summary>
        /// Result code reported when an invalid argument is passed
        /// </summary>
        private const int cnHrInvalidArg = unchecked((int)0x80070057);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="hdlConfigSvc">handle of the component implementing a structured data storage.</param>
        public CConfigServerWrap(ComponentBaseHandle hdlConfigSvc)
        {
            // The library reference is taken before the component handle is duplicated, and
            // Dispose releases it after that handle.
            m_hdlCLInit = ComponentsLib.GetInitReference();
            // The wrapper keeps and later disposes this duplicate, not the caller's handle, so the
            // caller stays responsible for its own copy.
            m_hdlConfigSvc = hdlConfigSvc.Duplicate();
        }

        /// <summary>
        /// Destructor ("~" occurs as long as Dispose is not called)
        /// </summary>
        ~CConfigServerWrap()
        {
            // This runs only when Dispose was never called, because Dispose suppresses
            // finalization.
            Dispose(false);
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose implementation
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
            // After explicit disposal there is nothing left for the finalizer to release.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose(bool bDisposing) executes in two distinct scenarios.
        /// If bDisposing equals true, the method has been called directly
        /// or indirectly by a user's code. Managed and unmanaged ("0"-destructor)
        /// resources can be disposed.
        /// If bDisposing equals false, the method has been called by the 
        /// runtime from inside the ("0"-destructor). Only
        /// unmanaged resources can be disposed there.
        /// </summary>
        /// <param name="bDisposing">if equals true, the instance is disposing</param>
        protected virtual void Dispose(bool bDisposing)
        {
            // Repeated Dispose calls return here without releasing the handles a second time.
            if (!m_bDisposed)
            {
                // Handles are released in the reverse order of their acquisition in the
                // constructor.
                m_hdlConfigSvc.Dispose();
                m_hdlCLInit.Dispose();

                m_bDisposed = true;
            }
        }
        #endregion

        #region IProtConfigServSvc Members

        /// <summary>
        /// Apply operations group (runs queued insert, change, delete ops simultaneously).
        /// </summary>
        /// <param name="grp">group to be applied</param>
        public virtual void ApplyGroup(IOperationsGroup grp)
        {
            // With false, a null group or one not created by CreateGroup takes the
            // invalid-argument branch in GetGroupHandle.
            Hrx hrx = NativeMethods.StgFinalizeOperationsGroup(GetHandle(), GetGroupHandle(grp, false));

            grp.Dispose();    // group should never be used after applied, no matter if operation succeeds or fails.
        }

        /// <summary>
        /// Create configuration operations group working in scope of this component
        /// </summary>
        /// <returns>interface of the object implementing IOperationsGroup</returns>
        /// <exception cref="System.Runtime.InteropServices.COMException">if internal operation fails</exception>
        /// <remarks>After group is applied the object removes itself form component.
        /// All the unfinished changes in this group will be cancelled.</remarks>
        public virtual IOperationsGroup CreateGroup()
        {
            ComponentBaseHandle hGroup;
            // The created group is wrapped with this instance, which ApplyGroup uses to apply it.
            Hrx hrx = NativeMethods.StgCreateOperationsGroup(GetHandle(), out hGroup);

            // Wrap and return the created group.
            return new COperationsGroupWrap(this, hGroup);
        }

        /// <summary>
        /// Store configuration node and all its children
        /// </summary>
        /// <param name="node">root of the configuration tree to be stored</param>
        /// <param name="mode">mode of making the storing operation</param>
        public virtual void Store(IACNode node, EnumStoreMode mode)
        {
            // A null group reaches the native call as an empty handle, so the store is not queued
            // in any group.
            Store(node, mode, null);
        }

        /// <summary>
        /// Store a configuration node list each with all its children
        /// </summary>
        /// <param name="nodes">list of the configuration tree roots to be stored</param>
        /// <param name="mode">mode of making the storing operation</param>
        public virtual void Store(ICollection<IACNode> nodes, EnumStoreMode mode)
        {
            Store(nodes, mode, null);
        }

        /// <summary>
        /// Store configuration node and all its children
        /// </summary>
        /// <param name="node">root of the configuration tree to be stored</param>
        /// <param name="mode">mode of making the storing operation</param>
        /// <param name="grp">group of operations queued to execute simultaneously</param>
        public virtual void Store(IACNode node, EnumStoreMode mode, IOperationsGroup grp)
        {
            // The native call always takes an array of node pointers and a count, so a single root
            // goes in a one-element array with count 1.
            IntPtr[] actNodes = new IntPtr[1];

            ACNodeHandle aNode = NodeUtils.GetHandle(node);
            actNodes[0] = aNode.GetHandle();
            Hrx hrx = NativeMethods.StgStoreData(GetHandle(), GetGroupHandle(grp, true), mode, actNodes, (IntPtr)1);

            // This keeps the handle object reachable until the native call has finished with the
            // raw pointer taken from it. Otherwise it could be collected and released during the
            // call.
            GC.KeepAlive(aNode);
        }

        /// <summary>
        /// Store configuration nodes and all its children
        /// </summary>
        /// <param name="nodes">list of roots of the configuration tree to be stored</param>
        /// <param name="mode">mode of making the storing operation</param>
        /// <param name="grp">group of operations queued to execute simultaneously</param>
        public virtual void Store(ICollection<IACNode> nodes, EnumStoreMode mode, IOperationsGroup grp)
        {
            // There is one slot per root; an empty collection passes a zero-length array and a
            // count of 0.
            IntPtr[] actNodes = new IntPtr[nodes.Count];

            int iCnt = 0;
            foreach (IACNode node in nodes)
            {
                // Pointers are stored in enumeration order, so the native call sees the roots in
                // the collection's order.
                actNodes[iCnt++] = NodeUtils.GetHandle(node).GetHandle();
            }
            Hrx hrx = NativeMethods.StgStoreData(GetHandle(), GetGroupHandle(grp, true), mode, actNodes, (IntPtr)actNodes.Length);

            // This keeps the node collection reachable until the native call returns.
            GC.KeepAlive(nodes);
        }

        /// <summary>
        /// Delete configuration node by path
        /// </summary>
        /// <param name="path">key path to a node to be deleted</param>
        public virtual void DeleteByPath(string path)
        {
            DeleteByPath(path, null);
        }

        /// <summary>
        /// Delete all nodes having specified key path to parent
        /// </summary>
        /// <param name="pathToParent">key path to parent, empty or null value means deletion of all nodes</param>
        public virtual void DeleteByParentPath(string pathToParent)
        {
            DeleteByParentPath(pathToParent, null);
        }

        /// <summary>
        /// Delete configuration nodes corresponding to the notification/query criteria.
        /// Root node of a modification request specifies criteria used to delete nodes.
        /// All the queries and notification criteria are build on paths and attributes
        /// just like nodes are.
        /// </summary>
        /// <param name="nodeFilter">configuration data corresponding to request</param>
        public virtual void DeleteByFilter(IACNode nodeFilter)
        {
            DeleteByFilter(nodeFilter, null);
        }

        /// <summary>
        /// Delete configuration node by path
        /// </summary>
        /// <param name="path">key path to node to be deleted</param>
        /// <param name="grp">group of operations queued to execute simultaneously</param>
        public virtual void DeleteByPath(string path, IOperationsGroup grp)
        {
            // The false flag builds a filter for the node at path itself, unlike
            // DeleteByParentPath, which passes true to match the children of a path.
            IACNode filter = PathFilter.MakeFilter(path, false);
            DeleteByFilter(filter, grp);
        }

        /// <summary>
        /// Delete all nodes having specified key path to parent
        /// </summary>
        /// <param name="pathToParent">key path to parent, empty or null value means deletion of all nodes</param>
        /// <param name="grp">group of operations queued to execute simultaneously</param>
        public virtual void DeleteByParentPath(string pathToParent, IOperationsGroup grp)
        {
            // The true flag builds a filter that matches nodes whose parent is pathToParent.
            IACNode filter = PathFilter.MakeFilter(pathToParent, true);
            DeleteByFilter(filter, grp);
        }

        /// <summary>
        /// Delete configuration nodes corresponding to the notification/query criteria.
        /// Root node of a modification request specifies criteria used to delete nodes.
        /// All the queries and notification criteria are build on paths and attributes
        /// just like nodes are.
        /// </summary>
        /// <param name="nodeFilter">configuration data corresponding to request</param>
        /// <param name="grp">group of operations queued to execute simultaneously</param>
        public virtual void DeleteByFilter(IACNode nodeFilter, IOperationsGroup grp)
        {
            // When grp is null the group handle is empty and the deletion is not queued.
            Hrx hrx = NativeMethods.StgDeleteData(GetHandle(), GetGroupHandle(grp, true), NodeUtils.GetHandle(nodeFilter));
        }

        /// <summary>
        /// Retrieve configuration node and all its children. Throw exception if given node not found
        /// </summary>
        /// <param name="path">key paths to configuration nodes</param>
        /// <returns>if of data node corresponding to the specified path</returns>
        /// <exception cref="System.InvalidOperationException">if given node not found</exception>
        public virtual IACNode RetrieveByPath(string path)
        {
            return RetrieveByPath(path, cnDefaultMaxDepth);
        }

        /// <summary>
        /// Retrieve configuration node and all its children. Throw exception if given node not found
        /// </summary>
        /// <param name="path">key paths to configuration nodes</param>
        /// <param name="maxDepth">max depth of returned node tree</param>
        /// <returns>if of data node corresponding to the specified path</returns>
        /// <exception cref="System.InvalidOperationException">if given node not found</exception>
        public virtual IACNode RetrieveByPath(string path, uint maxDepth)
        {
            // This reuses the tolerant lookup, and a null result is then mapped to the not-found
            // result code.
            IACNode res = RetrieveByPathIfExists(path, maxDepth);
            if (res == null)
            {
                Hrx hrx = (Hrx)cnHrNotFound;
            }
            return res;
        }

        /// <summary>
        /// Retrieve configuration node and all its children
        /// The function returns null in no node with given path
        /// </summary>
        /// <param name="path">key paths to configuration nodes</param>
        /// <returns>if of data node corresponding to the specified path</returns>
        public virtual IACNode RetrieveByPathIfExists(string path)
        {
            return RetrieveByPathIfExists(path, cnDefaultMaxDepth);
        }

        /// <summary>
        /// Retrieve configuration node and all its children.
        /// <para>The function returns <c>null</c> in no node with given path</para>
        /// </summary>
        /// <param name="path">key paths to configuration nodes</param>
        /// <param name="maxDepth">max depth of returned node tree</param>
        /// <returns>if of data node corresponding to the specified path</returns>
        public virtual IACNode RetrieveByPathIfExists(string path, uint maxDepth)
        {
            // maxDepth is carried inside the filter, so the store limits the tree depth itself.
            IACNode filter = PathFilter.MakeFilter(path, false, maxDepth);

            // When several nodes match, the first one in the returned order is kept and the rest
            // are dropped.
            ICollection<IACNode> res = RetrieveByFilter(filter);

            IACNode retNode = null;
            // An empty result leaves retNode null, which is the documented not-found value.
            if (res.Count > 0)
            {
                foreach (IACNode node in res)
                {
                    retNode = node;
                    break;  // we need only first element
                }
            }

            return retNode;
        }

        /// <summary>
        /// Retrieve configuration all nodes for given parent key path
        /// </summary>
        /// <param name="pathToParent">array of key paths to configuration nodes parents</param>
        /// <returns>list of child nodes for the given parent</returns>
        public virtual ICollection<IACNode> RetrieveByParentPath(string pathToParent)
        {
            return RetrieveByParentPath(pathToParent, cnDefaultMaxDepth);
        }

        /// <summary>
        /// Retrieve configuration all nodes for given parent key path
        /// </summary>
        /// <param name="pathToParent">array of key paths to configuration nodes parents</param>
        /// <param name="maxDepth">max depth of returned node tree</param>
        /// <returns>list of child nodes for the given parent</returns>
        public virtual ICollection<IACNode> RetrieveByParentPath(string pathToParent, uint maxDepth)
        {
            // The true flag matches the children of pathToParent, not the node at that path;
            // maxDepth limits each child's tree.
            IACNode filter = PathFilter.MakeFilter(pathToParent, true, maxDepth);

            return RetrieveByFilter(filter);
        }

        /// <summary>
        /// Retrieve configuration nodes corresponding to the notification/query criteria.
        /// Root node of a request specifies criteria used to retrieve nodes.
        /// All the queries and notification criteria are build on paths and attributes
        /// just like nodes are.
        /// </summary>
        /// <param name="nodeFilter">configuration data corresponding to request</param>
        /// <returns>list of found nodes corresponding to the specified request</returns>
        public virtual ICollection<IACNode> RetrieveByFilter(IACNode nodeFilter)
        {
            // cnDefaultMaxDepth is passed as the node-count limit here, so reading continues in
            // portions of cnMaxPortionSize until the store runs out.
            return IntRetrieveNodes(nodeFilter, cnDefaultMaxDepth);
        }
        #endregion

        #region Intrnal implementation

        /// <summary>
        /// Get reference to component wrapped by the class
        /// </summary>
        /// <returns>component reference</returns>
        private ComponentBaseHandle GetHandle()
        {
            // A closed or invalid handle, for example after Dispose, is mapped to the
            // invalid-handle result code.
            if (m_hdlConfigSvc.IsClosed || m_hdlConfigSvc.IsInvalid)
            {
                Hrx hrx = (Hrx)cnHrInvalidHandle;
            }
            return m_hdlConfigSvc;
        }

        /// <summary>
        /// Return node sequence by given filter, max depth
        /// </summary>
        /// <param name="filter">filter for the nodes</param>
        /// <param name="nMaxNodesCount">maximal number of nodes to be returned</param>
        /// <returns>retrieved nodes</returns>
        private List<IACNode> IntRetrieveNodes(IACNode filter, uint nMaxNodesCount)
        {
            List<IACNode> nodeList = new List<IACNode>();
            // The portion size is capped at cnMaxPortionSize. For example, a limit of 250 gives
            // requests of 100, 100, then 50.
            uint nResultCount = Math.Min(nMaxNodesCount, cnMaxPortionSize);

            // One buffer is reused for every portion. Only the first pulcResult entries belong to
            // the latest call.
            IntPtr[] rgResNodes = new IntPtr[nResultCount];
            IntPtr pulcResult = IntPtr.Zero;

            ComponentBaseHandle hResults;
            Hrx hrx = NativeMethods.StgRetrieveData(
                GetHandle(), NodeUtils.GetHandle(filter),
                out hResults, rgResNodes, (IntPtr)nResultCount, out pulcResult);
            // The result cursor is released when reading stops, including on the early break.
            using (hResults)
            {
                // pulcResult holds the count the last call actually returned, and a count of zero
                // ends the loop.
                while (pulcResult.ToInt32() > 0)
                {
                    for (int iCnt = 0; iCnt < pulcResult.ToInt32(); ++iCnt)
                    {
                        // Each pointer is wrapped before the next call overwrites the shared
                        // buffer.
                        nodeList.Add(ACNodeFactory.MakeNodeWrap(rgResNodes[iCnt], true));
                    }

                    // The remaining limit shrinks by what was just read. For example, a limit of
                    // 250 minus a full portion of 100 leaves 150.
                    nMaxNodesCount -= (uint)pulcResult.ToInt32();
                    // A portion shorter than requested means the cursor is exhausted, so no
                    // further call is made.
                    if (pulcResult.ToInt32() < nResultCount)
                        break;

                    // The next request never asks for more than the remaining limit.
                    nResultCount = Math.Min(nMaxNodesCount, cnMaxPortionSize);
                    hrx = NativeMethods.StgRetrieveNextData(GetHandle(), hResults, rgResNodes, (IntPtr)nResultCount, out pulcResult);
                }
            }

            return nodeList;
        }

        /// <summary>
        /// Get component handle for group
        /// </summary>
        /// <param name="grp">group instance</param>
        /// <param name="bCanBeNull">if "false" the group should be non-null</param>
        /// <returns>reference to the component wrapped by group</returns>
        static private ComponentBaseHandle GetGroupHandle(IOperationsGroup grp, bool bCanBeNull)
        {
            ComponentBaseHandle hGroup = null;
            // A group is resolved when one is given or when one is required. A null group with
            // bCanBeNull true goes straight to the empty handle.
            if ((grp != null) || (!bCanBeNull))
            {
                // Only COperationsGroupWrap instances carry a native group handle, and any other
                // implementation takes the invalid-argument branch.
                COperationsGroupWrap group = grp as COperationsGroupWrap;
                if (group != null)
                    hGroup = group.GetHandle();
                else
                {
                    Hrx hrx = (Hrx)cnHrInvalidArg;
                }
            }

            // This never returns null; an empty ComponentBaseHandle stands for "no group" in the
            // native calls.
            return hGroup ?? new ComponentBaseHandle();
        }

        #endregion
    }
    #endregion
}
