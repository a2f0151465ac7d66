/*
 * Builds Container objects from a config node tree: each child of the root node is a container
 * whose node name is parsed as its Guid Id, whose Name comes from an attribute, and whose
 * audited-systems child lists systems, each with a scope-items child whose node names are parsed
 * as Guids.
 */
using EllaVan.ChangeReporterConfigurator;
using Ellavan.AuditCore;
using System.Collections.Generic;
using System.Linq;

internal sealed class ContainerReader : IContainerService
{
    private readonly IACNode iacNode;

    public ContainerReader(IACNode iacNode)
    {
        this.iacNode = iacNode;
    }

    public IEnumerable<Container> Read()
    {
        // The Select is deferred, so child nodes are read only when the result is enumerated, and
        // again on each enumeration.
        return this.iacNode.GetChildrenDict()
            .Values.Select(iac => ReadSingleContainer(iac));
    }

    private Container ReadSingleContainer(IACNode iac)
    {
        return new Container
        {
            Id = new System.Guid(iac.GetName()),
            Name = iac.GetAttributeString(ContainerConfigStorePaths.NameAttribute),
            AuditedSystems = this.ReadAuditedSystems(iac.GetChildByName(ConfigStorePaths.AuditedSystemsRootName))
        };
    }
    private IEnumerable<AuditedSystemInfo> ReadAuditedSystems(IACNode auditedSystemsRoot)
    {
        return auditedSystemsRoot.GetChildrenDict().Values.Select(iac => this.ReadAuditedSystemNode(iac));
    }

    private AuditedSystemInfo ReadAuditedSystemNode(IACNode iac)
    {
        return new AuditedSystemInfo
        {
            Id = new System.Guid(iac.GetName()),
            ScopeItems = iac.GetChildByName(ConfigStorePaths.ScopeItemsNode).GetChildrenDict().Values.Select(scopeItem => this.ReadScopeItem(scopeItem))
        };
    }

    private System.Guid ReadScopeItem(IACNode si)
    {
        return new System.Guid(si.GetName());
    }
}
