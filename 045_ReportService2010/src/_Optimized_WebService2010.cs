/// <remarks/>
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
public sealed class StringArrayCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    private object[] results;

    internal StringArrayCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState)
    {
        this.results = results;
    }

    /// <remarks/>
    public string[] GetResult()
    {
        this.RaiseExceptionIfNecessary();
        return ((string[])(this.results[0]));
    }
}

/// <remarks/>
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
public sealed class ByteArrayCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    private object[] results;

    internal ByteArrayCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState)
    {
        this.results = results;
    }

    /// <remarks/>
    public byte[] GetBytes()
    {
        this.RaiseExceptionIfNecessary();
        return ((byte[])(this.results[0]));
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public sealed class StringWarningsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    private object[] results;

    internal StringWarningsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState)
    {
        this.results = results;
    }

    /// <remarks/>
    public string GetText()
    {
        this.RaiseExceptionIfNecessary();
        return ((string)(this.results[0]));
    }

    /// <remarks/>
    public Ellavan.AuditCore.ReportServerTool.ReportService2010.Warning[] GetWarnings()
    {
        this.RaiseExceptionIfNecessary();
        return ((Ellavan.AuditCore.ReportServerTool.ReportService2010.Warning[])(this.results[1]));
    }
}

/// <remarks/>
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
public sealed class DataSetDefinitionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    private object[] results;

    internal DataSetDefinitionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState)
    {
        this.results = results;
    }

    /// <remarks/>
    public Ellavan.AuditCore.ReportServerTool.ReportService2010.DataSetDefinition GetDefinition()
    {
        this.RaiseExceptionIfNecessary();
        return ((Ellavan.AuditCore.ReportServerTool.ReportService2010.DataSetDefinition)(this.results[0]));
    }

    /// <remarks/>
    public bool GetSuccess()
    {
        this.RaiseExceptionIfNecessary();
        return ((bool)(this.results[1]));
    }

    /// <remarks/>
    public string[] GetNames()
    {
        this.RaiseExceptionIfNecessary();
        return ((string[])(this.results[2]));
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public sealed class JobsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    private object[] results;

    internal JobsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState)
    {
        this.results = results;
    }

    /// <remarks/>
    public Ellavan.AuditCore.ReportServerTool.ReportService2010.Job[] GetJobs()
    {
        this.RaiseExceptionIfNecessary();
        return ((Ellavan.AuditCore.ReportServerTool.ReportService2010.Job[])(this.results[0]));
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public sealed class ChildNamesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    private object[] results;

    internal ChildNamesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState)
    {
        this.results = results;
    }

    /// <remarks/>
    public string[] GetNames()
    {
        this.RaiseExceptionIfNecessary();
        return ((string[])(this.results[0]));
    }
}

/// <remarks/>
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
public sealed class NamesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    private object[] results;

    internal NamesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState)
    {
        this.results = results;
    }

    /// <remarks/>
    public string[] GetNames()
    {
        this.RaiseExceptionIfNecessary();
        return ((string[])(this.results[0]));
    }
}

/// <remarks/>
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
public sealed class PoliciesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    private object[] results;

    internal PoliciesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState)
    {
        this.results = results;
    }

    /// <remarks/>
    public Ellavan.AuditCore.ReportServerTool.ReportService2010.Policy[] GetPolicies()
    {
        this.RaiseExceptionIfNecessary();
        return ((Ellavan.AuditCore.ReportServerTool.ReportService2010.Policy[])(this.results[0]));
    }

    /// <remarks/>
    public bool GetSuccess()
    {
        this.RaiseExceptionIfNecessary();
        return ((bool)(this.results[1]));
    }
}

/// <remarks/>
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
public sealed class DrillthroughReportsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    private object[] results;

    internal DrillthroughReportsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState)
    {
        this.results = results;
    }

    /// <remarks/>
    public Ellavan.AuditCore.ReportServerTool.ReportService2010.ModelDrillthroughReport[] GetReports()
    {
        this.RaiseExceptionIfNecessary();
        return ((Ellavan.AuditCore.ReportServerTool.ReportService2010.ModelDrillthroughReport[])(this.results[0]));
    }
}

/// <remarks/>
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
public sealed class CatalogItemCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    private object[] results;

    internal CatalogItemCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState)
    {
        this.results = results;
    }

    /// <remarks/>
    public Ellavan.AuditCore.ReportServerTool.ReportService2010.CatalogItem GetCatalogItem()
    {
        this.RaiseExceptionIfNecessary();
        return ((Ellavan.AuditCore.ReportServerTool.ReportService2010.CatalogItem)(this.results[0]));
    }
}

/// <remarks/>
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
public sealed class CatalogItemsCompletedEventArgs2 : System.ComponentModel.AsyncCompletedEventArgs
{
    private object[] results;

    internal CatalogItemsCompletedEventArgs2(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState)
    {
        this.results = results;
    }

    /// <remarks/>
    public Ellavan.AuditCore.ReportServerTool.ReportService2010.CatalogItem[] GetCatalogItems()
    {
        this.RaiseExceptionIfNecessary();
        return ((Ellavan.AuditCore.ReportServerTool.ReportService2010.CatalogItem[])(this.results[0]));
    }
}
