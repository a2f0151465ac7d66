using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.AuditCore.Internal.ConfigSubscriptionsAPI;

namespace Ellavan.AuditCore.Internal.ConfigServer
{
    #region ConfigSubscriptionsMgrWrap class

    /// <summary>
    /// Subscription manager for the configuration notifications. The user uses this object to create configuration-zone specific ways of receiving notifications.
    /// </summary>
    internal class ConfigSubscriptionsMgrWrap: IDisposable, IConfigSubscriptionsMgr
    {
        /// <summary>
        /// Flag indicating if object has been disposed already
        /// </summary>
        private bool m_bDisposed;

        /// <summary>
        /// Reference to the component library capability
        /// </summary>
        private CompLibInitHandle m_hdlCLInit;

        /// <summary>
        /// Proxy manager handle
        /// </summary>
        ComponentBaseHandle m_hSubscribeProxy;

        /// <summary>
        /// Table of the subscriptions created by this manager
        /// </summary>
        Dictionary<Guid, WeakReference> m_subscriptDict;

        /// <summary>
        /// Synchronization object guarding the subscriptions table
        /// </summary>
        private object m_lock = new object();

        /// <summary>
        /// Constructor. For internal usage only.
        /// </summary>
        /// <param name="hSubscribeProxy">handle C-component for subscription events definition</param>
        public ConfigSubscriptionsMgrWrap(ComponentBaseHandle hSubscribeProxy)
        {
            // The library reference is held for the manager's lifetime and released after the
            // proxy handle in Dispose.
            m_hdlCLInit = ComponentsLib.GetInitReference();

            // The manager owns this duplicate, and each subscription reads it through Handle and
            // duplicates it again.
            m_hSubscribeProxy = hSubscribeProxy.Duplicate();
            // Weak references let a subscription that nobody else holds be collected while it is
            // still listed. Its entry then has a null Target, which RemoveAllSubscriptions skips.
            m_subscriptDict = new Dictionary<Guid, WeakReference>();

            // This disposes the subscriptions when the AppDomain unloads even if the owner never
            // calls Dispose. The static event also keeps this manager reachable until Dispose
            // unhooks the handler.
            AppDomain.CurrentDomain.DomainUnload += new System.EventHandler(OnDomainUnload);
        }

        /// <summary>
        /// Destructor ("~" occurs as long as Dispose is not called)
        /// </summary>
        ~ConfigSubscriptionsMgrWrap()
        {
            // Subscriptions are not touched on this path, because they may already have been
            // finalized.
            Dispose(false);
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose implementation
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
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
            if (!m_bDisposed)
            {
                if (bDisposing)
                {
                    // A new delegate with the same target and method compares equal, so this
                    // removes the handler added in the constructor.
                    AppDomain.CurrentDomain.DomainUnload -= new System.EventHandler(OnDomainUnload);
                    // This is done only on explicit disposal, because on the finalizer thread the
                    // listed subscriptions may already be gone.
                    RemoveAllSubscriptions();
                }

                // The null checks let Dispose(false) run even if the constructor failed before the
                // handles were assigned.
                if (m_hSubscribeProxy != null)
                    m_hSubscribeProxy.Dispose();
                if (m_hdlCLInit != null)
                    m_hdlCLInit.Dispose();

                m_bDisposed = true;
            }
        }
        #endregion

        #region ISubscriptionsMgr Members

        /// <summary>
        /// Create subscription instance. Version with default depth and data change location specification.
        /// </summary>
        /// <param name="ecso">flags specifying how the notifications are executed</param>
        /// <param name="enmc">flags defining location of the change which will cause notification</param>
        /// <param name="sPath">path in the configuration tree. no notifications will be made for changes out of this location.</param>
        /// <param name="subscribeCb">subscription terminated callback</param>
        /// <returns>interface of the object implementing IConfigServerSubscription</returns>
        public IConfigServerSubscription CreateSubscription(EnumSubscribeOptions ecso, EnumNodeModifyContent enmc, string sPath, SubscriptionCallback_t subscribeCb)
        {
            // uint.MaxValue leaves the watched subtree under sPath with no practical depth limit.
            return CreateSubscription(ecso, enmc, sPath, uint.MaxValue, subscribeCb);
        }

        /// <summary>
        /// Create subscription instance. Version with specified depth and data change location specification.
        /// </summary>
        /// <param name="ecso">flags specifying how the notifications are executed</param>
        /// <param name="modifyMask">flags defining location of the change which will cause notification</param>
        /// <param name="sPath">path in the configuration tree. no notifications will be made for changes out of this location.</param>
        /// <param name="subscribeCb">subscription terminated callback</param>
        /// <param name="nMaxDepth">depth of configuration tree to be checked for changes</param>
        /// <returns>interface of the object implementing IConfigServerSubscription</returns>
        public IConfigServerSubscription CreateSubscription(EnumSubscribeOptions ecso,
            EnumNodeModifyContent modifyMask,
            string sPath,
            uint nMaxDepth,
            SubscriptionCallback_t subscribeCb)
        {
            using (IACNode pFilter = PathFilter.MakeFilter(sPath, false, nMaxDepth))
            using (IACNode pCfgNode = CreateCfgNode(modifyMask, ecso, s_defSecTimeout))
            {
                // Both nodes are disposed as soon as the constructor returns. The subscription
                // uses their handles only during the native create call.
                return new ConfigServerSubscription(this, pFilter, pCfgNode, subscribeCb);
            }
        }

        /// <summary>
        /// Remove the subscription: this will stop monitoring configuration tree for changes specified by subscription and destroy subscription object
        /// </summary>
        /// <param name="subscription">the subscription instance for removing</param>
        public void RemoveSubscription(IConfigServerSubscription subscription)
        {
            // Disposing the subscription removes it natively and also from this manager's table.
            subscription.Dispose();
        }
        #endregion

        /// <summary>
        /// Subscribe manager handle
        /// </summary>
        internal ComponentBaseHandle Handle { get { return m_hSubscribeProxy; } }

        /// <summary>
        /// Add subscription to managed list
        /// </summary>
        /// <param name="subscription">subscription instance</param>
        internal void AddSubscriptionToList(IConfigServerSubscription subscription)
        {
            lock (m_lock)
            {
                // Dictionary.Add throws on a duplicate key. The key is the id reported by the
                // native subscription.
                m_subscriptDict.Add(
                     subscription.Id,
                     new WeakReference(subscription));
            }
        }

        /// <summary>
        /// Remove subscription to managed list
        /// </summary>
        /// <param name="id">subscription's id</param>
        internal void RemoveSubscriptionFromList(Guid id)
        {
            lock (m_lock)
            {
                // Removing an id that is not present does nothing, so repeated removal is
                // harmless.
                m_subscriptDict.Remove(id);
            }
        }

        /// <summary>
        /// Changed Domain event handler
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event arguments object</param>
        private void OnDomainUnload(Object sender, System.EventArgs e)
        {
            // Dispose unhooks this handler, so it runs at most once per manager.
            Dispose();
        }

        /// <summary>
        /// Remove all subscriptions in list
        /// </summary>
        private void RemoveAllSubscriptions()
        {
            Dictionary<Guid, WeakReference> subscriptDictTmp;
            lock (m_lock)
            {
                // The table is swapped under the lock and enumerated outside it. Each
                // subscription's Dispose calls RemoveSubscriptionFromList, which would otherwise
                // change the dictionary being enumerated.
                subscriptDictTmp = m_subscriptDict;
                m_subscriptDict = new Dictionary<Guid, WeakReference>();
            }

            foreach (KeyValuePair<Guid, WeakReference> item in subscriptDictTmp)
            {
                // Target is null for subscriptions that have already been collected, and those are
                // skipped.
                IConfigServerSubscription subMgr = item.Value.Target as IConfigServerSubscription;

                if (subMgr != null)
                    subMgr.Dispose();
            }
        }

        /// <summary>
        /// Configuration node initialization, setting the subscription mask and subscription status
        /// </summary>
        /// <param name="modifyMask">notification mask</param>
        /// <param name="subscribeOpts">subscription options</param>
        /// <param name="secTimeOut">periodicity of subsctiption callbacks</param>
        /// <returns>configuration node</returns>
        private static IACNode CreateCfgNode(EnumNodeModifyContent modifyMask, EnumSubscribeOptions subscribeOpts, uint secTimeOut)
        {
            IACNode cfgNode = ACNodeFactory.CreateNode("SubscribeConfig");
            cfgNode.SetAttribute("ChangesMask", (uint)modifyMask);
            cfgNode.SetAttribute("SubscribeOptions", (uint)subscribeOpts);
            // The timeout always comes from s_defSecTimeout, which is 3600 seconds.
            cfgNode.SetAttribute("TimeoutSec", secTimeOut);
            return cfgNode;
        }

        /// <summary>
        /// Default timeout for subscription process
        /// </summary>
        static private uint s_defSecTimeout = 3600; // 1 hour
    }

    #endregion
}
