using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

[DebuggerStepThrough()]
[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public sealed class StringArrayCompletedEventArgs4: System.ComponentModel.AsyncCompletedEventArgs {

	private object[] results;			internal StringArrayCompletedEventArgs4(object[] results, System.Exception exception, bool cancelled, object userState) :
			base(exception, cancelled, userState) {
		this.results = results;
	}

	public string[] Result {
		get {
			base.RaiseExceptionIfNecessary();
			string[] result = ((string[])(results[0]));
			return result;
		}
	}
}
