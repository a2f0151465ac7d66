using System;
using System.Linq;
using System.ServiceProcess;

using SCMLib.ConfServer.TreeTranslator;
using Ellavan.AuditCore;


namespace SCMLib.ConfServer
{
    /// <summary>
    /// Configuration helpers
    /// </summary>
    public class CollectorConfigLoader
    {
        /// <summary>Product database product code.</summary>
        public static readonly int CollectorDatabaseProductCode = 8;

        /// <summary>Collector instance Guid.</summary>
        public static readonly Guid CollectorGuid = new Guid(@"08800000-0001-0002-0200-000000003003");

        /// <summary>Audited Systems root name</summary>
        internal const string AuditedSystems = @"AuditedSystems";

        /// <summary>
        /// Settings live under a path ending in the lowercase GUID text of CollectorGuid. Changing
        /// either the GUID or MoIdToString moves the path, and settings already stored would no
        /// longer be found.
        /// </summary>
        private static string GetWsaGlobalConfigPath()
        {
            return Funcs.Combine(@"Settings\EllavanReportingConfig", MoIdToString(CollectorGuid));
        }

        /// <summary>
        /// Ensures that EllavanAuditor root exists in the Configuration Server.
        /// </summary>
        public static void CheckNaRoot()
        {
            // The node is fetched only for the side effect of the lookup and disposed at once.
            // Nothing is read from it.
            using (ConfigServerFactory.GetInstance().RetrieveByPath(DesignConsts.EllavanAuditorRoot, 0u))
            { }
        }

        /// <summary>
        /// Reads <see cref="CollectorConfig"/> class from the Configuration Server.
        /// </summary>
        /// <returns><see cref="CollectorConfig"/> instance.</returns>
        public static CollectorConfig ReadWsaGlobalConfigFromCs()
        {
            // Reads the store on every call; nothing is cached, so each call gets a fresh
            // WsaGlobalConfig.
            return new CollectorConfig
            {
                WsaGlobalConfig = ReadWsaGlobalConfigFromCs(ConfigServerFactory.GetInstance())
            };
        }
        /// <summary>
        /// Reads specific config section from Collector node.
        /// </summary>
        /// <typeparam name="T">The type of the section.</typeparam>
        /// <param name="node">The node with loaded properties.</param>
        /// <returns>The configuration section.</returns>
        internal static T ReadType<T>(Ellavan.AuditCore.IACNode node)
        {
            // Only members carrying TranslateMember are meant to take part, so computed properties
            // such as Setted or IsContainer are not stored.
            var tree = new AcTreeTranslator(MemberFiltering.MarkedFieldsOnly);
            using (var root = new AcTreeNode(node, false))
            {
                T result;
                // A failed read yields default(T), which is null for reference types, so callers
                // must allow for null.
                if (!tree.TryReadDirectObject(root, out result))
                {
                    result = default(T);
                }
                return result;
            }
        }

        /// <summary>
        /// Reads default instance of known configuration type.
        /// </summary>
        /// <typeparam name="T">The specific configuration type.</typeparam>
        /// <returns>The instance of specific configuration section.</returns>
        internal static T ReadDefaultType<T>()
        {
            // Reads from a freshly created empty node, so the result shows what the translator
            // makes of a type with nothing stored. It may still be null if the read fails.
            using (var defaultNode = ACNodeFactory.CreateNode())
            {
                return ReadType<T>(defaultNode);
            }
        }
        /// <summary>
        /// Writes a specific configuration type.
        /// </summary>
        /// <param name="cs">The configuration server.</param>
        /// <param name="o">The write instance.</param>
        /// <param name="node">The parent node.</param>
        /// <param name="name">The instance name.</param>
        internal static void WriteType(Ellavan.AuditCore.IConfigServer cs, object o, Ellavan.AuditCore.IACNode node, string name)
        {
            // Unlike the read path, the writer is given the configuration server.
            var tree = new AcTreeTranslator(MemberFiltering.MarkedFieldsOnly, cs);
            using (var root = new AcTreeNode(node, false))
            {
                tree.WriteToSubTree(o, root, name);
            }
        }

        /// <summary>
        /// Reads <see cref="WsaGlobalConfig"/> class from the Configuration Server.
        /// </summary>
        /// <param name="cs">The configuration server.</param>
        /// <returns><see cref="WsaGlobalConfig"/> instance.</returns>
        internal static WsaGlobalConfig ReadWsaGlobalConfigFromCs(Ellavan.AuditCore.IConfigServer cs)
        {
            // A null node is allowed here: a using block over null simply skips disposal.
            using (Ellavan.AuditCore.IACNode nd = cs.RetrieveByPathIfExists(GetWsaGlobalConfigPath()))
            {
                // A missing node gives a default-constructed config, but a node that exists and
                // fails to read gives null through ReadType.
                return null != nd ? ReadType<WsaGlobalConfig>(nd) : new WsaGlobalConfig();
            }
        }

        /// <summary>
        /// Provides string description of the GUID.
        /// </summary>
        /// <param name="guid">The GUID to describe.</param>
        /// <returns>The GUID string description.</returns>
        internal static string MoIdToString(System.Guid guid)
        {
            // Yields the hyphenated lowercase form, e.g. "08800000-0001-0002-0200-000000003003";
            // this text is part of the stored path.
            return guid.ToString("D").ToLowerInvariant();
        }
    }
}
