/*
 * Writes and reads per-customer Start/Stop data-collection commands in the config store, under a
 * fixed container node keyed first by OU id and then by customer id. Adding a command overwrites
 * the node's identifier, command and UTC timestamp attributes, then stores it. Reading maps the
 * stored command string back to a State and converts the timestamp to local time. Store failures
 * raised as Hrx are rethrown through ConfigStoreException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.AuditCore;
using EllaVan.CommonHelper;
using EllaVan.ChangeReporterConfigurator.IDataCollectionCommandManagerExtensionsInternal;
using EllaVan.ChangeReporterConfigurator.IDataCollectionCommandManagerInternals;

namespace EllaVan.ChangeReporterConfigurator
{
    internal sealed class DataCollectionCommandManager
    {
        private readonly IConfigServer configServer;
        /// <summary>
        /// Keys must match the strings AddStart and AddStop write; any other stored value makes the
        /// lookup in TryGetCommand throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, DataCollectionCommand.State> commandTypes = new Dictionary<string, DataCollectionCommand.State>
        {
            { IDataCollectionCommandNodeValueExtensionInternal.Start, DataCollectionCommand.State.Start },
            { IDataCollectionCommandNodeValueExtensionInternal.Stop, DataCollectionCommand.State.Stop }
        };

        public DataCollectionCommandManager(IConfigServer configServer)
        {
            this.configServer = configServer;
        }

        public void AddStart(Guid customerId, Guid ouId)
        {
            var node = this.FindCommandNode(customerId, ouId);
            // Each call writes a new identifier, so a repeated command of the same kind still
            // differs from the previous one.
            node.SetAttribute(IDataCollectionCommandNodeAttributeInternals.IdentifierAttribute, Guid.NewGuid());
            node.SetAttribute(IDataCollectionCommandNodeAttributeInternals.CommandAttribute, IDataCollectionCommandNodeValueExtensionInternal.Start);
            this.AddCommandCreateTime(node);
            this.Store(node);
        }

        public void AddStop(Guid customerId, Guid ouId)
        {
            var node = this.FindCommandNode(customerId, ouId);
            node.SetAttribute(IDataCollectionCommandNodeAttributeInternals.IdentifierAttribute, Guid.NewGuid());
            node.SetAttribute(IDataCollectionCommandNodeAttributeInternals.CommandAttribute, IDataCollectionCommandNodeValueExtensionInternal.Stop);
            this.AddCommandCreateTime(node);
            this.Store(node);
        }

        public bool TryGetCommand(Guid customerId, Guid ouId, out DataCollectionCommand command)
        {
            command = null;
            // Returns false with command null when either the OU node or the customer node is
            // absent; this path writes nothing.
            if (!this.TryFindCommandNode(customerId, ouId, out var commandNode))
            {
                return false;
            }

            command = new DataCollectionCommand
            {
                Command = this.commandTypes[commandNode.GetAttributeString(IDataCollectionCommandNodeAttributeInternals.CommandAttribute)],
                Identifier = commandNode.GetAttributeGuid(IDataCollectionCommandNodeAttributeInternals.IdentifierAttribute)
            };
            // The timestamp is stored as an ISO string in UTC and is shown to callers in local
            // time.
            var commandDateTimeUtc = IsoDateTimeParser.Parse(commandNode.GetAttributeString(IDataCollectionCommandNodeAttributeInternals.DateTimeUtcAttribute));
            command.CommandDateTime = commandDateTimeUtc.ToLocalTime();
            return true;
        }

        public void Remove(IEnumerable<Guid> hosts)
        {
            IDataCollectionCommandManagerConfigServerInternals.Remove(this.configServer, this.GetCommandContainerNode(), hosts);
        }

        private void AddCommandCreateTime(IACNode node)
        {
            // DateTime.Now is local time; the ToUniversalTime call on the next line is what makes
            // the stored value UTC.
            var utcNow = DateTime.Now;
            node.SetAttribute(IDataCollectionCommandNodeAttributeInternals.DateTimeUtcAttribute, IsoDateTimeParser.ToString(utcNow.ToUniversalTime()));
        }

        private IACNode GetCommandContainerNode()
        {
            return this.configServer.RetrieveByPath(IDataCollectionCommandNodePathInternals.IDataCollectionCommandNodePathInternal);
        }

        private IACNode FindCommandNode(Guid customerId, Guid ouId)
        {
            // Walks container, then OU node, then customer node; the second step also passes the
            // command node name.
            return this.GetCommandContainerNode()
                       .TryGetChildNode(ouId.ToString())
                       .TryGetChildNode(customerId.ToString(), IDataCollectionCommandNodeNameInternals.IDataCollectionCommandNodeNameInternal);
        }

        private bool TryFindCommandNode(Guid customerId, Guid ouId, out IACNode commandNode)
        {
            commandNode = null;
            var ouNode = this.GetCommandContainerNode().CheckChildByName(ouId.ToString());
            if (ouNode == null)
            {
                return false;
            }

            commandNode = ouNode.CheckChildByName(customerId.ToString());
            return commandNode != null;
        }

        private void Store(IACNode node)
        {
            try
            {
                const string traceMessage = "CommandManager.Store";
                Trace.TraceInformation(traceMessage);
                var parentNode = node.GetParent();
                // When the OU node is not yet in the store, the parent node is stored in place of
                // the command node.
                if (this.configServer.RetrieveByPathIfExists(parentNode.Path) == null)
                {
                    node = parentNode;
                }

                this.configServer.Store(node, EnumStoreMode.esmOverride);
            }
            catch (Hrx e)
            {
                // Hrx failures from the store are converted into the configurator's own exception
                // type.
                ConfigStoreException.Throw(e);
            }
        }
    }
}
