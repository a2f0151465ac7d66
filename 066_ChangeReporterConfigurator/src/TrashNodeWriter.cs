/*
 * Moves a node into the config store's trash: reads the trash node by its fixed path, adds the
 * node as a child, passes it to the handler, then writes it back in update mode.
 */
using Ellavan.AuditCore;
using EllaVan.ChangeReporterConfigurator;

internal sealed class TrashNodeWriter
{
    private readonly IConfigServer _configServer;
    private readonly INodeHandler _nodeHandler;

    public TrashNodeWriter(
        IConfigServer configServer,
        INodeHandler nodeHandler)
    {
        _configServer = configServer;
        _nodeHandler = nodeHandler;
    }

    public void AddToTrash(IACNode managedObjectNode)
    {
        var trash = GetTrashNode();

        trash.AddChild(managedObjectNode);

        StoreNode(trash);
    }

    private IACNode GetTrashNode()
    {
        return _configServer.RetrieveByPath(BackupManagedObjectConfigStorePaths.ManagedObjectsTrashNodePath);
    }

    private void StoreNode(IACNode trash)
    {
        try
        {
            // The handler runs before the store call, so it sees the trash with the new child.
            _nodeHandler.Handle(trash);

            _configServer.Store(trash, EnumStoreMode.esmUpdate);
        }
        catch (Hrx ex)
        {
            ConfigStoreException.Throw(ex);
        }
    }
}
