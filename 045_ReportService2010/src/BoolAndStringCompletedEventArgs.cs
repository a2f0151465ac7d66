using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

[DebuggerStepThrough]
[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public sealed class BoolAndStringCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal BoolAndStringCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public bool GetSucceeded()
    {
        base.RaiseExceptionIfNecessary();
        return (bool)results[0];
    }

    public string GetName()
    {
        base.RaiseExceptionIfNecessary();
        return (string)results[1];
    }
}
