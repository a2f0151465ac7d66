/*
 * Reads and writes the audit archive account settings, which are split across two configuration
 * nodes. The account name and password sit on a node fetched from the config server when the
 * object is built, and the custom-account flag sits on the settings node passed in. Update sets
 * attributes on both nodes, and Save then stores both nodes through the config server.
 */
using Ellavan.AuditCore;
using EllaVan.ChangeReporterConfigurator;

internal sealed class AuditArchiveAccountStore : IAuditArchiveAccountService
{
    private readonly IConfigServer configServer;

    private readonly IACNode csSettingsNode;

    private readonly IACNode csRootLevel;

    public AuditArchiveAccountStore(IConfigServer configServer, IACNode csSettingsNode)
    {
        this.configServer = configServer;
        this.csSettingsNode = csSettingsNode;
        // Fetched once here, so Read, Update and Save all work on this same node object.
        this.csRootLevel = this.GetCSSettingsNode();
    }

    public AuditArchiveAccount Read()
    {
        AuditArchiveAccount result = new AuditArchiveAccount();
        result.AccountName = this.csRootLevel.GetAttributeString(AuditArchiveAccountConfigStorePaths.AccountNameAttribute);
        result.AccountPassword = this.csRootLevel.GetAttributeString(AuditArchiveAccountConfigStorePaths.AccountPasswordAttribute);
        // Unlike the name and password, the flag comes from the settings node given to the
        // constructor.
        result.UseCustomAccount = this.csSettingsNode.GetAttributeBool(AuditArchiveAccountConfigStorePaths.AccountUseCustomAttribute);

        return result;
    }

    public void Update(AuditArchiveAccount accountData)
    {
        this.csRootLevel.SetAttribute(AuditArchiveAccountConfigStorePaths.AccountNameAttribute, accountData.AccountName);
        this.csRootLevel.SetAttribute(AuditArchiveAccountConfigStorePaths.AccountPasswordAttribute, accountData.AccountPassword);

        this.csSettingsNode.SetAttribute(AuditArchiveAccountConfigStorePaths.AccountUseCustomAttribute, accountData.UseCustomAccount);
    }

    private IACNode GetCSSettingsNode()
    {
        return this.configServer.RetrieveByPath(AuditArchiveAccountConfigStorePaths.AccountNodePath);
    }

    public void Save()
    {
        try
        {
            // Save to CS DB using AC API
            // Save the data from Audit Configuration DataStore into the Configuration Storage
            this.configServer.Store(this.csRootLevel, EnumStoreMode.esmUpdate);
            // The root-level node is stored first; if that store throws Hrx, the settings node is
            // not stored.
            this.configServer.Store(this.csSettingsNode, EnumStoreMode.esmUpdate);

        }
        catch (Hrx ex)
        {
            // Only Hrx failures are turned into a ConfigStoreException here; other exception types
            // pass through unchanged.
            ConfigStoreException.Throw(ex);
        }
    }
}
