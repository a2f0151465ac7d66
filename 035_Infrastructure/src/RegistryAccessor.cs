/*
 * Splits a path such as HKEY_CURRENT_USER\Software\A into a hive root and a relative path, then
 * opens, tests or creates that key and wraps it together with its hive. Every path-based member
 * starts with GetHiveRoot, and the static roots it returns are never disposed here.
 */
using Ellavan.ALE.Infrastructure.API.Registry;
using Ellavan.ALE.Infrastructure.API.Helpers;
using System;
using System.IO;
using System.Security;
using Microsoft.Win32;

internal sealed class RegistryAccessor : IRegistry
{
    public IRegistryKey GetKey(string pathKey, bool readOnly)
    {
        RegistryHive hive;
        string keypath;
        var rootKey = GetHiveRoot(pathKey, out hive, out keypath);
        var key = GetSubKey(rootKey, keypath, readOnly);

        return new RegistryKeyWrapper(hive, key);
    }

    public IRegistryKey GetLocalMachineKey()
    {
        return new RegistryKeyWrapper(RegistryHive.LocalMachine, Registry.LocalMachine);
    }

    /// <summary>
    /// Opens the key only to test it; the using block disposes it again and also accepts a null
    /// key.
    /// </summary>
    public bool IsKeyExists(string pathKey)
    {
        using (var key = GetSubKey(GetHiveRoot(pathKey, out _, out string keypath), keypath))
        {
            return key != null;
        }
    }

    public IRegistryKey CreateKey(string pathKey)
    {
        if (IsKeyExists(pathKey))
        {
            throw new ArgumentException("Key " + pathKey + " exists.");
        }

        var rootKey = GetHiveRoot(pathKey, out RegistryHive hive, out string keypath);

        // For Software\A\B the loop visits Software, then A, then B, and creates any missing
        // intermediate key along the way.
        var keys = keypath.Split(Path.DirectorySeparatorChar);

        var parentKey = rootKey;

        try
        {
            foreach (var keyName in keys)
            {
                const bool hasWritePermission = true;
                // Existing segments open read-only; the parent's name is saved before intermediate
                // parents (never the root) are disposed, because that name is needed to reopen
                // them.
                var subKey = parentKey.OpenSubKey(keyName, !hasWritePermission);
                var parentKeyPath = parentKey.Name;

                if (parentKey != rootKey)
                {
                    parentKey.Dispose();
                }

                if (subKey == null)
                {
                    // A read-only parent cannot create children, so it is reopened writable from
                    // the root by its name minus the root name and separator:
                    // HKEY_LOCAL_MACHINE\Software gives Software.
                    if (parentKeyPath.Length > rootKey.Name.Length)
                    {
                        var subKeyOpenPath = parentKeyPath.Substring(rootKey.Name.Length + 1);
                        parentKey = rootKey.OpenSubKey(subKeyOpenPath, hasWritePermission);
                    }
                    else
                    {
                        parentKey = rootKey;
                    }

                    subKey = parentKey.CreateSubKey(keyName);
                }

                parentKey = subKey;
            }
        }
        catch (SystemException sysException)
        {
            // Any SystemException from the walk is rethrown through Utils with a message naming
            // the full path.
            throw Utils.GetExcpetionWithCorrectMessage<SystemException>("Registry operation failed: " + pathKey, sysException);
        }

        return new RegistryKeyWrapper(hive, parentKey);
    }

    /// <summary>
    /// A SecurityException is rethrown through Utils with a message naming the key.
    /// </summary>
    private static RegistryKey GetSubKey(RegistryKey parentKey, string name, bool writable = false)
    {
        try
        {
            return parentKey.OpenSubKey(name, writable);
        }
        catch (SecurityException securityEx)
        {
            throw Utils.GetExcpetionWithCorrectMessage<SecurityException>("Not enough permissions for accessing registry key:  " + name, securityEx);
        }
    }

    /// <summary>
    /// Splits on Path.DirectorySeparatorChar, a backslash on Windows, and compares the first
    /// segment with each Registry root's Name.
    /// </summary>
    private RegistryKey GetHiveRoot(string pathKey, out RegistryHive keyHive, out string keypath)
    {
        var keys = pathKey.Split(Path.DirectorySeparatorChar);
        
        if (keys.Length == 0)
        {
            throw new ArgumentException("No registry root hive has received in key path. Try: HKEY_LOCAL_MACHINE\\key_name");
        }

        // The hive segment and its separator are cut off: HKEY_CURRENT_USER\Software\A yields
        // Software\A.
        keypath = pathKey.Substring(keys[0].Length + 1);

        if (Registry.LocalMachine.Name == keys[0])
        {
            keyHive = RegistryHive.LocalMachine;
            return Registry.LocalMachine;
        }

        if (Registry.ClassesRoot.Name == keys[0])
        {
            keyHive = RegistryHive.ClassesRoot;
            return Registry.ClassesRoot;
        }

        if (Registry.CurrentConfig.Name == keys[0])
        {
            keyHive = RegistryHive.CurrentConfig;
            return Registry.CurrentConfig;
        }

        if (Registry.CurrentUser.Name == keys[0])
        {
            keyHive = RegistryHive.CurrentUser;
            return Registry.CurrentUser;
        }

        if (Registry.Users.Name == keys[0])
        {
            keyHive = RegistryHive.Users;
            return Registry.Users;
        }

        if (Registry.PerformanceData.Name == keys[0])
        {
            keyHive = RegistryHive.PerformanceData;
            return Registry.PerformanceData;
        }

        // The comparison is exact and case-sensitive, so hkey_local_machine is rejected.
        throw new ArgumentException("No registry root hive has received in key path. Try: HKEY_LOCAL_MACHINE\\key_name");
    }
}
