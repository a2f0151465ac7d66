/*
 * Runs a WMI query in a given management scope and yields each returned object wrapped as a
 * WmiQueryObject. The query text comes from a SqlQueryBuilder set up with the condition. Execute
 * and MoveNext both map ManagementException to AccessIsDeniedException on access denied, or to
 * ServiceException otherwise, each naming _path. The enumerator is kept so Dispose can release it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Management;

using Ellavan.ALE.Infrastructure.API;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API.Queries.Common;

internal sealed class WmiQuery : StringBasedQuery<IQueryObject>
{
    private readonly string _path;
    private readonly ManagementScope _scope;
    /// <summary>
    /// Holds the enumerator from Execute and stays null until enumeration starts.
    /// </summary>
    private IDisposable _managementObjectCollection;

    public WmiQuery(string path, ManagementScope scope, string condition)
        : base(new SqlQueryBuilder(condition))
    {
        _path = path;
        _scope = scope;
    }

    /// <summary>
    /// Because this method yields, its whole body, including the logging and the search itself,
    /// runs only when the caller first enumerates the result.
    /// </summary>
    public override IEnumerable<IQueryObject> Execute(string query)
    {
        Logger.Debug(StringDecoder.GetString(1751749663) + query);

        ManagementObjectCollection.ManagementObjectEnumerator managementObjectEnumerator;

        try
        {
            var objectQuery = new ObjectQuery(query);
            var quearyObjectSearcher = new ManagementObjectSearcher(_scope, objectQuery);
            var managementObjectCollection = quearyObjectSearcher.Get();
            managementObjectEnumerator = managementObjectCollection.GetEnumerator();
        }
        catch (ManagementException ex)
        {
            if (ex.ErrorCode == ManagementStatus.AccessDenied)
            {
                throw new AccessIsDeniedException(ErrorMessages.GetResourceString11().AsFormat(StringDecoder.GetString(1751757758), _path), ex);
            }

            throw new ServiceException(ErrorMessages.GetResourceString11().AsFormat(StringDecoder.GetString(1751757758), _path), ex);
        }

        // Stored before the loop, so Dispose can release it even if the caller stops early.
        _managementObjectCollection = managementObjectEnumerator;

        while (MoveNext(managementObjectEnumerator))
        {
            // Each object gets _path as its query text for error messages.
            yield return new WmiQueryObject(_path, managementObjectEnumerator.Current);
        }
    }

    protected override void Dispose(bool disposing)
    {
        Logger.Debug(StringDecoder.GetString(1751756921));

        if (_managementObjectCollection != null)
        {
            // A ManagementException on release is only logged, so disposal does not throw.
            try
            {
                _managementObjectCollection.Dispose();
            }
            catch (ManagementException e)
            {
                var errorMessage = string.Format(StringDecoder.GetString(1751750116), e);
                Logger.Debug(errorMessage);
            }
        }
    }

    /// <summary>
    /// Objects are pulled as the enumerator advances, so errors raised here are mapped the same way
    /// as those from the initial search.
    /// </summary>
    private bool MoveNext(IEnumerator enumerator)
    {
        bool result;
        try
        {
            result = enumerator.MoveNext();
        }
        catch (ManagementException ex)
        {
            if (ex.ErrorCode == ManagementStatus.AccessDenied)
            {
                throw new AccessIsDeniedException(ErrorMessages.GetResourceString11().AsFormat(StringDecoder.GetString(1751757758), _path), ex);
            }

            throw new ServiceException(ErrorMessages.GetResourceString11().AsFormat(StringDecoder.GetString(1751757758), _path), ex);
        }

        return result;
    }
}
