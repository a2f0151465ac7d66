/*
 * Opens WMI connections and wraps them in string queries. Each Query overload passes its arguments
 * to CreateQuery, which connects a ManagementScope for the host and namespace. It then gives that
 * connected scope and the query text to a WmiQuery. Connection failures become the service's own
 * exceptions, and access denial is kept as a separate type so callers can tell it apart.
 */
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Helpers;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API.Queries;
using Ellavan.ALE.Services.API.Queries.Common;
using Ellavan.ALE.Services.API.Wmi;
using System;
using System.Management;
using AuthenticationLevel = Ellavan.ALE.Services.API.Wmi.AuthenticationLevel;

sealed class WmiManager : IWmiManager
{
    public IStringQuery<IQueryObject> Query(Computer computer, Credentials credentials, string wmiNamespace,
        string query)
    {
        // Uses the default authentication level.
        return this.Query(computer, credentials, wmiNamespace, query, AuthenticationLevel.Default);
    }

    public IStringQuery<IQueryObject> Query(Computer computer, Credentials credentials, string wmiNamespace,
        string query, AuthenticationLevel authenticationLevel)
    {
        IStringQuery<IQueryObject> result = this.CreateQuery(computer.HostName, credentials, computer.IsLocal(),
            wmiNamespace, query, authenticationLevel);

        return result;
    }

    public IStringQuery<IQueryObject> Query(string hostName, Credentials credentials, string wmiNamespace,
        string query)
    {
        // A bare host name is always treated as remote, so explicit credentials are sent unless
        // they belong to the current user.
        IStringQuery<IQueryObject> result = this.CreateQuery(hostName, credentials, false, wmiNamespace, query,
            AuthenticationLevel.Default);

        return result;
    }

    private IStringQuery<IQueryObject> CreateQuery(string hostName, Credentials credentials, bool isLocal,
        string wmiNamespace, string query, AuthenticationLevel authenticationLevel)
    {
        IStringQuery<IQueryObject> result = new WmiQuery(hostName,
            this.Connect(hostName, isLocal, credentials, wmiNamespace, authenticationLevel), query);

        return result;
    }

    private ManagementScope Connect(string hostName, bool isLocal, Credentials credentials, string wmiNamespace,
        AuthenticationLevel authenticationLevel)
    {
        ConnectionOptions connectionOptions = new ConnectionOptions();
        // A connection attempt gives up after five seconds.
        connectionOptions.Timeout = new TimeSpan(0, 0, 5);
        // The service's AuthenticationLevel is cast directly, so its numeric values must match
        // System.Management.AuthenticationLevel.
        connectionOptions.Authentication = (System.Management.AuthenticationLevel)authenticationLevel;
        // Explicit credentials are set only for remote hosts and for a user who is not the current
        // one, because WMI refuses explicit credentials on a local connection.
        if (!isLocal && (!credentials.User.IsCurrent))
        {
            connectionOptions.Username = credentials.User.NTAccount.Value;
            connectionOptions.SecurePassword = credentials.GetSecurePassword();
        }

        string path;
        checked
        {
            // The host "srv1" and the namespace "root\cimv2" give the path \\srv1\root\cimv2.
            path = @"\\" + hostName + @"\" + wmiNamespace;
            Logger.Debug("Create connection to scope: " + path);
        }

        ManagementScope managementScope = new ManagementScope(path, connectionOptions);
        try
        {
            managementScope.Connect();
            // A Connect call that returns without an error but leaves the scope unconnected is
            // still reported as a failure for this host.
            if (!managementScope.IsConnected)
            {
                ServiceException ex = new ServiceException(ErrorMessages.GetResourceString09().AsFormat(new[]
                {
                    hostName
                }));
                throw ex;
            }

            return managementScope;
        }
        catch (ManagementException ex2)
        {
            AccessIsDeniedException ex3;
            // Access denial becomes AccessIsDeniedException, and every other WMI error becomes
            // ServiceException. Both keep the ManagementException as the inner exception.
            if (ex2.ErrorCode == ManagementStatus.AccessDenied)
            {
                ex3 = new AccessIsDeniedException(ErrorMessages.GetResourceString09().AsFormat(new[]
                {
                    hostName
                }), ex2);
                throw ex3;
            }

            ServiceException ex = new ServiceException(ErrorMessages.GetResourceString09().AsFormat(new[]
            {
                hostName
            }), ex2);
            throw ex;
        }
        catch (SystemException ex4)
        {
            throw Utils.GetExcpetionWithCorrectMessage<System.Runtime.InteropServices.COMException>(
                ErrorMessages.GetResourceString09().AsFormat(new[]
                {
                    hostName
                }), ex4);
        }
    }
}
