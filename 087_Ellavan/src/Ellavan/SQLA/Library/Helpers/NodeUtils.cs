/*
 * Finds a child node by name under a parent, adding it if absent. The out flag tells whether it
 * was added.
 */
using Ellavan.AuditCore;

namespace Ellavan.SQLA.Library.Helpers
{
  public static class NodeUtils
  {
    /// <summary>
    /// Drops the created flag for callers that don't need it.
    /// </summary>
    public static IACNode GetOrCreateChildNode(IACNode parentNode, string nodeName) => NodeUtils.GetOrCreateChildNode(parentNode, nodeName, out bool _);

    public static IACNode GetOrCreateChildNode(
      IACNode parentNode,
      string nodeName,
      out bool created)
    {
      created = false;
      IACNode iacNode = parentNode.CheckChildByName(nodeName);
      if (iacNode == null)
      {
        iacNode = parentNode.AddChild(nodeName);
        created = true;
      }
      return iacNode;
    }
  }
}
