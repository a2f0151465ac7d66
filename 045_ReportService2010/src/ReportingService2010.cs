#pragma warning disable 1591

using System;
using System.Web.Services;
using System.Diagnostics;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.ComponentModel;
using Ellavan.AuditCore.ReportServerTool.ReportService2010;

/// <remarks/>
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
public sealed class ListingCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    private object[] results;
    
    internal ListingCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    /// <remarks/>
    public string[] Items() {
        this.RaiseExceptionIfNecessary();
        return ((string[])(this.results[0]));
    }
    
    /// <remarks/>
    public string Path() {
        this.RaiseExceptionIfNecessary();
        return ((string)(this.results[1]));
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public sealed class ScheduleCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    private object[] results;
    
    internal ScheduleCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    /// <remarks/>
    public string Name() {
        this.RaiseExceptionIfNecessary();
        return ((string)(this.results[0]));
    }
    
    /// <remarks/>
    public ScheduleDefinitionOrReference Schedule() {
        this.RaiseExceptionIfNecessary();
        return ((ScheduleDefinitionOrReference)(this.results[1]));
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public sealed class SubscriptionsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    private object[] results;
    
    internal SubscriptionsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    /// <remarks/>
    public Subscription[] Subscriptions() {
        this.RaiseExceptionIfNecessary();
        return ((Subscription[])(this.results[0]));
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public sealed class CacheRefreshPlansCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    private object[] results;
    
    internal CacheRefreshPlansCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    /// <remarks/>
    public CacheRefreshPlan[] CacheRefreshPlans() {
        this.RaiseExceptionIfNecessary();
        return ((CacheRefreshPlan[])(this.results[0]));
    }
}

/// <remarks/>
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
public sealed class SubscriptionListCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    private object[] results;
    
    internal SubscriptionListCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    /// <remarks/>
    public Subscription[] Subscriptions() {
        this.RaiseExceptionIfNecessary();
        return ((Subscription[])(this.results[0]));
    }
}

/// <remarks/>
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
public sealed class StringArrayCompletedEventArgs2 : System.ComponentModel.AsyncCompletedEventArgs {
    private object[] results;
    
    internal StringArrayCompletedEventArgs2(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    /// <remarks/>
    public string[] Names() {
        this.RaiseExceptionIfNecessary();
        return ((string[])(this.results[0]));
    }
}

/// <remarks/>
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
public sealed class DataSourceDefinitionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    private object[] results;
    
    internal DataSourceDefinitionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    /// <remarks/>
    public DataSourceDefinition DataSource() {
        this.RaiseExceptionIfNecessary();
        return ((DataSourceDefinition)(this.results[0]));
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public sealed class StringCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    private object[] results;
    
    internal StringCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    /// <remarks/>
    public string Value() {
        this.RaiseExceptionIfNecessary();
        return ((string)(this.results[0]));
    }
}

/// <remarks/>
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
public sealed class ByteArrayCompletedEventArgs2 : System.ComponentModel.AsyncCompletedEventArgs {
    private object[] results;
    
    internal ByteArrayCompletedEventArgs2(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    /// <remarks/>
    public byte[] Data() {
        this.RaiseExceptionIfNecessary();
        return ((byte[])(this.results[0]));
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public sealed class IntBoolIntCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    private object[] results;
    
    internal IntBoolIntCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    /// <remarks/>
    public int Count() {
        this.RaiseExceptionIfNecessary();
        return ((int)(this.results[0]));
    }
    
    /// <remarks/>
    public bool IsValid() {
        this.RaiseExceptionIfNecessary();
        return ((bool)(this.results[1]));
    }
    
    /// <remarks/>
    public int Total() {
        this.RaiseExceptionIfNecessary();
        return ((int)(this.results[2]));
    }
}

#pragma warning restore 1591
