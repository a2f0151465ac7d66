/*
 * Supplies directory access objects. Principal contexts can be fetched by default or by name, or
 * created from credentials or from an explicit user name and password. It also provides typed
 * directory contexts, the server settings for a name, and an object's GUID found by name.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using Ellavan.ALE.DomainModel.Security;

internal interface IPrincipalContextProvider
{
    PrincipalContext GetPrincipalContext();

    PrincipalContext GetPrincipalContext(string name);

    PrincipalContext CreatePrincipalContext(string name, Credentials credentials);

    PrincipalContext CreatePrincipalContext(string name, string userName, string password);

    DirectoryContext GetDirectoryContext(string name, Credentials credentials, DirectoryContextType contextType);

    SettingsHolder GetServerInfo(string name, Credentials credentials);

    Guid GetObjectGuid(string name, string objectName, Credentials credentials);
}
