/*
 * Wraps a predefined registry hive and loads a hive file under a named subkey through
 * RegistryLoader. Opening that subkey passes the loader to a LoaderKeyHandle, and this can happen
 * only once. Any other subkey name goes to the base class.
 */
using System;
using Microsoft.Win32;
using Ellavan.Registry;
using Ellavan.RegistryKey;

internal sealed class RegistryHiveHandle : RegistryKeyHandleBase
{
    private bool loaderKeyOpened;
    private readonly string loadedSubkeyName;
    private readonly RegistryLoader loader;

    /// <summary>
    /// The hive's enum value, cast to int, becomes the handle that the loader uses as the parent
    /// key.
    /// </summary>
    public RegistryHiveHandle(RegistryHive hive, string subkeyName, string filePath, bool unloadOnDispose = true) : base(new IntPtr((int)hive))
    {
        loadedSubkeyName = subkeyName;
        loader = new RegistryLoader(handle, subkeyName, filePath, true, unloadOnDispose);
    }

    public override int OpenSubkey(string name, REGSAM access, out IRegistryKey key)
    {
        if (name.Equals(loadedSubkeyName, StringComparison.OrdinalIgnoreCase))
        {
            if (loaderKeyOpened)
            {
                throw new InvalidOperationException();
            }
            int result;
            key = new LoaderKeyHandle(handle, name, access, loader, out result);
            loaderKeyOpened = true;
            return result;
        }
        return base.OpenSubkey(name, access, out key);
    }

    /// <summary>
    /// If a LoaderKeyHandle received the loader, the loader is not disposed here. The hive handle
    /// itself is never closed, and 0 is always returned.
    /// </summary>
    protected override int ReleaseHandle(nint handle)
    {
        if (!loaderKeyOpened)
        {
            loader.Dispose();
        }
        return 0;
    }
}
