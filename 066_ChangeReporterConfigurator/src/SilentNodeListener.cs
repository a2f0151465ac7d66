/// <summary>
/// Node handler whose Handle does nothing, so any node passes through untouched.
/// </summary>
internal sealed class SilentNodeListener : INodeHandler
{
    public void Handle(Ellavan.AuditCore.IACNode trashNode)
    {
    }
}
