namespace VimApi {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name = "VimBinding", Namespace = "urn:vim25")]
    public partial class VimService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:vim25/s55741", RequestNamespace = "urn:vim25", ResponseNamespace = "urn:vim25", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("returnval")]
        public HostBootDeviceInfo QueryBootDevices(ManagedObjectReference _this) {
            object[] results = this.Invoke("QueryBootDevices", new object[] {
                        _this});
            return ((HostBootDeviceInfo)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginQueryBootDevices(ManagedObjectReference _this, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("QueryBootDevices", new object[] {
                        _this}, callback, asyncState);
        }
        
        /// <remarks/>
        public HostBootDeviceInfo EndQueryBootDevices(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((HostBootDeviceInfo)(results[0]));
        }
        
        /// <remarks/>
        public void QueryBootDevicesAsync(ManagedObjectReference _this) {
            this.QueryBootDevicesAsync(_this, null);
        }
        
        /// <remarks/>
        public void QueryBootDevicesAsync(ManagedObjectReference _this, object userState) {
            if ((this.QueryBootDevicesOperationCompleted == null)) {
                this.QueryBootDevicesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnQueryBootDevicesOperationCompleted);
            }
            this.InvokeAsync("QueryBootDevices", new object[] {
                        _this}, this.QueryBootDevicesOperationCompleted, userState);
        }
        
        private void OnQueryBootDevicesOperationCompleted(object arg) {
            if ((this.QueryBootDevicesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.QueryBootDevicesCompleted(this, new QueryBootDevicesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:vim25/s55741", RequestNamespace = "urn:vim25", ResponseNamespace = "urn:vim25", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void UpdateBootDevice(ManagedObjectReference _this, string key) {
            this.Invoke("UpdateBootDevice", new object[] {
                        _this,
                        key});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginUpdateBootDevice(ManagedObjectReference _this, string key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpdateBootDevice", new object[] {
                        _this,
                        key}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndUpdateBootDevice(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void UpdateBootDeviceAsync(ManagedObjectReference _this, string key) {
            this.UpdateBootDeviceAsync(_this, key, null);
        }
        
        /// <remarks/>
        public void UpdateBootDeviceAsync(ManagedObjectReference _this, string key, object userState) {
            if ((this.UpdateBootDeviceOperationCompleted == null)) {
                this.UpdateBootDeviceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateBootDeviceOperationCompleted);
            }
            this.InvokeAsync("UpdateBootDevice", new object[] {
                        _this,
                        key}, this.UpdateBootDeviceOperationCompleted, userState);
        }
        
        private void OnUpdateBootDeviceOperationCompleted(object arg) {
            if ((this.UpdateBootDeviceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateBootDeviceCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:vim25/s55741", RequestNamespace = "urn:vim25", ResponseNamespace = "urn:vim25", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("returnval")]
        public ManagedObjectReference ConfigureHostCache_Task(ManagedObjectReference _this, HostCacheConfigurationSpec spec) {
            object[] results = this.Invoke("ConfigureHostCache_Task", new object[] {
                        _this,
                        spec});
            return ((ManagedObjectReference)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginConfigureHostCache_Task(ManagedObjectReference _this, HostCacheConfigurationSpec spec, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ConfigureHostCache_Task", new object[] {
                        _this,
                        spec}, callback, asyncState);
        }
        
        /// <remarks/>
        public ManagedObjectReference EndConfigureHostCache_Task(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ManagedObjectReference)(results[0]));
        }
        
        /// <remarks/>
        public void ConfigureHostCache_TaskAsync(ManagedObjectReference _this, HostCacheConfigurationSpec spec) {
            this.ConfigureHostCache_TaskAsync(_this, spec, null);
        }
        
        /// <remarks/>
        public void ConfigureHostCache_TaskAsync(ManagedObjectReference _this, HostCacheConfigurationSpec spec, object userState) {
            if ((this.ConfigureHostCache_TaskOperationCompleted == null)) {
                this.ConfigureHostCache_TaskOperationCompleted = new System.Threading.SendOrPostCallback(this.OnConfigureHostCache_TaskOperationCompleted);
            }
            this.InvokeAsync("ConfigureHostCache_Task", new object[] {
                        _this,
                        spec}, this.ConfigureHostCache_TaskOperationCompleted, userState);
        }
        
        private void OnConfigureHostCache_TaskOperationCompleted(object arg) {
            if ((this.ConfigureHostCache_TaskCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ConfigureHostCache_TaskCompleted(this, new ConfigureHostCache_TaskCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:vim25/s55741", RequestNamespace = "urn:vim25", ResponseNamespace = "urn:vim25", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("returnval")]
        public string GenerateCertificateSigningRequest(ManagedObjectReference _this, bool useIpAddressAsCommonName) {
            object[] results = this.Invoke("GenerateCertificateSigningRequest", new object[] {
                        _this,
                        useIpAddressAsCommonName});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGenerateCertificateSigningRequest(ManagedObjectReference _this, bool useIpAddressAsCommonName, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GenerateCertificateSigningRequest", new object[] {
                        _this,
                        useIpAddressAsCommonName}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndGenerateCertificateSigningRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GenerateCertificateSigningRequestAsync(ManagedObjectReference _this, bool useIpAddressAsCommonName) {
            this.GenerateCertificateSigningRequestAsync(_this, useIpAddressAsCommonName, null);
        }
        
        /// <remarks/>
        public void GenerateCertificateSigningRequestAsync(ManagedObjectReference _this, bool useIpAddressAsCommonName, object userState) {
            if ((this.GenerateCertificateSigningRequestOperationCompleted == null)) {
                this.GenerateCertificateSigningRequestOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGenerateCertificateSigningRequestOperationCompleted);
            }
            this.InvokeAsync("GenerateCertificateSigningRequest", new object[] {
                        _this,
                        useIpAddressAsCommonName}, this.GenerateCertificateSigningRequestOperationCompleted, userState);
        }
        
        private void OnGenerateCertificateSigningRequestOperationCompleted(object arg) {
            if ((this.GenerateCertificateSigningRequestCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GenerateCertificateSigningRequestCompleted(this, new GenerateCertificateSigningRequestCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:vim25/s55741", RequestNamespace = "urn:vim25", ResponseNamespace = "urn:vim25", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("returnval")]
        public string GenerateCertificateSigningRequestByDn(ManagedObjectReference _this, string distinguishedName) {
            object[] results = this.Invoke("GenerateCertificateSigningRequestByDn", new object[] {
                        _this,
                        distinguishedName});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGenerateCertificateSigningRequestByDn(ManagedObjectReference _this, string distinguishedName, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GenerateCertificateSigningRequestByDn", new object[] {
                        _this,
                        distinguishedName}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndGenerateCertificateSigningRequestByDn(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GenerateCertificateSigningRequestByDnAsync(ManagedObjectReference _this, string distinguishedName) {
            this.GenerateCertificateSigningRequestByDnAsync(_this, distinguishedName, null);
        }
        
        /// <remarks/>
        public void GenerateCertificateSigningRequestByDnAsync(ManagedObjectReference _this, string distinguishedName, object userState) {
            if ((this.GenerateCertificateSigningRequestByDnOperationCompleted == null)) {
                this.GenerateCertificateSigningRequestByDnOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGenerateCertificateSigningRequestByDnOperationCompleted);
            }
            this.InvokeAsync("GenerateCertificateSigningRequestByDn", new object[] {
                        _this,
                        distinguishedName}, this.GenerateCertificateSigningRequestByDnOperationCompleted, userState);
        }
        
        private void OnGenerateCertificateSigningRequestByDnOperationCompleted(object arg) {
            if ((this.GenerateCertificateSigningRequestByDnCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GenerateCertificateSigningRequestByDnCompleted(this, new GenerateCertificateSigningRequestByDnCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:vim25/s55741", RequestNamespace = "urn:vim25", ResponseNamespace = "urn:vim25", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void InstallServerCertificate(ManagedObjectReference _this, string cert) {
            this.Invoke("InstallServerCertificate", new object[] {
                        _this,
                        cert});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginInstallServerCertificate(ManagedObjectReference _this, string cert, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("InstallServerCertificate", new object[] {
                        _this,
                        cert}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndInstallServerCertificate(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void InstallServerCertificateAsync(ManagedObjectReference _this, string cert) {
            this.InstallServerCertificateAsync(_this, cert, null);
        }
        
        /// <remarks/>
        public void InstallServerCertificateAsync(ManagedObjectReference _this, string cert, object userState) {
            if ((this.InstallServerCertificateOperationCompleted == null)) {
                this.InstallServerCertificateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInstallServerCertificateOperationCompleted);
            }
            this.InvokeAsync("InstallServerCertificate", new object[] {
                        _this,
                        cert}, this.InstallServerCertificateOperationCompleted, userState);
        }
        
        private void OnInstallServerCertificateOperationCompleted(object arg) {
            if ((this.InstallServerCertificateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InstallServerCertificateCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:vim25/s55741", RequestNamespace = "urn:vim25", ResponseNamespace = "urn:vim25", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ReplaceCACertificatesAndCRLs(ManagedObjectReference _this, [System.Xml.Serialization.XmlElementAttribute("caCert")] string[] caCert, [System.Xml.Serialization.XmlElementAttribute("caCrl")] string[] caCrl) {
            this.Invoke("ReplaceCACertificatesAndCRLs", new object[] {
                        _this,
                        caCert,
                        caCrl});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginReplaceCACertificatesAndCRLs(ManagedObjectReference _this, string[] caCert, string[] caCrl, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ReplaceCACertificatesAndCRLs", new object[] {
                        _this,
                        caCert,
                        caCrl}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndReplaceCACertificatesAndCRLs(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void ReplaceCACertificatesAndCRLsAsync(ManagedObjectReference _this, string[] caCert, string[] caCrl) {
            this.ReplaceCACertificatesAndCRLsAsync(_this, caCert, caCrl, null);
        }
        
        /// <remarks/>
        public void ReplaceCACertificatesAndCRLsAsync(ManagedObjectReference _this, string[] caCert, string[] caCrl, object userState) {
            if ((this.ReplaceCACertificatesAndCRLsOperationCompleted == null)) {
                this.ReplaceCACertificatesAndCRLsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnReplaceCACertificatesAndCRLsOperationCompleted);
            }
            this.InvokeAsync("ReplaceCACertificatesAndCRLs", new object[] {
                        _this,
                        caCert,
                        caCrl}, this.ReplaceCACertificatesAndCRLsOperationCompleted, userState);
        }
        
        private void OnReplaceCACertificatesAndCRLsOperationCompleted(object arg) {
            if ((this.ReplaceCACertificatesAndCRLsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ReplaceCACertificatesAndCRLsCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:vim25/s55741", RequestNamespace = "urn:vim25", ResponseNamespace = "urn:vim25", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("returnval")]
        public string[] ListCACertificates(ManagedObjectReference _this) {
            object[] results = this.Invoke("ListCACertificates", new object[] {
                        _this});
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginListCACertificates(ManagedObjectReference _this, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ListCACertificates", new object[] {
                        _this}, callback, asyncState);
        }
        
        /// <remarks/>
        public string[] EndListCACertificates(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void ListCACertificatesAsync(ManagedObjectReference _this) {
            this.ListCACertificatesAsync(_this, null);
        }
        
        /// <remarks/>
        public void ListCACertificatesAsync(ManagedObjectReference _this, object userState) {
            if ((this.ListCACertificatesOperationCompleted == null)) {
                this.ListCACertificatesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnListCACertificatesOperationCompleted);
            }
            this.InvokeAsync("ListCACertificates", new object[] {
                        _this}, this.ListCACertificatesOperationCompleted, userState);
        }
        
        private void OnListCACertificatesOperationCompleted(object arg) {
            if ((this.ListCACertificatesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ListCACertificatesCompleted(this, new ListCACertificatesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:vim25/s55741", RequestNamespace = "urn:vim25", ResponseNamespace = "urn:vim25", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("returnval")]
        public string[] ListCACertificateRevocationLists(ManagedObjectReference _this) {
            object[] results = this.Invoke("ListCACertificateRevocationLists", new object[] {
                        _this});
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginListCACertificateRevocationLists(ManagedObjectReference _this, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ListCACertificateRevocationLists", new object[] {
                        _this}, callback, asyncState);
        }
        
        /// <remarks/>
        public string[] EndListCACertificateRevocationLists(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void ListCACertificateRevocationListsAsync(ManagedObjectReference _this) {
            this.ListCACertificateRevocationListsAsync(_this, null);
        }
        
        /// <remarks/>
        public void ListCACertificateRevocationListsAsync(ManagedObjectReference _this, object userState) {
            if ((this.ListCACertificateRevocationListsOperationCompleted == null)) {
                this.ListCACertificateRevocationListsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnListCACertificateRevocationListsOperationCompleted);
            }
            this.InvokeAsync("ListCACertificateRevocationLists", new object[] {
                        _this}, this.ListCACertificateRevocationListsOperationCompleted, userState);
        }
        
        private void OnListCACertificateRevocationListsOperationCompleted(object arg) {
            if ((this.ListCACertificateRevocationListsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ListCACertificateRevocationListsCompleted(this, new ListCACertificateRevocationListsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:vim25/s55741", RequestNamespace = "urn:vim25", ResponseNamespace = "urn:vim25", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void EnableHyperThreading(ManagedObjectReference _this) {
            this.Invoke("EnableHyperThreading", new object[] {
                        _this});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginEnableHyperThreading(ManagedObjectReference _this, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("EnableHyperThreading", new object[] {
                        _this}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndEnableHyperThreading(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void EnableHyperThreadingAsync(ManagedObjectReference _this) {
            this.EnableHyperThreadingAsync(_this, null);
        }
        
        /// <remarks/>
        public void EnableHyperThreadingAsync(ManagedObjectReference _this, object userState) {
            if ((this.EnableHyperThreadingOperationCompleted == null)) {
                this.EnableHyperThreadingOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEnableHyperThreadingOperationCompleted);
            }
            this.InvokeAsync("EnableHyperThreading", new object[] {
                        _this}, this.EnableHyperThreadingOperationCompleted, userState);
        }
        
        private void OnEnableHyperThreadingOperationCompleted(object arg) {
            if ((this.EnableHyperThreadingCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EnableHyperThreadingCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:vim25/s55741", RequestNamespace = "urn:vim25", ResponseNamespace = "urn:vim25", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void DisableHyperThreading(ManagedObjectReference _this) {
            this.Invoke("DisableHyperThreading", new object[] {
                        _this});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDisableHyperThreading(ManagedObjectReference _this, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DisableHyperThreading", new object[] {
                        _this}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndDisableHyperThreading(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void DisableHyperThreadingAsync(ManagedObjectReference _this) {
            this.DisableHyperThreadingAsync(_this, null);
        }
        
        /// <remarks/>
        public void DisableHyperThreadingAsync(ManagedObjectReference _this, object userState) {
            if ((this.DisableHyperThreadingOperationCompleted == null)) {
                this.DisableHyperThreadingOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDisableHyperThreadingOperationCompleted);
            }
            this.InvokeAsync("DisableHyperThreading", new object[] {
                        _this}, this.DisableHyperThreadingOperationCompleted, userState);
        }
        
        private void OnDisableHyperThreadingOperationCompleted(object arg) {
            if ((this.DisableHyperThreadingCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DisableHyperThreadingCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:vim25/s55741", RequestNamespace = "urn:vim25", ResponseNamespace = "urn:vim25", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("returnval")]
        public ManagedObjectReference SearchDatastore_Task(ManagedObjectReference _this, string datastorePath, HostDatastoreBrowserSearchSpec searchSpec) {
            object[] results = this.Invoke("SearchDatastore_Task", new object[] {
                        _this,
                        datastorePath,
                        searchSpec});
            return ((ManagedObjectReference)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSearchDatastore_Task(ManagedObjectReference _this, string datastorePath, HostDatastoreBrowserSearchSpec searchSpec, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SearchDatastore_Task", new object[] {
                        _this,
                        datastorePath,
                        searchSpec}, callback, asyncState);
        }
        
        /// <remarks/>
        public ManagedObjectReference EndSearchDatastore_Task(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ManagedObjectReference)(results[0]));
        }
        
        /// <remarks/>
        public void SearchDatastore_TaskAsync(ManagedObjectReference _this, string datastorePath, HostDatastoreBrowserSearchSpec searchSpec) {
            this.SearchDatastore_TaskAsync(_this, datastorePath, searchSpec, null);
        }
        
        /// <remarks/>
        public void SearchDatastore_TaskAsync(ManagedObjectReference _this, string datastorePath, HostDatastoreBrowserSearchSpec searchSpec, object userState) {
            if ((this.SearchDatastore_TaskOperationCompleted == null)) {
                this.SearchDatastore_TaskOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSearchDatastore_TaskOperationCompleted);
            }
            this.InvokeAsync("SearchDatastore_Task", new object[] {
                        _this,
                        datastorePath,
                        searchSpec}, this.SearchDatastore_TaskOperationCompleted, userState);
        }
        
        private void OnSearchDatastore_TaskOperationCompleted(object arg) {
            if ((this.SearchDatastore_TaskCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SearchDatastore_TaskCompleted(this, new SearchDatastore_TaskCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:vim25/s55741", RequestNamespace = "urn:vim25", ResponseNamespace = "urn:vim25", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("returnval")]
        public ManagedObjectReference SearchDatastoreSubFolders_Task(ManagedObjectReference _this, string datastorePath, HostDatastoreBrowserSearchSpec searchSpec) {
            object[] results = this.Invoke("SearchDatastoreSubFolders_Task", new object[] {
                        _this,
                        datastorePath,
                        searchSpec});
            return ((ManagedObjectReference)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSearchDatastoreSubFolders_Task(ManagedObjectReference _this, string datastorePath, HostDatastoreBrowserSearchSpec searchSpec, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SearchDatastoreSubFolders_Task", new object[] {
                        _this,
                        datastorePath,
                        searchSpec}, callback, asyncState);
        }
        
        /// <remarks/>
        public ManagedObjectReference EndSearchDatastoreSubFolders_Task(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ManagedObjectReference)(results[0]));
        }
        
        /// <remarks/>
        public void SearchDatastoreSubFolders_TaskAsync(ManagedObjectReference _this, string datastorePath, HostDatastoreBrowserSearchSpec searchSpec) {
            this.SearchDatastoreSubFolders_TaskAsync(_this, datastorePath, searchSpec, null);
        }
        
        /// <remarks/>
        public void SearchDatastoreSubFolders_TaskAsync(ManagedObjectReference _this, string datastorePath, HostDatastoreBrowserSearchSpec searchSpec, object userState) {
            if ((this.SearchDatastoreSubFolders_TaskOperationCompleted == null)) {
                this.SearchDatastoreSubFolders_TaskOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSearchDatastoreSubFolders_TaskOperationCompleted);
            }
            this.InvokeAsync("SearchDatastoreSubFolders_Task", new object[] {
                        _this,
                        datastorePath,
                        searchSpec}, this.SearchDatastoreSubFolders_TaskOperationCompleted, userState);
        }
        
        private void OnSearchDatastoreSubFolders_TaskOperationCompleted(object arg) {
            if ((this.SearchDatastoreSubFolders_TaskCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SearchDatastoreSubFolders_TaskCompleted(this, new SearchDatastoreSubFolders_TaskCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:vim25/s55741", RequestNamespace = "urn:vim25", ResponseNamespace = "urn:vim25", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void DeleteFile(ManagedObjectReference _this, string datastorePath) {
            this.Invoke("DeleteFile", new object[] {
                        _this,
                        datastorePath});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDeleteFile(ManagedObjectReference _this, string datastorePath, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DeleteFile", new object[] {
                        _this,
                        datastorePath}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndDeleteFile(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
    }
}
