/// <remarks/>
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
public sealed class TaskListCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal TaskListCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    /// <remarks/>
    public Ellavan.AuditCore.ReportServerTool.ReportService2010.Task[] GetTasks() {
        this.RaiseExceptionIfNecessary();
        Ellavan.AuditCore.ReportServerTool.ReportService2010.Task[] tasks = ((Ellavan.AuditCore.ReportServerTool.ReportService2010.Task[])(this.results[0]));
        return tasks;
    }
}
