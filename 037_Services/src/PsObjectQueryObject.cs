/*
 * Reads named members of a PowerShell object as typed values. GetValue looks up the member,
 * converts its value with Convert.ChangeType and logs the result. A missing member or a failed
 * conversion is reported as a ServiceException that names the member and the query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API.Queries.Common;
using System.DirectoryServices;

sealed class PsObjectQueryObject : IQueryObject
{
    private readonly string queryName;

    private readonly PSObject psObject;

    public PsObjectQueryObject(string queryName, PSObject psObject)
    {
        this.queryName = queryName;
        this.psObject = psObject;
    }

    public T GetValue<T>(string name)
    {
        T value;
        PSMemberInfo psMemberInfo;

        try
        {
            if ((psMemberInfo = this.psObject.Members[name]) == null)
            {
                throw new ServiceException(ErrorMessages.GetResourceString17().AsFormat(new object[]
                {
                    "PSMemberInfo",
                    name,
                    this.queryName
                }));
            }

            // Converting a null member value to a value type throws InvalidCastException, which
            // the catch below turns into a ServiceException.
            value = (T)Convert.ChangeType(psMemberInfo.Value, typeof(T));
        }
        catch (SystemException ce)
        {
            throw new ServiceException(ErrorMessages.GetResourceString17().AsFormat(new object[]
            {
                "PSMemberInfo",
                name,
                this.queryName
            }), ce);
        }

        bool flag = value != null;
        if (flag)
        {
            // For array types the elements are joined for the log, so {"a", "b"} logs as "[a, b]".
            bool isArray = typeof(T).IsArray;
            if (isArray)
            {
                string arg = string.Join(", ",
                    from object x in (IEnumerable)((object)value)
                    select x.ToString());
                Logger.Debug("Item: " + name + ", value: [" + arg + "]");
            }
            else
            {
                Logger.Debug(string.Format("Item: {0}, value: {1}", name, value));
            }
        }

        return value;
    }
}
