/*
 * Adds the ListSecurityScopes call to the partial SOAP client, in both blocking and event-based
 * asynchronous forms, plus a host and port check on URLs. The asynchronous path runs through the
 * base class: InvokeAsync queues the call, the cached callback receives the completion, and it
 * raises the completed handler if one is attached.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;


namespace Ellavan.AuditCore.ReportServerTool.ReportService2010 {
public sealed partial class ReportServerSoapClient : System.Web.Services.Protocols.SoapHttpClientProtocol {
    
    /// <remarks/>
    [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeaderValue", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("TrustedUserHeaderValue")]
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer/ListS" +
        "ecurityScopes", RequestNamespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer", ResponseNamespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public string[] ListSecurityScopes() {
        // The operation takes no arguments, so an empty array is sent, and the first result
        // element is cast to the string array.
        object[] results = this.Invoke("ListSecurityScopes", new object[0]);
        return ((string[])(results[0]));
    }
    
    /// <remarks/>
    public void ListSecurityScopesAsync() {
        this.ListSecurityScopesAsync(null);
    }
    
    /// <remarks/>
    public void ListSecurityScopesAsync(object userState) {
        // The callback delegate is created on first use and reused by later asynchronous calls.
        if ((this.listSecurityScopesCallback == null)) {
            this.listSecurityScopesCallback = new System.Threading.SendOrPostCallback(this.OnListSecurityScopesCompleted);
        }
        this.InvokeAsync("ListSecurityScopes", new object[0], this.listSecurityScopesCallback, userState);
    }
    
    private void OnListSecurityScopesCompleted(object arg) {
        if ((this.listSecurityScopesCompletedHandler != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            // The raw results, error, cancellation flag and user state are wrapped in
            // SubscriptionIdsCompletedEventArgs before the handler is invoked.
            this.listSecurityScopesCompletedHandler.Invoke(this, new SubscriptionIdsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    /// <remarks/>
    public void CancelListSecurityScopes(object userState) {
        this.CancelAsync(userState);
    }
    
    private bool IsTrustedUrl(string url) {
        if (((url == null) 
                    || (url == string.Empty))) {
            return false;
        }
        System.Uri wsUri = new System.Uri(url);
        if (((wsUri.Port >= 1024) 
                    && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
            return true;
        }
        return false;
    }
}
}
