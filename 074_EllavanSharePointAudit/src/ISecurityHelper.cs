/*
 * Runs code with elevated SharePoint privileges, in a void form and in a form that returns a
 * result, each given a logger.
 */
using System;
using Common.Logging;
using Microsoft.SharePoint;

namespace Ellavan.SharePoint.Audit
{
    internal interface ISecurityHelper
    {
        void RunWithElevatedPrivileges(SPSecurity.CodeToRunElevated secureCode, ILog logger);
        TResult RunWithElevatedPrivileges<TResult>(Func<TResult> secureCode, ILog logger);
    }
}
