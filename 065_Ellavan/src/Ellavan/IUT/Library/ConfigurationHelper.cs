/*
 * Reads and writes audit configuration for managed objects (domains and OUs) held in the config
 * server's node tree. Each public method builds its own ConfigurationManager over
 * ConfigServerFactory.GetInstance(), so no node cache is shared between calls. FindMoNode matches
 * a managed object by display name and type, and GetMoSettings turns that node into settings. The
 * remaining methods read or write credentials under the legacy account root, delete a legacy node,
 * resolve a legacy object's Guid by name, and read the common SMTP and collector options,
 * disposing the nodes they retrieve.
 */
using System;
using System.DirectoryServices;
using Ellavan.AuditCore;
using PrivaLio;
using IAC = Ellavan.AuditCore;


namespace Ellavan.IUT.Library
{
	public class ConfigurationHelper
	{
		/// <summary>
		/// Scans the children of the "Managed Objects" node and keeps one whose Name matches
		/// displayName ignoring case and whose ManagedObject_Type is the OU or domain type chosen
		/// by isOU. That child counts only if its AccountTarget container holds a child keyed by
		/// the accounts-type Guid; the first such child is returned, otherwise null.
		/// </summary>
		internal static IACNode FindMoNode(ConfigurationManager manager, string displayName, bool isOU)
		{
			IACNode result = null;

			var parentTypeId = isOU ? ConfigurationManager.moOuType : ConfigurationManager.moDomainType;
			var parentAccountsTypeId = new Guid("00000000-0000-0000-0000-000000000033");

			foreach (var child in manager.GetDomainsNode().ChildrenDict)
			{
				if (child.Value.GetAttributeString("Name").Equals(displayName, StringComparison.OrdinalIgnoreCase) &&
				    child.Value.GetAttributeGuid("ManagedObject_Type") == parentTypeId)
				{
					foreach (var resultChild in manager.GetMoContainerNode(child.Key).ChildrenDict)
					{
						// Each container child key must parse as a Guid string, or the Guid
						// constructor throws FormatException.
						Guid typeGuid = new Guid(resultChild.Key);
						if (typeGuid.Equals(parentAccountsTypeId))
						{
							return child.Value;
						}
					}
				}
			}

			return result;
		}

		public static ManagedObjectSettings GetMoSettings(string moDisplayName, bool isOU)
		{
			ManagedObjectSettings mo = null;

			ConfigurationManager conf = new ConfigurationManager(ConfigServerFactory.GetInstance());
			var parentNode = FindMoNode(conf, moDisplayName, isOU);
			// With no matching node the result stays null rather than an empty settings object.
			if (parentNode != null)
				mo = (ManagedObjectSettings)conf.GetMoConfigurationFromNode(parentNode, false);
			return mo;
		}

		public static void SaveCredentialsToLegacyRoot(Guid moGuid, string userName, string password)
		{
			IConfigServer configServer = IAC.ConfigServerFactory.GetInstance();
			ConfigurationManager conf = new ConfigurationManager(configServer);
			// GetLegacyMOAccountNode adds any missing level of the legacy path, so an
			// Account_Options node with empty attributes exists before the values are set.
			using (IACNode accountsNode = conf.GetLegacyMOAccountNode(moGuid))
			{
				accountsNode.SetAttribute("Account_Name", userName);
				accountsNode.SetAttribute("Account_Password", password);
				// esmOverride stores the whole node back, replacing the stored name and password.
				configServer.Store(accountsNode, Ellavan.AuditCore.EnumStoreMode.esmOverride);
			}
		}

		public static AccountInfo GetCredentialsFromLegacyRoot(Guid moGuid)
		{
			var result = new AccountInfo();

			ConfigurationManager conf = new ConfigurationManager(ConfigServerFactory.GetInstance());
			// Both attributes come back from the Account_Options node, which is created with empty
			// attributes when missing, so new objects yield the node's empty values rather than an
			// exception.
			using (IACNode accountsNode = conf.GetLegacyMOAccountNode(moGuid))
			{
				result.UserName = accountsNode.GetAttributeString("Account_Name");
				result.Password = accountsNode.GetAttributeString("Account_Password");
			}
			return result;
		}

		public static void RemoveLegacyMONode(Guid moGuid)
		{
			IConfigServer configServer = IAC.ConfigServerFactory.GetInstance();
			ConfigurationManager conf = new ConfigurationManager(configServer);
			using (IACNode legacyMONode = conf.GetLegacyMONode(moGuid))
			{
				// A missing legacy node is skipped, so removing an unknown Guid does nothing.
				if (legacyMONode != null)
					configServer.DeleteByPath(legacyMONode.Path);
			}
		}

		public static ISMTPSettings GetCommonSMTPSettings()
		{
			string strHost;

			ISMTPSettings result = null;
			ConfigurationManager conf = new ConfigurationManager(ConfigServerFactory.GetInstance());
			using (IACNode smtpNode = conf.GetSmtpNode())
			{
				// The null-conditional leaves strHost null when there is no SMTP node, which the
				// empty check below treats the same as a blank host.
				strHost = smtpNode?.GetAttributeString("SMTP_Host", String.Empty);
				if (String.IsNullOrEmpty(strHost))
					return null;

				// The remaining attributes are read only once a host is known; only the account
				// name and password get an explicit empty-string default.
				result = new SMTPSettings
				{
					SmtpServer = strHost,
					SmtpPort = smtpNode.GetAttributeInt32("SMTP_Port"),
					SmtpUserFrom = smtpNode.GetAttributeString("SMTP_UserFrom"),
					SmtpAuth = smtpNode.GetAttributeBool("SMTP_Authentication"),
					SmtpUseSSL = smtpNode.GetAttributeBool("SMTP_SSLStatus"),
					UseSSLImplicit = smtpNode.GetAttributeBool("SMTP_UseSSLImplicit"),

					SmtpUserName = smtpNode.GetAttributeString("Account_Name", string.Empty),
					SmtpPass = smtpNode.GetAttributeString("Account_Password", string.Empty)
				};
			}
			return result;
		}

		/// <summary>
		/// Walks each child of the legacy "Managed Objects" node, looks for a ManagedObject/Name
		/// child whose Name attribute equals name ignoring case, and parses the first match's key
		/// as the Guid.
		/// </summary>
		public static Guid GetMoGuidByNameFromLegacy(string name)
		{
			// Without a match the method returns this freshly generated Guid, not Guid.Empty, so
			// callers cannot tell a missing object from the result alone.
			Guid result = Guid.NewGuid();

			ConfigurationManager conf = new ConfigurationManager(ConfigServerFactory.GetInstance());

			using (IACNode legacyRoot = conf.GetLegacyManagedObjectsNode())
			{
				foreach (var i in legacyRoot.GetChildrenDict())
				{
					using (IACNode nodeMO = i.Value.CheckChildByName("ManagedObject"))
					{
						if (nodeMO != null)
						{
							using (IACNode node = nodeMO.CheckChildByName("Name"))
							{
								// Children lacking the Name node or with a different name are
								// skipped; break stops at the first hit.
								if (node == null ||
								    !node.GetAttributeString("Name", String.Empty).Equals(name, StringComparison.OrdinalIgnoreCase))
									continue;

								result = new Guid(i.Key);
								break;
							}
						}
					}
				}
			}
			return result;
		}

		public static bool IsSigningAndSealing()
		{
			bool result;

			ConfigurationManager conf = new ConfigurationManager(ConfigServerFactory.GetInstance());
			using (IACNode node = conf.GetCollectorSettingsNode())
			{
				// Reads false when the Data collection node or its SigningAndSealing attribute is
				// absent.
				result = node?.GetAttributeBool("SigningAndSealing", false) ?? false;
			}
			return result;
		}
	}
}
