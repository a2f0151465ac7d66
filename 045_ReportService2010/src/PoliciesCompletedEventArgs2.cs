using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using Ellavan.AuditCore.ReportServerTool.ReportService2010;

[DebuggerStepThrough]
[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public sealed class PoliciesCompletedEventArgs2 : AsyncCompletedEventArgs
{
    private object[] results;

    internal PoliciesCompletedEventArgs2(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public Policy[] GetPolicies()
    {
        base.RaiseExceptionIfNecessary();
        return (Policy[])results[0];
    }

    public bool GetIsInherited()
    {
        base.RaiseExceptionIfNecessary();
        return (bool)results[1];
    }
}
