using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

[DebuggerStepThrough()]
[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public sealed class BoolStringCompletedEventArgs: System.ComponentModel.AsyncCompletedEventArgs {

	private object[] results;			internal BoolStringCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
			base(exception, cancelled, userState) {
		this.results = results;
	}

	public bool IsSuccess {
		get {
			base.RaiseExceptionIfNecessary();
			bool isSuccess = ((bool)(results[0]));
			return isSuccess;
		}
	}

	public string Text {
		get {
			base.RaiseExceptionIfNecessary();
			string text = ((string)(results[1]));
			return text;
		}
	}
}
