using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using Ellavan.AuditCore.ReportServerTool.ReportService2010;

[DebuggerStepThrough]
[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public sealed class ExtensionsCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal ExtensionsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public Extension[] GetExtensions()
    {
        base.RaiseExceptionIfNecessary();
        return (Extension[])results[0];
    }
}
