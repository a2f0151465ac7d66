using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using Ellavan.AuditCore.ReportServerTool.ReportService2010;

[DebuggerStepThrough]
[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public sealed class DataSourceDefinitionCompletedEventArgs2 : AsyncCompletedEventArgs
{
    private object[] results;

    internal DataSourceDefinitionCompletedEventArgs2(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public string GetPath()
    {
        base.RaiseExceptionIfNecessary();
        return (string)results[0];
    }

    public ExtensionSettings GetExtensionSettings()
    {
        base.RaiseExceptionIfNecessary();
        return (ExtensionSettings)results[1];
    }

    public DataRetrievalPlan GetDataRetrievalPlan()
    {
        base.RaiseExceptionIfNecessary();
        return (DataRetrievalPlan)results[2];
    }

    public string GetModifiedBy()
    {
        base.RaiseExceptionIfNecessary();
        return (string)results[3];
    }

    public ActiveState GetActiveState()
    {
        base.RaiseExceptionIfNecessary();
        return (ActiveState)results[4];
    }

    public string GetOwner()
    {
        base.RaiseExceptionIfNecessary();
        return (string)results[5];
    }

    public string GetDescription()
    {
        base.RaiseExceptionIfNecessary();
        return (string)results[6];
    }

    public string GetScheduleName()
    {
        base.RaiseExceptionIfNecessary();
        return (string)results[7];
    }

    public ParameterValueOrFieldReference[] GetParameterReferences()
    {
        base.RaiseExceptionIfNecessary();
        return (ParameterValueOrFieldReference[])results[8];
    }
}
