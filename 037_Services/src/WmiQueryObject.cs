/*
 * Reads one property from a WMI object, converts it to the requested type and logs each non-null
 * result.
 */
using System;
using System.Collections;
using System.Linq;
using System.Management;

using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API.Queries.Common;

internal sealed class WmiQueryObject : IQueryObject
{
    private readonly string _query;
    private readonly ManagementBaseObject _managementObject;

    public WmiQueryObject(string query, ManagementBaseObject managementObject)
    {
        _query = query;
        _managementObject = managementObject;
    }

    /// <summary>
    /// DateTime values are parsed from the trimmed DMTF text by ManagementDateTimeConverter, and
    /// every other type goes through Convert.ChangeType. Any SystemException during lookup or
    /// conversion, such as an unknown property or a null converted to a value type, is rethrown as
    /// ServiceException naming the property and _query.
    /// </summary>
    public T GetValue<T>(string propertyName)
    {
        var result = default(T);

        var type = typeof(T);

        try
        {
            var value = _managementObject[propertyName];

            object resultValue = value;

            if (type == typeof(DateTime))
            {
                result = (T)(object)ManagementDateTimeConverter.ToDateTime(resultValue.ToString().Trim());
            }
            else
            {
                result = (T)Convert.ChangeType(resultValue, type);
            }
        }
        catch (SystemException ex)
        {
            throw new ServiceException(ErrorMessages.GetResourceString17().AsFormat(StringDecoder.GetString(1751757758), propertyName, _query), ex);
        }

        // A null result is returned without logging. Arrays are logged with their elements joined,
        // and other values through a format string.
        if (result != null)
        {
            if (type.IsArray)
            {
                var stringValues = ((IEnumerable)(object)result).Cast<object>().Select(row => row.ToString());
                var aggregatedStringValues = string.Join(StringDecoder.GetString(1751746604), stringValues);

                Logger.Debug(StringDecoder.GetString(1751757748) + propertyName + StringDecoder.GetString(1751746342) + aggregatedStringValues + StringDecoder.GetString(1751746318));
            }
            else
            {
                Logger.Debug(string.Format(StringDecoder.GetString(1751757727), propertyName, result));
            }
        }

        return result;
    }
}
