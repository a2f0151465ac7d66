/*
 * Declares the native entry points in ConfigServerProxy.dll that manage configuration
 * subscriptions, each using the stdcall convention and returning an int result from native code.
 * CfgServiceCreateSubscription takes a proxy handle and returns a subscription handle. That
 * subscription handle is then passed to the id, start, pause and single-remove calls.
 * CfgServiceRemoveAllSubscriptions needs only the proxy.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCore.Internal.ConfigServer;
using System;
using System.Runtime.InteropServices;

namespace Ellavan.AuditCore.Internal.ConfigSubscriptionsAPI
{
    internal static class NativeMethods
    {
        /// <summary>
        /// The callback is marshaled as a native function pointer. The caller must keep the
        /// delegate instance referenced for as long as native code may invoke it, or the garbage
        /// collector can reclaim it.
        /// </summary>
        [DllImport("ConfigServerProxy.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int CfgServiceCreateSubscription(
            [In] ComponentBaseHandle hSubscribeProxy,
            [In] ACNodeHandle hDataFilter,
            [In] ACNodeHandle hSubscribeCfg,
            [In, MarshalAs(UnmanagedType.FunctionPtr)] ModifyReportCallback_t cfgModifyCb,
            out ComponentBaseHandle hSubscription);

        [DllImport("ConfigServerProxy.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int CfgServiceRemoveSubscription(
            [In] ComponentBaseHandle hSubscribeProxy,
            [In] ComponentBaseHandle hSubscription);

        [DllImport("ConfigServerProxy.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int CfgServiceRemoveAllSubscriptions(
            ComponentBaseHandle hSubscribeProxy);

        [DllImport("ConfigServerProxy.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int CfgSubscriptionGetId(
            [In] ComponentBaseHandle hSubscription,
            out Guid subscribeId);

        [DllImport("ConfigServerProxy.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int CfgSubscriptionStart(
            [In] ComponentBaseHandle hSubscription);

        [DllImport("ConfigServerProxy.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int CfgSubscriptionPause(
            [In] ComponentBaseHandle hSubscription);
    }
}
