using System.Diagnostics;
using System.Web.Services;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.Web.Services.Protocols;
using System.Threading;
using Ellavan.AuditCore.ReportServerTool.ReportService2010;


namespace Ellavan.AuditCore.ReportServerTool.ReportService2010 {
/// <remarks/>
[System.Xml.Serialization.XmlIncludeAttribute(typeof(DataSourceDefinitionOrReference))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(ExpirationDefinition))]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.Web.Services.WebServiceBinding(Name="ReportingService2010Soap", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer")]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(RecurrencePattern))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(ScheduleDefinitionOrReference))]
public sealed partial class ReportServerSoapClient : System.Web.Services.Protocols.SoapHttpClientProtocol {
    
    private TrustedUserHeader trustedUserHeader;
    
    private ServerInfoHeader serverInfoHeader;
    
    private System.Threading.SendOrPostCallback deleteItemCallback;
    
    private System.Threading.SendOrPostCallback getItemCallback;
    
    private System.Threading.SendOrPostCallback createItemCallback;
    
    private System.Threading.SendOrPostCallback listItemsCallback;
    
    private System.Threading.SendOrPostCallback setItemCallback;
    
    private System.Threading.SendOrPostCallback moveItemCallback;
    
    private System.Threading.SendOrPostCallback copyItemCallback;
    
    private System.Threading.SendOrPostCallback searchItemsCallback;
    
    private System.Threading.SendOrPostCallback subscriptionCallback;
    
    private System.Threading.SendOrPostCallback scheduleCallback;
    
    private System.Threading.SendOrPostCallback serviceCallback11;
    
    private System.Threading.SendOrPostCallback serviceCallback12;
    
    private System.Threading.SendOrPostCallback serviceCallback13;
    
    private System.Threading.SendOrPostCallback serviceCallback14;
    
    private ItemNamespaceHeader itemNamespaceHeader;
    
    private System.Threading.SendOrPostCallback serviceCallback15;
    
    private System.Threading.SendOrPostCallback serviceCallback16;
    
    private System.Threading.SendOrPostCallback serviceCallback17;
    
    private System.Threading.SendOrPostCallback serviceCallback18;
    
    private System.Threading.SendOrPostCallback serviceCallback19;
    
    private System.Threading.SendOrPostCallback serviceCallback20;
    
    private System.Threading.SendOrPostCallback setDataDrivenSubscriptionPropertiesCallback;
    
    private System.Threading.SendOrPostCallback getDataDrivenSubscriptionPropertiesCallback;
    
    private System.Threading.SendOrPostCallback deleteSubscriptionCallback;
    
    private System.Threading.SendOrPostCallback createSubscriptionCallback;
    
    private System.Threading.SendOrPostCallback createDataDrivenSubscriptionCallback;
    
    private System.Threading.SendOrPostCallback getExtensionSettingsCallback;
    
    private System.Threading.SendOrPostCallback validateExtensionSettingsCallback;
    
    private System.Threading.SendOrPostCallback listSubscriptionsCallback;
    
    private System.Threading.SendOrPostCallback listMySubscriptionsCallback;
    
    private System.Threading.SendOrPostCallback listSubscriptionsUsingDataSourceCallback;
    
    private System.Threading.SendOrPostCallback changeSubscriptionOwnerCallback;
    
    private System.Threading.SendOrPostCallback createDataSourceCallback;
    
    private System.Threading.SendOrPostCallback prepareQueryCallback;
    
    private System.Threading.SendOrPostCallback onEnableDataSourceCompleted;
    
    private System.Threading.SendOrPostCallback onDisableDataSourceCompleted;
    
    private System.Threading.SendOrPostCallback onSetDataSourceContentsCompleted;
    
    private System.Threading.SendOrPostCallback onGetDataSourceContentsCompleted;
    
    private System.Threading.SendOrPostCallback onListDatabaseCredentialRetrievalOptionsCompleted;
    
    private System.Threading.SendOrPostCallback onSetItemDataSourcesCompleted;
    
    private System.Threading.SendOrPostCallback onGetItemDataSourcesCompleted;
    
    private System.Threading.SendOrPostCallback onTestConnectForDataSourceDefinitionCompleted;
    
    private System.Threading.SendOrPostCallback onTestConnectForItemDataSourceCompleted;
    
    private System.Threading.SendOrPostCallback onCreateRoleCompleted;
    
    private System.Threading.SendOrPostCallback onSetRolePropertiesCompleted;
    
    private System.Threading.SendOrPostCallback onGetRolePropertiesCompleted;
    
    private System.Threading.SendOrPostCallback onDeleteRoleCompleted;
    
    private System.Threading.SendOrPostCallback onListRolesCompleted;
    
    private System.Threading.SendOrPostCallback serviceCallback48;
    
    private System.Threading.SendOrPostCallback serviceCallback49;
    
    private System.Threading.SendOrPostCallback serviceCallback50;
    
    private System.Threading.SendOrPostCallback serviceCallback51;
    
    private System.Threading.SendOrPostCallback serviceCallback52;
    
    private System.Threading.SendOrPostCallback serviceCallback53;
    
    private System.Threading.SendOrPostCallback serviceCallback54;
    
    private System.Threading.SendOrPostCallback serviceCallback55;
    
    private System.Threading.SendOrPostCallback serviceCallback56;
    
    private System.Threading.SendOrPostCallback serviceCallback57;
    
    private System.Threading.SendOrPostCallback serviceCallback58;
    
    private System.Threading.SendOrPostCallback serviceCallback59;
    
    private System.Threading.SendOrPostCallback serviceCallback60;
    
    private System.Threading.SendOrPostCallback serviceCallback61;
    
    private System.Threading.SendOrPostCallback serviceCallback62;
    
    private System.Threading.SendOrPostCallback serviceCallback63;
    
    private System.Threading.SendOrPostCallback serviceCallback64;
    
    private System.Threading.SendOrPostCallback serviceCallback65;
    
    private System.Threading.SendOrPostCallback serviceCallback66;
    
    private System.Threading.SendOrPostCallback serviceCallback67;
    
    private System.Threading.SendOrPostCallback serviceCallback68;
    
    private System.Threading.SendOrPostCallback serviceCallback69;
    
    private System.Threading.SendOrPostCallback serviceCallback70;
    
    private System.Threading.SendOrPostCallback serviceCallback71;
    
    private System.Threading.SendOrPostCallback serviceCallback72;
    
    private System.Threading.SendOrPostCallback serviceCallback73;
    
    private System.Threading.SendOrPostCallback serviceCallback74;
    
    private System.Threading.SendOrPostCallback serviceCallback75;
    
    private System.Threading.SendOrPostCallback invokeNoArgsCallback;
    
    private System.Threading.SendOrPostCallback listParameterStatesCallback;
    
    private System.Threading.SendOrPostCallback createReportEditSessionCallback;
    
    private System.Threading.SendOrPostCallback createLinkedItemCallback;
    
    private System.Threading.SendOrPostCallback setItemLinkCallback;
    
    private System.Threading.SendOrPostCallback getItemLinkCallback;
    
    private System.Threading.SendOrPostCallback listExecutionSettingsCallback;
    
    private System.Threading.SendOrPostCallback setExecutionOptionsCallback;
    
    private System.Threading.SendOrPostCallback getExecutionOptionsCallback;
    
    private System.Threading.SendOrPostCallback updateItemExecutionSnapshotCallback;
    
    private System.Threading.SendOrPostCallback setCacheOptionsCallback;
    
    private System.Threading.SendOrPostCallback getCacheOptionsCallback;
    
    private System.Threading.SendOrPostCallback flushCacheCallback;
    
    private System.Threading.SendOrPostCallback createItemHistorySnapshotCallback;
    
    private System.Threading.SendOrPostCallback serviceCallback90;
    
    private System.Threading.SendOrPostCallback serviceCallback91;
    
    private System.Threading.SendOrPostCallback serviceCallback92;
    
    private System.Threading.SendOrPostCallback serviceCallback93;
    
    private System.Threading.SendOrPostCallback serviceCallback94;
    
    private System.Threading.SendOrPostCallback serviceCallback95;
    
    private System.Threading.SendOrPostCallback serviceCallback96;
    
    private System.Threading.SendOrPostCallback serviceCallback97;
    
    private System.Threading.SendOrPostCallback serviceCallback98;
    
    private System.Threading.SendOrPostCallback serviceCallback99;
    
    private System.Threading.SendOrPostCallback serviceCallback100;
    
    private System.Threading.SendOrPostCallback itemEventCallback01;
    
    private System.Threading.SendOrPostCallback itemEventCallback02;
    
    private System.Threading.SendOrPostCallback itemEventCallback03;
    
    private System.Threading.SendOrPostCallback itemEventCallback04;
    
    private System.Threading.SendOrPostCallback itemEventCallback05;
    
    private System.Threading.SendOrPostCallback itemEventCallback06;
    
    private System.Threading.SendOrPostCallback itemEventCallback07;
    
    private System.Threading.SendOrPostCallback itemEventCallback08;
    
    private System.Threading.SendOrPostCallback itemEventCallback09;
    
    private System.Threading.SendOrPostCallback itemEventCallback10;
    
    private System.Threading.SendOrPostCallback itemEventCallback11;
    
    private System.Threading.SendOrPostCallback itemEventCallback12;
    
    private System.Threading.SendOrPostCallback itemEventCallback13;
    
    private System.Threading.SendOrPostCallback itemEventCallback14;
    
    private System.Threading.SendOrPostCallback itemEventCallback15;
    
    private System.Threading.SendOrPostCallback itemEventCallback16;
    
    private System.Threading.SendOrPostCallback itemEventCallback17;
    
    private System.Threading.SendOrPostCallback itemEventCallback18;
    
    private System.Threading.SendOrPostCallback listSecurityScopesCallback;
    
    private bool useDefaultCredentialsSet;
    
    private DeleteItemCompletedEventHandler deleteItemHandlers;
    
    private GetItemCompletedEventHandler getItemHandlers;
    
    private CreateItemCompletedEventHandler createItemHandlers;
    
    private ListItemsCompletedEventHandler listItemHandlers;
    
    private SetItemCompletedEventHandler setItemHandlers;
    
    private MoveItemCompletedEventHandler moveItemHandlers;
    
    private CopyItemCompletedEventHandler copyItemHandlers;
    
    private SearchItemsCompletedEventHandler searchItemsHandlers;
    
    private SubscriptionCompletedEventHandler subscriptionHandlers;
    
    private ScheduleCompletedEventHandler scheduleHandlers;
    
    private ServiceEventHandler11 serviceHandlers11;
    
    private ServiceEventHandler12 serviceHandlers12;
    
    private ServiceEventHandler13 serviceHandlers13;
    
    private ServiceEventHandler14 serviceHandlers14;
    
    private ServiceEventHandler15 serviceHandlers15;
    
    private ServiceEventHandler16 serviceHandlers16;
    
    private ServiceEventHandler17 serviceHandlers17;
    
    private ServiceEventHandler18 serviceHandlers18;
    
    private ServiceEventHandler19 serviceHandlers19;
    
    private ServiceEventHandler20 serviceHandlers20;
    
    private SetDataDrivenSubscriptionPropertiesCompletedEventHandler setDataDrivenSubscriptionPropertiesHandler;
    
    private GetDataDrivenSubscriptionPropertiesCompletedEventHandler getDataDrivenSubscriptionPropertiesHandler;
    
    private DeleteSubscriptionCompletedEventHandler deleteSubscriptionHandler;
    
    private CreateSubscriptionCompletedEventHandler createSubscriptionHandler;
    
    private CreateDataDrivenSubscriptionCompletedEventHandler createDataDrivenSubscriptionHandler;
    
    private GetExtensionSettingsCompletedEventHandler getExtensionSettingsHandler;
    
    private ValidateExtensionSettingsCompletedEventHandler validateExtensionSettingsHandler;
    
    private ListSubscriptionsCompletedEventHandler listSubscriptionsHandler;
    
    private ListMySubscriptionsCompletedEventHandler listMySubscriptionsHandler;
    
    private ListSubscriptionsUsingDataSourceCompletedEventHandler listSubscriptionsUsingDataSourceHandler;
    
    private OperationCompletedHandler changeSubscriptionOwnerHandler;
    
    private CreateDataSourceCompletedEventHandler createDataSourceHandler;
    
    private PrepareQueryCompletedEventHandler prepareQueryHandler;
    
    private EnableDataSourceCompletedEventHandler enableDataSourceCompletedHandler;
    
    private DisableDataSourceCompletedEventHandler disableDataSourceCompletedHandler;
    
    private SetDataSourceContentsCompletedEventHandler setDataSourceContentsCompletedHandler;
    
    private GetDataSourceContentsCompletedEventHandler getDataSourceContentsCompletedHandler;
    
    private ListDatabaseCredentialRetrievalOptionsCompletedEventHandler listDatabaseCredentialRetrievalOptionsCompletedHandler;
    
    private SetItemDataSourcesCompletedEventHandler setItemDataSourcesCompletedHandler;
    
    private GetItemDataSourcesCompletedEventHandler getItemDataSourcesCompletedHandler;
    
    private TestConnectForDataSourceDefinitionCompletedEventHandler testConnectForDataSourceDefinitionCompletedHandler;
    
    private TestConnectForItemDataSourceCompletedEventHandler testConnectForItemDataSourceCompletedHandler;
    
    private CreateRoleCompletedEventHandler createRoleCompletedHandler;
    
    private SetRolePropertiesCompletedEventHandler setRolePropertiesCompletedHandler;
    
    private GetRolePropertiesCompletedEventHandler getRolePropertiesCompletedHandler;
    
    private DeleteRoleCompletedEventHandler deleteRoleCompletedHandler;
    
    private ListRolesCompletedEventHandler listRolesCompletedHandler;
    
    private ServiceEventHandler48 serviceHandlers48;
    
    private ServiceEventHandler49 serviceHandlers49;
    
    private ServiceEventHandler50 serviceHandlers50;
    
    private ServiceEventHandler51 serviceHandlers51;
    
    private ServiceEventHandler52 serviceHandlers52;
    
    private ServiceEventHandler53 serviceHandlers53;
    
    private ServiceEventHandler54 serviceHandlers54;
    
    private ServiceEventHandler55 serviceHandlers55;
    
    private ServiceEventHandler56 serviceHandlers56;
    
    private ServiceEventHandler57 serviceHandlers57;
    
    private ServiceEventHandler58 serviceHandlers58;
    
    private FolderCreatedHandler folderCreatedHandlers;
    
    private ServiceEventHandler60 serviceHandlers60;
    
    private ServiceEventHandler61 serviceHandlers61;
    
    private ReportsCompletedHandler reportsCompletedHandlers;
    
    private ServiceEventHandler63 serviceHandlers63;
    
    private ServiceEventHandler64 serviceHandlers64;
    
    private FoldersCompletedHandler foldersCompletedHandlers;
    
    private ServiceEventHandler66 serviceHandlers66;
    
    private ServiceEventHandler67 serviceHandlers67;
    
    private ServiceEventHandler68 serviceHandlers68;
    
    private ServiceEventHandler69 serviceHandlers69;
    
    private ServiceEventHandler70 serviceHandlers70;
    
    private ServiceEventHandler71 serviceHandlers71;
    
    private ServiceEventHandler72 serviceHandlers72;
    
    private ServiceEventHandler73 serviceHandlers73;
    
    private ServiceEventHandler74 serviceHandlers74;
    
    private ServiceEventHandler75 serviceHandlers75;
    
    private ServiceEventHandler90 serviceHandlers90;
    
    private ServiceEventHandler91 serviceHandlers91;
    
    private ServiceEventHandler92 serviceHandlers92;
    
    private ServiceEventHandler93 serviceHandlers93;
    
    private ServiceEventHandler94 serviceHandlers94;
    
    private ServiceEventHandler95 serviceHandlers95;
    
    private ServiceEventHandler96 serviceHandlers96;
    
    private ServiceEventHandler97 serviceHandlers97;
    
    private ServiceEventHandler98 serviceHandlers98;
    
    private ServiceEventHandler99 serviceHandlers99;
    
    private ServiceEventHandler100 serviceHandlers100;
    
    private ItemEventHandler01 itemEventHandlers01;
    
    private ItemEventHandler02 itemEventHandlers02;
    
    private ItemEventHandler03 itemEventHandlers03;
    
    private ItemEventHandler04 itemEventHandlers04;
    
    private ItemEventHandler05 itemEventHandlers05;
    
    private DataSourceUploadedHandler dataSourceUploadedHandlers;
    
    private ItemEventHandler07 itemEventHandlers07;
    
    private ItemEventHandler08 itemEventHandlers08;
    
    private ItemEventHandler09 itemEventHandlers09;
    
    private ItemEventHandler10 itemEventHandlers10;
    
    private ItemEventHandler11 itemEventHandlers11;
    
    private ItemEventHandler12 itemEventHandlers12;
    
    private ItemEventHandler13 itemEventHandlers13;
    
    private SyncCompletedHandler syncCompletedHandlers;
    
    private ItemEventHandler15 itemEventHandlers15;
    
    private ItemEventHandler16 itemEventHandlers16;
    
    private ItemEventHandler17 itemEventHandlers17;
    
    private ItemEventHandler18 itemEventHandlers18;
    
    private ItemEventHandler19 listSecurityScopesCompletedHandler;
    
    public ReportServerSoapClient() {
        this.SetUrl(global::Ellavan.AuditCore.ReportServerTool.Properties.Settings.GetDefault().Ellavan_AuditCore_ReportServerTool_ReportService2010_ReportingService2010);
        if ((this.IsTrustedUrl(this.GetUrl()) == true)) {
            this.SetUseDefaultCredentials(true);
            this.useDefaultCredentialsSet = false;
        }
        else {
            this.useDefaultCredentialsSet = true;
        }
    }
    
    public TrustedUserHeader TrustedUserHeaderValue {
        get {
            return this.trustedUserHeader;
        }
        set {
            this.trustedUserHeader = value;
        }
    }
    
    public ServerInfoHeader ServerInfoHeaderValue {
        get {
            return this.serverInfoHeader;
        }
        set {
            this.serverInfoHeader = value;
        }
    }
    
    public ItemNamespaceHeader ItemNamespaceHeaderValue {
        get {
            return this.itemNamespaceHeader;
        }
        set {
            this.itemNamespaceHeader = value;
        }
    }
    
    public string GetUrl() {
        return this.Url;
    }
    
    public void SetUrl(string url) {
        if ((((this.IsTrustedUrl(this.Url) == true) 
                    && (this.useDefaultCredentialsSet == false)) 
                    && (this.IsTrustedUrl(url) == false))) {
            this.UseDefaultCredentials = false;
        }
        this.Url = url;
    }
    
    public bool GetUseDefaultCredentials() {
        return this.UseDefaultCredentials;
    }
    
    public void SetUseDefaultCredentials(bool value) {
        this.UseDefaultCredentials = value;
        this.useDefaultCredentialsSet = true;
    }
    
    public void AddDeleteItemCompleted(DeleteItemCompletedEventHandler handler) {
        DeleteItemCompletedEventHandler current = this.deleteItemHandlers;
        DeleteItemCompletedEventHandler expected;
        do {
            expected = current;
            DeleteItemCompletedEventHandler updated = (DeleteItemCompletedEventHandler)System.Delegate.Combine(expected, handler);
            current = System.Threading.Interlocked.CompareExchange(ref this.deleteItemHandlers, updated, expected);
        } while (!object.ReferenceEquals(current, expected));
    }
    
    public void RemoveDeleteItemCompleted(DeleteItemCompletedEventHandler handler) {
        DeleteItemCompletedEventHandler current = this.deleteItemHandlers;
        DeleteItemCompletedEventHandler expected;
        do {
            expected = current;
            DeleteItemCompletedEventHandler updated = (DeleteItemCompletedEventHandler)System.Delegate.Remove(expected, handler);
            current = System.Threading.Interlocked.CompareExchange(ref this.deleteItemHandlers, updated, expected);
        } while (!object.ReferenceEquals(current, expected));
    }
    
    public void AddGetItemCompleted(GetItemCompletedEventHandler handler) {
        GetItemCompletedEventHandler current = this.getItemHandlers;
        GetItemCompletedEventHandler expected;
        do {
            expected = current;
            GetItemCompletedEventHandler updated = (GetItemCompletedEventHandler)System.Delegate.Combine(expected, handler);
            current = System.Threading.Interlocked.CompareExchange(ref this.getItemHandlers, updated, expected);
        } while (!object.ReferenceEquals(current, expected));
    }
    
    public void RemoveGetItemCompleted(GetItemCompletedEventHandler handler) {
        GetItemCompletedEventHandler current = this.getItemHandlers;
        GetItemCompletedEventHandler expected;
        do {
            expected = current;
            GetItemCompletedEventHandler updated = (GetItemCompletedEventHandler)System.Delegate.Remove(expected, handler);
            current = System.Threading.Interlocked.CompareExchange(ref this.getItemHandlers, updated, expected);
        } while (!object.ReferenceEquals(current, expected));
    }
    
    public void AddCreateItemCompleted(CreateItemCompletedEventHandler handler) {
        CreateItemCompletedEventHandler current = this.createItemHandlers;
        CreateItemCompletedEventHandler expected;
        do {
            expected = current;
            CreateItemCompletedEventHandler updated = (CreateItemCompletedEventHandler)System.Delegate.Combine(expected, handler);
            current = System.Threading.Interlocked.CompareExchange(ref this.createItemHandlers, updated, expected);
        } while (!object.ReferenceEquals(current, expected));
    }
    
    public void RemoveCreateItemCompleted(CreateItemCompletedEventHandler handler) {
        CreateItemCompletedEventHandler current = this.createItemHandlers;
        CreateItemCompletedEventHandler expected;
        do {
            expected = current;
            CreateItemCompletedEventHandler updated = (CreateItemCompletedEventHandler)System.Delegate.Remove(expected, handler);
            current = System.Threading.Interlocked.CompareExchange(ref this.createItemHandlers, updated, expected);
        } while (!object.ReferenceEquals(current, expected));
    }
    
    public void AddListItemsCompleted(ListItemsCompletedEventHandler handler) {
        ListItemsCompletedEventHandler current = this.listItemHandlers;
        ListItemsCompletedEventHandler expected;
        do {
            expected = current;
            ListItemsCompletedEventHandler updated = (ListItemsCompletedEventHandler)System.Delegate.Combine(expected, handler);
            current = System.Threading.Interlocked.CompareExchange(ref this.listItemHandlers, updated, expected);
        } while (!object.ReferenceEquals(current, expected));
    }
    
    public void RemoveListItemsCompleted(ListItemsCompletedEventHandler handler) {
        ListItemsCompletedEventHandler current = this.listItemHandlers;
        ListItemsCompletedEventHandler expected;
        do {
            expected = current;
            ListItemsCompletedEventHandler updated = (ListItemsCompletedEventHandler)System.Delegate.Remove(expected, handler);
            current = System.Threading.Interlocked.CompareExchange(ref this.listItemHandlers, updated, expected);
        } while (!object.ReferenceEquals(current, expected));
    }
    
    public void AddSetItemCompleted(SetItemCompletedEventHandler handler) {
        SetItemCompletedEventHandler current = this.setItemHandlers;
        SetItemCompletedEventHandler expected;
        do {
            expected = current;
            SetItemCompletedEventHandler updated = (SetItemCompletedEventHandler)System.Delegate.Combine(expected, handler);
            current = System.Threading.Interlocked.CompareExchange(ref this.setItemHandlers, updated, expected);
        } while (!object.ReferenceEquals(current, expected));
    }
    
    public void RemoveSetItemCompleted(SetItemCompletedEventHandler handler) {
        SetItemCompletedEventHandler current = this.setItemHandlers;
        SetItemCompletedEventHandler expected;
        do {
            expected = current;
            SetItemCompletedEventHandler updated = (SetItemCompletedEventHandler)System.Delegate.Remove(expected, handler);
            current = System.Threading.Interlocked.CompareExchange(ref this.setItemHandlers, updated, expected);
        } while (!object.ReferenceEquals(current, expected));
    }
    
    public void AddMoveItemCompleted(MoveItemCompletedEventHandler handler) {
        MoveItemCompletedEventHandler current = this.moveItemHandlers;
        MoveItemCompletedEventHandler expected;
        do {
            expected = current;
            MoveItemCompletedEventHandler updated = (MoveItemCompletedEventHandler)System.Delegate.Combine(expected, handler);
            current = System.Threading.Interlocked.CompareExchange(ref this.moveItemHandlers, updated, expected);
        } while (!object.ReferenceEquals(current, expected));
    }
    
    public void RemoveMoveItemCompleted(MoveItemCompletedEventHandler handler) {
        MoveItemCompletedEventHandler current = this.moveItemHandlers;
        MoveItemCompletedEventHandler expected;
        do {
            expected = current;
            MoveItemCompletedEventHandler updated = (MoveItemCompletedEventHandler)System.Delegate.Remove(expected, handler);
            current = System.Threading.Interlocked.CompareExchange(ref this.moveItemHandlers, updated, expected);
        } while (!object.ReferenceEquals(current, expected));
    }
    
    public void AddCopyItemCompleted(CopyItemCompletedEventHandler handler) {
        CopyItemCompletedEventHandler current = this.copyItemHandlers;
        CopyItemCompletedEventHandler expected;
        do {
            expected = current;
            CopyItemCompletedEventHandler updated = (CopyItemCompletedEventHandler)System.Delegate.Combine(expected, handler);
            current = System.Threading.Interlocked.CompareExchange(ref this.copyItemHandlers, updated, expected);
        } while (!object.ReferenceEquals(current, expected));
    }
    
    public void RemoveCopyItemCompleted(CopyItemCompletedEventHandler handler) {
        CopyItemCompletedEventHandler current = this.copyItemHandlers;
        CopyItemCompletedEventHandler expected;
        do {
            expected = current;
            CopyItemCompletedEventHandler updated = (CopyItemCompletedEventHandler)System.Delegate.Remove(expected, handler);
            current = System.Threading.Interlocked.CompareExchange(ref this.copyItemHandlers, updated, expected);
        } while (!object.ReferenceEquals(current, expected));
    }
    
    public void AddSearchItemsCompleted(SearchItemsCompletedEventHandler handler) {
        SearchItemsCompletedEventHandler current = this.searchItemsHandlers;
        SearchItemsCompletedEventHandler expected;
        do {
            expected = current;
            SearchItemsCompletedEventHandler updated = (SearchItemsCompletedEventHandler)System.Delegate.Combine(expected, handler);
            current = System.Threading.Interlocked.CompareExchange(ref this.searchItemsHandlers, updated, expected);
        } while (!object.ReferenceEquals(current, expected));
    }
    
    public void RemoveSearchItemsCompleted(SearchItemsCompletedEventHandler handler) {
        SearchItemsCompletedEventHandler current = this.searchItemsHandlers;
        SearchItemsCompletedEventHandler expected;
        do {
            expected = current;
            SearchItemsCompletedEventHandler updated = (SearchItemsCompletedEventHandler)System.Delegate.Remove(expected, handler);
            current = System.Threading.Interlocked.CompareExchange(ref this.searchItemsHandlers, updated, expected);
        } while (!object.ReferenceEquals(current, expected));
    }
    
    public void AddSubscriptionCompleted(SubscriptionCompletedEventHandler handler) {
        SubscriptionCompletedEventHandler current = this.subscriptionHandlers;
        SubscriptionCompletedEventHandler expected;
        do {
            expected = current;
            SubscriptionCompletedEventHandler updated = (SubscriptionCompletedEventHandler)System.Delegate.Combine(expected, handler);
            current = System.Threading.Interlocked.CompareExchange(ref this.subscriptionHandlers, updated, expected);
        } while (!object.ReferenceEquals(current, expected));
    }
    
    public void RemoveSubscriptionCompleted(SubscriptionCompletedEventHandler handler) {
        SubscriptionCompletedEventHandler current = this.subscriptionHandlers;
        SubscriptionCompletedEventHandler expected;
        do {
            expected = current;
            SubscriptionCompletedEventHandler updated = (SubscriptionCompletedEventHandler)System.Delegate.Remove(expected, handler);
            current = System.Threading.Interlocked.CompareExchange(ref this.subscriptionHandlers, updated, expected);
        } while (!object.ReferenceEquals(current, expected));
    }
    
    public void AddScheduleCompleted(ScheduleCompletedEventHandler handler) {
        ScheduleCompletedEventHandler current = this.scheduleHandlers;
        ScheduleCompletedEventHandler expected;
        do {
            expected = current;
            ScheduleCompletedEventHandler updated = (ScheduleCompletedEventHandler)System.Delegate.Combine(expected, handler);
            current = System.Threading.Interlocked.CompareExchange(ref this.scheduleHandlers, updated, expected);
        } while (!object.ReferenceEquals(current, expected));
    }
    
    public void RemoveScheduleCompleted(ScheduleCompletedEventHandler handler) {
        ScheduleCompletedEventHandler current = this.scheduleHandlers;
        ScheduleCompletedEventHandler expected;
        do {
            expected = current;
            ScheduleCompletedEventHandler updated = (ScheduleCompletedEventHandler)System.Delegate.Remove(expected, handler);
            current = System.Threading.Interlocked.CompareExchange(ref this.scheduleHandlers, updated, expected);
        } while (!object.ReferenceEquals(current, expected));
    }
}
}
