// Data classes and SOAP headers of the ReportService2010 web service that ReportServerSoapClient and its
// event arguments name, as wsdl.exe writes them (only those named here).
namespace Ellavan.AuditCore.ReportServerTool.ReportService2010 {
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>Item type names the service uses for CreateCatalogItem and CatalogItem.TypeName.</summary>
    public static class TypeId {
        public const string Report = "Report";
        public const string DataSource = "DataSource";
        public const string Folder = "Folder";
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    [XmlRoot(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer", IsNullable=false)]
    public partial class TrustedUserHeader : SoapHeader {
        public string UserName { get; set; }
        [XmlElement(DataType="base64Binary")]
        public byte[] UserToken { get; set; }
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    [XmlRoot(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer", IsNullable=false)]
    public partial class ServerInfoHeader : SoapHeader {
        public string ReportServerVersionNumber { get; set; }
        public string ReportServerEdition { get; set; }
        public string ReportServerVersion { get; set; }
        public string ReportServerDateTime { get; set; }
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    [XmlRoot(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer", IsNullable=false)]
    public partial class ItemNamespaceHeader : SoapHeader {
        public ItemNamespaceEnum ItemNamespace { get; set; }
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public enum ItemNamespaceEnum {
        PathBased,
        GUIDBased,
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class CatalogItem {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string VirtualPath { get; set; }
        public string TypeName { get; set; }
        public int Size { get; set; }
        [XmlIgnore]
        public bool SizeSpecified { get; set; }
        public string Description { get; set; }
        public bool Hidden { get; set; }
        [XmlIgnore]
        public bool HiddenSpecified { get; set; }
        public DateTime CreationDate { get; set; }
        [XmlIgnore]
        public bool CreationDateSpecified { get; set; }
        public DateTime ModifiedDate { get; set; }
        [XmlIgnore]
        public bool ModifiedDateSpecified { get; set; }
        public string CreatedBy { get; set; }
        public string ModifiedBy { get; set; }
        public Property[] ItemMetadata { get; set; }
    }

    /// <remarks/>
    [XmlInclude(typeof(SearchCondition))]
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class Property {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class SearchCondition : Property {
        public ConditionEnum Condition { get; set; }
        [XmlIgnore]
        public bool ConditionSpecified { get; set; }
        [XmlArrayItem("Value")]
        public string[] Values { get; set; }
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public enum ConditionEnum {
        Contains,
        Equals,
        In,
        Between,
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public enum BooleanOperatorEnum {
        And,
        Or,
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class Warning {
        public string Code { get; set; }
        public string Severity { get; set; }
        public string ObjectName { get; set; }
        public string ObjectType { get; set; }
        public string Message { get; set; }
    }

    /// <remarks/>
    [XmlInclude(typeof(DataSourceDefinition))]
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class DataSourceDefinitionOrReference {
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class DataSourceDefinition : DataSourceDefinitionOrReference {
        public string Extension { get; set; }
        public string ConnectString { get; set; }
        public bool UseOriginalConnectString { get; set; }
        public bool OriginalConnectStringExpressionBased { get; set; }
        public CredentialRetrievalEnum CredentialRetrieval { get; set; }
        public bool WindowsCredentials { get; set; }
        public bool ImpersonateUser { get; set; }
        [XmlIgnore]
        public bool ImpersonateUserSpecified { get; set; }
        public string Prompt { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool Enabled { get; set; }
        [XmlIgnore]
        public bool EnabledSpecified { get; set; }
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public enum CredentialRetrievalEnum {
        Prompt,
        Store,
        Integrated,
        None,
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class DataSource {
        public string Name { get; set; }
        [XmlElement("DataSourceDefinition", typeof(DataSourceDefinition))]
        public DataSourceDefinitionOrReference Item { get; set; }
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class DataSetDefinition {
        public string Name { get; set; }
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class DataRetrievalPlan {
        [XmlElement("DataSourceDefinition", typeof(DataSourceDefinition))]
        public DataSourceDefinitionOrReference Item { get; set; }
        public DataSetDefinition DataSet { get; set; }
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class Policy {
        public string GroupUserName { get; set; }
        public Role[] Roles { get; set; }
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class Role {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class Task {
        public string TaskID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class Schedule {
        public string ScheduleID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Creator { get; set; }
        public DateTime NextRunTime { get; set; }
        [XmlIgnore]
        public bool NextRunTimeSpecified { get; set; }
        public DateTime LastRunTime { get; set; }
        [XmlIgnore]
        public bool LastRunTimeSpecified { get; set; }
        public bool ReferencesPresent { get; set; }
        public string State { get; set; }
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class ScheduleDefinitionOrReference {
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class RecurrencePattern {
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class ExpirationDefinition {
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class ActiveState {
        public bool DeliveryExtensionRemoved { get; set; }
        [XmlIgnore]
        public bool DeliveryExtensionRemovedSpecified { get; set; }
        public bool SharedDataSourceRemoved { get; set; }
        [XmlIgnore]
        public bool SharedDataSourceRemovedSpecified { get; set; }
        public bool MissingParameterValue { get; set; }
        [XmlIgnore]
        public bool MissingParameterValueSpecified { get; set; }
        public bool InvalidParameterValue { get; set; }
        [XmlIgnore]
        public bool InvalidParameterValueSpecified { get; set; }
        public bool UnknownReportParameter { get; set; }
        [XmlIgnore]
        public bool UnknownReportParameterSpecified { get; set; }
        public bool DisabledByUser { get; set; }
        [XmlIgnore]
        public bool DisabledByUserSpecified { get; set; }
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class Subscription {
        public string SubscriptionID { get; set; }
        public string Owner { get; set; }
        public string Path { get; set; }
        public string VirtualPath { get; set; }
        public string Report { get; set; }
        public ExtensionSettings DeliverySettings { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public ActiveState Active { get; set; }
        public DateTime LastExecuted { get; set; }
        [XmlIgnore]
        public bool LastExecutedSpecified { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string EventType { get; set; }
        public bool IsDataDriven { get; set; }
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class ExtensionSettings {
        public string Extension { get; set; }
        public ParameterValueOrFieldReference[] ParameterValues { get; set; }
    }

    /// <remarks/>
    [XmlInclude(typeof(ParameterValue))]
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class ParameterValueOrFieldReference {
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class ParameterValue : ParameterValueOrFieldReference {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Label { get; set; }
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class Extension {
        public string ExtensionTypeName { get; set; }
        public string Name { get; set; }
        public string LocalizedName { get; set; }
        public bool Visible { get; set; }
        public bool IsModelGenerationSupported { get; set; }
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class ExtensionParameter {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public bool Required { get; set; }
        [XmlIgnore]
        public bool RequiredSpecified { get; set; }
        public bool Encrypted { get; set; }
        public bool IsPassword { get; set; }
        public string Value { get; set; }
        public string Error { get; set; }
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class ModelItem {
        public string ID { get; set; }
        public string Name { get; set; }
        public string ModelItemTypeName { get; set; }
        public string Description { get; set; }
        public ModelItem[] ModelItems { get; set; }
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class ModelDrillthroughReport {
        public string Path { get; set; }
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class ItemReferenceData {
        public string Name { get; set; }
        public string Reference { get; set; }
        public string ReferenceType { get; set; }
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class ItemParameter {
        public string Name { get; set; }
        public string ParameterTypeName { get; set; }
        public bool Nullable { get; set; }
        [XmlIgnore]
        public bool NullableSpecified { get; set; }
        public bool AllowBlank { get; set; }
        [XmlIgnore]
        public bool AllowBlankSpecified { get; set; }
        public bool MultiValue { get; set; }
        [XmlIgnore]
        public bool MultiValueSpecified { get; set; }
        public string Prompt { get; set; }
        [XmlArrayItem("Value")]
        public string[] DefaultValues { get; set; }
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class Job {
        public string JobID { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string Description { get; set; }
        public string Machine { get; set; }
        public string User { get; set; }
        public DateTime StartDateTime { get; set; }
        public string JobActionName { get; set; }
        public string JobTypeName { get; set; }
        public string JobStatusName { get; set; }
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class ItemHistorySnapshot {
        public string HistoryID { get; set; }
        public DateTime CreationDate { get; set; }
        public int Size { get; set; }
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class CacheRefreshPlan {
        public string CacheRefreshPlanID { get; set; }
        public string ItemPath { get; set; }
        public string Description { get; set; }
        public CacheRefreshPlanState State { get; set; }
        public DateTime LastExecuted { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public string LastRunStatus { get; set; }
    }

    /// <remarks/>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
    public partial class CacheRefreshPlanState {
        public bool MissingParameterValue { get; set; }
        public bool InvalidParameterValue { get; set; }
        public bool UnknownItemParameter { get; set; }
        public bool CachingNotEnabledOnItem { get; set; }
    }
}
