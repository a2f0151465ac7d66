/*
 * Reads a registry value from a computer as a string, using credentials, a key path, a value type
 * and a hive number. The longer overload also names the value and the result type.
 */
using System;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Security;

internal interface IRegistryValueReader
{
    string ReadRegistryValue(Credentials credentials, Computer computer, string keyPath, Type valueType, int hive);

    string ReadRegistryValue(Credentials credentials, Computer computer, string keyPath, Type valueType, int hive, string valueName, Type resultType);
}
