/*
 * Reads and writes managed-object and mail settings in the configuration store through
 * ConfigurationManager. Each public method builds its own ConfigurationManager over the shared
 * ConfigServerFactory instance. This matters because ConfigurationManager caches the nodes it
 * looks up, so a fresh instance means every call starts from the store. Credential helpers work on
 * the account node under the legacy audited-system branch. The name lookups use case-insensitive
 * matching: FindManagedObjectNode searches the current managed-objects list, and
 * GetMoGuidByNameFromLegacy searches the legacy list.
 */
namespace Ellavan.PEA.Library
{
    using System;
    using System.Collections.Generic;
    using PrivaLio;
    using Ellavan.AuditCore;

    /// <summary>
    /// Configuration helper class
    /// </summary>
    public class ConfigurationHelper
    {
        /// <summary>
        /// Gets the managed object settings GUID.
        /// </summary>
        /// <param name="moDisplayName">Display name of the mo.</param>
        /// <param name="isOU">if set to <c>true</c> [is ou].</param>
        /// <returns></returns>
        public static ManagedObjectSettings GetMoSettings( string moDisplayName, bool isOU ) 
        {
            // Stays null when no managed object of the requested kind matches the name, so callers
            // must check for null.
            ManagedObjectSettings moSettings = null;

            IConfigServer configServer = ConfigServerFactory.GetInstance();
            ConfigurationManager configManager = new ConfigurationManager( configServer );
            // isOU selects the OU type GUID or the domain type GUID that the node's type attribute
            // must equal.
            IACNode moNode = FindManagedObjectNode( configManager, moDisplayName, isOU );

            if ( moNode != null )
            {
                // Builds name, type, domain and credentials from the node. A default-logon flag on
                // the node pulls the login and password from the common settings node instead.
                moSettings = configManager.GetMoConfigurationFromNode( moNode );
            }

            return moSettings;
        }

        /// <summary>
        /// Stores the credentials to Configuration Store in legacy Root
        /// </summary>
        public static void SaveCredentialsToLegacyRoot( Guid moGuid, string userName, string password )
        {
            IConfigServer configServer = ConfigServerFactory.GetInstance();
            ConfigurationManager configManager = new ConfigurationManager( configServer );
            // GetLegacyMOAccountNode creates any missing path nodes and an account node with empty
            // login and password attributes. A first save for a new GUID therefore does not fail.
            using ( IACNode moAccountNode = configManager.GetLegacyMOAccountNode( moGuid ) )
            {
                moAccountNode.SetAttribute( c.LOGIN_ATTR, userName );
                moAccountNode.SetAttribute( c.PASSWORD_ATTR, password );
                // The attributes set above only reach the store through this update call.
                configServer.Store( moAccountNode, EnumStoreMode.esmUpdate );
            }
        }

        /// <summary>
        /// Gets the credentials from legacy root.
        /// </summary>
        /// <param name="moGuid">The GUID.</param>
        /// <returns></returns>
        public static Credentials GetCredentialsFromLegacyRoot( Guid moGuid )
        {
            Credentials cred = new Credentials();
            IConfigServer configServer = ConfigServerFactory.GetInstance();
            ConfigurationManager configManager = new ConfigurationManager( configServer );
            // This may create the account node in memory but never stores it. For an unknown GUID
            // the credentials come from the newly made empty attributes.
            using ( IACNode moAccountNode = configManager.GetLegacyMOAccountNode( moGuid ) )
            {
                cred.Login = moAccountNode.GetAttributeString( c.LOGIN_ATTR );
                cred.Password = moAccountNode.GetAttributeString( c.PASSWORD_ATTR );
            }
            return cred;
        }

        public static void RemoveLegacyMONode( Guid moGuid )
        {
            IConfigServer configServer = ConfigServerFactory.GetInstance();
            ConfigurationManager configManager = new ConfigurationManager( configServer );

            // GetLegacyMONode returns null when the path does not exist. A using block on null is
            // legal and simply skips disposal.
            using ( IACNode moNode = configManager.GetLegacyMONode( moGuid ) )
            {
                if ( moNode != null )
                {
                    // Deletes by path, which removes the managed object's legacy node from the
                    // store.
                    configServer.DeleteByPath( moNode.Path );
                }
            }
        }

        /// <summary>
        /// Gets the common SMTP settings.
        /// </summary>
        /// <returns></returns>
        public static ISMTPSettings GetCommonSMTPSettings()
        {
            string srvName;
            ISMTPSettings settings = null;

            IConfigServer configServer = ConfigServerFactory.GetInstance();
            ConfigurationManager configManager = new ConfigurationManager( configServer );
            using ( IACNode node = configManager.GetSmtpNode() )
            {
                // A missing SMTP node yields null here. The string.Empty default turns a missing
                // server attribute into an empty string, which the next check handles.
                if ( ( srvName = ( node != null ? node.GetAttributeString( c.SmtpServer, string.Empty ) : null ) ) == null )
                    return null;

                // With no server name, no settings object is returned at all, even if port or
                // login values are stored.
                if ( string.IsNullOrEmpty( srvName ) )
                    return null;

                settings = new SMTPSettings
                               {
                                   SmtpServer = srvName,
                                   SmtpPort = node.GetAttributeInt32( c.SmtpPort ),
                                   SmtpUserFrom = node.GetAttributeString( c.SmtpUserFrom ),
                                   SmtpAuth = node.GetAttributeBool( c.SmtpAuth ),
                                   SmtpUseSSL = node.GetAttributeBool( c.SmtpUseSSL ),
                                   UseSSLImplicit = node.GetAttributeBool("UseSSLImplicit"),
                                   SmtpUserName =node.GetAttributeString( c.LOGIN_ATTR, string.Empty ),
                                   SmtpPass = node.GetAttributeString( c.PASSWORD_ATTR, string.Empty )
                };
            }

            return settings;
        }

        public static bool IsSigningAndSealing()
        {
            IConfigServer configServer = ConfigServerFactory.GetInstance();
            ConfigurationManager configManager = new ConfigurationManager( configServer );
            using ( IACNode collNode = configManager.GetCollectorSettingsNode() )
            {
                // Returns false both when the collector settings node is absent and when the
                // attribute is not set.
                bool isSigning = collNode != null ? collNode.GetAttributeBool( c.SigningAndSealingAttribute, false ) : false;
                return isSigning;
            }
        }

        /// <summary>
        /// Finds the managed object node by name.
        /// </summary>
        /// <param name="configManager">The configuration manager.</param>
        /// <param name="name">The name.</param>
        /// <param name="isOU">if set to <c>true</c> [is ou].</param>
        /// <returns></returns>
        internal static IACNode FindManagedObjectNode( ConfigurationManager configManager, string name, bool isOU )
        {
            IACNode resultNode = null;
            Guid moType = isOU ? ConfigurationManager.MoOuType : ConfigurationManager.MoDomainType;
            Guid auditedSystemType = new Guid( ConfigurationManager.AuditedSystemGuid );
            IACNode managedObjectsNode = configManager.GetManagedObjectsNode();
            // Checks each child of the current managed-objects node. A candidate must match the
            // name case-insensitively and have the requested type GUID.
            foreach ( KeyValuePair<string, IACNode> pair in managedObjectsNode.ChildrenDict )
            {
                IACNode node = pair.Value;
                if ( node.GetAttributeString( c.NAME_ATTR ).Equals( name, StringComparison.OrdinalIgnoreCase ) && node.GetAttributeGuid( c.MO_TYPE_ATTR ) == moType )
                {
                    // The child's key is used to reach that object's legacy node.
                    IACNode mosRoot = configManager.GetLegacyNode( pair.Key );

                    foreach ( KeyValuePair<string, IACNode> rootPair in mosRoot.ChildrenDict )
                    {
                        // Child names of the legacy node are parsed as GUIDs, so a child name that
                        // is not a GUID string makes the Guid constructor throw.
                        Guid mosType = new Guid( rootPair.Key );
                        if ( mosType == auditedSystemType )
                        {
                            // A match requires both the name and type check and a legacy child
                            // named by the audited-system GUID. The first such node is returned.
                            return pair.Value;
                        }
                    }
                }
            }
            // Reached only when no child passes both checks, so the result is null.
            return resultNode;
        }

        public static Guid GetMoGuidByNameFromLegacy( string name )
        {
            // Starts from a new random GUID, which is what callers get back when no legacy entry
            // carries the name.
            Guid moGUID = System.Guid.NewGuid();
            IConfigServer configServer = ConfigServerFactory.GetInstance();
            ConfigurationManager configManager = new ConfigurationManager( configServer );
            using ( IACNode managedObjects = configManager.GetLegacyManagedObjectsNode() )
            {
                foreach ( KeyValuePair<string, IACNode> mo
                    in managedObjects.GetChildrenDict() )
                {
                    // Only legacy entries with a License child that holds a ManagedObject child
                    // are considered. Entries without either are skipped.
                    using ( IACNode licNode = mo.Value.CheckChildByName( "License" ) )
                    {
                        if ( null != licNode )
                        {
                            using ( IACNode liclicManagedObject = licNode.CheckChildByName( "ManagedObject" ) )
                            {
                                // The name comes from the ManagedObject node under License,
                                // compared case-insensitively, with an empty-string default for a
                                // missing name.
                                if ( liclicManagedObject != null && liclicManagedObject.GetAttributeString( c.NAME_ATTR, string.Empty ).Equals( name, StringComparison.OrdinalIgnoreCase ) )
                                {
                                    // The legacy entry's key is parsed as the managed object's
                                    // GUID. The break leaves the loop, and both using blocks still
                                    // dispose their nodes.
                                    moGUID = new Guid( mo.Key );
                                    break ;
                                }
                            }
                        }
                    }
                }
            }

            return moGUID;
        }
    }
}
