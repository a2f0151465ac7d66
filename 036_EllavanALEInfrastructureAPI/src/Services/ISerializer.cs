/*
 * Converts objects to strings and back, by generic type or by a runtime Type.
 */
namespace Ellavan.ALE.Infrastructure.API.Services
{
    public interface ISerializer
    {
        string Serialize(object data);

        T Deserialize<T>(string message);

        object Deserialize(string message, System.Type type);
    }
}
