/*
 * Holds the health-alert recipient setting on an email settings node. Read and Update only get or
 * set that node's attribute, and Save hands the node, with any attribute set by Update, to the
 * config server's Store.
 */
using EllaVan.ChangeReporterConfigurator;
using Ellavan.AuditCore;

internal sealed class EmailNotificationsRepository : IEmailNotificationsService
{
    private readonly IConfigServer configServer;
    private readonly IACNode emailSettingsNode;

    public EmailNotificationsRepository(
        INodeHandler nodeHandler, 
        IExpressionInvoker expressionInvoker, 
        IACNode rootNode, 
        IConfigServer configServer,
        IACNode emailSettingsNode)
    {
        this.configServer = configServer;
        this.emailSettingsNode = emailSettingsNode;
    }

    public EmailNotificationsSettings Read()
    {
        var settings = new EmailNotificationsSettings();
        settings.SendHealthAlertsTo = this.emailSettingsNode.GetAttributeString(ConfigStorePaths.SendHealthAlertsToAttribute);

        return settings;
    }

    public void Update(EmailNotificationsSettings settings)
    {
        this.emailSettingsNode.SetAttribute(ConfigStorePaths.SendHealthAlertsToAttribute, settings.SendHealthAlertsTo);
    }

    public void Save()
    {
        try
        {
            // default(EnumStoreMode) passes the enum's zero value as the store mode.
            this.configServer.Store(this.emailSettingsNode, default(EnumStoreMode));
        }
        catch (Hrx ex)
        {
            // Hrx failures from Store are rethrown through ConfigStoreException.Throw.
            ConfigStoreException.Throw(ex);
        }
    }
}
