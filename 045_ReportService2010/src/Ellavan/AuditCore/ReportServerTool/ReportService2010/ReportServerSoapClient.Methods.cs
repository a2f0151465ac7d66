namespace Ellavan.AuditCore.ReportServerTool.ReportService2010 {
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    // The ReportService2010 web methods the tool calls (ReportServiceProxy), as wsdl.exe writes them.
    public sealed partial class ReportServerSoapClient {

        /// <remarks/>
        [SoapHeader("ServerInfoHeaderValue", Direction=SoapHeaderDirection.Out)]
        [SoapHeader("TrustedUserHeaderValue")]
        [SoapDocumentMethod("http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer/CreateCatalogItem", RequestNamespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer", ResponseNamespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement("ItemInfo")]
        public CatalogItem CreateCatalogItem(string ItemType, string Name, string Parent, bool Overwrite, [XmlElement(DataType="base64Binary")] byte[] Definition, Property[] Properties, out Warning[] Warnings) {
            object[] results = this.Invoke("CreateCatalogItem", new object[] {
                        ItemType,
                        Name,
                        Parent,
                        Overwrite,
                        Definition,
                        Properties});
            Warnings = ((Warning[])(results[1]));
            return ((CatalogItem)(results[0]));
        }

        /// <remarks/>
        [SoapHeader("ServerInfoHeaderValue", Direction=SoapHeaderDirection.Out)]
        [SoapHeader("TrustedUserHeaderValue")]
        [SoapDocumentMethod("http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer/CreateFolder", RequestNamespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer", ResponseNamespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement("ItemInfo")]
        public CatalogItem CreateFolder(string Folder, string Parent, Property[] Properties) {
            object[] results = this.Invoke("CreateFolder", new object[] {
                        Folder,
                        Parent,
                        Properties});
            return ((CatalogItem)(results[0]));
        }

        /// <remarks/>
        [SoapHeader("ServerInfoHeaderValue", Direction=SoapHeaderDirection.Out)]
        [SoapHeader("TrustedUserHeaderValue")]
        [SoapDocumentMethod("http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer/CreateDataSource", RequestNamespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer", ResponseNamespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement("ItemInfo")]
        public CatalogItem CreateDataSource(string DataSource, string Parent, bool Overwrite, DataSourceDefinition Definition, Property[] Properties) {
            object[] results = this.Invoke("CreateDataSource", new object[] {
                        DataSource,
                        Parent,
                        Overwrite,
                        Definition,
                        Properties});
            return ((CatalogItem)(results[0]));
        }

        /// <remarks/>
        [SoapHeader("ServerInfoHeaderValue", Direction=SoapHeaderDirection.Out)]
        [SoapHeader("TrustedUserHeaderValue")]
        [SoapDocumentMethod("http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer/DeleteItem", RequestNamespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer", ResponseNamespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void DeleteItem(string ItemPath) {
            this.Invoke("DeleteItem", new object[] {
                        ItemPath});
        }

        /// <remarks/>
        [SoapHeader("ServerInfoHeaderValue", Direction=SoapHeaderDirection.Out)]
        [SoapHeader("TrustedUserHeaderValue")]
        [SoapDocumentMethod("http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer/FindItems", RequestNamespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer", ResponseNamespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlArray("Items")]
        public CatalogItem[] FindItems(string Folder, BooleanOperatorEnum BooleanOperator, Property[] SearchOptions, SearchCondition[] SearchConditions) {
            object[] results = this.Invoke("FindItems", new object[] {
                        Folder,
                        BooleanOperator,
                        SearchOptions,
                        SearchConditions});
            return ((CatalogItem[])(results[0]));
        }

        /// <remarks/>
        [SoapHeader("ServerInfoHeaderValue", Direction=SoapHeaderDirection.Out)]
        [SoapHeader("TrustedUserHeaderValue")]
        [SoapDocumentMethod("http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer/ListChildren", RequestNamespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer", ResponseNamespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlArray("CatalogItems")]
        public CatalogItem[] ListChildren(string ItemPath, bool Recursive) {
            object[] results = this.Invoke("ListChildren", new object[] {
                        ItemPath,
                        Recursive});
            return ((CatalogItem[])(results[0]));
        }

        /// <remarks/>
        [SoapHeader("ServerInfoHeaderValue", Direction=SoapHeaderDirection.Out)]
        [SoapHeader("TrustedUserHeaderValue")]
        [SoapDocumentMethod("http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer/SetProperties", RequestNamespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer", ResponseNamespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void SetProperties(string ItemPath, Property[] Properties) {
            this.Invoke("SetProperties", new object[] {
                        ItemPath,
                        Properties});
        }

        /// <remarks/>
        [SoapHeader("ItemNamespaceHeaderValue")]
        [SoapHeader("ServerInfoHeaderValue", Direction=SoapHeaderDirection.Out)]
        [SoapHeader("TrustedUserHeaderValue")]
        [SoapDocumentMethod("http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer/GetProperties", RequestNamespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer", ResponseNamespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlArray("Values")]
        public Property[] GetProperties(string ItemPath, Property[] Properties) {
            object[] results = this.Invoke("GetProperties", new object[] {
                        ItemPath,
                        Properties});
            return ((Property[])(results[0]));
        }
    }
}
