using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

[DebuggerStepThrough]
[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public sealed class ChildNamesCompletedEventArgs2 : AsyncCompletedEventArgs
{
    private object[] results;

    internal ChildNamesCompletedEventArgs2(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public string[] GetChildNames()
    {
        base.RaiseExceptionIfNecessary();
        return (string[])results[0];
    }
}
