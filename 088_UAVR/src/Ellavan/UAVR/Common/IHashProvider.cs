/*
 * Exposes a computed hash value as a raw byte array.
 */
#nullable disable
namespace Ellavan.UAVR.Common
{
    public interface IHashProvider
    {
        byte[] Hash { get; }
    }
}
