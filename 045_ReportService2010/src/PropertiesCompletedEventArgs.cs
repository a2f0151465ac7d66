using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using Ellavan.AuditCore.ReportServerTool.ReportService2010;

[DebuggerStepThrough]
[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public sealed class PropertiesCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal PropertiesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public Property[] GetProperties()
    {
        base.RaiseExceptionIfNecessary();
        return (Property[])results[0];
    }
}
