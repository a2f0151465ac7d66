/*
 * Opens, checks and creates registry keys by path, handing each one back as a disposable
 * IRegistryKey.
 */
namespace Ellavan.ALE.Infrastructure.API.Registry
{
    public interface IRegistry
    {
        IRegistryKey GetLocalMachineKey();

        IRegistryKey GetKey(string path, bool writable);

        bool IsKeyExists(string keyPath);

        IRegistryKey CreateKey(string keyPath);
    }
}
