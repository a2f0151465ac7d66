using System;
using System.Runtime.InteropServices;
using Ellavan.AuditCore;
using Ellavan.AuditCore.Internal.ConfigSubscriptionsAPI;

namespace Ellavan.AuditCore.Internal.ConfigServer
{
    #region ConfigServerSubscription class

    /// <summary>
    /// Configuration change subscription. Notifies its handlers about changes detected in the subscribed configuration location.
    /// </summary>
    internal class ConfigServerSubscription: IConfigServerSubscription, IDisposable
    {
        /// <summary>
        /// Flag indicating if object has been disposed already
        /// </summary>
        private bool m_bDisposed;

        /// <summary>
        /// Id of the subscription
        /// </summary>
        Guid m_subscribeId;

        /// <summary>
        /// Delegate implementing ModifyReportCallback_t call
        /// </summary>
        ModifyReportCallback_t m_modifyCb;

        /// <summary>
        /// Pointer to the subscriptions manager
        /// </summary>
        ConfigSubscriptionsMgrWrap m_subsMgr;

        /// <summary>
        /// Handle to the subscription manager
        /// </summary>
        ComponentBaseHandle m_subscribeProxyHandle;

        /// <summary>
        /// Handle to the subscription
        /// </summary>
        ComponentBaseHandle m_subscriptionHandle;

        /// <summary>
        /// Event fired when changes have been detected in the registry represented by the subscription 
        /// </summary>
        public event SubscriptionCallback_t Triggered;

        /// <summary>
        /// Constructor. For internal usage only.
        /// </summary>
        /// <param name="subsMgr">handle the subscription manager</param>
        /// <param name="filterNode">node corresponding to target configuration location, i.e. path, rights, depth</param>
        /// <param name="cfgNode">node corresponding to notification request, i.e. notification change location, timeout etc.</param>
        /// <param name="initialCb">callback delegate</param>
        public ConfigServerSubscription(ConfigSubscriptionsMgrWrap subsMgr, IACNode filterNode, IACNode cfgNode, SubscriptionCallback_t initialCb)
        {
            // The delegate is kept in a field so it is not collected while native code holds it as
            // the callback. A collected delegate would leave native code calling into released
            // memory.
            m_modifyCb = new ModifyReportCallback_t(OnTriggeredCallback);
            if (initialCb != null)
                Triggered += initialCb;

            m_subsMgr = subsMgr;
            // Its own duplicate keeps a valid proxy handle for native removal, whatever the
            // manager does with its own handle.
            m_subscribeProxyHandle = m_subsMgr.Handle.Duplicate();

            // The node handles are needed only for the create call and are released right after
            // it.
            using (ACNodeHandle hFilter = NodeUtils.GetHandle(filterNode))
            using (ACNodeHandle hCfgNode = NodeUtils.GetHandle(cfgNode))
            {
                Hrx hrx = NativeMethods.CfgServiceCreateSubscription(m_subscribeProxyHandle, hFilter, hCfgNode, m_modifyCb, out m_subscriptionHandle);
                // The id comes from the native subscription and becomes this object's key in the
                // manager's table.
                hrx = NativeMethods.CfgSubscriptionGetId(m_subscriptionHandle, out m_subscribeId);
            }

            // Registration happens last, after the native subscription and its id exist.
            m_subsMgr.AddSubscriptionToList(this);
        }

        /// <summary>
        /// Delegate taking a subscription callback and returning a component handle
        /// </summary>
        /// <param name="subscribeCb">subscription callback</param>
        public delegate ComponentBaseHandle CreateCallback_t(SubscriptionCallback_t subscribeCb);

        /// <summary>
        /// Destructor ("~" occurs as long as Dispose is not called)
        /// </summary>
        ~ConfigServerSubscription()
        {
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
                // Native removal runs on both paths, including the finalizer, so an abandoned
                // subscription stops reporting.
                if (m_subscriptionHandle != null)
                {
                    NativeMethods.CfgServiceRemoveSubscription(m_subscribeProxyHandle, m_subscriptionHandle);
                }
                if (bDisposing)
                {
                    // The manager's table and the handle objects are touched only on explicit
                    // disposal.
                    m_subsMgr.RemoveSubscriptionFromList(Id);
                    if (m_subscriptionHandle != null)
                    {
                        m_subscriptionHandle.Dispose();
                    }

                    if (m_subscribeProxyHandle != null)
                    {
                        m_subscribeProxyHandle.Dispose();
                    }
                }

                m_bDisposed = true;
            }
        }
        #endregion

        #region IUrSubscription Members

        /// <summary>
        /// Enable subscription notifications for this object
        /// </summary>
        public void Start()
        {
            Hrx hrx = NativeMethods.CfgSubscriptionStart(m_subscriptionHandle);
        }

        /// <summary>
        /// Temporarily prevent notifications for this object
        /// Notifications should be resumed with Start()
        /// </summary>
        public void Pause()
        {
            Hrx hrx = NativeMethods.CfgSubscriptionPause(m_subscriptionHandle);
        }

        /// <summary>
        /// Identifies subscription object
        /// </summary>
        public Guid Id { get { return m_subscribeId; } }

        #endregion

        /// <summary>
        /// Subscription handle
        /// </summary>
        public ComponentBaseHandle Handle { get { return m_subscriptionHandle; } }

        #region Implementation
        /// <summary>
        /// Callback occured when changes were detected for a subscription
        /// </summary>
        /// <param name="hSubscribe">handle of the subscription</param>
        /// <param name="bInitialData">tru if initial report</param>
        /// <param name="hModifyContainer">tree of changed nodes</param>
        private int OnTriggeredCallback(
            IntPtr       hSubscribe,
            bool bInitialData,
            IntPtr hModifyContainer)
        {
            // Exceptions from handlers do not propagate back into the native caller, and the
            // callback always returns 0.
            try
            {
                // The node wrapper is disposed once the handlers return, so handlers must not keep
                // it or the change enumeration past the call.
                using (IACNode node = ACNodeFactory.MakeNodeWrap(hModifyContainer, false))
                {
                    // Copying the event first means a handler removed on another thread between
                    // the check and the call cannot cause a call through null.
                    SubscriptionCallback_t subs = Triggered;

                    if (subs != null)
                    {
                        SubscribeModifyEnum changes = new SubscribeModifyEnum(node);

                        subs(this, bInitialData, changes);
                    }
                }
            }
            catch (System.Exception) {}

            return 0;
        }

        #endregion
    }
    #endregion
}
