/*
 * Wraps Active Directory access in interfaces so the rest of the program can open domains,
 * forests, global catalogs and raw paths, and run LDAP searches through them. IDirectoryLocator is
 * the entry point that turns a path, a domain name or a Domain, GlobalCatalog or Forest object
 * into a connection. An IDirectorySource is a domain-level connection that can reach its forest
 * context and its global catalog connections.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using MembershipTracker.AD;

internal interface INamedObject
{
    string GetName();
}

internal interface IDomainContext : IDisposable, INamedObject
{
    IList<IGlobalCatalogConnection> GetConnections();
}

internal interface IDirectoryLocator
{
    IDirectoryConnection OpenDirectory(string path);

    IDirectorySource OpenDomainByName(string domainName);

    IDirectorySource OpenDomain(Domain domain);

    IGlobalCatalogConnection OpenGlobalCatalog(GlobalCatalog globalCatalog);

    IDomainContext OpenForest(Forest forest);
}

internal interface ISearchResult
{
    /// <summary>
    /// Returns the connection that produced this result, so further queries can be sent through the
    /// same connection.
    /// </summary>
    IDirectoryConnection GetConnection();

    IADProperties GetProperties();
}

internal interface IDirectorySource : IDirectoryConnection, IDisposable, INamedObject
{
    IDomainContext GetForestContext();

    IList<IGlobalCatalogConnection> GetConnections();

    SecurityIdentity GetSearchRoot();

    string GetDomainPath();
}

internal interface IDirectoryConnection : IDisposable, INamedObject
{
    IADProperties GetProperties();

    /// <summary>
    /// scope is the System.DirectoryServices SearchScope (base, one level or subtree), and
    /// propertiesToLoad limits which attributes each result carries.
    /// </summary>
    IEnumerable<ISearchResult> Search(string filter, string[] propertiesToLoad, SearchScope scope);

    ISearchResult FindObject(string filter, string[] propertiesToLoad);

    ISearchResult FindObject(string filter, string[] propertiesToLoad, SearchScope scope);

    void SetPropertiesToLoad(string[] propertiesToLoad);

    void Close();
}

internal interface IGlobalCatalogConnection : IDirectoryConnection, IDisposable, INamedObject
{
    string GetHostName();
}
