/*
 * Serialized output as a byte array plus its size, in method and property form.
 */
namespace Ellavan.AuditCore.NodeSerialization
{
    public interface IACBlob
    {
        byte[] GetData();
        uint GetSize();

        // extended properties

        uint Size { get; }
    }
}
