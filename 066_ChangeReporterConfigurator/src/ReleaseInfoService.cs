/*
 * Answers whether a release version exists by fetching a node by path from the config server and
 * reading a boolean attribute on it, fetching again on each call.
 */
using Ellavan.AuditCore;

internal sealed class ReleaseInfoService : EllaVan.ChangeReporterConfigurator.IReleaseInfoService
{
  private readonly IConfigServer configServer;

  public ReleaseInfoService(h first, x second, IACNode node, IConfigServer server)
  {
    this.configServer = server;
  }

  public bool HasReleaseVersion()
  {
    return this.GetReleaseNode().GetAttributeBool(bh.lu(-1910861790));
  }

  private IACNode GetReleaseNode()
  {
    return this.configServer.RetrieveByPath(bh.lu(-1910861770));
  }
}
