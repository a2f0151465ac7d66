/*
 * Holds two static helpers for the online collector. One builds managed object parameters per host
 * item key from a configuration tree. The other adds TLS protocols to the process-wide
 * ServicePointManager setting.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using Ellavan.AuditCore;

public sealed class OnlineCollectorConfigLoader
{
    public static IDictionary<HostItemKey, ManagedObjectParameters<IManagedObjectNode>> BuildManagedObjectParameters(
        IConfigurationRootNode configRoot, string key)
    {
        var helper = new Ellavan.O365.Spa.Core.Configurations.ConfigurationHelper();

        // Nodes of the scope item node type are wrapped by GetManagedObject, and each wrapper's
        // online collector node is read through the lambda.
        return HostConfigurationHelper.GetManagedObjectParameters<IManagedObjectNode>(
            configRoot,
            Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaOnlineCollectorNode.ScopeItems.Item.NodeType,
            GetManagedObject,
            mo => mo.GetSpaOnlineCollectorNode(false),
            helper, key);
    }

    private static IManagedObjectNode GetManagedObject(IACNode node)
    {
        return new ManagedObjectNode2(node.ShallowCopy(), true);
    }

    public static void ApplyTlsSettings(SslProtocolElement sslProtocolElement)
    {
        // With no element or a zero mask, TLS 1.0, 1.1 and 1.2 are added one at a time, so an
        // unsupported one does not block the others.
        if (sslProtocolElement == null || sslProtocolElement.SslProtocolMask == 0)
        {
            InitializeWithProtocol((int)SecurityProtocolType.Tls);
            InitializeWithProtocol((int)SecurityProtocolType.Tls11);
            InitializeWithProtocol((int)SecurityProtocolType.Tls12);
        }
        else
        {
            InitializeWithProtocol(sslProtocolElement.SslProtocolMask);
        }
    }

    private static void InitializeWithProtocol(int securityProtocol)
    {
        try
        {
            // ORs into the current value, so enabled protocols stay enabled; for example, current
            // Tls12 plus Tls11 gives both.
            var securityProtocolValue = (int)ServicePointManager.SecurityProtocol | securityProtocol;
            ServicePointManager.SecurityProtocol = (SecurityProtocolType)securityProtocolValue;
        }
        catch (System.NotSupportedException)
        {
            var message = string.Format(ResourceStringDecoder.GetString(2078698476), securityProtocol);
            Trace.TraceInformation(message);
        }
    }
}
