namespace Ellavan.PEA.Library
{
    using System;
    using System.DirectoryServices.ActiveDirectory;
    using Ellavan.AuditCore;

    /// <summary>
    /// Configuration manager
    /// Provides getting information from the configuration store
    /// </summary>
    public class ConfigurationManager
    {
        /// <summary>
        /// Audited system
        /// </summary>
        public const string AuditedSystemGuid = "33049cf6-6925-d7bd-ab7e-9cf82eed22e0";

        /// <summary>
        /// Config server
        /// </summary>
        private IConfigServer iconfig;

        /// <summary>
        /// Root node
        /// </summary>
        private IACNode rootNode;

        /// <summary>
        /// Settings node
        /// </summary>
        private IACNode settingsNode;
        
        /// <summary>
        /// SMTP settings node
        /// </summary>
        private IACNode smtpNode;

        /// <summary>
        /// Managed objects node
        /// </summary>
        private IACNode managedObjectsNode;

        /// <summary>
        /// Managed object node
        /// </summary>
        private IACNode managedObjectNode;

        /// <summary>
        /// Legacy node of the managed object
        /// </summary>
        private IACNode legacyNode;

        /// <summary>
        /// Legacy MO node
        /// </summary>
        private IACNode legacyMoNode;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationManager"/> class.
        /// </summary>
        /// <param name="configServer">The config server.</param>
        public ConfigurationManager( IConfigServer configServer )
        {
            // The lookup nodes below are cached per instance, so each helper call builds a new
            // manager to avoid stale nodes.
            iconfig = configServer;
        }

        /// <summary>
        /// MO OU type GUID
        /// </summary>
        public static readonly Guid MoOuType = new Guid( "cbdf3ba7-44b0-9fe8-68c9-fe6abcd7318c" );

        /// <summary>
        /// MO Domain type GUID
        /// </summary>
        public static readonly Guid MoDomainType = new Guid( "5d2c57c7-32df-4708-ab0e-b6fc71b91b37" );

        #region Static Methods

        /// <summary>
        /// Gets the name of the domain by node.
        /// </summary>
        /// <param name="moNode">The mo node.</param>
        /// <returns></returns>
        public static string GetDomainName( IACNode moNode )
        {
            string domainName = string.Empty;

            if ( moNode != null )
            {
                switch ( GetMoType( moNode ) )
                {
                    case MoType.Domian:
                        domainName = moNode.CheckAttribute( c.NAME_ATTR )?.GetString();
                        break ;
                    case MoType.OU:
                        domainName = moNode.CheckAttribute( c.NAME_ATTR )?.GetString();
                        // An OU name holds its domain as the part before the first '/', so
                        // "corp.local/Sales" gives "corp.local". A name with no '/' is returned
                        // whole.
                        domainName = domainName.Split( '/' )[0];
                        break;
                    default: 
                        domainName = string.Empty;
                        break;
                }
            }

            return domainName;
        }

        /// <summary>
        /// Gets the type of the mo.
        /// </summary>
        /// <param name="moNode">The mo node.</param>
        /// <returns></returns>
        public static MoType GetMoType( IACNode moNode )
        {
            // A null node, a missing type attribute or an unknown type GUID all give MoType.None.
            if ( moNode != null )
            {
                IACNodeAttribute moTypeAttr = moNode.CheckAttribute( c.MO_TYPE_ATTR );
                if ( moTypeAttr != null )
                {
                    Guid moTypeGuid = moTypeAttr.GetGuid();
                    if ( moTypeGuid == MoOuType )
                    {
                        return MoType.OU;
                    }
                    else if ( moTypeGuid == MoDomainType )
                    {
                        return MoType.Domian;
                    }
                }
            }
            return MoType.None;
        }

        #endregion

        /// <summary>
        /// Gets the mo configuration from node.
        /// </summary>
        /// <param name="moNode">The mo node.</param>
        /// <returns></returns>
        public ManagedObjectSettings GetMoConfigurationFromNode( IACNode moNode )
        {
            IACNodeAttribute attr;
            ManagedObjectSettings mosSettings = null;

            if ( moNode != null )
            {
                mosSettings = new ManagedObjectSettings();
                // The node name is kept as the GUID-style identifier, while NameUi holds the
                // display name.
                mosSettings.NameGuid = moNode.Name;

                IACNode moAccountNode = null;
                Credentials creds;
                IACNode mosAccountNode = null;

                IACNodeAttribute mosNameNodeAttr = moNode.CheckAttribute( c.NAME_ATTR );

                // This throws when the node has no name attribute, because CheckAttribute can
                // return null.
                mosSettings.NameUi = mosNameNodeAttr.GetString();
                mosSettings.MoType = GetMoType( moNode );

                mosSettings.Domain = GetDomainName( moNode );

                // Credentials
                moAccountNode = moNode.CheckChildByName( c.StorageAccountStr );

                if ( moAccountNode != null )
                {
                    creds = new Credentials();
                    //check "use default listener account"
                    attr = moAccountNode.CheckAttribute( c.DefaultLogon );
                    // Without the default-logon attribute, the credentials stay empty but are
                    // still attached.
                    if ( attr != null )
                    {
                        if ( attr.GetBool() )
                        {
                            //default account should be taken from the settings node
                            IACNode defAccountNode = GetSettingsNode();
                            // The shared settings node hold the default account when the managed
                            // object is set to use it.
                            mosAccountNode = defAccountNode.GetChildByName( c.StorageAccountStr );

                            //get login/password
                            if ( mosAccountNode != null )
                            {
                                attr = mosAccountNode.CheckAttribute( c.LOGIN_ATTR );
                                if ( attr != null )
                                {
                                    creds.Login = attr.GetString();
                                }
                                attr = mosAccountNode.CheckAttribute( c.PASSWORD_ATTR );
                                if ( attr != null )
                                {
                                    creds.Password = attr.GetString();
                                }
                            }
                            // The settings node is cached in settingsNode, so disposing it here
                            // leaves the cache holding a disposed node for later calls on this
                            // instance.
                            ReleaseNode( defAccountNode );
                        }
                        else
                        {
                            //get login/password
                            attr = moAccountNode.CheckAttribute( c.LOGIN_ATTR );
                            if ( attr != null )
                            {
                                creds.Login = attr.GetString();
                            }
                            attr = moAccountNode.CheckAttribute( c.PASSWORD_ATTR );
                            if ( attr != null )
                            {
                                creds.Password = attr.GetString();
                            }
                        }
                    }

                    mosSettings.Credentials = creds;
                }
                // The account node is released whether or not it was found; ReleaseNode ignores
                // null.
                ReleaseNode( moAccountNode );
            }

            return mosSettings;
        }

        /// <summary>
        /// Gets the legacy MO account node.
        /// </summary>
        /// <returns></returns>
        public IACNode GetLegacyMOAccountNode( Guid moGuid )
        {
            IACNode moAccountNode;
            // Each level of the legacy path is created when missing, so this method can write new
            // nodes into the store.
            IACNode siModules = GetOrAddNode( c.ROOT_SYS_INFO, iconfig.RetrieveByPath( c.ROOT_SYSTEM ) );
            IACNode managedObjectsNode = GetOrAddNode( AuditedSystemGuid, siModules );
            IACNode rootsNode = GetOrAddNode( c.ManagedObjects, managedObjectsNode );
            // The GUID is formatted with the current culture, and that string must match the key
            // FindManagedObjectNode and GetMoGuidByNameFromLegacy parse back.
            IACNode moNode = GetOrAddNode( moGuid.ToString( Util.CurrentCulture ), rootsNode );
            moAccountNode = moNode.CheckChildByName( c.StorageAccountStr );
            if ( moAccountNode == null )
            {
                // A new account node starts with empty login and password attributes, so reads
                // after creation find both attributes.
                moAccountNode = moNode.AddChild( c.StorageAccountStr );
                moAccountNode.SetType( c.StorageAccountStr );
                moAccountNode.SetEmptyAttribute( c.LOGIN_ATTR );
                moAccountNode.SetEmptyAttribute( c.PASSWORD_ATTR );
            }
            return moAccountNode;
        }

        /// <summary>
        /// Gets the legacy managed objects node.
        /// </summary>
        /// <returns></returns>
        public IACNode GetLegacyManagedObjectsNode()
        {
            IACNode siModules = GetOrAddNode( c.ROOT_SYS_INFO, iconfig.RetrieveByPath( c.ROOT_SYSTEM ) );
            IACNode managedObjectsNode = GetOrAddNode( AuditedSystemGuid, siModules );
            IACNode rootsNode = GetOrAddNode( c.ManagedObjects, managedObjectsNode );
            return rootsNode;
        }

        /// <summary>
        /// Gets the legacy MO node.
        /// </summary>
        /// <param name="moGuid">The mo GUID.</param>
        /// <returns></returns>
        public IACNode GetLegacyMONode( Guid moGuid )
        {
            // Unlike GetLegacyMOAccountNode, this lookup creates nothing and can return null.
            IACNode moNode = iconfig.RetrieveByPath( ResourceStringLoader.GetString( 1030556148 ) + string.Format( ResourceStringLoader.GetString( 1030556074 ), AuditedSystemGuid, c.ManagedObjects, moGuid ) );
            return moNode;
        }

        /// <summary>
        /// Gets the collector settings node.
        /// </summary>
        /// <returns></returns>
        public IACNode GetCollectorSettingsNode()
        {
            IACNode moNode = iconfig.RetrieveByPath( c.ROOT_COLLECTOR_SETTINGS );
            return moNode;
        }

        internal static void ReleaseNode( IACNode node )
        {
            if ( node != null )
            {
                node.Dispose();
            }
        }

        /// <summary>
        /// Root node
        /// </summary>
        /// <returns>Root IACNode object</returns>
        internal IACNode GetRootNode()
        {
            // The root is loaded once per instance and then reused.
            if ( rootNode == null )
            {
                rootNode = iconfig.RetrieveByPath( ResourceStringLoader.GetString( 1030556013 ) );
            }

            return rootNode;
        }

        /// <summary>
        /// Settings node
        /// </summary>
        /// <returns>Settings node</returns>
        internal IACNode GetSettingsNode()
        {
            if ( settingsNode == null )
            {
                IACNode mainNode = GetRootNode();
                settingsNode = mainNode.CheckChildByName( c.CommonSettingsStr );
            }

            return settingsNode;
        }

        /// <summary>
        /// SMTP settings node
        /// </summary>
        /// <returns>SMTP settings node</returns>
        internal IACNode GetSmtpNode()
        {
            if ( smtpNode == null )
            {
                IACNode settings = GetSettingsNode();
                smtpNode = settings.CheckChildByName( ResourceStringLoader.GetString( 1030555970 ) );
            }

            return smtpNode;
        }

        /// <summary>
        /// Managed objects node
        /// </summary>
        /// <returns>Managed objects node</returns>
        internal IACNode GetManagedObjectsNode()
        {
            if ( managedObjectsNode == null )
            {
                IACNode mainNode = GetRootNode();
                managedObjectsNode = mainNode.CheckChildByName( c.ManagedObjects );
            }

            return managedObjectsNode;
        }

        /// <summary>
        /// Managed object node
        /// </summary>
        /// <returns>MO Node</returns>
        internal IACNode GetManagedObjectNodeByName( string name )
        {
            // The first name passed is cached, and later calls return that node whatever name they
            // are given.
            if ( managedObjectNode == null )
            {
                managedObjectNode = !string.IsNullOrEmpty( name ) ? GetManagedObjectsNode().CheckChildByName( name ) : null;
            }

            return managedObjectNode;
        }

        /// <summary>
        /// Legacy node of the managed object
        /// </summary>
        /// <returns>Legacy node</returns>
        internal IACNode GetLegacyNode( string name )
        {
            if ( legacyNode == null )
            {
                // This dereferences the managed object node without a check, so an unknown name
                // throws instead of returning null.
                legacyNode = !string.IsNullOrEmpty( name ) ? GetManagedObjectNodeByName( name ).CheckChildByName( c.ROOT_SYS_INFO ) : null;
            }

            return legacyNode;
        }

        /// <summary>
        /// Legacy MO node of the managed object
        /// </summary>
        /// <returns>Legacy MO node</returns>
        internal IACNode GetLegacyMoNodeByName( string name )
        {
            if ( legacyMoNode == null )
            {
                legacyMoNode = !string.IsNullOrEmpty( name ) ? GetLegacyNode( name ).CheckChildByName( AuditedSystemGuid ) : null;
            }

            return legacyMoNode;
        }

        /// <summary>
        /// Gets the or add node.
        /// </summary>
        /// <param name="nodeName">Name of the node.</param>
        /// <param name="parentNode">The parent node.</param>
        /// <returns></returns>
        private static IACNode GetOrAddNode( string nodeName, IACNode parentNode )
        {
            // The child is added when the lookup finds nothing, so a read can create nodes.
            IACNode node = parentNode.CheckChildByName( nodeName ) ?? parentNode.AddChild( nodeName );
            return node;
        }
    }
}
