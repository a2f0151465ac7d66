using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

[DebuggerStepThrough()]
[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public sealed class ExtensionParametersCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
	private object[] results;
	internal ExtensionParametersCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
			base(exception, cancelled, userState)
	{
		this.results = results;
	}

	public Ellavan.AuditCore.ReportServerTool.ReportService2010.ExtensionParameter[] Parameters
	{
		get
		{
			base.RaiseExceptionIfNecessary();
			Ellavan.AuditCore.ReportServerTool.ReportService2010.ExtensionParameter[] parameters = ((Ellavan.AuditCore.ReportServerTool.ReportService2010.ExtensionParameter[])(results[0]));
			return parameters;
		}
	}
}
