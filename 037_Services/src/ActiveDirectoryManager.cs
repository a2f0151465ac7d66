using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Runtime.InteropServices;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API.Queries;
using Ellavan.ALE.Services.API.Queries.Common;
using Ellavan.ALE.Services.ActiveDirectory.Queries;

/// <summary>
/// Opens directory connections and contexts, using the current user's identity when the credentials
/// say so and explicit credentials otherwise.
/// </summary>
internal sealed class ActiveDirectoryManager : IActiveDirectoryManager, IPrincipalContextProvider
{
    public IQuery<IQueryObject> Query(string ldapPath, Credentials credentials)
    {
        return Query(ldapPath, credentials, QueryScope.Subtree);
    }

    public IQuery<IQueryObject> Query(string ldapPath, Credentials credentials, QueryScope queryScope)
    {
        // An empty property list leaves the searcher's default set of properties to load in place.
        return Query(ldapPath, credentials, new string[] { }, queryScope);
    }

    public IQuery<IQueryObject> Query(string ldapPath, Credentials credentials, IEnumerable<string> propertiesToLoad)
    {
        return Query(ldapPath, credentials, propertiesToLoad, QueryScope.Subtree);
    }
    
    public IQuery<IQueryObject> Query(string ldapPath, Credentials credentials, IEnumerable<string> propertiesToLoad, QueryScope queryScope)
    {
        // The entry is handed to the returned query together with the searcher, so disposing the
        // query is the caller's responsibility.
        DirectoryEntry entry = GetDirectoryEntry(ldapPath, credentials);
        DirectorySearcher searcher = GetDirectorySearcher(propertiesToLoad, queryScope, entry);
        return new ActiveDirectoryQuery(entry, searcher);            
    }
    
    public PrincipalContext GetPrincipalContext()
    {
        try
        {
            // Binding to the current domain can fail when no controller is reachable; that is
            // reported as a service error.
            return new PrincipalContext(ContextType.Domain);
        }
        catch (PrincipalServerDownException ex)
        {
            throw new ServiceException(ErrorMessages.GetResourceString38(), ex);
        }
    }

    public PrincipalContext GetPrincipalContext(string domainName)
    {
        try
        {
            return new PrincipalContext(ContextType.Domain, domainName);
        }
        catch (PrincipalServerDownException ex)
        {
            throw new ServiceException(ErrorMessages.GetResourceString38(), ex);
        }
    }

    public PrincipalContext CreatePrincipalContext(string domainName, Credentials credentials)
    {
        // The current user's identity is used without a password rather than passing stored
        // credentials.
        if (credentials.User.IsCurrent)
            return GetPrincipalContext(domainName);
        return CreatePrincipalContext(domainName, credentials.User.NTAccount.Value, credentials.Password);
    }

    public PrincipalContext CreatePrincipalContext(string domainName, string userName, string password)
    {
        try
        {
            return new PrincipalContext(ContextType.Domain, domainName, userName, password);
        }
        catch (PrincipalServerDownException ex)
        {
            throw new ServiceException(ErrorMessages.GetResourceString45().AsFormat(domainName), ex);
        }
    }

    public DirectoryContext GetDirectoryContext(string domainName, Credentials credentials, DirectoryContextType contextType)
    {
        if (credentials.User.IsCurrent)
            return new DirectoryContext(contextType, domainName);
        return new DirectoryContext(contextType, domainName, credentials.User.NTAccount.Value, credentials.Password);
    }

    public SettingsHolder GetServerInfo(string domainName, Credentials credentials)
    {
        Logger.Debug("Getting Active Directory domain information for domain '" + domainName);
        var domainInfo = new SettingsHolder();
        try
        {
            // RootDSE is read as a single object; ExecuteForOne may return null, which is not
            // handled here.
            using (IQuery<IQueryObject> domainQuery = Query("LDAP://" + domainName + "/RootDSE", credentials))
            {
                IQueryObject infoObject = domainQuery.ExecuteForOne();
                // Missing attributes are stored as empty strings so the holder never contains null
                // values.
                domainInfo.SetFirstValue(infoObject.GetValue<string>("defaultNamingContext") ?? string.Empty);
                domainInfo.SetFourthValue(infoObject.GetValue<string>("dnsHostName") ?? string.Empty);
                domainInfo.SetSecondValue(infoObject.GetValue<string>("domainFunctionality") ?? string.Empty);
                domainInfo.SetThirdValue(infoObject.GetValue<string>("forestFunctionality") ?? string.Empty);
                domainInfo.SetFifthValue(infoObject.GetValue<string>("rootDomainNamingContext") ?? string.Empty);
            }
            return domainInfo;
        }
        catch (COMException ex)
        {
            // Only COM errors from binding or search are wrapped; other exceptions pass through
            // unchanged.
            throw new ServiceException(ErrorMessages.GetResourceString45().AsFormat(domainName), ex);
        }
    }

    public Guid GetObjectGuid(string domain, string subpath, Credentials credentials)
    {
        string domainPath = @"LDAP://" + domain + StringDecoder.GetString(1751749714) + subpath;
        // Reading Guid binds to the directory, so connection or credential errors surface here;
        // the entry is not disposed.
        return GetDirectoryEntry(domainPath, credentials).Guid;
    }

    private static DirectoryEntry GetDirectoryEntry(string path, Credentials credentials)
    {
        Logger.Debug("Preparing connection with '" + path);
        // Secure authentication with null user and password binds as the current process identity.
        if (credentials.User.IsCurrent)
            return new DirectoryEntry(path, null, null, AuthenticationTypes.Secure);
        return new DirectoryEntry(path, credentials.User.NTAccount.Value, credentials.Password, AuthenticationTypes.Secure);
    }

    private static DirectorySearcher GetDirectorySearcher(IEnumerable<string> propertiesToLoad, QueryScope queryScope, DirectoryEntry directoryEntry)
    {
        var searcher = new DirectorySearcher(directoryEntry)
        {
            SearchScope = (SearchScope)queryScope
        };
        propertiesToLoad.ForEach(r => searcher.PropertiesToLoad.Add(r));
        return searcher;
    }
}
