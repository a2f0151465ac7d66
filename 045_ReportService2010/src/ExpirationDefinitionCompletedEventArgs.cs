using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using Ellavan.AuditCore.ReportServerTool.ReportService2010;

[DebuggerStepThrough]
[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public sealed class ExpirationDefinitionCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal ExpirationDefinitionCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public bool GetSucceeded()
    {
        base.RaiseExceptionIfNecessary();
        return (bool)results[0];
    }

    public ExpirationDefinition GetExpirationDefinition()
    {
        base.RaiseExceptionIfNecessary();
        return (ExpirationDefinition)results[1];
    }
}
