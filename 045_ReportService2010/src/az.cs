using System;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Web.Services.Protocols;
using System.ComponentModel;
using System.Xml.Schema;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	public sealed class StringResultCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
		private object[] results;
		internal StringResultCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
			this.results = results;
		}
		public string GetResult() {
			this.RaiseExceptionIfNecessary();
			return ((string)(this.results[0]));
		}
	}
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	public sealed class StringValueCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
		private object[] results;
		internal StringValueCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
			this.results = results;
		}
		public string GetValue() {
			this.RaiseExceptionIfNecessary();
			return ((string)(this.results[0]));
		}
	}
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	public sealed class CacheRefreshPlanCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
		private object[] results;
		internal CacheRefreshPlanCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
			this.results = results;
		}
		public string GetPlanId() {
			this.RaiseExceptionIfNecessary();
			return ((string)(this.results[0]));
		}
		public string GetReportName() {
			this.RaiseExceptionIfNecessary();
			return ((string)(this.results[1]));
		}
		public Ellavan.AuditCore.ReportServerTool.ReportService2010.CacheRefreshPlanState GetPlanState() {
			this.RaiseExceptionIfNecessary();
			return ((Ellavan.AuditCore.ReportServerTool.ReportService2010.CacheRefreshPlanState)(this.results[2]));
		}
		public string GetOwner() {
			this.RaiseExceptionIfNecessary();
			return ((string)(this.results[3]));
		}
		public string GetSchedule() {
			this.RaiseExceptionIfNecessary();
			return ((string)(this.results[4]));
		}
		public Ellavan.AuditCore.ReportServerTool.ReportService2010.ParameterValue[] GetParameters() {
			this.RaiseExceptionIfNecessary();
			return ((Ellavan.AuditCore.ReportServerTool.ReportService2010.ParameterValue[])(this.results[5]));
		}
	}
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	public sealed class ItemHistoryCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
		private object[] results;
		internal ItemHistoryCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
			this.results = results;
		}
		public Ellavan.AuditCore.ReportServerTool.ReportService2010.ItemHistorySnapshot[] GetSnapshots() {
			this.RaiseExceptionIfNecessary();
			return ((Ellavan.AuditCore.ReportServerTool.ReportService2010.ItemHistorySnapshot[])(this.results[0]));
		}
	}
