using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using Ellavan.AuditCore.ReportServerTool.ReportService2010;

[DebuggerStepThrough]
[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public sealed class WarningsCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal WarningsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public Warning[] GetWarnings()
    {
        base.RaiseExceptionIfNecessary();
        return (Warning[])results[0];
    }
}
