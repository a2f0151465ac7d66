/*
 * Represents one registry key with its location, typed value reads and writes, and modification
 * date; callers must dispose it.
 */
using System;
using Microsoft.Win32;

namespace Ellavan.ALE.Infrastructure.API.Registry
{
    public interface IRegistryKey : IDisposable
    {
        string Name { get; }

        string Path { get; }

        RegistryHive Hive { get; }

        DateTime GetModifiedDate();

        void SetValue<T>(string name, T value);

        T GetValue<T>(string name);
    }
}
