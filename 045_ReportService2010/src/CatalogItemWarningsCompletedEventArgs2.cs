using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

[DebuggerStepThrough()]
[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public sealed class CatalogItemWarningsCompletedEventArgs2: System.ComponentModel.AsyncCompletedEventArgs {

	private object[] results;			internal CatalogItemWarningsCompletedEventArgs2(object[] results, System.Exception exception, bool cancelled, object userState) :
			base(exception, cancelled, userState) {
		this.results = results;
	}

	public Ellavan.AuditCore.ReportServerTool.ReportService2010.CatalogItem Item {
		get {
			base.RaiseExceptionIfNecessary();
			Ellavan.AuditCore.ReportServerTool.ReportService2010.CatalogItem item = ((Ellavan.AuditCore.ReportServerTool.ReportService2010.CatalogItem)(results[0]));
			return item;
		}
	}

	public Ellavan.AuditCore.ReportServerTool.ReportService2010.Warning[] Warnings {
		get {
			base.RaiseExceptionIfNecessary();
			Ellavan.AuditCore.ReportServerTool.ReportService2010.Warning[] warnings = ((Ellavan.AuditCore.ReportServerTool.ReportService2010.Warning[])(results[1]));
			return warnings;
		}
	}
}
