/*
 * Navigates the audit configuration tree of an IConfigServer starting at /Root/Audit. The accessor
 * methods fetch nodes on first use and cache them in fields, each one building on its parent
 * accessor, so one instance keeps the first node it resolves at each level.
 * GetMoConfigurationFromNode turns a managed object node into ManagedObjectSettings, taking
 * credentials either from the node or from the common account under Data collection. The legacy
 * methods walk the AccountTarget, accounts-type and Managed Objects path, adding any child that is
 * missing on the way.
 */
using System;
using System.DirectoryServices;
using System.Text;
using IAC = Ellavan.AuditCore;


namespace Ellavan.IUT.Library
{
	public class ConfigurationManager
	{
		public ConfigurationManager(IAC.IConfigServer configServer)
		{
			this._configServer = configServer;
		}

		#region Constants

		public const string auditedSystemGuid = "1127fafa-5e4f-e3d6-05d6-ca9317c533bb";
		#endregion

		#region Properties

		private IAC.IConfigServer _configServer;

		/// <summary>
		/// Cached nodes for the accessor methods below; each is filled on first request and then
		/// reused for the life of the instance.
		/// </summary>
		private IAC.IACNode _auditNode;
		private IAC.IACNode _dataCollectionNode;
		private IAC.IACNode _smtpNode;
		private IAC.IACNode _domainsNode;
		private IAC.IACNode _domainNode;
		private IAC.IACNode _moContainerNode;
		private IAC.IACNode _moNode;

		#endregion
		#region Accessible Node

		internal IAC.IACNode GetRootNode()
		{
			if (this._auditNode == null)
				this._auditNode = this._configServer.RetrieveByPath("/Root/Audit");
			return this._auditNode;
		}

		internal IAC.IACNode GetConfigNode()
		{
			if (this._dataCollectionNode == null)
				this._dataCollectionNode = this.GetRootNode().CheckChildByName("Data collection");
			return this._dataCollectionNode;
		}

		internal IAC.IACNode GetSmtpNode()
		{
			if (this._smtpNode == null)
				this._smtpNode = this.GetConfigNode().CheckChildByName("SMTP_Settings");
			return this._smtpNode;
		}

		internal IAC.IACNode GetDomainsNode()
		{
			if (this._domainsNode == null)
				this._domainsNode = this.GetRootNode().CheckChildByName("Managed Objects");
			return this._domainsNode;
		}

		/// <summary>
		/// Caches the first domain node found; later calls return that node whatever Guid they
		/// pass. An empty Guid returns null and leaves the cache empty, so a later call can still
		/// fill it.
		/// </summary>
		internal IAC.IACNode GetDomainNode(string guidOfManagedObject)
		{
			if (this._domainNode == null)
				this._domainNode = !String.IsNullOrEmpty(guidOfManagedObject) ? this.GetDomainsNode().CheckChildByName(guidOfManagedObject) : null;
			return this._domainNode;
		}

		/// <summary>
		/// Requires the domain node to exist, since CheckChildByName is called on what
		/// GetDomainNode returns; like that method, it caches the first container node it finds.
		/// </summary>
		internal IAC.IACNode GetMoContainerNode(string guidOfManagedObject)
		{
			if (this._moContainerNode == null)
				this._moContainerNode = !String.IsNullOrEmpty(guidOfManagedObject) ? this.GetDomainNode(guidOfManagedObject).CheckChildByName("AccountTarget") : null;
			return this._moContainerNode;
		}

		internal IAC.IACNode GetMoNode(string guidOfManagedObject)
		{
			if (this._moNode == null)
				this._moNode = !String.IsNullOrEmpty(guidOfManagedObject) ? this.GetMoContainerNode(guidOfManagedObject).CheckChildByName("00000000-0000-0000-0000-000000000033") : null;
			return this._moNode;
		}

		#endregion

		#region Settings

		/// <summary>
		/// Returns null for a null node; otherwise fills NameGuid from the node's name, NameUi from
		/// its Name attribute (which must exist, as GetString is called on it directly), then the
		/// type, domain and account.
		/// </summary>
		public ManagedObjectSettings GetMoConfigurationFromNode(IAC.IACNode moNode, bool useAccountFromMoNode = false)
		{
			ManagedObjectSettings result = null;

			// Get Settings
			if (moNode != null)
			{
				result = new ManagedObjectSettings();

				// 1. Name_Guid.
				result.NameGuid = moNode.Name;

				// 2. Name_UI.
				var attrName = moNode.CheckAttribute("Name");
				result.NameUi = attrName.GetString();
				 
				// 3. MOType
				result.MoType = GetMoType(moNode);
				result.Domain = GetDomainName(moNode);

				// 4.5. User Name, Password
				IAC.IACNode accountsNode = moNode.CheckChildByName("Account_Options");
				if (accountsNode != null)
				{
					AccountInfo account = new AccountInfo();
					// When Use_Common_Account is true the credentials come from Account_Options
					// under the Data collection node; when false, from the object's own
					// Account_Options. If the flag is missing, an empty AccountInfo is still
					// attached.
					var attr = accountsNode.CheckAttribute("Use_Common_Account");
					if (attr != null)
					{
						if (attr.GetBool())
						{
							IAC.IACNode configNode = GetConfigNode();
							IAC.IACNode accountNode = configNode.GetChildByName("Account_Options");

							if (accountNode != null)
							{
								attr = accountNode.CheckAttribute("Account_Name");
								if (attr != null)
									account.UserName = attr.GetString();

								attr = accountNode.CheckAttribute("Account_Password");
								if (attr != null)
									account.Password = attr.GetString();
							}

							ConfigurationManager.ReleaseNode(configNode);
						}
						else
						{
							attr = accountsNode.CheckAttribute("Account_Name");
							if (attr != null)
								account.UserName = attr.GetString();

							attr = accountsNode.CheckAttribute("Account_Password");
							if (attr != null)
								account.Password = attr.GetString();
						}
					}
					result.AccountInfo = account;
				}

				ConfigurationManager.ReleaseNode(accountsNode);
			}
			return result;
		}

		#endregion
		#region Utilities

		/// <summary>
		/// Derives the domain part from the Name attribute: a domain returns the whole name, an OU
		/// returns the text before the first slash, e.g. "corp.local/Sales/East" gives
		/// "corp.local". Other types give an empty string.
		/// </summary>
		public static string GetDomainName(IAC.IACNode moNode)
		{
			string domainName = String.Empty;
			if (moNode != null)
			{
				var moType = ConfigurationManager.GetMoType(moNode);
				switch (moType)
				{
					case MoType.Domian:
						domainName = moNode.CheckAttribute("Name")?.GetString();
						break;

					case MoType.OU:
						domainName = moNode.CheckAttribute("Name")?.GetString();
						domainName = domainName.Split('/')[0];
						break;
				}
			}
			return domainName;
		}

		/// <summary>
		/// Maps the ManagedObject_Type Guid to MoType; a null node, a missing attribute or any
		/// other Guid gives MoType.None.
		/// </summary>
		public static MoType GetMoType(IAC.IACNode moNode)
		{
			if (moNode != null)
			{
				var typeAttr = moNode.CheckAttribute("ManagedObject_Type");
				if (typeAttr != null)
				{
					Guid typeGuid = typeAttr.GetGuid();
					if (typeGuid == moOuType)
						return MoType.OU;
					else if (typeGuid == moDomainType)
						return MoType.Domian;
				}
			}
			return MoType.None;
		}
		#endregion

		#region Legacy MO root
		public static readonly Guid moOuType = new Guid("00000000-0000-0000-0000-000000000015");
		public static readonly Guid moDomainType = new Guid("00000000-0000-0000-0000-000000000005");

		/// <summary>
		/// Walks AccountTarget, the accounts-type node, Managed Objects and then the object's key
		/// in "B" format (the Guid in braces), adding each missing level. If Account_Options is
		/// absent it is added with its type and empty Account_Name and Account_Password attributes,
		/// so callers always get a node to read or write.
		/// </summary>
		public IAC.IACNode GetLegacyMOAccountNode(Guid moGuid)
		{
			var auditNode = this._configServer.RetrieveByPath(@"/Root/Audit");
			var containerNode = ConfigurationManager.CheckChildByNameAndDispose("AccountTarget", auditNode);
			var accountsTypeNode = ConfigurationManager.CheckChildByNameAndDispose("00000000-0000-0000-0000-000000000033", containerNode);
			var managedObjectsNode = ConfigurationManager.CheckChildByNameAndDispose("Managed Objects", accountsTypeNode);
			var accountsNode = ConfigurationManager.CheckChildByNameAndDispose(moGuid.ToString("B"), managedObjectsNode);
			var accountTargetNode = accountsNode.CheckChildByName("Account_Options");
			if (accountTargetNode == null)
			{
				accountTargetNode = accountsNode.AddChild("Account_Options");
				accountTargetNode.SetType("Account_Options");
				accountTargetNode.SetEmptyAttribute("Account_Name");
				accountTargetNode.SetEmptyAttribute("Account_Password");
			}
			return accountTargetNode;
		}

		public IAC.IACNode GetLegacyManagedObjectsNode()
		{
			var auditNode = this._configServer.RetrieveByPath(@"/Root/Audit");
			var containerNode = ConfigurationManager.CheckChildByNameAndDispose("AccountTarget", auditNode);
			var accountsTypeNode = ConfigurationManager.CheckChildByNameAndDispose("00000000-0000-0000-0000-000000000033", containerNode);
			// Same walk as GetLegacyMOAccountNode, stopping at the Managed Objects level and
			// creating missing levels on the way.
			return ConfigurationManager.CheckChildByNameAndDispose("Managed Objects", accountsTypeNode);
		}

		public IAC.IACNode GetLegacyMONode(Guid moGuid)
		{
			return _configServer.RetrieveByPath(@"/Root/Audit/Properties/Managed Objects" +
				string.Format(@"/Managed Objects/{0}/{1}", "00000000-0000-0000-0000-000000000033", "Managed Objects", moGuid));
		}

		public IAC.IACNode GetCollectorSettingsNode()
		{
			return _configServer.RetrieveByPath(@"/Root/Audit/Data collection");
		}

		/// <summary>
		/// Disposes a node, tolerating null so callers can release the result of a Check lookup
		/// without testing it.
		/// </summary>
		internal static void ReleaseNode(IAC.IACNode node)
		{
			if (node != null)
			{
				node.Dispose();
			}
		}
		/// <summary>
		/// Returns the named child if present, otherwise adds it under node and returns the new
		/// child; node must not be null.
		/// </summary>
		private static IAC.IACNode CheckChildByNameAndDispose(string name, IAC.IACNode node)
		{
			IAC.IACNode child = node.CheckChildByName(name);
			if (child != null)
				return child;
			else
			{
				child = node.AddChild(name);
				return child;
			}
		}
		#endregion

	}
}
