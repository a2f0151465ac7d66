// Stands in for the client proxy that wsdl.exe generates from an SSRS 2005 report server's
// ReportService2005.asmx: the SOAP operations the product calls, with the types they carry. It talks
// SOAP to whatever server Url names.
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Microsoft.SqlServer.ReportingServices2005
{
    [WebServiceBinding(Name = "ReportingService2005Soap", Namespace = ReportingService2005.Ns)]
    [XmlInclude(typeof(DataSourceDefinitionOrReference))]
    public class ReportingService2005 : SoapHttpClientProtocol
    {
        internal const string Ns = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices";

        public ReportingService2005()
        {
            this.Url = "http://localhost/ReportServer/ReportService2005.asmx";
        }

        [SoapDocumentMethod(Ns + "/ListChildren", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("CatalogItems")]
        public CatalogItem[] ListChildren(string Item, bool Recursive)
        {
            return (CatalogItem[])this.Invoke("ListChildren", new object[] { Item, Recursive })[0];
        }

        [SoapDocumentMethod(Ns + "/FindItems", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("Items")]
        public CatalogItem[] FindItems(string Folder, BooleanOperatorEnum BooleanOperator, SearchCondition[] Conditions)
        {
            return (CatalogItem[])this.Invoke("FindItems", new object[] { Folder, BooleanOperator, Conditions })[0];
        }

        [SoapDocumentMethod(Ns + "/CreateFolder", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void CreateFolder(string Folder, string Parent, Property[] Properties)
        {
            this.Invoke("CreateFolder", new object[] { Folder, Parent, Properties });
        }

        [SoapDocumentMethod(Ns + "/CreateDataSource", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void CreateDataSource(string DataSource, string Parent, bool Overwrite, DataSourceDefinition Definition, Property[] Properties)
        {
            this.Invoke("CreateDataSource", new object[] { DataSource, Parent, Overwrite, Definition, Properties });
        }

        [SoapDocumentMethod(Ns + "/GenerateModel", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("Warnings")]
        public Warning[] GenerateModel(string DataSource, string Model, string Parent, Property[] Properties)
        {
            return (Warning[])this.Invoke("GenerateModel", new object[] { DataSource, Model, Parent, Properties })[0];
        }

        [SoapDocumentMethod(Ns + "/CreateReport", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("Warnings")]
        public Warning[] CreateReport(string Report, string Parent, bool Overwrite, [XmlElement(DataType = "base64Binary")] byte[] Definition, Property[] Properties)
        {
            return (Warning[])this.Invoke("CreateReport", new object[] { Report, Parent, Overwrite, Definition, Properties })[0];
        }

        [SoapDocumentMethod(Ns + "/GetItemDataSources", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("DataSources")]
        public DataSource[] GetItemDataSources(string Item)
        {
            return (DataSource[])this.Invoke("GetItemDataSources", new object[] { Item })[0];
        }

        [SoapDocumentMethod(Ns + "/SetItemDataSources", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SetItemDataSources(string Item, DataSource[] DataSources)
        {
            this.Invoke("SetItemDataSources", new object[] { Item, DataSources });
        }

        [SoapDocumentMethod(Ns + "/GetPolicies", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("Policies")]
        public Policy[] GetPolicies(string Item, out bool InheritParent)
        {
            object[] results = this.Invoke("GetPolicies", new object[] { Item });
            InheritParent = (bool)results[1];
            return (Policy[])results[0];
        }

        [SoapDocumentMethod(Ns + "/SetPolicies", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SetPolicies(string Item, Policy[] Policies)
        {
            this.Invoke("SetPolicies", new object[] { Item, Policies });
        }

        [SoapDocumentMethod(Ns + "/ListRoles", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("Roles")]
        public Role[] ListRoles(SecurityScopeEnum SecurityScope)
        {
            return (Role[])this.Invoke("ListRoles", new object[] { SecurityScope })[0];
        }
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public class CatalogItem
    {
        public string ID;
        public string Name;
        public string Path;
        public string VirtualPath;
        public ItemTypeEnum Type;
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public enum ItemTypeEnum
    {
        Unknown,
        Folder,
        Report,
        Resource,
        LinkedReport,
        DataSource,
        Model
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public class Property
    {
        public string Name;
        public string Value;
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public class SearchCondition : Property
    {
        public ConditionEnum Condition;

        [XmlIgnore]
        public bool ConditionSpecified;
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public enum ConditionEnum
    {
        Contains,
        Equals
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public enum BooleanOperatorEnum
    {
        And,
        Or
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    [XmlInclude(typeof(DataSourceDefinition))]
    [XmlInclude(typeof(DataSourceReference))]
    public class DataSourceDefinitionOrReference
    {
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public class DataSourceDefinition : DataSourceDefinitionOrReference
    {
        public string Extension;
        public string ConnectString;
        public bool UseOriginalConnectString;
        public bool OriginalConnectStringExpressionBased;
        public CredentialRetrievalEnum CredentialRetrieval;
        public bool WindowsCredentials;
        public bool ImpersonateUser;

        [XmlIgnore]
        public bool ImpersonateUserSpecified;

        public string Prompt;
        public string UserName;
        public string Password;
        public bool Enabled;

        [XmlIgnore]
        public bool EnabledSpecified;
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public class DataSourceReference : DataSourceDefinitionOrReference
    {
        public string Reference;
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public enum CredentialRetrievalEnum
    {
        Prompt,
        Store,
        Integrated,
        None
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public class DataSource
    {
        public string Name;

        [XmlElement("DataSourceDefinition", typeof(DataSourceDefinition))]
        [XmlElement("DataSourceReference", typeof(DataSourceReference))]
        public DataSourceDefinitionOrReference Item;
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public class Warning
    {
        public string Code;
        public string Severity;
        public string ObjectName;
        public string ObjectType;
        public string Message;
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public class Policy
    {
        public string GroupUserName;
        public Role[] Roles;
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public class Role
    {
        public string Name;
        public string Description;
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public enum SecurityScopeEnum
    {
        System,
        Item,
        All
    }
}
